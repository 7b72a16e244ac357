/*
 * Shows the signed-in reader's ten borrow and return records, chosen after sorting by State and
 * then by newest time, from Schoolbook. Each row shows the book's location and the days since the
 * event, and rows older than maxday get another colour and an overdue note. Page_Load requires a
 * positive readerpower in the session and takes the reader id and heading text from the session.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Drawing.Imaging;

using System.Data.OleDb;
using System.Data.SqlClient;
using PublicFun;

public partial class Users_mybook : System.Web.UI.Page
{
    protected string PgTxt = "";
    protected string readcode = "";
    private int userid;
    private int dwid;
    private int uPower;
    private int userxz;
    private string tCode = "";
    private int maxbook = 5;
    /// <summary>
    /// Day limit: rows whose rounded age exceeds it are coloured and flagged.
    /// </summary>
    private int maxday = 30;
    private string userinfo = "";
    protected void Page_Load(object sender, EventArgs e)
    {
        uPower = Convert.ToInt32(Session["readerpower"]);
        if (uPower <= 0)
        {
            Response.Redirect("../Login.aspx");
            return;
        }
        dwid = Convert.ToInt32(Session["readerdwid"]);
        userid = Convert.ToInt32(Session["readerid"]);
        userinfo = HttpUtility.HtmlEncode(Session["readerdwname"] + "的" + Session["readername"]);

        PgTxt += ShowNowBook();
    }
    private string sb = "";
    private string ShowNowBook()
    {
        string TxtInfo = "";
        string option = "";
        DateTime dt;
        DateTime now = DateTime.Now;
        TimeSpan ts;
        ts = new TimeSpan();
        string btxy = "";

        TxtInfo += "<hr><br><div id=\"jietitle\" align=\"left\" style=\"color:#0000CC; font-size:20px \">" + userinfo + "借还书情况</div><br>";

        // Ordering happens before top 10, so records are grouped by State, and time orders them
        // only within each State.
        DataSet ds = DataBase.DoSqlCommandData("select top 10 theTime,barcode,tCode,bookname,dwname,room,gui,ceng,JieShuCard,State from Schoolbook where  Reader=" + userid + " order by State ,theTime desc");
        if (ds.Tables[0].Rows.Count > 0)
        {
            TxtInfo += "<table width=\"1000\" id=\"maintable\">";
            TxtInfo += "<tr><td>时间</td><td>ISBN条形码</td><td>藏书号</td><td>书名</td><td>存放位置</td><td>发生天数</td><td>操作</td></tr>";
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                DataRow dr = ds.Tables[0].Rows[i];
                // The location is the unit name passed through CheckInput, then the room.
                btxy = PublicFun.Options.CheckInput(dr["dwname"]) + ">图书室" + Convert.ToString(dr["room"]);
                dt = Convert.ToDateTime(dr["theTime"]);
                ts = now - dt;
                // Convert.ToInt16 rounds the fractional days to the nearest whole number, so 30.6
                // days becomes 31 and counts as over a 30-day limit.
                int day = Convert.ToInt16(ts.TotalDays);
                int state = Convert.ToInt16(dr["State"]);
                // Only the Return action type shows as a return; every other state shows as a
                // borrow.
                if (state == (int)Options.BookActionType.Return)
                {
                    option = "还书";
                }
                else
                {
                    option = "借书";
                }
                TxtInfo += "<tr";
                // This check ignores State, so any row older than maxday is coloured, whatever its
                // action.
                if (day > maxday)
                {
                    TxtInfo += " style=\"color:#0C0066\"";
                }
                if (sb.Trim() == Convert.ToString(dr["tCode"]).Trim())
                {
                    TxtInfo += " style=\"color:#FF0000\"";
                    option = "当前" + option;
                }
                TxtInfo += "><td>" + dr["theTime"] + "</td>";
                TxtInfo += "<td>" + dr["barcode"] + "</td>";
                TxtInfo += "<td>" + dr["tCode"] + "</td>";
                TxtInfo += "<td>" + dr["bookname"] + "</td>";
                TxtInfo += "<td>" + (btxy) + "</td>";
                TxtInfo += "<td>" + day + "</td>";
                TxtInfo += "<td>" + option;
                // The overdue note follows the same age-only rule as the row colour above.
                if (day > maxday)
                {
                    TxtInfo += "时间超期！";
                }
                TxtInfo += "</td></tr>";
            }
            TxtInfo += "</table><hr><br>";
            TxtInfo += "<script>";
            TxtInfo += "document.form1.schcode.focus();";
            TxtInfo += "</script>";
           
        }
        else
        {
            TxtInfo += "暂无借还信息！";
        }
        return TxtInfo;
    }
}
