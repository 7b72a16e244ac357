/*
 * Builds an admin page that records and shows monthly library statistics. Page_Load turns away any
 * session whose power value is not 9, then adds a location bar and a form with two buttons to
 * PgTxt. When the "act" request value is "countmon", zTcount counts this month's circulation
 * actions and the current book states. It saves them as this month's MonCount row and renders two
 * FusionCharts charts and a table. When "act" is "showmore", showmore lists the latest saved
 * MonCount rows and charts their lent, returned and added counts side by side.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using PublicFun;
public partial class Admin_ASchCountMon : System.Web.UI.Page
{
    /// <summary>
    /// Mon starts at 1 but Page_Load sets it to the current month on every request before either
    /// report method reads it, so zTcount always works on the current month.
    /// </summary>
    private int uPower, Mon = 1;
    /// <summary>
    /// PgTxt collects the whole HTML output in order: location bar, form, then at most one report
    /// section. "act" holds a single value, so at most one of the two report branches runs.
    /// </summary>
    protected string PgTxt = "";
    protected void Page_Load(object sender, EventArgs e)
    {
        uPower = Convert.ToInt32(Session["s_userpower"]);
        // The one-argument Response.Redirect ends the response, so the rest of the page does not
        // run for users without power 9. A missing session value converts to 0, which is also
        // redirected.
        if (uPower != 9) { Response.Redirect("../Admin/Login.aspx"); }

        Mon = System.DateTime.Now.Month;
        PgTxt += "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='SchCountMon.aspx'>月统计报表</a></div>\r\n";
        PgTxt += showzhtj();
        if (Options.CheckInput(Request["act"]) == "countmon")//生成当前月份的月统计报表
        {
            PgTxt += zTcount();
        }
        if (Options.CheckInput(Request["act"]) == "showmore")//查看更多
        {
            PgTxt += showmore();
        }
    }
    /// <summary>
    /// Counts six circulation actions within the current month and five book-state totals into
    /// tjvalue. It then updates or inserts the month's MonCount row and returns the charts and
    /// table as HTML.
    /// </summary>
    private string zTcount()
    {
        string s;
        string sWhere = " userid<>0";
        int[] tjvalue = new int[11];
        DataSet ds;
        double ustotal;
        s = "";
        s += "<hr>";
        // December needs its own upper bound because Mon + 1 would give month 13. For example, Mon
        // = 3 gives theTime > 'Y-3-1 0:00:00' and < 'Y-4-1 0:00:00', while Mon = 12 ends at
        // 'Y-12-31 23:59:59' inclusive.
        if (Mon != 12)
        {
            sWhere += " and theTime>'" + Convert.ToString(DateTime.Now.Year) + "-" + Mon + "-1 0:00:00' and theTime<'" + Convert.ToString(DateTime.Now.Year) + "-" + Convert.ToString(Convert.ToInt16(Mon) + 1) + "-1 0:00:00'";
        }
        else
        {
            sWhere += " and theTime>'" + Convert.ToString(DateTime.Now.Year) + "-" + Mon + "-1 0:00:00' and theTime<='" + Convert.ToString(DateTime.Now.Year) + "-" + Mon + "-31 23:59:59'";
        }
        // Slots 0 to 5 follow the chart labels: action 1 is lent, 2 returned, 0 added, 8
        // cancelled, 4 reported lost and 3 restored.
        tjvalue[0] = Convert.ToInt32(DataBase.CountUnit("booklogview", sWhere + " and action=1", "userid"));
        tjvalue[1] = Convert.ToInt32(DataBase.CountUnit("booklogview", sWhere + " and action=2", "userid"));
        tjvalue[2] = Convert.ToInt32(DataBase.CountUnit("booklogview", sWhere + " and action=0", "userid"));
        tjvalue[3] = Convert.ToInt32(DataBase.CountUnit("booklogview", sWhere + " and action=8", "userid"));
        tjvalue[4] = Convert.ToInt32(DataBase.CountUnit("booklogview", sWhere + " and action=4", "userid"));
        tjvalue[5] = Convert.ToInt32(DataBase.CountUnit("booklogview", sWhere + " and action=3", "userid"));
        // The books counts drop the month filter, so slots 6 to 9 are current totals for states 5,
        // 1, 8 and 4 (stock, lent, cancelled, lost). Slot 10 counts every book.
        sWhere = " id<>0";
        tjvalue[6] = Convert.ToInt32(DataBase.CountUnit("books", sWhere + " and State=5", "id"));
        tjvalue[7] = Convert.ToInt32(DataBase.CountUnit("books", sWhere + " and State=1", "id"));
        tjvalue[8] = Convert.ToInt32(DataBase.CountUnit("books", sWhere + " and State=8", "id"));
        tjvalue[9] = Convert.ToInt32(DataBase.CountUnit("books", sWhere + " and State=4", "id"));
        tjvalue[10] = Convert.ToInt32(DataBase.CountUnit("books", sWhere, "id"));
        // CountMon is stored as "year-month" with no zero padding, for example "Y-3", and together
        // with dwid = 0 it picks out the month's row. Running the report again in the same month
        // overwrites that row instead of adding another.
        sWhere = "select  id from MonCount where dwid=0 and CountMon='" + DateTime.Now.Year + "-" + Mon + "'";
        ds = DataBase.DoSqlCommandData(sWhere);
        if (ds.Tables[0].Rows.Count > 0)
        {
            DataBase.DoSqlCommand("update MonCount set BookOut=" + tjvalue[0] + ",BookIn=" + tjvalue[1] + ", BookAdd = " + tjvalue[2] + ",BookZx=" + tjvalue[3] + ",BookGs=" + tjvalue[4] + ",BookHf=" + tjvalue[5] + ",SbookIn=" + tjvalue[6] + ",SbookOut=" + tjvalue[7] + ",SbookZx=" + tjvalue[8] + ",SbookGs=" + tjvalue[9] + ",SbookZc=" + tjvalue[10] + ",theTime='" + DateTime.Now + "' where dwid=0 and CountMon='" + DateTime.Now.Year + "-" + Mon + "'");
        }
        else
        {
            DataBase.DoSqlCommand("insert MonCount (dwid,CountMon,BookOut,BookIn,BookAdd,BookZx,BookGs,BookHf,SbookIn,SbookOut,SbookZx,SbookGs,SbookZc,theTime) values (0,'" + DateTime.Now.Year + "-" + Mon + "'," + tjvalue[0] + "," + tjvalue[1] + "," + tjvalue[2] + "," + tjvalue[3] + "," + tjvalue[4] + "," + tjvalue[5] + "," + tjvalue[6] + "," + tjvalue[7] + "," + tjvalue[8] + "," + tjvalue[9] + "," + tjvalue[10] + ",'" + DateTime.Now + "')");
        }
        s += "<div id=\"chart_lt\" style=\" position:absolute;left:30px;top:120px;\"></div>";
        // When all six circulation counts are zero, a text message replaces the bar chart inside
        // chart_lt.
        if (tjvalue[0] == 0 && tjvalue[1] == 0 && tjvalue[2] == 0 && tjvalue[3] == 0 && tjvalue[4] == 0 && tjvalue[5] == 0)
        {
            s += "<script type=\"text/javascript\">document.getElementById(\"chart_lt\").innerHTML=\"对不起,流通相关数据都为0,不能显示图表!\";</script>";
        }
        else
        {
            s += "<script type=\"text/javascript\">";
            s += "var chart = new FusionCharts(\"../Admin/FusionCharts/charts/FCF_Column3D.swf\", \"ChartId\", \"500\", \"300\");";
            s += "var strxml=\"<graph caption='图书流通与增减' xAxisName='项目' yAxisName='BookNum' baseFontSize='12' decimalPrecision='0' formatNumberScale='0'>\";";
            s += "strxml=strxml+\"<set name='本月借出' value='" + tjvalue[0] + "' color='AFD8F8' />\";";
            s += "strxml=strxml+\"<set name='本月还回' value='" + tjvalue[1] + "' color='F6BD0F' />\";";
            s += "strxml=strxml+\"<set name='本月新增' value='" + tjvalue[2] + "' color='8BBA00' />\";";
            s += "strxml=strxml+\"<set name='本月注销' value='" + tjvalue[3] + "' color='FF8E46' />\";";
            s += "strxml=strxml+\"<set name='本月挂失' value='" + tjvalue[4] + "' color='008E8E' />\";";
            s += "strxml=strxml+\"<set name='本月恢复' value='" + tjvalue[5] + "' color='D64646' />\";";
            s += "strxml=strxml+\"</graph>\";";
            s += "chart.setDataXML(strxml);";
            s += "chart.render(\"chart_lt\");";
            s += "</script>";
        }
        // The pie total leaves out slot 10 (all books) and sums only the four state counts.
        // Because ustotal is a double, each slice is a real percentage: with 60, 30, 6 and 4 books
        // the total is 100 and the slices are 60, 30, 6 and 4.
        ustotal = tjvalue[6] + tjvalue[7] + tjvalue[8] + tjvalue[9];
        s += "<div id=\"chartdiv\" style=\" position:absolute;left:630px;top:120px;\"> </div>";
        s += "<script type=\"text/javascript\">";
        s += "var chart = new FusionCharts(\"../Admin/FusionCharts/charts/FCF_Pie3D.swf\", \"ChartId\", \"300\", \"300\");";
        s += "var strxml=\"<graph showNames='1'  decimalPrecision='0' caption='图书现状分布' baseFontSize='12' > <set name='库存' value='" + (tjvalue[6] / ustotal) * 100 + "' /><set name='借出' value='" + (tjvalue[7] / ustotal) * 100 + "' /><set name='注销' value='" + (tjvalue[8] / ustotal) * 100 + "' /><set name='挂失' value='" + (tjvalue[9] / ustotal) * 100 + "' /></graph>\";";
        s += "chart.setDataXML(strxml);";
        s += "chart.render(\"chartdiv\");";
        s += "</script>";
        s += "<div id=\"month_table\" style=\" position:absolute;left:100px;top:420px;\">";
        // The heading joins the session's dwname value with the month number.
        s += Convert.ToString(Session["dwname"]) + Mon + "月统计报表";
        s += "<table width=\"600\" id=\"maintable\">";
        s += " <tr>";
        s += "<td colspan=\"6\" align=\"center\">图书流通与出入</td>";
        s += "<td colspan=\"5\" align=\"center\">图书状况</td>";
        s += "</tr>";
        s += "<tr>";
        s += "<td align=\"center\">本月借出</td>";
        s += "<td align=\"center\">本月还回</td>";
        s += "<td align=\"center\">本月新增</td>";
        // The headers put reported lost before cancelled, so the value row below outputs
        // tjvalue[4] before tjvalue[3] to keep each number under its header.
        s += "<td align=\"center\">本月挂失</td>";
        s += "<td align=\"center\">本月注销</td>";
        s += "<td align=\"center\">本月恢复</td>";
        s += "<td align=\"center\">库存</td>";
        s += "<td align=\"center\">借出</td>";
        s += "<td align=\"center\">注销</td>";
        s += "<td align=\"center\">挂失</td>";
        s += "<td align=\"center\">注册</td></tr>";
        s += " <tr><td align=\"center\">" + tjvalue[0] + "</td>";
        s += " <td align=\"center\">" + tjvalue[1] + "</td>";
        s += " <td align=\"center\">" + tjvalue[2] + "</td>";
        s += "<td align=\"center\">" + tjvalue[4] + "</td>";
        s += " <td align=\"center\">" + tjvalue[3] + "</td>";
        s += " <td align=\"center\">" + tjvalue[5] + "</td>";
        s += " <td align=\"center\">" + tjvalue[6] + "</td>";
        s += " <td align=\"center\">" + tjvalue[7] + "</td>";
        s += " <td align=\"center\">" + tjvalue[8] + "</td>";
        s += " <td align=\"center\">" + tjvalue[9] + "</td>";
        s += " <td align=\"center\">" + tjvalue[10] + "</td></tr>";

        s += "</table>";
        s += "</div>";
        return s;
    }
    /// <summary>
    /// Returns only the form with the two buttons. Each button calls a client-side function by
    /// name, countmon() or show1(), and the form posts to this page.
    /// </summary>
    private string showzhtj()//是否进行月统计
    {
        string s = "";
        s += "<form name=\"monform\" method=\"post\">";
        s += "  请在本月月底进行该工作，月报表只限于当月进行，不能跨月操作！<br />";
        s += " <input type=\"button\" name=\"zhtj\"  value=\"生成月报表\" onclick=\"countmon()\">";
        s += " <input type=\"button\" name=\"show\" value=\"查看更多月报表\" onclick=\"show1()\">";
        s += " </form>";
        return s;
    }
    /// <summary>
    /// Renders a table of up to 12 saved MonCount rows with dwid = 0, newest generation time first.
    /// Under it is a multi-series column chart of lent, returned and added counts for the same
    /// rows. With no rows, only the header rows are output.
    /// </summary>
    private string showmore()//更多报表
    {
        string s = "<hr><br>所有学校月统计报表";
        s += " <table width=\"1000\" id=\"maintable\">";
        s += "<tr>";
        s += "<td rowspan=\"2\" align=\"center\">项目<br>月份</td>";
        s += "<td rowspan=\"2\" align=\"center\">生成时间</td>";
        s += "<td colspan=\"6\" align=\"center\">图书流通与出入</td>";
        s += "<td colspan=\"5\" align=\"center\">图书状况</td>";
        s += "</tr>";
        s += "<tr>";
        s += "<td align=\"center\">本月借出</td>";
        s += "<td align=\"center\">本月还回</td>";
        s += "<td align=\"center\">本月新增</td>";
        s += "<td align=\"center\">本月挂失</td>";
        s += "<td align=\"center\">本月注销</td>";
        s += "<td align=\"center\">本月恢复</td>";
        s += "<td align=\"center\">库存</td>";
        s += "<td align=\"center\">借出</td>";
        s += "<td align=\"center\">注销</td>";
        s += "<td align=\"center\">挂失</td>";
        s += "<td align=\"center\">注册</td>";
        s += " </tr>";
        DataSet ds = DataBase.DoSqlCommandData("select top 12 * from MonCount where dwid=0 order by theTime desc");
        if (ds.Tables[0].Rows.Count > 0)
        {
            // jzvalue becomes the chart's y-axis maximum. It starts at 50 as a floor, rises to the
            // largest lent, returned or added value across all rows, and then gains 5. So peaks of
            // 30 give 55 and a peak of 120 gives 125.
            int sj = ds.Tables[0].Rows.Count; int jzvalue = 50;
            string[] monstr = new string[sj];
            int[] outstr = new int[sj]; int[] instr = new int[sj]; int[] addstr = new int[sj];
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                DataRow dr = ds.Tables[0].Rows[i];
                s += "<tr>";
                s += "<td align=\"center\">" + dr["CountMon"] + "</td>";
                s += "<td align=\"center\">" + dr["theTime"] + "</td>";
                s += "<td align=\"center\">" + dr["BookOut"] + "</td>";
                s += "<td align=\"center\">" + dr["BookIn"] + "</td>";
                s += "<td align=\"center\">" + dr["BookAdd"] + "</td>";
                s += "<td align=\"center\">" + dr["BookGs"] + "</td>";
                s += "<td align=\"center\">" + dr["BookZx"] + "</td>";
                s += "<td align=\"center\">" + dr["BookHf"] + "</td>";
                s += "<td align=\"center\">" + dr["SbookIn"] + "</td>";
                s += "<td align=\"center\">" + dr["SbookOut"] + "</td>";
                s += "<td align=\"center\">" + dr["SbookZx"] + "</td>";
                s += "<td align=\"center\">" + dr["SbookGs"] + "</td>";
                s += "<td align=\"center\">" + dr["SbookZc"] + "</td>";

                s += "</tr>";
                // The arrays are filled in row order, so the chart categories run newest first,
                // like the table. Convert.ToInt16 throws if a stored count is above 32767.
                monstr[i] = Convert.ToString(dr["CountMon"]);
                outstr[i] = Convert.ToInt16(dr["BookOut"]);
                instr[i] = Convert.ToInt16(dr["BookIn"]);
                addstr[i] = Convert.ToInt16(dr["BookAdd"]);

                if (outstr[i] > jzvalue)
                {
                    jzvalue = outstr[i];
                }
                if (instr[i] > jzvalue)
                {
                    jzvalue = instr[i];
                }
                if (addstr[i] > jzvalue)
                {
                    jzvalue = addstr[i];
                }

            }
            jzvalue += 5;
            s += "<div id=\"chartdiv1\"> </div>";
            s += "<script type=\"text/javascript\">";
            s += "var chart = new FusionCharts(\"../Admin/FusionCharts/charts/FCF_MSColumn3D.swf\", \"ChartId\", \"1000\", \"400\");";
            s += "var strxml=\"<graph xaxisname='月份' yaxisname='BookNum' baseFontSize='12'  hovercapbg='DEDEBE' hovercapborder='889E6D' rotateNames='0' yAxisMaxValue='" + jzvalue + "' numdivlines='9' divLineColor='CCCCCC' divLineAlpha='80' decimalPrecision='0' showAlternateHGridColor='1' AlternateHGridAlpha='30' AlternateHGridColor='CCCCCC' caption='月统计对比图' subcaption='借出、还回、新增对比' >\";";

            s += "strxml=strxml+\" <categories font='宋体' fontSize='13' fontColor='000000'>\";";
            // The query already returns at most 12 rows, so count ends up equal to the row count.
            // All three dataset loops use it, which gives each series exactly one value per
            // category.
            int count = 12;
            if (count > monstr.Length) { count = monstr.Length; }
            for (int k = 0; k < count; k++)
            {
                s += "strxml=strxml+\"<category name='" + monstr[k] + "' />\";";
            }
            s += "strxml=strxml+\"</categories>\";";
            s += "strxml=strxml+\"<dataset seriesname='借出' color='FDC12E'>\";";
            for (int k = 0; k < count; k++)
            {
                s += "strxml=strxml+\" <set value='" + outstr[k] + "' />\";";

            }
            s += "strxml=strxml+\" </dataset>\";";
            s += "strxml=strxml+\"<dataset seriesname='还回' color='56B9F9'>\";";
            for (int k = 0; k < count; k++)
            {
                s += "strxml=strxml+\" <set value='" + instr[k] + "' />\";";

            }
            s += "strxml=strxml+\" </dataset>\";";
            s += "strxml=strxml+\"<dataset seriesname='新增' color='C9198D'>\";";
            for (int k = 0; k < count; k++)
            {
                s += "strxml=strxml+\" <set value='" + addstr[k] + "' />\";";

            }
            s += "strxml=strxml+\" </dataset>\";";
            s += "strxml=strxml+\" </graph>\";";



            s += "chart.setDataXML(strxml);";
            s += "chart.render(\"chartdiv1\");";
            s += "</script>";
        }
        s += "</table>";
        return s;
    }
}
