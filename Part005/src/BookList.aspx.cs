/*
 * Builds a book search-and-list page for the library's public catalog as HTML strings that the
 * page exposes through the PgTxt, ClassText and PathStr fields. Page_Load first works out which
 * unit's books to show, runs any pending appointment request, then merges the form fields and the
 * quick-search pair into four filters. Those filters feed the search box, the paged result list
 * and the links, so each reload keeps the current search. The class tree is built last: it resets
 * PathStr and then appends one breadcrumb link for each level of the selected class.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

public partial class BookList : System.Web.UI.Page
{
    /// <summary>
    /// Accumulates the page body in order: the appointment alert script if there is one, then the
    /// search box, then the result list.
    /// </summary>
    protected string PgTxt = "";
    protected string ClassText = "";
    protected string PathStr = "";
    /// <summary>
    /// The four book filters are filled in Page_Load before ShowInputBox and ShowList read them; an
    /// empty value means that filter is not applied.
    /// </summary>
    private string sdwname = "", bookName = "", bookWriter = "", bookISBN = "", bookClass = "", act="";
    /// <summary>
    /// sdwid limits which unit's books are listed (0 means no unit filter), while dwid is the
    /// reader's own unit from the session and limits only the stock count.
    /// </summary>
    private int dwid, sdwid;
    protected void Page_Load(object sender, EventArgs e)
    {
        DataSet ds;
        // In one mode the unit comes from cookies; otherwise the first row of yk_dw is always
        // used.
        if (PublicFun.DataBase.GetVerSchools() == 0)
        {
            sdwid = Convert.ToInt32(PublicFun.DataBase.ReadCookie2("sdwid"));
            sdwname = Convert.ToString(PublicFun.DataBase.ReadCookie2("sdwname"));
            if (sdwid == 0)
            {
                sdwname = PublicFun.Options.DwName(0);
            }
        }
        else
        {
            ds = PublicFun.DataBase.DoSqlCommandData("select top 1 * from yk_dw");
            // When the table is empty, one default unit record is inserted and the query is
            // re-run, so that Rows[0] below exists.
            if (ds.Tables[0].Rows.Count < 1)
            {
                PublicFun.UsersSet.SchoolAdd("北京市", "测试学校", "北京", "admin", "010-99999999", "1390000000", "111111", "guest@library.example");
                ds = PublicFun.DataBase.DoSqlCommandData("select top 1 * from yk_dw");
            }
            sdwid = Convert.ToInt32(ds.Tables[0].Rows[0]["id"]);
            sdwname = Convert.ToString(ds.Tables[0].Rows[0]["dwname"]);
        }
        dwid = Convert.ToInt32(Session["readerdwid"]);
        act = PublicFun.Options.GetTxt(Request["act"]);
        // The appointment runs before the list is built, so its alert script comes ahead of the
        // search box in PgTxt.
        if (act == "appoint")
        {
            PgTxt += AppointBook();
        }
        bookName = PublicFun.Options.CheckInput(Request["bookname"]);
        bookWriter = PublicFun.Options.CheckInput(Request["bookwriter"]);
        bookISBN = PublicFun.Options.CheckInput(Request["bookisbn"]);
        bookClass = PublicFun.Options.CheckInput(Request["bookclass"]);

        string searchType = PublicFun.Options.CheckInput(Request["searchtype"]);
        string theKey = PublicFun.Options.CheckInput(Request["thekey"]);
        // A quick search with searchtype/thekey overrides one of the four fields; "bookname" and
        // any unrecognised type both fall to the default branch.
        if (searchType != "")
        {
            switch (searchType)
            {
                case "bookwriter":
                    bookWriter = theKey;
                    break;
                case "bookisbn":
                    bookISBN = theKey;
                    break;
                case "bookclass":
                    bookClass = theKey;
                    break;
                default:
                    bookName = theKey;
                    break;
            }
        }

        PgTxt += ShowInputBox();
        PgTxt += ShowList();
        ClassText = getCLassTxt();
    }
    
    /// <summary>
    /// Books the title given by the bookinfo query value for the logged-in reader; a non-empty
    /// message from ReaderAppoint is shown as a browser alert.
    /// </summary>
    private string AppointBook()
    {
        string TempStr = "";
        int readerid = Convert.ToInt32(Session["readerid"]);
        int readerxz = Convert.ToInt32(Session["readerxz"]);
        int infoid = Convert.ToInt32(Request["bookinfo"]);

        infoid = Convert.ToInt32(Request["bookinfo"]);
        TempStr = PublicFun.DataBase.ReaderAppoint(readerid,readerxz,infoid,dwid);
        if (TempStr != "")
        {
            TempStr = "<script>alert('" + TempStr + "');</script>";
        }
        return TempStr;
    }
    //显示搜索框
    private string ShowInputBox()
    {
        string TempStr = "";
        TempStr += "<div class=\"sbox0\">\r\n";
        TempStr += "<div><form method=\"post\" action=\"?act=search\">\r\n";
        TempStr += "<div style=\"width:400px;float:left;\"><table>\r\n";
        TempStr += "<tr><td>书　名：</td><td><input type=\"text\" name=\"bookname\" value=\"" + bookName + "\" style=\"width:100px;\"></td>\r\n";
        TempStr += "<td>作　者：</td><td><input type=\"text\" name=\"bookwriter\" value=\"" + bookWriter + "\" style=\"width:100px;\"></td></tr>\r\n";
        TempStr += "<tr><td>  ISBN：</td><td><input type=\"text\" name=\"bookisbn\" value=\"" + bookISBN + "\" style=\"width:100px;\"></td>\r\n";
        TempStr += "<td>图书分类：</td><td><input type=\"text\" name=\"bookclass\" value=\"" + bookClass + "\" style=\"width:100px;\"></td></tr>\r\n";
        TempStr += "</table></div>\r\n";
        TempStr += "<div style=\"width:50px;margin-top:20px;\"><input type=\"submit\" name=\"logOK\" value=\"查找\" style=\"width:45px;\"></div>\r\n";
        TempStr += "</form></div>\r\n";
        TempStr += "</div>\r\n";
        return TempStr;
    }

    //显示图书列表
    private string ShowList()
    {
        int TheNum = 10, pagecount = 0, page = 0;
        string TempStr = "", TheTmpStr = "", swhere;
        int i;
        DataSet RS;
        string theBarcode, theBookname;
        int bookss;
        string inputDisable;
        // Carries all four filters on every paging, appointment and go-to link so the same search
        // is reapplied after navigation.
        string searchParam = "&bookclass=" + Uri.EscapeUriString(bookClass) + "&bookname=" + Uri.EscapeUriString(bookName) + "&bookisbn=" + Uri.EscapeUriString(bookISBN) + "&bookwriter=" + Uri.EscapeUriString(bookWriter);
        int.TryParse(Request["page"], out page);
        // A missing, unparsable, zero or negative page value becomes page 1. This also covers the
        // "previous" link on page 1, which points to page 0.
        if (page <= 0)
        {
            page = 1;
        }
        TheTmpStr = "";
        swhere = "";
        if (bookName != "")
        {
            swhere += " and bookname like '%" + bookName + "%'";
        }
        if (bookISBN != "")
        {
            // ISBN is matched exactly against the barcode column, while the other filters use
            // substring matches.
            swhere += " and barcode='" + bookISBN + "'";
        }
        if (bookWriter != "")
        {
            swhere += " and editor like '%" + bookWriter + "%'";
        }
        if (bookClass != "")
        {
            swhere += " and bookclass like '%" + bookClass + "%'";
        }

        if (sdwid > 0)
        {
            swhere += " and dwid=" + sdwid;
        }
        // Strips the first " and" (4 characters) and puts " where" in its place. For example, "
        // and dwid=3" becomes " dwid=3" and then " where dwid=3".
        if (swhere != "")
        {
            swhere = swhere.Substring(4);
            swhere = " where" + swhere;
        }
        // Counts distinct infoid values so a title with several rows is counted once; pagecount
        // rounds up, so 25 titles gives (25+9)/10 = 3 pages.
        i = Convert.ToInt32(PublicFun.DataBase.DoSqlCommandFirst("select count(distinct infoid) from schoolbook " + swhere));
        pagecount = (i + TheNum - 1) / TheNum;

        swhere = "select distinct infoid,bookclass,barcode,bookname,editor,press,price from schoolbook" + swhere;
        // The same filtered query is passed with the page number and page size of 10.
        RS = PublicFun.DataBase.DoSqlCommandData(swhere, page, TheNum);

        TheTmpStr += "<div>\r\n";

        foreach (System.Data.DataRow row in RS.Tables[0].Rows)
        {
            theBarcode = PublicFun.Options.GetTxt(row["barcode"]);
            theBookname = PublicFun.Options.GetTxt(row["bookname"]);
            bookss = 0;
            inputDisable = "";
            // Counts the copies of this title in state 5, limited to the reader's unit when dwid
            // is above 0. A count of 0 disables the appointment button.
            swhere = "select count(*) from books where infoid=" + row["infoid"] + " and state=5";
            if (dwid > 0)
            {
                swhere += " and dwid=" + dwid;
            }
            bookss = Convert.ToInt32(PublicFun.DataBase.DoSqlCommandFirst(swhere));
            if (bookss <= 0)
            {
                inputDisable = " disabled";
            }
            //图书列表开始=================================
            TheTmpStr += "<div class=\"bklist\">\r\n";
            //书影
            TheTmpStr += "<div class=\"bkpic\">"
                + "<img src=\"" + PublicFun.Options.GetBookPic(Convert.ToInt32(row["infoid"]), "BookPics/") + "\"/>"
                + "</div>\r\n";
            //图书信息
            TheTmpStr += "<div class=\"bkinfo\">";
            TheTmpStr += "<div class=\"t\">" + theBookname + "</div>";
            TheTmpStr += "<div class=\"i\">作者:" + PublicFun.Options.GetTxt(row["editor"]) + "</div>";
            TheTmpStr += "<div class=\"i\">出版社:" + PublicFun.Options.GetTxt(row["press"]) + "</div>";
            TheTmpStr += "<div class=\"i\">分类编号:" + PublicFun.Options.GetTxt(row["bookclass"]) + "</div>";
            TheTmpStr += "<div class=\"i\">ISBN:" + theBarcode + "</div>";
            TheTmpStr += "<div class=\"i\">库存:" + bookss + "</div>";
            TheTmpStr += "<div class=\"i\">单价:" + PublicFun.Options.GetTxt(row["price"]) + "</div>";
            TheTmpStr += "<br/>\r\n";
            TheTmpStr += "<br/>\r\n";
            TheTmpStr += "<div class=\"i\">";
            // The appointment link keeps the page number and filters, so after the booking the
            // reader lands back on the same page of results.
            TheTmpStr += "<input type=\"button\" value=\"预约\" onclick=\"javascript:location='?act=appoint&bookinfo=" + row["infoid"] + "&page=" + page + searchParam + "';\" " + inputDisable + "/> ";
            TheTmpStr += "<input type=\"button\" value=\"详情\" onclick=\"javascript:location='BookInfo.aspx?infoid=" + PublicFun.Options.GetTxt(row["infoid"]) + "';\"/>";
            TheTmpStr += "</div>\r\n";
            TheTmpStr += "</div>\r\n";
            //图书列表结束==================================
            TheTmpStr += "</div>\r\n";
        }

        TheTmpStr += "</div>\r\n";
        //翻页
        TheTmpStr += "<div style=\"clear:both;margin:10px;\">\r\n";
        TheTmpStr += "<a href=\"?page=1" + searchParam + "\">首页</a>";
        TheTmpStr += "<a href=\"?page=" + (page - 1) + "" + searchParam + "\">上一页</a>";
        TheTmpStr += "<a href=\"?page=" + (page + 1) + "" + searchParam + "\">下一页</a>";
        TheTmpStr += "<a href=\"?page=" + pagecount + "" + searchParam + "\">尾页</a>";
        // Pressing Enter in the page box replaces the "_page" placeholder in the URL with the
        // typed value and navigates there.
        TheTmpStr += " 转到第<input type='text' name='page' size='3' maxlength='5' value='" + page + "' onKeyPress=\"if (event.keyCode==13){var turl='?page=_page" + searchParam + "';turl=turl.replace('_page',this.value); window.location=turl;}\">页";
        TheTmpStr += "</div>\r\n";

        return TheTmpStr;
    }

    /// <summary>
    /// Lists the direct child classes of oldKey as folder links. A child's code is exactly one
    /// character longer and starts with oldKey; for example, "A" yields codes such as "AB". An
    /// empty key yields the top-level one-character codes.
    /// </summary>
    protected string ShowClass(string oldKey)
    {
        string Txt = "";
        string sql = "";
        int tlen;
        DataSet ds;
        if (oldKey != "")
        {
            oldKey = oldKey.Trim();
            tlen = oldKey.Length;
            // Single quotes in the key are doubled before it goes into the SQL literal.
            sql = "select id,classname,classcode from bookclass where len(classcode)=" + Convert.ToString(tlen + 1) + " and left(classcode," + tlen + ")='" + oldKey.Replace("'", "''") + "'";
        }
        else
        {
            sql = "select id,classname,classcode from bookclass where len(classcode)=1";
        }
        ds = PublicFun.DataBase.DoSqlCommandData(sql);
        Txt += "<div class=\"clist\">\r\n";
        Txt += "<ul>\r\n";
        foreach (System.Data.DataRow row in ds.Tables[0].Rows)
        {
            // The link text is passed through GetTxt with 10, while the full class name stays in
            // the title attribute.
            Txt += "<li><img src=\"images/ykfolder.gif\"/><br/><a href=\"BookList.aspx?bookclass=" + row["classcode"].ToString().Trim() + "\" title=\"" + row["classname"].ToString().Trim() + "\">" + PublicFun.Options.GetTxt(row["classname"], 10) + "</a></li>\r\n";

        }
        Txt += "</ul>\r\n";
        Txt += "</div>\r\n";

        return Txt;
    }

    /// <summary>
    /// Resets PathStr to the base breadcrumb before the recursive walk appends levels to it, so the
    /// breadcrumb matches the current bookClass.
    /// </summary>
    private string getCLassTxt()
    {
        string tempStr = "";
        PathStr = "您现的位置：<a href='Default.aspx'>首页</a> >> <a href='BookList.aspx'>全部图书</a>";
        tempStr += "<ul style='margin-left: -20px;'>\r\n";
        tempStr += "<li class='treeli'>\r\n<img src='images/tree_jian.gif'/><a href=\"BookList.aspx\" title=\"所有分类\">所有分类</a>\r\n";
        tempStr += getClassTxt("", bookClass);
        tempStr += "</li>\r\n";
        tempStr += "</ul>\r\n";
        return tempStr;
    }

    /// <summary>
    /// Recursively renders the class tree one level at a time. Only branches whose code is a prefix
    /// of oldkey are expanded and added to the breadcrumb; the rest are drawn collapsed with a
    /// different icon.
    /// </summary>
    private string getClassTxt(string theKey, string oldkey)
    {
        string sql = "";
        string tempStr = "";
        DataSet ds;
        string classcode;
        if (theKey == "")
        {
            sql = "select id,classname,classcode from bookclass where len(classcode)=1";
        }
        else
        {
            sql = "select id,classname,classcode from bookclass where len(classcode)=" + Convert.ToString(theKey.Length + 1) + " and left(classcode," + theKey.Length + ")='" + theKey.Replace("'", "''") + "'";
        }
        ds = PublicFun.DataBase.DoSqlCommandData(sql);
        // A level with no child classes returns an empty string, so no empty list is emitted and
        // the recursion stops there.
        if (ds.Tables[0].Rows.Count > 0)
        {
            tempStr += "<ul style='padding-left: 15px;margin:0px;'>\r\n";
            foreach (System.Data.DataRow row in ds.Tables[0].Rows)
            {
                classcode = row["classcode"].ToString().Trim();

                // With oldkey "AB1", class "A" matches, then "AB", then "AB1". The next query
                // finds no longer codes and stops. With an empty oldkey, no non-empty code
                // matches, so the whole tree stays collapsed.
                if (oldkey.StartsWith(classcode))
                {
                    tempStr += "<li class='treeli'>\r\n<img src='images/tree_jian.gif'/><a href=\"BookList.aspx?bookclass=" + classcode + "\" title=\"" + row["classname"].ToString().Trim() + "\">" + row["classname"].ToString().Trim() + "</a>\r\n";

                    PathStr += " >> <a href=\"BookList.aspx?bookclass=" + classcode + "\" title=\"" + row["classname"].ToString().Trim() + "\">" + row["classname"].ToString().Trim() + "</a>";

                    tempStr += getClassTxt(classcode, oldkey);
                }
                else
                {
                    tempStr += "<li class='treeli'>\r\n<img src='images/tree_jia.gif'/><a href=\"BookList.aspx?bookclass=" + classcode + "\" title=\"" + row["classname"].ToString().Trim() + "\">" + row["classname"].ToString().Trim() + "</a>\r\n";
                }
                tempStr += "</li>\r\n";
            }
            tempStr += "</ul>\r\n";
        }
        return tempStr;
    }
 
}
