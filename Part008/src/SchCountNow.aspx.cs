/*
 * Counts rows of the schoolbook table for the session's dwid, either for one room or across the
 * whole dwid, and writes the result into PgTxt. Page_Load first reads the session values and fw.
 * It then appends showfw's form. Only when the request carries a non-empty tj, the submit button's
 * name, does it also append Tcount's result. showfw and Tcount both read the fw, room and dwid
 * fields, so Page_Load must set those fields before calling either one.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PublicFun;

public partial class Admin_SchCountNow : System.Web.UI.Page
{
    #region ============================公用的========================
    protected string PgTxt = "";
    private int uPower;
    #endregion
    /// <summary>
    /// Starts at 1. Page_Load also resets any session value below 1 to 1, including a missing one,
    /// which converts to 0.
    /// </summary>
    int room = 1;
    string fw = "";
     private int dwid;

    protected void Page_Load(object sender, EventArgs e)
    {
        

        uPower = Convert.ToInt32(Session["userpower"]);
        // A missing userpower session value converts to 0, so that request is also sent to
        // Login.aspx.
        if (uPower <= 0)
        {
            Response.Redirect("Login.aspx"); 
        }
        room = Convert.ToInt16(Session["room"]);
        if (room < 1) room = 1;
        dwid=Convert.ToInt32(Session["dwid"]);

         fw =Options.CheckInput(Request["fw"]);
        PgTxt += "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='SchCountNow.aspx'>图书室现状统计</a></div>\r\n";

        PgTxt += showfw();
        if (Options.CheckInput(Request["tj"]) != "")
        {
            PgTxt += Tcount();
        }
         

    }
    private string showfw()
    {
        string outTxt = "";
        outTxt += " <form id=\"form1\" name=\"form1\" method=\"post\" action=\"\">";
        outTxt += "统计范围：";
        outTxt += "<input type=\"radio\" name=\"fw\" value=\"room\"";
        // An empty fw, as on a first visit, leaves the room option checked.
        if (fw == "room" || fw == "")
        {
            outTxt += " checked=\"checked\" ";
        }
        outTxt += " />本图书室";
        outTxt += "<input type=\"radio\" name=\"fw\" value=\"dw\"";
        if (fw == "dw")
        {
            outTxt += " checked=\"checked\" ";
        }

        outTxt += "/> 本单位 </td></tr>";
        outTxt += "<tr><td><input type=\"submit\" name=\"tj\"  value=\"统 计\" /></td></tr></table></form>";
        return outTxt;
    }
    private string Tcount()
    {
        string outTxt= "" ;
        string tjs = "";
        string tempStr="";

        // Only the exact value "room" narrows the count to dwid and room; any other fw, including
        // an empty one, counts across the whole dwid.
        if (fw == "room")
        {
            tjs = " dwid=" + dwid + " and room=" + room;
            outTxt += "本图书室：<br>";
        }
        else
        {
            tjs = " dwid=" + dwid;
            outTxt += "本单位：<br>";
        }
        // Each CountUnit call adds one State filter to the shared tjs condition.
        outTxt += "库存图书:" + PublicFun.DataBase.CountUnit("schoolbook", tjs + " and State=5", "id") + "本。&nbsp;&nbsp;&nbsp;";
        outTxt += "借出图书:" + PublicFun.DataBase.CountUnit("schoolbook", tjs + " and State=1", "id") + "本。<br><br>";
        
        outTxt += "挂失图书:" + PublicFun.DataBase.CountUnit("schoolbook", tjs + " and State=4", "id") + "本。&nbsp;&nbsp;&nbsp;";
        outTxt += "注销图书:" + PublicFun.DataBase.CountUnit("schoolbook", tjs + " and State=8", "id") + "本。<br><br>";
        // This count uses tjs alone, so it includes rows in every State.
        outTxt += "注册图书:" + PublicFun.DataBase.CountUnit("schoolbook", tjs, "id") + "本。<br>";
        // Wraps the counts in an absolutely positioned box; its button hides the box in the
        // browser by the id inputdiv.
        tempStr = "<div id=\"inputdiv\" style=\"top:100px;left:50px;width:400px;position:absolute;color:#FF0000;background-color:#cccccc;padding:10px;border:solid 2px #666666;text-align:left\">\r\n";
        tempStr += outTxt;
        tempStr += "<input type=\"button\" name=\"B2\" value=\"关闭\" onclick=\"javascript:document.getElementById('inputdiv').style.display='none';\">\r\n";
        tempStr += "</div>\r\n";
        
        return tempStr;
    }
}
