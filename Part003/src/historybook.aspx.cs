/*
 * Shows the signed-in reader's whole book history from bookLogview, newest first, in one unpaged
 * table, or a notice when there is none. Page_Load requires a positive readerpower in the session
 * and takes the reader id and heading text from the session, not from the request.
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

public partial class Users_historybook : System.Web.UI.Page
{
    protected string PgTxt = "";
    private int userid;
    private int dwid;
    private int uPower;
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
        // The heading joins the unit name, a linking character and the reader name, and the whole
        // text is HTML-encoded.
        userinfo = HttpUtility.HtmlEncode(Session["readerdwname"] + "的" + Session["readername"]);

        PgTxt += historyBook();
    }
    private string historyBook()
    {
        string TxtInfo = "";
        TxtInfo += "<br><div id=\"yuyuetitle\"  align=\"left\" style=\"color:#0000CC; font-size:20px \">" + userinfo + "历史记录</div><br>";
        // Filtering by the session's reader id limits the list to the caller's own records.
        DataSet ds = DataBase.DoSqlCommandData("select theTime,userid,bookname,press,tCode,theContent from bookLogview where userid=" + userid + " order by theTime desc");
        if (ds.Tables[0].Rows.Count > 0)
        {
            TxtInfo += "<table width=\"1000\" id=\"maintable\"><tr><td>时间</td><td>书名</td><td>藏书号</td><td>出版社</td><td>操作</td></tr>";
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                DataRow dr = ds.Tables[0].Rows[i];
                // Cell values are written as stored, without encoding.
                TxtInfo += "<tr><td>" + dr["theTime"] + "</td><td>" + dr["bookname"] + "</td><td>" + dr["tCode"] + "</td><td>" + dr["press"] + "</td><td>" + dr["theContent"] + "</td></tr>";
            }
            TxtInfo += "</table>";
        }
        else
        {
            TxtInfo += "暂无历史信息！";
        }
        return TxtInfo;
    }

}
