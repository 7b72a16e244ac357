/*
 * Shows the logged-in reader's book reservations, newest first. Page_Load requires a positive
 * readerpower in the session, captures the reader id and an HTML-encoded label, and appends
 * YuyueBook's output to PgTxt. For each reservation, a second query over Schoolbook rows with
 * State 5 decides whether the row shows a shelf location and copy count or a notice that no copy
 * remains.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Users_yybook : System.Web.UI.Page
{
    private int userid;
    private int dwid;
    private int uPower;
    private string userinfo = "";

    protected string PgTxt = "";
    protected void Page_Load(object sender, EventArgs e)
    {
        uPower = Convert.ToInt32(Session["readerpower"]);
        if (uPower <= 0) //还没有登录
        {
            Response.Redirect("../Login.aspx");
            return;
        }
        dwid = Convert.ToInt32(Session["readerdwid"]);
        userid = Convert.ToInt32(Session["readerid"]);
        userinfo = HttpUtility.HtmlEncode(Session["readerdwname"] + "的" + Session["readername"]);
        this.PgTxt += this.YuyueBook();

    }
    

    /// <summary>
    /// 预约借书情况
    /// </summary>
    /// <returns></returns>
    private string YuyueBook()
    {
        // Returns the heading plus either the reservation table or a no-reservation message.
        string resultstring = "";


        DateTime testTime;
        DateTime todayTime = DateTime.Now;
        TimeSpan sDays;
        

        resultstring = resultstring + "<br><div id=\"yuyuetitle\"  align=\"left\" style=\"color:#0000CC; font-size:20px \">" + userinfo + "预约借书情况</div><br>";

        // Only the session reader's reservations are fetched.
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select thetime,bookinfo,barcode,bookname from bookwantview where readerid=" + userid+" order by theTime desc");
        if (ds.Tables[0].Rows.Count > 0)
        {
            resultstring = resultstring + @"<table width=""1000"" id=""maintable""><tr><td>时间</td><td>ISBN条形码</td><td>藏书号</td><td>书名</td><td>存放位置</td><td>发生天数</td><td>当前状况</td></tr>";
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                DataRow dr = ds.Tables[0].Rows[i];
                testTime = Convert.ToDateTime(dr["theTime"]);
                sDays = todayTime - testTime;
                // Days since the reservation. Convert.ToInt16 rounds halves to even, so 2.5 days
                // shows 2 and 3.5 shows 4.
                int impDay = Convert.ToInt16(sDays.TotalDays);
                String impThetime = Convert.ToString(dr["thetime"]).Trim();
                int impInfoID  = Convert.ToInt32(dr["bookinfo"]);
                String impBarcode  = Convert.ToString(dr["barcode"]).Trim();
                String impBookname = Convert.ToString(dr["bookname"]).Trim();


                //获取可用图书数量
                DataSet ds2 = PublicFun.DataBase.DoSqlCommandData("select tCode,dwname,room,gui,ceng from Schoolbook where infoid=" + impInfoID + " and State=5 order by tCode desc");
                // The copy with the highest tCode supplies the catalogue number and location; the
                // row count is reported as the copies still available.
                if (ds2.Tables[0].Rows.Count > 0)
                {
                    DataRow dr2 = ds2.Tables[0].Rows[0];
                    String impTcode = Convert.ToString(dr2["tCode"]);
                    // The location reads dwname > room > gui > ceng with fixed separators. dwname
                    // and gui pass through CheckInput, while room and ceng are only converted.
                    String clow = PublicFun.Options.CheckInput(dr2["dwname"]) + ">图书室" + Convert.ToString(dr2["room"] )+ ">"
                        + PublicFun.Options.CheckInput(dr2["gui"]) + "柜>" + Convert.ToString(dr2["ceng"]).Trim() + "层";

                    resultstring = resultstring + "<tr style=\"color:#006600\"><td>" + impThetime + "</td><td>" + impBarcode + "</td><td>" + impTcode + "</td><td style=\"color:#003399\"><strong>" + impBookname + "</strong></td><td>" + clow + "</td><td>" + impDay + "</td><td>还有" + ds2.Tables[0].Rows.Count + "本未借</td></tr>";
                }
                else
                {
                      // With no matching copy, the catalogue and location cells show -- and the
                      // status cell shows the notice in red.
                      resultstring = resultstring + "<tr style=\"color:#999999\" ><td>" + impThetime + "</td><td>" + impBarcode + "</td><td>--</td><td>" + impBookname + "</td><td>--</td><td>" + impDay + "</td><td style=\"color:#FF0000\">此书已借完！</td></tr>";
                }
                
            }
            resultstring = resultstring + "</table>";
        }
        else
        {
            // Shown in place of the table when the reader has no reservations.
            resultstring += "暂无预约信息！";
        }
        return resultstring;
    }
    
}
