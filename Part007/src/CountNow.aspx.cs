/*
 * Renders an admin-only statistics page as an HTML string in PgTxt: a breadcrumb, a form with one
 * submit button and, after that button posts back, a popup of schoolbook row counts grouped by
 * State. Page_Load checks the session power level first, then builds the output through showfw and
 * Tcount.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using PublicFun;

public partial class ACountNow : System.Web.UI.Page
{
    protected string PgTxt = "";
    int uPower;
    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing session value converts to 0, so a visitor without a session is redirected like
        // any non-9 user.
        uPower = Convert.ToInt32(Session["s_userpower"]);
        if (uPower != 9)
        {
            Response.Redirect("../Admin/Login.aspx");
        }
 

        PgTxt += "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='CountNow.aspx'>现状统计</a></div>\r\n"; //在页面顶部显示当前位置

        PgTxt += showfw();

        // The submit button is named tj, so this value is only posted when the button is clicked.
        if (Options.CheckInput(Request["tj"]) != "")
        {
            PgTxt += Tcount();
        }

    }

    private string showfw()
    {
        string tempstr = "";
        tempstr += " <form id=\"form1\" name=\"form1\" method=\"post\" action=\"\">";
        tempstr += "<input type=\"submit\" name=\"tj\"  value=\"统 计\" /></form>";

        return tempstr;
    }

    private string Tcount()
    {
        string s, ss;
        string strRep = "";
        s = "";
        ss = "";


        // The trailing space lets each clause append cleanly, e.g. " id<>0 and  State=5"; the
        // total uses this filter alone.
        s = " id<>0 ";
       
        strRep += "所有学校现状统计：<br>";

        strRep += "库存图书:" + DataBase.CountUnit("schoolbook", s + "and  State=5", "id") + "本。&nbsp;&nbsp;&nbsp;";
        strRep += "借出图书:" + DataBase.CountUnit("schoolbook", s + "and  State=1", "id") + "本。<br><br>";
        strRep += "挂失图书:" + DataBase.CountUnit("schoolbook", s + "and  State=4", "id") + "本。&nbsp;&nbsp;&nbsp;";
        strRep += "注销图书:" + DataBase.CountUnit("schoolbook", s + "and  State=8", "id") + "本。<br><br>";

        strRep += "注册图书:" + DataBase.CountUnit("schoolbook", s, "id") + "本。<br>";

       


        // The absolutely positioned div floats over the page, and its close button only hides it
        // on the client.
        ss += "<div id=\"inputdiv\" style=\"top:100px;left:50px;width:400px;position:absolute;color:#FF0000;background-color:#cccccc;padding:10px;border:solid 2px #666666;text-align:left\">\r\n";
        ss += strRep;
        ss += "<input type=\"button\" name=\"B2\" value=\"关闭\" onclick=\"javascript:document.getElementById('inputdiv').style.display='none';\">\r\n";
        ss += "</div>\r\n";

        return ss;
    }
}
