/*
 * Builds a summary table of logged book actions for today, this month and this year, for sessions
 * whose s_userpower is exactly 9. The page always shows a one-button form. Only when that button,
 * zhtj, is posted back does zTcount run, issuing one CountUnit query over booklogview for each
 * counted cell.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Admin_ASchCountZh : System.Web.UI.Page
{
    private int uPower;
    protected string PgTxt = "";

    protected void Page_Load(object sender, EventArgs e)
    {
        uPower = Convert.ToInt32(Session["s_userpower"]);
        if (uPower != 9)
        {
            Response.Redirect("../Admin/Login.aspx");
        }
        PgTxt += "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='SchCountZh.aspx'>流通综合统计</a></div>\r\n";
        PgTxt += showzhtj();
        if (PublicFun.Options.CheckInput(Request["zhtj"]) != "")
        {
            PgTxt += zTcount();
        }
    }

    private string zTcount()
    {
        string txt = "";
        string tt = "", wh = "";
        txt = "";
        string[] tmtime = { "今日", "本月", "本年" };
        // One entry per column after the period column, in header order; 9 and 10 are not action
        // codes but mark the two columns left blank.
        int[] tmact = { 1, 2, 9, 0, 8, 4, 3, 10 };
        txt += "<hr>";
        wh = " userid<>0";
        txt += "<div weight=\"800\" align=\"center\">所有学校流通综合情况统计表</div>";
        txt += "<table width=\"1000\" id=\"maintable\"><tr>";
        txt += " <td rowspan=\"2\">项目<br>时间段</td>";
        txt += "  <td colspan=\"3\" align=\"center\">图书流通状态</td>";
        txt += " <td colspan=\"5\" align=\"center\">图书增减状态</td>";
        txt += "</tr><tr>";
        txt += "<td align=\"center\">借出</td>";
        txt += " <td align=\"center\">还回</td>";
        txt += "<td align=\"center\">流通率</td>";
        txt += " <td align=\"center\">新增</td>";
        txt += "<td align=\"center\">注销</td>";
        txt += " <td align=\"center\">挂失</td>";
        txt += " <td align=\"center\">恢复</td>";
        txt += "  <td align=\"center\">增减</td> </tr>";
        txt += "";
        // Three rows times six counted columns make eighteen CountUnit calls per request.
        for (int j = 0; j < 3; j++)
        {
            txt += "<tr><td align=\"center\">" + tmtime[j] + "</td>";
            switch (j)
            {
                case 0:
                    // Period starts come from DateTime.Now without zero padding and are exclusive,
                    // built the same way as in SchCount's Tcount.
                    tt = wh + " and theTime>'" + Convert.ToString(DateTime.Now.Year) + "-" + Convert.ToString(DateTime.Now.Month) + "-" + Convert.ToString(DateTime.Now.Day) + " 0:00:00'";
                    break;
                case 1: tt = wh + " and theTime>'" + Convert.ToString(DateTime.Now.Year) + "-" + Convert.ToString(DateTime.Now.Month) + "-1 0:00:00'";
                    break;
                case 2: tt = wh + " and theTime>'" + Convert.ToString(DateTime.Now.Year) + "-1-1 0:00:00'";
                    break;
            }
            for (int i = 0; i < 8; i++)
            {
                // Blank cells keep every row at eight data columns, so it lines up under the two
                // header groups of three and five.
                if (tmact[i] == 9 || tmact[i] == 10)
                {
                    txt += "<td align=\"center\"></td>";
                }
                else
                {
                    // Every cell shares the userid<>0 and period condition and adds its own action
                    // code.
                    txt += "<td align=\"center\"> " + PublicFun.DataBase.CountUnit("booklogview", tt + " and action=" + tmact[i], "userid") + "</td>";
                }
            }
            txt += "</tr>";
        }
        return txt;
    }

    //流通量统计
    private string showzhtj()
    {
        string txt = "";
        txt += "<form name=\"zhtjform\"  method=\"post\" >   ";
        txt += "  本功能将对流通量、出入等多个项目进行统计，将花费一定时间，请耐心等待！<br />";
        // Page_Load checks for the button name zhtj; the form has no action, so it posts back to
        // this page.
        txt += " <input type=\"submit\" name=\"zhtj\"  value=\"立即统计\"/>";
        txt += " </form>";
        return txt;
    }

}
