/*
 * Counts book-log events for one chosen action over one chosen period, either for the session's
 * reading room or for the whole unit. showtjform always renders the choice form, preselecting
 * whatever fw, xm and Stime came with the request. When the tj submit button was posted, Tcount
 * turns the same three choices into a condition on booklogview and appends a red line with the
 * count. The room comes from the session and is kept at 1 or more.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Admin_SchCount : System.Web.UI.Page
{
    protected string PgTxt = "";

    int uPower;
    int dwid;
    string fw;
    string xm;

    int room = 1;
    string Stime = "";

    protected void Page_Load(object sender, EventArgs e)
    {
        uPower = Convert.ToInt32(Session["userpower"]);
        if (uPower <= 0)
        {
            Response.Redirect("Login.aspx");
        }

        // Convert.ToInt16 of a missing session value gives 0, which the check below raises to room
        // 1.
        room = Convert.ToInt16(Session["room"]);
        if (room < 1)
        {
            room = 1;
        }
        dwid = Convert.ToInt32(Session["dwid"]);
        fw = PublicFun.Options.CheckInput(Request["fw"]);
        xm = PublicFun.Options.CheckInput(Request["xm"]);
        Stime = PublicFun.Options.CheckInput(Request["Stime"]);

        PgTxt += "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='SchCount.aspx'>图书室单项目统计</a></div>\r\n";
        PgTxt += showtjform();
        // The submit button is named tj, so counting only happens after the form is posted, not on
        // the first visit.
        if (PublicFun.Options.CheckInput(Request["tj"]) != "")
        {
            PgTxt += Tcount();
        }

    }
    #region 统计
    /// <summary>
    /// Builds an SQL condition (without the word where) and a readable label side by side. Each
    /// choice appends both a clause and its label, so the result reads scope, period and action,
    /// followed by the count from CountUnit.
    /// </summary>
    private string Tcount() {

        string sql = "";
        string zds = "";
        string Zdytime1 = "";
        string Zdytime2 = "";

        zds = "<hr><br><label style=\"color:#ff0000;font-size:16px;\">";

        Zdytime1 = PublicFun.Options.CheckInput(Request["Zdytime1"]);
        Zdytime2 = PublicFun.Options.CheckInput(Request["Zdytime2"]);
        // Any fw other than room, including an empty one, counts the whole unit.
        if (fw == "room") {
            sql = " dwid=" + dwid + " and room=" + room;
            zds += "本图书室";
        }
        else{
            sql = " dwid=" + dwid ;
            zds += "本单位";
        }
        // An Stime outside the four cases adds no time filter and no period to the label.
        switch (Stime) {
            case "Today":
                // Month and day are not zero-padded, so day 5 of month 3 gives a literal ending
                // -3-5 0:00:00. The comparison is strictly after midnight of the start day.
                sql += " and theTime>'" + System.DateTime.Now.Year + "-" + System.DateTime.Now.Month + "-" + System.DateTime.Now.Day + " 0:00:00'";
                zds += "今天";
                break;
            case "Mon":
                sql += " and theTime>'" + System.DateTime.Now.Year + "-" + System.DateTime.Now.Month + "-1 0:00:00'";
                zds += "本月";
                break;
            case "Year":
                sql += " and theTime>'" + System.DateTime.Now.Year + "-1-1 0:00:00'";
                zds += "本年";
                break;
            // The custom range is exclusive at midnight of the start day and inclusive up to
            // 23:59:59 of the end day. Empty inputs go into the SQL as they are and become -- only
            // in the label, because the replacement happens after the clause is built.
            case "Zdy":
                sql = sql + " and theTime>'" + (Zdytime1 ?? "").Replace("'", "''") + " 0:00:00' and theTime<='" + (Zdytime2 ?? "").Replace("'", "''") + " 23:59:59'";
                if (Zdytime1 == "") { Zdytime1 = "--";}
                if (Zdytime2 == "") { Zdytime2 = "--";}

                zds += "从" + Zdytime1 + "到" + Zdytime2 ;
                break;

        }
        // These codes are the ones showtjform offers. Any other xm adds no action filter, so all
        // actions are counted.
        switch (xm) {
            case "0":
                sql += " and action=0";
                zds += "新增图书";
                break;
            case "1":
                sql += " and action=1";
                zds += "借出图书";
                break;
            case "2":
                sql += " and action=2";
                zds += "还回图书";
                break;
            case "3":
                sql += " and action=3";
                zds += "恢复图书";
                break;
            case "4":
                sql += " and action=4";
                zds += "挂失图书";
                break;
            case "8":
                sql += " and action=8";
                zds += "注销图书";
                break;
        }

        // CountUnit receives the view name, the condition and the column userid. The number it
        // returns is shown followed by 本.
        zds = zds + ":" + PublicFun.DataBase.CountUnit("booklogview", sql, "userid") + "本。</label>";
        return zds;
    }
    private string showtjform() {
        string zds = "";
        // iii and ddd are index-aligned, so each position holds an action code and its label: 1
        // lend, 2 return, 0 new, 8 cancel, 4 lost, 3 restore. The loop below relies on both arrays
        // having six entries.
        string[] iii ={ "1", "2", "0", "8", "4", "3" };
        string[] ddd ={ "借出", "还入", "新增", "注销", "挂失", "恢复" };
        zds += " <form id=\"form1\" name=\"form1\" method=\"post\" action=\"\">";
        zds += "<table><tr height=\"55\"><td>";
        zds += "统计范围：";
        zds += "<input type=\"radio\" name=\"fw\" value=\"room\"";
        // The room option is preselected when fw is empty, as on the first visit.
        if (fw == "room" || fw == "")
        {
            zds += " checked=\"checked\" ";
        }
        zds += " />本图书室";
        zds += "<input type=\"radio\" name=\"fw\" value=\"dw\"";
        if (fw == "dw") {
            zds += " checked=\"checked\" ";
        }
        zds += "/> 本单位 </td></tr>";
        zds += " <tr height=\"55\"><td>统计项目：";
        for (int i = 0; i < 6; i++) {
            // With xm empty the first entry, code 1, is checked, so a first submit counts lending.
            if (xm == iii[i] || (xm == "" && i == 0)) {
                zds += "<input type=\"radio\" name=\"xm\" value=\"" + iii[i] + "\" checked=\"checked\">" + ddd[i] + "";
            }
            else {
                zds += "<input type=\"radio\" name=\"xm\" value=\"" + iii[i] + "\" >" + ddd[i] + "";
            }
        }
        zds += "</td></tr> ";
        zds += " <tr><td height=\"55\">时间选择： <input type=\"radio\" name=\"Stime\" value=\"Today\" onclick=\"hidetime()\" ";
        // Today is preselected when no period was posted.
        if (Stime == "Today" || Stime == "")
        {
            zds += "checked=\"checked\"";
        }
        zds += "/>今天";

        zds += "<input type=\"radio\" name=\"Stime\" value=\"Mon\" onclick=\"hidetime()\" ";
        if (Stime == "Mon") {
            zds += "checked=\"checked\"";
        }
        zds += "/>本月";
        zds += "<input type=\"radio\" name=\"Stime\" value=\"Year\" onclick=\"hidetime()\" ";
        if (Stime == "Year") {
            zds += "checked=\"checked\"";
        }
        zds += "/>本年";

        zds += "<input type=\"radio\" name=\"Stime\" value=\"Zdy\" onclick=\"showtime()\" ";
        if (Stime == "Zdy") {
            zds += "checked=\"checked\"";
        }
        zds += "/>自定义<td></tr>";
        // The custom date inputs carry no value attribute, so dates typed earlier are blank again
        // after each submit.
        zds += "<tr><td><div id=\"seletime\">自定义时间选择：从<input type=\"text\" name=\"Zdytime1\" id= \"Zdytime1\"  onfocus=\"c.showMoreDay = false;c.show(this);\"/>到<input type=\"text\" name=\"Zdytime2\"  onfocus=\"c.showMoreDay = false;c.show(this);\"/></div></td></tr>";

        // Posting this button supplies the tj value that Page_Load checks before counting.
        zds += "<tr><td><input type=\"submit\" name=\"tj\"  value=\"统 计\" /></td></tr></table></form>";

        return zds;
    }
    #endregion
}
