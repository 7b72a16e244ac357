/*
 * Builds a one-day circulation report for the session's unit: a date form followed by a table that
 * counts that day's userbooks rows by action code. selectday must run before OneDayCount because
 * it replaces an unparsable date with today's date, which OneDayCount then converts without
 * checking.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;



public partial class Admin_SchCountOne : System.Web.UI.Page
{
    protected string PgTxt = "";
    private int uPower;
    private int dwid;
    private string datestr = "";
    protected void Page_Load(object sender, EventArgs e)
    {
        PgTxt += PublicFun.Options.Daostrsty("报表统计,本单位日报表");
        uPower = Convert.ToInt32(Session["userpower"]);
        if (uPower <= 0)
        {
            Response.Redirect("Login.aspx");
        }
        dwid = Convert.ToInt32(Session["dwid"]);
        datestr = PublicFun.Options.CheckInput(Request["date1"]);
        PgTxt += selectday();
        PgTxt += OneDayCount();
    }


    private string OneDayCount()
    {
        string reString = "";
        string sqlstr = "";
        int zsnumber = 0, zxnumber = 0, jcnumber = 0, ghnumber = 0;

        reString += Session["dwname"] + datestr + "图书报表   <br>";
        reString += "统计时间：" + DateTime.Now;
        reString += "<table id=\"maintable\"><tr><td>新增数</td><td>还回数</td><td>借出数</td><td>挂失或注销数</td></tr>";

        DateTime a = Convert.ToDateTime(datestr);
        DateTime b = a.AddDays(1);
        // Rows must fall strictly between midnight of the chosen day and the next day's midnight,
        // so a row logged at exactly the day's start is not counted; the upper bound uses
        // DateTime's default, culture-dependent string form.
        sqlstr = "select action from userbooks where logtime>'" + a.ToString("yyyy-MM-dd") + " 0:00:00' and logtime<'" + b + "' and dwid=" + dwid;

        DataSet selData = PublicFun.DataBase.DoSqlCommandData(sqlstr);
        if (selData.Tables[0].Rows.Count > 0)
        {
            foreach (DataRow dr in selData.Tables[0].Rows)
            {
                // Action 0 counts in the first column, 2 in the second, 1 in the third, and both 4
                // and 8 in the fourth; other codes are ignored. For actions 0, 1, 1, 4, 8 the row
                // reads 1, 0, 2, 2.
                switch (Convert.ToInt32(dr["action"]))
                {
                    case 0:
                        zsnumber++;
                        break;

                    case 2:
                        zxnumber++;
                        break;

                    case 1:
                        jcnumber++;
                        break;

                    case 8:
                        ghnumber++;
                        break;

                    case 4:
                        ghnumber++;
                        break;
                }
            }
        }
        reString += "<tr><td>" + zsnumber + "</td><td>" + zxnumber + "</td><td>" + jcnumber + "</td><td>" + ghnumber + "</td></tr></table>";
        return reString;
    }

    private string selectday()
    {
        string reString = "";
        if (!DateTime.TryParse(datestr, out DateTime d))
        {
            datestr = DateTime.Today.ToString("yyyy-MM-dd");
        }
        reString += "<form name=\"form1\"  method=\"post\">";
        reString += "<table border=\"0\" width=\"400\" height=\"150\">";
        reString += "<tr><td  style=\"text-align: right\">选择日期：</td>";
        // The field is named date1 so the posted form feeds Request["date1"] on the next load;
        // HS_setDate is a client script run on focus.
        reString += "<td  style=\"text-align: left\"><input type=\"text\" name=\"date1\" style=\"width:70px\" onfocus=\"HS_setDate(this)\" value=\"" + datestr + "\" >　单击改变日期</td>";
        reString += "<td><input type=\"submit\" name=\"ok\" value=\"生成报表\" /></td>";
        reString += "</tr></table> </form>";
        return reString;
    }
}
