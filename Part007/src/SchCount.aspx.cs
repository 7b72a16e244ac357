/*
 * Counts logged book actions for sessions whose s_userpower is exactly 9. Every request writes a
 * breadcrumb and a post-back form whose radio buttons keep the last chosen action code xm and
 * period Stime. Only when the submit button tj comes back does Tcount run. It turns Stime and xm
 * into a where-clause over booklogview and appends the count from CountUnit, with a label naming
 * the period and the action.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Admin_ASchCount : System.Web.UI.Page
{
    private int uPower;
    protected string PgTxt = "";
    private string Stime = "";//选择统计时间类别
    private string xm = "";//选择统计项目

    protected void Page_Load(object sender, EventArgs e)
    {
        uPower = Convert.ToInt32(Session["s_userpower"]);
        if (uPower != 9)
        {
            Response.Redirect("../Admin/Login.aspx");
        }
        xm = PublicFun.Options.CheckInput(Request["xm"]);
        Stime = PublicFun.Options.CheckInput(Request["Stime"]);
        PgTxt += "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='../jwManage/SchCount.aspx'>流通单项目统计</a></div>\r\n";
        PgTxt += showtjform();
        if (PublicFun.Options.CheckInput(Request["tj"]) != "")
        {
            PgTxt += Tcount();
        }
    }

    /// <summary>
    /// Parses a typed date with the current culture and rewrites it as yyyy-MM-dd with invariant
    /// digits; text that does not parse becomes an empty string.
    /// </summary>
    private static string SafeDate(string s)
    {
        DateTime dt;
        if (DateTime.TryParse(s, out dt))
        {
            return dt.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        }
        return "";
    }

    private string Tcount()
    {
        string sql = "", zds = "", Zdytime2 = "", Zdytime1 = "";
        zds += "<hr><br><label style=\"color:#ff0000;font-size:16px;\">";
        Zdytime1 = PublicFun.Options.CheckInput(Request["Zdytime1"]);
        Zdytime2 = PublicFun.Options.CheckInput(Request["Zdytime2"]);
        // userid<>0 leaves out rows with userid 0 and lets every later clause start with " and ".
        sql = "userid<>0";
        
        // An Stime outside these four cases adds no time limit, so the count then covers the whole
        // log.
        switch (Stime)
        {
            // Period starts are built from DateTime.Now without zero padding and compared with
            // theTime as text literals; each start is exclusive (>).
            case "Today": sql = sql + " and theTime>'" + Convert.ToString(DateTime.Now.Year) + "-" + Convert.ToString(DateTime.Now.Month) + "-" + Convert.ToString(DateTime.Now.Day) + " 0:00:00'";
                zds += "今天";
                break;
            case "Mon": sql = sql + " and theTime>'" + Convert.ToString(DateTime.Now.Year) + "-" + Convert.ToString(DateTime.Now.Month) + "-1 0:00:00'"; 
                zds += "本月";
                break;
            case "Year": sql = sql + " and theTime>'" + Convert.ToString(DateTime.Now.Year) + "-1-1 0:00:00'";
                zds += "本年";
                break;
            // The custom range starts after midnight of the first day and runs through 23:59:59 of
            // the last; a bound that does not parse leaves only the time part in its literal.
            case "Zdy": sql = sql + " and theTime>'" + SafeDate(Zdytime1) + " 0:00:00' and theTime<='" + SafeDate(Zdytime2) + " 23:59:59'";
                // The label shows the raw inputs, with -- for a blank bound.
                if (Zdytime1 == "") Zdytime1 = "--";
                if (Zdytime2 == "") Zdytime2 = "--";
                zds = zds + "从" + Zdytime1 + "到" + Zdytime2;
                break;
        }

        // Only these six codes add an action filter; any other xm, including an empty one, counts
        // every action in the period.
        switch (xm)
        {
            case "0": sql = sql + " and action=0";
                zds = zds + "新增图书";
                break;
            case "1": sql = sql + " and action=1";
                zds=zds+"借出图书";
                break;
            case "2": sql = sql + " and action=2";
                zds=zds+"还回图书";
                break;
            case "3": sql = sql + " and action=3";
                zds = zds + "恢复图书";
                break;
            case "4": sql = sql + " and action=4";
                zds = zds + "挂失图书";
                break;
            case "8": sql = sql + " and action=8";
                zds = zds + "注销图书";
                break;
        }
        // CountUnit receives the view, the finished condition and the column userid, and its
        // result goes straight into the label.
        zds = zds + ":" + PublicFun.DataBase.CountUnit("booklogview", sql, "userid")+"本。</label>";
        return zds;

    }

    private string showtjform()
    {
        string txt = "";
        // aa and dd are parallel: aa[j] is the code posted as xm and dd[j] is its label, listed in
        // a different order from the switch in Tcount.
        string[] aa={"1","2","0","8","4","3"};
        string[] dd = { "借出", "还入", "新增", "注销", "挂失", "恢复" };
        txt += "<hr><br><br><br>";
        txt += " <form id=\"form1\" name=\"form1\" method=\"post\" action=\"\">";
        txt += "<table>";
        txt += " <tr height=\"55\"><td>统计项目：";
        for (int j = 0; j < 6; j++)
        {
            
                // && binds tighter than ||, so a button is checked when it matches xm, or when xm
                // is empty and it is the first button, code 1.
                if (xm == aa[j] || xm=="" && j==0)
                {
                    txt += "<input type=\"radio\" name=\"xm\" value=\"" + aa[j] + "\" checked=\"checked\">" + dd[j] + "";
                }
                else
                {
                    txt += "<input type=\"radio\" name=\"xm\" value=\"" + aa[j] + "\" >" + dd[j] + "";
                }
        }
        txt += "</td></tr> ";
        txt += " <tr><td height=\"55\">时间选择： <input type=\"radio\" name=\"Stime\" value=\"Today\" onclick=\"hidetime()\" ";
        if (Stime == "Today" || Stime== "") { txt += "checked=\"checked\""; }
        txt += "/>今天";
        txt += "<input type=\"radio\" name=\"Stime\" value=\"Mon\" onclick=\"hidetime()\" ";
        if (Stime == "Mon") { txt += "checked=\"checked\""; }
        txt += "/>本月";
        txt += "<input type=\"radio\" name=\"Stime\" value=\"Year\" onclick=\"hidetime()\" ";
        if (Stime == "Year") { txt += "checked=\"checked\""; }
        txt += "/>本年";
        txt += "<input type=\"radio\" name=\"Stime\" value=\"Zdy\" onclick=\"showtime()\" ";
        if (Stime == "Zdy") { txt += "checked=\"checked\""; }
        txt += "/>自定义<td></tr>";
        txt += "<tr><td><div id=\"seletime\">自定义时间选择：从<input type=\"text\" name=\"Zdytime1\" id= \"Zdytime1\"  onfocus=\"c.showMoreDay = false;c.show(this);\"/>到<input type=\"text\" name=\"Zdytime2\"  onfocus=\"c.showMoreDay = false;c.show(this);\"/></div></td></tr>";
        // Page_Load looks for the submit button's name, tj, before counting; the empty action
        // makes the form post back to this page.
        txt += "<tr><td><input type=\"submit\" name=\"tj\"  value=\"统 计\" /></td></tr></table></form>";
        return txt;
    }

}
