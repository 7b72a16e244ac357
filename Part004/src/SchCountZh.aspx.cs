/*
 * Builds an overview table of book-log counts for today, this month and this year, scoped to the
 * session's reading room or to the whole unit. showzhtj renders the scope choice. When the zhtj
 * button is posted, zTcount emits one row per period with one CountUnit query on booklogview per
 * action column. With three periods and six counted actions, one request runs eighteen queries,
 * which is what the form's wait notice refers to.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Admin_SchCountZh : System.Web.UI.Page
{
    protected string PgTxt = "";
    int uPower;
    int dwid;
    int room = 1;
    string fw = "";
    protected void Page_Load(object sender, EventArgs e)
    {
        uPower = Convert.ToInt32(Session["userpower"]);
        if (uPower <= 0)
        {
            Response.Redirect("Login.aspx");
        }

        // A missing session room converts to 0 and is raised to 1 below.
        room = Convert.ToInt16(Session["room"]);
        
        if (room < 1)
        {
            room = 1;
        }
        dwid = Convert.ToInt32(Session["dwid"]);
        fw = PublicFun.Options.CheckInput(Request["fw"]);

        PgTxt += "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='SchCountZh.aspx'>图书综合统计</a></div>\r\n";
        PgTxt += showzhtj();
        // Counting only happens after the zhtj submit button is posted.
        if (PublicFun.Options.CheckInput(Request["zhtj"]) != "")
        {
            PgTxt += zTcount();
        }
    }
    #region 总体统计
    //总体统计
    private string zTcount()
    {

        string strTxt;
        string sql = "";
        string zds = "";
        strTxt = "";
        // These are the row labels for the three periods. Index j also selects the time clause in
        // the switch below.
        string[] strtj = { "今日", "本月", "本年" };
        // The column order follows the header cells: lent 1, returned 2, rate 9, new 0, cancelled
        // 8, lost 4, restored 3, change 10. The values 9 and 10 are never queried and only mark
        // the two columns left blank.
        int[] actiontj = { 1,2,9, 0,8,4,3 ,10 };
        strTxt += "<hr>";

        sql = " dwid=" + dwid;
        // Any fw other than room counts the whole unit, and only the room title is centred in a
        // div.
        if (fw == "room")
        {
            sql += " and room=" + room;
            strTxt += "<div weight=\"800\" align=\"center\">本图书室图书综合情况统计表</div>";
        }
        else
        {
            strTxt += "本单位图书综合情况统计表";
        }
            strTxt += "<table width=\"1000\" id=\"maintable\"><tr>";
            strTxt += " <td rowspan=\"2\">项目<br>时间段</td>";
            strTxt += "  <td colspan=\"3\" align=\"center\">图书流通状态</td>";
            strTxt += " <td colspan=\"5\" align=\"center\">图书增减状态</td>";
            strTxt += "</tr><tr>";
            strTxt += "<td align=\"center\">借出</td>";
            strTxt += " <td align=\"center\">还回</td>";
            strTxt += "<td align=\"center\">流通率</td>";
            strTxt += " <td align=\"center\">新增</td>";
            strTxt += "<td align=\"center\">注销</td>";
            strTxt += " <td align=\"center\">挂失</td>";
            strTxt += " <td align=\"center\">恢复</td>";
            strTxt += "  <td align=\"center\">增减</td> </tr>";
            strTxt += "";
            for (int j = 0; j < 3; j++)
            {
                strTxt += "<tr><td align=\"center\">" + strtj[j] + "</td>";
                // Each period rebuilds zds from the same base condition, so clauses do not pile up
                // across rows. Month and day are not zero-padded in the literal.
                switch (j)
                {
                    case 0:
                        zds = sql + " and theTime>'" + System.DateTime.Now.Year + "-" + System.DateTime.Now.Month + "-" + System.DateTime.Now.Day + " 0:00:00'";
                        break;
                    case 1:
                        zds = sql + " and theTime>'" + System.DateTime.Now.Year + "-" + System.DateTime.Now.Month + "-1 0:00:00'";
                        break;
                    case 2:
                        zds = sql + " and theTime>'" + System.DateTime.Now.Year + "-1-1 0:00:00'";
                        break;
                }
                for (int mm = 0; mm < 8; mm++)
                {
                    // The rate and change columns get empty cells instead of a count.
                    if (actiontj[mm] == 9 || actiontj[mm] == 10)
                    {
                        strTxt += "<td align=\"center\"></td>";
                    }
                    else
                    {
                        strTxt += "<td align=\"center\"> " + PublicFun.DataBase.CountUnit("booklogview", zds + " and action=" + actiontj[mm], "userid") + "</td>";
                    }
                }
                strTxt += "</tr>";
            }
       
        return strTxt;
    }
    private string showzhtj()
    {
        string zds = "";
        zds += "<form name=\"zhtjform\"  method=\"post\" >   ";
        zds += "  本功能将对流通量、出入等多个项目进行统计，将花费一定时间，请耐心等待！<br />";
        zds += "统计范围：";
        zds += "<input type=\"radio\" name=\"fw\" value=\"room\"";
        // The room option is preselected when fw is empty, as on the first visit.
        if (fw == "room" || fw == "") { 
            zds += " checked=\"checked\" ";
        }
        zds += " />本图书室";
        zds += "<input type=\"radio\" name=\"fw\" value=\"dw\"";
        if (fw == "dw") {
            zds += " checked=\"checked\" ";
        }
        zds += "/> 本单位 </td></tr>";

        
        zds += " <input type=\"submit\" name=\"zhtj\"  value=\"立即统计\"/>";
        zds += " </form>";

        return zds;
    }
    #endregion
}
