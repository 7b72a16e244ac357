/*
 * Lists the books the logged-in reader has reserved and lets the reader remove a reservation.
 * Page_Load reads the reader id, reader type and unit from session and handles an act=del request
 * first. It then sends readers with no id in session to Login.aspx; for everyone else ShowList
 * builds the HTML that is appended to PgTxt. Each delete button links back to this page with
 * act=del and the book's infoid, so the removal and the refreshed list happen in the same request.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class AppointBooks : System.Web.UI.Page
{
    protected string PgTxt = "";
    private int readerid = 0;
    private int readerxz = 0;
    private int dwid = 0;
    string act = "";
    private int bookinfo = 0;
    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing session value converts to 0, and a reader id of 0 leads to the login redirect
        // below.
        readerid = Convert.ToInt32(Session["readerid"]);
        readerxz = Convert.ToInt32(Session["readerxz"]);
        dwid = Convert.ToInt32(Session["readerdwid"]);
        act = PublicFun.Options.GetTxt(Request["act"]);
        bookinfo = Convert.ToInt32(Request["bookinfo"]);


        if (act == "del")
        {
            PublicFun.DataBase.ReaderAppointDel(readerid, readerxz, bookinfo,dwid);
            act = "";
        }
        // A reader id of 0 or below means no reader is in session. Response.End stops the page
        // here, so ShowList never runs for an anonymous visitor.
        if (readerid <= 0)
        {
            Response.Redirect("Login.aspx");
            Response.End();
        }


        PgTxt += ShowList();
    }
    private string ShowList() { 
        string pgTxt = "";
        string cmdText = "";
        // Limits the list to schoolbook infoids that appear in bookwant for this reader and unit.
        // The readerxz condition is the literal 0, not the readerxz field read in Page_Load.
        cmdText = " where infoid in(select bookinfo from bookwant where readerxz=0 and readerid=" + Session["readerid"] + " and dwid=" + Session["readerdwid"] + ")";

        // distinct collapses schoolbook rows that repeat the same infoid, barcode, name, editor,
        // press and price, so a book held as several identical rows is listed once.
        cmdText = "select distinct infoid,barcode,bookname,editor,press,price from schoolbook" + cmdText;
        DataSet ds = PublicFun.DataBase.DoSqlCommandData(cmdText);
        pgTxt += "<div><a href=\"BookList.aspx\">查找并预约</a></div>\r\n";
        pgTxt += "<div>\r\n";
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            pgTxt += "<div class=\"bklist\">\r\n";
            string keyStr = PublicFun.Options.GetTxt(dr["barcode"]);
            string bkTxt = PublicFun.Options.GetTxt(dr["bookname"]);
            int storeCount = 0;
            // Counts copies in books with this infoid and state 5, which StoreInfo on
            // BookInfo.aspx labels as in stock. A positive session unit restricts the count to
            // that unit; otherwise copies across all units are counted.
            cmdText = "select count(*) from books where infoid=" + dr["infoid"] + " and state=5";
            if (dwid > 0)
            {
                cmdText += " and dwid="+dwid;
            }
            storeCount = Convert.ToInt32(PublicFun.DataBase.DoSqlCommandFirst(cmdText));
            pgTxt += "<div class=\"bkpic\"><img src=\"" + PublicFun.Options.GetBookPic(Convert.ToInt32(dr["infoid"]), "BookPics/") + "\"/></div>\r\n";
            pgTxt += "<div class=\"bkinfo\">";
            pgTxt += "<div class=\"t\">"+bkTxt+"</div>";
            pgTxt += "<br/>\r\n";
            pgTxt += "<div class=\"i\">";
            // Reloads this page with act=del and the infoid, which Page_Load handles before the
            // list is rebuilt.
            pgTxt += "<input type=\"button\" value=\"删除\" onclick=\"javascript:location='?act=del&bookinfo=" + dr["infoid"] + "';\"/> "; 
            pgTxt += "<input type=\"button\" value=\"详情\" onclick=\"javascript:location='BookInfo.aspx?infoid=" + PublicFun.Options.GetTxt(dr["infoid"]) + "';\"/>";



            pgTxt += "</div>\r\n";
            pgTxt += "<br/>\r\n";
            pgTxt += "<div class=\"i\">作者:" + PublicFun.Options.GetTxt(dr["editor"]) + "</div>";
            pgTxt += "<div class=\"i\">出版社:" + PublicFun.Options.GetTxt(dr["press"]) + "</div>";
            pgTxt += "<div class=\"i\">ISBN:" + keyStr + "</div>";
            pgTxt += "<div class=\"i\">库存:" + storeCount + "</div>";
            pgTxt += "<div class=\"i\">单价:" + PublicFun.Options.GetTxt(dr["price"]) + "</div>";
            pgTxt += "</div>\r\n";
            pgTxt += "</div>\r\n<br/><br/>\r\n";
        }
        pgTxt += "</div>\r\n<div style=\"clear:both;\"></div>\r\n";
        return pgTxt;
    }
}
