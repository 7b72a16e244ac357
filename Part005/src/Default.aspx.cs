/*
 * Builds the home page's HTML fragments from database queries. Page_Load first settles the current
 * school into sdwid and sdwname. The protected string builders read sdwid to filter their queries,
 * so they depend on Page_Load having run first. ShowSearchBox emits a search form posting to
 * BookList.aspx and embeds the top-level category list from ShowClass, while ShowSomeBook and
 * ShowNews concatenate list markup from query rows. An sdwid of 0 leaves the book lists unfiltered
 * and limits news to shared items.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class _Default : System.Web.UI.Page
{
    /// <summary>
    /// Current school id; 0 means no school is chosen, in which case the book queries skip the dwid
    /// filter.
    /// </summary>
    private int sdwid;
    private string sdwname = "";

    private string oldurl = "";

    protected void Page_Load(object sender, EventArgs e)
    {
        // When GetVerSchools returns 0 the school comes from the visitor's cookies; any other
        // value pins the page to the first yk_dw row.
        if (PublicFun.DataBase.GetVerSchools() == 0)
        {
            sdwid = Convert.ToInt32(PublicFun.DataBase.ReadCookie2("sdwid"));
            sdwname = Convert.ToString(PublicFun.DataBase.ReadCookie2("sdwname"));
            // An id of 0 discards the cookie name and uses DwName(0) instead.
            if (sdwid == 0)
            {
                sdwname = PublicFun.Options.DwName(0);
            }
        }
        else
        {
            DataSet ds = PublicFun.DataBase.DoSqlCommandData("select top 1 * from yk_dw");
            // An empty yk_dw table is seeded with one school via SchoolAdd and queried again, so
            // Rows[0] below has a row to read.
            if (ds.Tables[0].Rows.Count < 1)
            {
                PublicFun.UsersSet.SchoolAdd("北京市", "测试学校", "北京", "admin", "010-99999999", "1390000000", "111111", "guest@mail.example");
                ds = PublicFun.DataBase.DoSqlCommandData("select top 1 * from yk_dw");
            }
            sdwid = Convert.ToInt32(ds.Tables[0].Rows[0]["id"]);
            sdwname = Convert.ToString(ds.Tables[0].Rows[0]["dwname"]);
        }
    }

    protected String ShowSearchBox()
    {
        string ret = "";
        ret = ret + "<div><div class=\"sbox0\">\r\n";
        ret = ret + "<form method=\"post\" action=\"BookList.aspx\">\r\n";
        ret = ret + "<div style=\"margin:5px 0px 5px 0px;\">\r\n";
        ret = ret + "<select name=\"searchtype\" style=\"width:60px;\">\r\n";
        ret = ret + "<option value=\"bookname\">书名</option>";
        ret = ret + "<option value=\"bookwriter\">作者</option>";
        ret = ret + "<option value=\"bookisbn\">ISBN</option>";
        ret = ret + "<option value=\"bookclass\">分类</option>";
        ret = ret + "</select>\r\n";
        ret = ret + "<input type=\"text\" name=\"thekey\" value=\"\" style=\"width:280px;\"/>\r\n";
        ret = ret + "<input type=\"submit\" name=\"find\" value=\"查找\"/>\r\n";
        ret = ret + "</div>\r\n";
        ret = ret + "</form>\r\n";
        ret = ret + "<div class=\"clist\" >\r\n";
        ret = ret + ShowClass();
        ret = ret + "</div>\r\n";
        ret = ret + "</div></div>\r\n";

        return ret;

    }
    /// <summary>
    /// Returns a ul of up to ts books with cover and title links to BookInfo.aspx. sType 1 picks
    /// the newest school books, 2 the most borrowed, 3 the most entries in bookwant, and anything
    /// else the newest bookinfo rows with no school filter.
    /// </summary>
    protected string ShowSomeBook(int sType, int ts, int zs)
    {
        string ret = "";
        string strsql = "";
        string strsql1 = "";
        switch (sType)
        {

            case 1:
                //新书
                if (sdwid > 0)
                {
                    // Case 1 starts its own where clause, while cases 2 and 3 append with "and"
                    // because their inner query already has one; for sdwid 3 and ts 8 this gives
                    // select distinct top 8 ... from schoolbook where dwid=3 order by id desc.
                    strsql1 = " where dwid=" + sdwid + " ";
                }
                strsql = "select distinct top " + ts + "  infoid as id,barcode,bookname from schoolbook " + strsql1 + " order by id desc";
                break;
            case 2:
                //热门
                if (sdwid > 0)
                {
                    strsql1 = "and dwid=" + sdwid + " ";
                }
                // The inner query ranks infoid by borrow count and keeps the top ts; the right
                // join keeps each ranked id even when bookinfo has no matching row.
                strsql =
                "select distinct top " + ts + "  infoid as id,barcode,bookname from bookinfo right join " +
                "(select top " + ts + " infoid,count(*) as sl from borrowInfo where infoid is not null " + strsql1 + " group by infoid order by sl desc) as b on b.infoid=bookinfo.id";
                break;
            case 3:
                //最多评论
                if (sdwid > 0)
                {
                    strsql1 = "and dwid=" + sdwid + " ";
                }
                strsql = "select b.bookinfo as id,barcode,bookname from bookinfo right join " +
                "(select top " + ts + " bookwant.bookinfo ,count(*) as sl from bookwant where bookwant.bookinfo is not null " + strsql1 + " group by bookwant.bookinfo order by sl desc) as b on b.bookinfo=bookinfo.id";
                break;
            default:
                strsql = "select top " + ts + " id,barcode,bookname from bookinfo order by id desc";
                break;
        }
        ret = ret + "<ul>\r\n";
        DataSet ds = PublicFun.DataBase.DoSqlCommandData(strsql);
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            String bookcode = PublicFun.Options.GetTxt(dr["barcode"]);
            string bookname = PublicFun.Options.GetTxt(dr["bookname"]);
            // The id column feeds both the cover lookup through GetBookPic and the BookInfo.aspx
            // links.
            int infoid = Convert.ToInt32(dr["id"]);
            ret = ret + "<li>\r\n";
            ret = ret + "<div class=\"p\"><a href=\"BookInfo.aspx?infoid=" + dr["id"]
                + "\"><img src=\"" + PublicFun.Options.GetBookPic(infoid, "BookPics/") + "\"/></a></div>";
            ret = ret + "<div class=\"t\">";
            ret = ret + "<a href=\"BookInfo.aspx?infoid=" + dr["id"] + "\">" + bookname + "</a>";
            ret = ret + "</div>\r\n";
        }
        ret = ret + "</ul>\r\n";
        return ret;
    }
    /// <summary>
    /// Lists top-level categories, those whose classcode is one character long, each linking to
    /// BookList.aspx by code; the link title holds the full trimmed name while the visible text
    /// goes through GetTxt with 6.
    /// </summary>
    protected string ShowClass()
    {
        string ret = "";
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select id,classname,classcode from bookclass where len(classcode)=1");
        ret = ret + "<ul>\r\n";
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            ret = ret + "<li><img src=\"images/tp1.jpg\"/><a href=\"BookList.aspx?bookclass=" + dr["classcode"].ToString().Trim() + "\"";
            ret = ret + " title=\"" + dr["classname"].ToString().Trim() + "\">" + PublicFun.Options.GetTxt(dr["classname"], 6) + "</a>";
            ret = ret + "</li>\r\n";
        }
        ret = ret + "</ul>\r\n";
        return ret;
    }

    protected string ShowNews()
    {
        String ret = "<br>";
        // Takes the ten newest items belonging to the current school or to dwid 0, which appear
        // for every school.
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select top 10  id,title from news where dwid=" + sdwid + " or dwid=0 order by id desc");
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            ret = ret + "<a href=\"newscontent.aspx?id=" + dr["id"] + "\" target=\"_blank\" ><li>" + Convert.ToString(dr["title"]).Trim() + "</li></a>\r\n";
        }
        return ret;
    }

    protected string PgTxt = "";

}
