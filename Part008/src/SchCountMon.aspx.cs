/*
 * Builds the monthly statistics page for the session's unit (dwid), always showing the button form
 * first. Depending on the act request value, it then computes and stores the current month's
 * figures or lists the stored monthly reports. zTcount counts this month's logged actions and the
 * current book states, writes them into the MonCount row keyed by dwid and year-month, and emits
 * two chart scripts and a summary table. showmore reads up to twelve stored MonCount rows, newest
 * first, and emits a history table and a multi-series column chart. The month always comes from
 * the server clock, not from the request.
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


public partial class Admin_SchCountMon : System.Web.UI.Page
{
    private int uPower,room=1;
    protected string PgTxt = "";
    /// <summary>
    /// Mon is overwritten in Page_Load with DateTime.Now.Month, so every generated report covers
    /// the current calendar month of the server.
    /// </summary>
    private int Mon = 1,dwid;
    protected void Page_Load(object sender, EventArgs e)
    {
        
        //确定权限
        uPower = Convert.ToInt32(Session["userpower"]);
        //没有权限转到登录界面
        if (uPower <= 0)
        {
            // A session without a positive power level is redirected, and the single-argument
            // Redirect ends the response before any counting runs.
            Response.Redirect("Login.aspx");
        }
        //读取管辖图书室的信息
        room = Convert.ToInt16(Session["room"]);
        if (room < 1) 
        {
            room = 1;  
        }
        dwid = Convert.ToInt32(Session["dwid"]);
        Mon =  DateTime.Now.Month;
        PgTxt += "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='SchCountMon.aspx'>月统计报表</a></div>\r\n";

        PgTxt += showzhtj();
        // The two act values are checked independently, and the button form from showzhtj is
        // always appended first, so any result appears below the buttons.
        if (Options.CheckInput(Request["act"]) == "countmon")
        {
            PgTxt += zTcount();
        }
        if (Options.CheckInput(Request["act"]) == "showmore")
        {
            PgTxt += showmore();
        }
    }
   
    
    /// <summary>
    /// 统计
    /// </summary>
    /// <returns></returns>
    private string zTcount()
    {
        // zTcount fills eleven counters: indices 0 to 5 are this month's logged actions and 6 to
        // 10 are current book states. It stores them in MonCount, then renders a column chart, a
        // pie chart and a table from them.
        string strwhere="";
        string txt="";
        int[] data=new int[11];
        // value is not a copy; it refers to the same array as data, so every count written through
        // data below is what is read back through value.
        int[] value=data;
        DataSet ds;
        double tb;
        /**********更新日志数据*********/ 
        txt = "";
        txt += "<hr>";

        // For months 1 to 11 the range runs up to the first of the next month. For example, Mon 3
        // gives theTime after '<year>-3-1 0:00:00' and before '<year>-4-1 0:00:00'. December
        // cannot use month 13, so it ends at '-12-31 23:59:59' inclusive instead.
        if (Mon != 12)
        {
            strwhere = " dwid=" + dwid + " and theTime>'" + Convert.ToString(DateTime.Now.Year) + "-" + Mon + "-1 0:00:00' and theTime<'" +
                Convert.ToString(DateTime.Now.Year) + "-" + Convert.ToString(Convert.ToInt16(Mon) + 1) + "-1 0:00:00'";
        }
        else
        {
            strwhere = " dwid=" + dwid + " and theTime>'" + Convert.ToString(DateTime.Now.Year) + "-" + Mon + "-1 0:00:00' and theTime<='" +
                Convert.ToString(DateTime.Now.Year) + "-" + Mon + "-31 23:59:59'";
        }



        // Each log counter passes the view name, the month condition plus one action code, and the
        // column userid to CountUnit, then converts the result to int; the trailing comments name
        // what each code counts.
        data[0] = Convert.ToInt32(DataBase.CountUnit("booklogview", strwhere + " and action=1", "userid"));//借出
        data[1] = Convert.ToInt32(DataBase.CountUnit("booklogview", strwhere + " and action=2", "userid"));//还回
        data[2] = Convert.ToInt32(DataBase.CountUnit("booklogview", strwhere + " and action=0", "userid"));//新增
        data[3] = Convert.ToInt32(DataBase.CountUnit("booklogview", strwhere + " and action=8", "userid"));//注销
        data[4] = Convert.ToInt32(DataBase.CountUnit("booklogview", strwhere + " and action=4", "userid"));//挂失
        data[5] = Convert.ToInt32(DataBase.CountUnit("booklogview", strwhere + " and action=3", "userid"));//恢复
        /*************************/

        /*************更新状态数据***********/
        strwhere = " dwid=" + dwid;
        // These state counters use only the dwid condition, without the month range, so they
        // describe the collection at the moment the report is generated rather than during the
        // month; index 10 has no State filter and so takes in every book of the unit.
        data[6] = Convert.ToInt32(DataBase.CountUnit("books", strwhere + " and State=5", "id"));//库存
        data[7] = Convert.ToInt32(DataBase.CountUnit("books", strwhere +" and State=1", "id"));//借出
        data[8] = Convert.ToInt32(DataBase.CountUnit("books", strwhere + " and State=8", "id"));//注销
        data[9] = Convert.ToInt32(DataBase.CountUnit("books", strwhere + " and State=4", "id"));//挂失
        data[10] = Convert.ToInt32(DataBase.CountUnit("books", strwhere, "id"));//总藏

        /************************************/

        strwhere = "select  id from MonCount where dwid="+dwid+" and CountMon='" + DateTime.Now.Year + "-" + Mon + "'";
        // This lookup decides between update and insert, so generating again within the same month
        // overwrites that month's MonCount row instead of adding a second one. CountMon is the
        // year and an unpadded month, for example '<year>-3'.
        ds = DataBase.DoSqlCommandData(strwhere);
        //写入数据
        if (ds.Tables[0].Rows.Count > 0)
        {
            // theTime is reset to the current time on every regeneration; showmore later sorts the
            // stored reports by it.
            DataBase.DoSqlCommand("update MonCount set BookOut=" + value[0] + ",BookIn=" + value[1] + ", BookAdd = " + value[2] + ",BookZx=" + value[3] +
                ",BookGs=" + value[4] + ",BookHf=" + value[5] + ",SbookIn=" + value[6] + ",SbookOut=" + value[7] + ",SbookZx=" + value[8] + ",SbookGs=" + value[9] +
                ",SbookZc=" + value[10] + ",theTime='" + DateTime.Now + "' where dwid=" + dwid + " and CountMon='" + DateTime.Now.Year + "-" + Mon + "'");
        }
        else
        {
            DataBase.DoSqlCommand("insert MonCount (dwid,CountMon,BookOut,BookIn,BookAdd,BookZx,BookGs,BookHf,SbookIn,SbookOut,SbookZx,SbookGs,SbookZc,theTime) values (" + dwid + ",'" + DateTime.Now.Year + "-" + Mon + "'," + value[0] + "," + value[1] +
               "," + value[2] + "," + value[3] + "," + value[4] +
              "," + value[5] + "," + value[6] + "," + value[7] + "," + value[8] +
              "," + value[9] + "," + value[10] + ",'" + DateTime.Now + "')");
        }
        /*********输出数据*********/
        txt += "<div id=\"chart_lt\" style=\" position:absolute;left:30px;top:120px;\"></div>";
        // The column chart uses only the six monthly log counters; when all six are zero, a text
        // message is placed in the chart div instead of a chart.
        if (value[0] == 0 && value[1] == 0 && value[2] == 0 && value[3] == 0 && value[4] == 0 && value[5] == 0)
        {
            txt += "<script type=\"text/javascript\">" + "document.getElementById(\"chart_lt\").innerHTML=\"对不起,流通相关数据都为0,不能显示图表!\";</script>";
        }
        else
        {
            txt += "<script type=\"text/javascript\">";
            // The graph XML is assembled as a client-side JavaScript string, passed to
            // FusionCharts with setDataXML and rendered into the chart_lt div output just above.
            txt += "var chart = new FusionCharts(\"../Admin/FusionCharts/charts/FCF_Column3D.swf\", \"ChartId\", \"500\", \"300\");";
            txt += "var strxml=\"<graph caption='图书流通与增减' xAxisName='项目' yAxisName='BookNum' baseFontSize='12' decimalPrecision='0' formatNumberScale='0'>\";";
            txt += "strxml=strxml+\"<set name='本月借出' value='" + value[0] + "' color='AFD8F8' />\";";
           txt += "strxml=strxml+\"<set name='本月还回' value='" + value[1] + "' color='F6BD0F' />\";";
           txt += "strxml=strxml+\"<set name='本月新增' value='" + value[2] + "' color='8BBA00' />\";";
           txt += "strxml=strxml+\"<set name='本月注销' value='" + value[3] + "' color='FF8E46' />\";";
           txt += "strxml=strxml+\"<set name='本月挂失' value='" + value[4] + "' color='008E8E' />\";";
           txt += "strxml=strxml+\"<set name='本月恢复' value='" + value[5] + "' color='D64646' />\";";
            txt += "strxml=strxml+\"</graph>\";";
            txt += "chart.setDataXML(strxml);";
            txt += "chart.render(\"chart_lt\");";
            txt += "</script>";
        }

        // tb is a double, so the pie slices below use floating division. For example, stock 30,
        // lent 10 and none written off or lost give tb 40 and slices 75 and 25. Index 10 is not
        // part of this sum.
        tb =value[6] + value[7] + value[8] + value[9];
        //净藏，流通余缺率
        txt += "<div id=\"chartdiv\" style=\" position:absolute;left:630px;top:120px;\"> </div>";
        txt += "<script type=\"text/javascript\">";
        txt += "var chart = new FusionCharts(\"../Admin/FusionCharts/charts/FCF_Pie3D.swf\", \"ChartId\", \"300\", \"300\");";
        txt += "var strxml=\"<graph showNames='1'  decimalPrecision='0' caption='图书现状分布' baseFontSize='12' > "
            + "<set name='库存' value='" + (value[6] / tb)*100 + "' />"
            + "<set name='借出' value='" + (value[7] / tb)*100 + "' />"
            + "<set name='注销' value='" + (value[8] / tb) * 100 + "' />"
            + "<set name='挂失' value='" + (value[9] / tb)*100 + "' />"
            + "</graph>\";";

        txt += "chart.setDataXML(strxml);";
        txt += "chart.render(\"chartdiv\");";
        txt += "</script>";

        /*********************/
        //以表格表示结果
        txt += "<div id=\"month_table\" style=\" position:absolute;left:100px;top:420px;\">";
        // The caption joins the session's unit name with the month number used for all the counts
        // above.
        txt += Session["dwname"] + "" + Mon + "月统计报表";
        txt += "<table width=\"600\" id=\"maintable\">";
        txt += " <tr>";
        txt += "<td colspan=\"6\" align=\"center\">图书流通与出入</td>";
        txt += "<td colspan=\"5\" align=\"center\">图书状况</td>";
        txt += "</tr>";
        txt += "<tr>";
        txt += "<td align=\"center\">本月借出</td>";
        txt += "<td align=\"center\">本月还回</td>";
        txt += "<td align=\"center\">本月新增</td>";
        txt += "<td align=\"center\">本月挂失</td>";
        txt += "<td align=\"center\">本月注销</td>";
        txt += "<td align=\"center\">本月恢复</td>";
        txt += "<td align=\"center\">库存</td>";
        txt += "<td align=\"center\">借出</td>";
        txt += "<td align=\"center\">注销</td>";
        txt += "<td align=\"center\">挂失</td>";
        txt += "<td align=\"center\">注册</td></tr>";
        txt += " <tr><td align=\"center\">" + value[0] + "</td>";
        txt += " <td align=\"center\">" + value[1] + "</td>";
        txt += " <td align=\"center\">" + value[2] + "</td>";
        // The table header lists 挂失 before 注销, so index 4 (action 4) is printed before index 3
        // (action 8) to keep values under their headings.
        txt += "<td align=\"center\">" + value[4] + "</td>";
        txt += " <td align=\"center\">" + value[3] + "</td>";
        txt += " <td align=\"center\">" + value[5] + "</td>";

        txt += " <td align=\"center\">" + value[6] + "</td>";
        txt += " <td align=\"center\">" + value[7] + "</td>";
        txt += " <td align=\"center\">" + value[8] + "</td>";
        txt += " <td align=\"center\">" + value[9] + "</td>";
        txt += " <td align=\"center\">" + value[10] + "</td></tr>";

        txt += "</table>";
        txt += "</div>";
        return txt;
    }
    /// <summary>
    /// 显示月统计按钮
    /// </summary>
    /// <returns></returns>
    private string showzhtj()
    {
        string txt = "";

        // Both inputs are plain buttons, not submit buttons; they only call the client-side
        // functions countmon() and show1().
        txt += "<form name=\"monform\" method=\"post\">";
        txt += "  请在本月月底进行该工作，月报表只限于当月进行，不能跨月操作！<br />";
        txt += " <input type=\"button\" name=\"zhtj\"  value=\"生成月报表\" onclick=\"countmon()\">";
        txt += " <input type=\"button\" name=\"show\" value=\"查看更多月报表\" onclick=\"show1()\">";
        txt += " </form>";

        return txt;
    }
    /// <summary>
    /// Lists the unit's most recently stored monthly reports in a table. When at least one row
    /// exists, it also adds a column chart comparing lent, returned and added counts per month. The
    /// header uses two rows: the month and generation-time cells span both rows, and the two
    /// grouped headings span six and five columns.
    /// </summary>
    private string showmore()
    {
        string strhtml = "<hr><br>" + Session["dwname"] + "月统计报表";
        strhtml += " <table width=\"1000\" id=\"maintable\">";
        strhtml += "<tr>";
        strhtml += "<td rowspan=\"2\" align=\"center\">项目<br>月份</td>";
        strhtml += "<td rowspan=\"2\" align=\"center\">生成时间</td>";
        strhtml += "<td colspan=\"6\" align=\"center\">图书流通与出入</td>";
        strhtml += "<td colspan=\"5\" align=\"center\">图书状况</td>";
        strhtml += "</tr>";
        strhtml += "<tr>";
        strhtml += "<td align=\"center\">本月借出</td>";
        strhtml += "<td align=\"center\">本月还回</td>";
        strhtml += "<td align=\"center\">本月新增</td>";
        strhtml += "<td align=\"center\">本月挂失</td>";
        strhtml += "<td align=\"center\">本月注销</td>";
        strhtml += "<td align=\"center\">本月恢复</td>";
        strhtml += "<td align=\"center\">库存</td>";
        strhtml += "<td align=\"center\">借出</td>";
        strhtml += "<td align=\"center\">注销</td>";
        strhtml += "<td align=\"center\">挂失</td>";
        strhtml += "<td align=\"center\">注册</td>";
        strhtml += " </tr>";
        // top 12 with theTime descending selects the twelve most recently generated reports, so
        // the table rows and the chart categories both run newest first.
        DataSet ds = DataBase.DoSqlCommandData("select top 12 * from MonCount where dwid="+dwid+"order by theTime desc");//选取表数据
        if (ds.Tables[0].Rows.Count > 0)
        {
            int rowsnum = ds.Tables[0].Rows.Count;//需要统计的行数
            // Maxtimes becomes the chart's y-axis maximum. It starts at 50, is raised to the
            // largest lent, returned or added count seen, and then gets 5 added. For example, a
            // peak of 80 gives 85, and a peak below 50 still gives 55.
            int Maxtimes=50;			////////////////下面是生成柱状的数据/////////////////////////	
            string[] strmon =new string[rowsnum];//月份
            int[] strjc=new int[rowsnum];//借出量
            int[] strhc=new int[rowsnum];//还回量
            int[] strxz=new int[rowsnum];//新增量
            
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                DataRow dr=ds.Tables[0].Rows[i];
                    /******************/
                strhtml += "<tr>";
                strhtml += "<td align=\"center\">" + dr["CountMon"] + "</td>";//月份
                strhtml += "<td align=\"center\">" + dr["theTime"] + "</td>";

                strhtml += "<td align=\"center\">" + dr["BookOut"] + "</td>";
                strhtml += "<td align=\"center\">" + dr["BookIn"] + "</td>";
                strhtml += "<td align=\"center\">" + dr["BookAdd"] + "</td>";
                // BookGs is printed before BookZx to follow the header order 挂失 then 注销, the same
                // order used in zTcount's table.
                strhtml += "<td align=\"center\">" + dr["BookGs"] + "</td>";
                strhtml += "<td align=\"center\">" + dr["BookZx"] + "</td>";
                strhtml += "<td align=\"center\">" + dr["BookHf"] + "</td>";


                strhtml += "<td align=\"center\">" + dr["SbookIn"] + "</td>";
                strhtml += "<td align=\"center\">" + dr["SbookOut"] + "</td>";
                strhtml += "<td align=\"center\">" + dr["SbookZx"] + "</td>";
                strhtml += "<td align=\"center\">" + dr["SbookGs"] + "</td>";
                strhtml += "<td align=\"center\">" + dr["SbookZc"] + "</td>";
                strhtml += "</tr>";
                strmon[i] = Convert.ToString( dr["CountMon"]);
                // Convert.ToInt16 throws OverflowException for a stored count above 32767; smaller
                // values fit the int arrays unchanged.
                strjc[i] = Convert.ToInt16(dr["BookOut"]);
                strhc[i] =Convert.ToInt16(dr["BookIn"]);
                strxz[i] =Convert.ToInt16(dr["BookAdd"]);

                if (strjc[i] > Maxtimes) 
                { 
                    Maxtimes = strjc[i]; 
                }
                if (strhc[i] > Maxtimes)
                {
                    Maxtimes = strhc[i];
                }
                if (strxz[i] > Maxtimes) 
                { 
                    Maxtimes = strxz[i]; 
                }
            }
            /***********************/
             Maxtimes = Maxtimes + 5;		//封顶值
            /*******显示图表*********/
            strhtml += "<div id=\"chartdiv1\"> </div>";
            strhtml += "<script type=\"text/javascript\">";
            strhtml += "var chart = new FusionCharts(\"../Admin/FusionCharts/charts/FCF_MSColumn3D.swf\", \"ChartId\", \"1000\", \"400\");";
            strhtml += "var strxml=\"<graph xaxisname='月份' yaxisname='BookNum' baseFontSize='12'  hovercapbg='DEDEBE' hovercapborder='889E6D' rotateNames='0' yAxisMaxValue='" + Maxtimes + "' numdivlines='9' divLineColor='CCCCCC' divLineAlpha='80' decimalPrecision='0' showAlternateHGridColor='1' AlternateHGridAlpha='30' AlternateHGridColor='CCCCCC' caption='月统计对比图' subcaption='借出、还回、新增对比' >\";";
            strhtml += "strxml=strxml+\" <categories font='宋体' fontSize='13' fontColor='000000'>\";";
            //排列方式
            int showmonnum = 12;//每次显示12个月，即一年内

            // The query returns at most 12 rows, so showmonnum ends up equal to the row count; the
            // cap only changes something when fewer than twelve reports exist.
            if (showmonnum > strmon.Length)
            {
                showmonnum = strmon.Length;
            }

            for (int i = 0; i < showmonnum; i++)
           {
                // Categories and all three datasets loop over the same indexes in the same order,
                // so the i-th value of each series lines up with the i-th month name.
                strhtml = strhtml + "strxml=strxml+\"<category name='" + strmon[i] + "' />\";";
            }
            strhtml += "strxml=strxml+\"</categories>\";";

            strhtml += "strxml=strxml+\"<dataset seriesname='借出' color='FDC12E'>\";";
            for (int i = 0; i < showmonnum; i++)
            {
               strhtml +=   "strxml=strxml+\" <set value='" +strjc[i] + "' />\";";
            }
            strhtml += "strxml=strxml+\" </dataset>\";";

            strhtml += "strxml=strxml+\"<dataset seriesname='还回' color='56B9F9'>\";";
            for (int i = 0; i < showmonnum; i++)
            {
                strhtml += "strxml=strxml+\" <set value='" + strhc[i]  + "' />\";";
            }
            strhtml += "strxml=strxml+\" </dataset>\";";

            strhtml += "strxml=strxml+\"<dataset seriesname='新增' color='C9198D'>\";";
            for (int i = 0; i < showmonnum; i++)
            {
                strhtml += "strxml=strxml+\" <set value='" + strxz[i] + "' />\";";
            }
            strhtml += "strxml=strxml+\" </dataset>\";";
            strhtml += "strxml=strxml+\" </graph>\";"; ;
            strhtml += "chart.setDataXML(strxml);";
            strhtml += "chart.render(\"chartdiv1\");";
            strhtml += "</script>";
        }
        strhtml += "</table>";
        return strhtml;
    }
    
}
