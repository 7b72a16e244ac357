/*
 * Renders one book's detail page with three tabs chosen by stype: description (0), holdings (1)
 * and reader reviews (2). It also renders a classification tree and a breadcrumb. Page_Load first
 * picks the current school, from cookies when GetVerSchools returns 0 and from the first yk_dw row
 * otherwise. It then resolves which unit's holdings to show, runs an appoint or addpinglun action
 * if one is requested, and renders Showinfo. Showinfo must run before getCLassTxt, because it sets
 * bookClass, which decides which tree branches getClassTxt opens and which class names it appends
 * to PathStr.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class BookInfo : System.Web.UI.Page
{
    protected string PgTxt = "";
    protected string ClassText = "";
    /// <summary>
    /// Current school id. When it is positive, Showinfo only looks for the book within that unit.
    /// </summary>
    private int sdwid = 0;
    private int infoid = 0;
    private int dwid = 0;
    private int uid = 0;
    protected string PathStr = "";
    private string sdwname = "";
    /// <summary>
    /// Classification code of the displayed book. It is set by Showinfo and read by getCLassTxt,
    /// and stays empty when the book is not found.
    /// </summary>
    private string bookClass = "";
    /// <summary>
    /// Selected tab: 0 description, 1 holdings, 2 reviews. Any other value shows the description
    /// with no tab highlighted.
    /// </summary>
    private int stype=0;
    protected void Page_Load(object sender, EventArgs e)
    {
        // In the mode where GetVerSchools returns 0, the school comes from cookies. An sdwid of 0
        // means no school is chosen, and the name then comes from DwName(0).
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
            DataSet dscl = PublicFun.DataBase.DoSqlCommandData("select top 1 * from yk_dw");
            // When yk_dw is empty, a school is created through SchoolAdd and the query is
            // repeated, so Rows[0] below has a row to read.
            if (dscl.Tables[0].Rows.Count < 1)
            {
                PublicFun.UsersSet.SchoolAdd("北京市", "测试学校", "北京", "admin", "010-99999999", "1390000000", "111111", "guest@school.example");
                dscl = PublicFun.DataBase.DoSqlCommandData("select top 1 * from yk_dw");
            }
            sdwid = Convert.ToInt32(dscl.Tables[0].Rows[0]["id"]);
            sdwname = Convert.ToString(dscl.Tables[0].Rows[0]["dwname"]);
        }
        infoid = Convert.ToInt32(Request["infoid"]);
        dwid = Convert.ToInt32(Session["readerdwid"]);
        uid = Convert.ToInt32(Session["readerid"]);
        stype = Convert.ToInt32(Request["stype"]);
        int dwid_lx = 0;

        // dwid_lx is the unit whose holdings StoreInfo lists. Only in the cookie mode can the
        // request choose it through dwid; otherwise it is always the current school.
        if (PublicFun.DataBase.GetVerSchools() == 0)
        {
            dwid_lx = Convert.ToInt32(Request["dwid"]);
        }
        else
        {
            dwid_lx = sdwid;
        }
        string act = PublicFun.Options.GetTxt(Request["act"]);
        // An absent dwid (0) falls back to the current school, and -1 becomes 0, which makes
        // StoreInfo show per-unit totals. For example, ?dwid=-1 gives 0 and a grouped table, while
        // ?dwid=7 stays 7 and lists unit 7's copies.
        if (dwid_lx == 0)
        {
            dwid_lx = sdwid;
        }
        else if (dwid_lx == -1)
        {
            dwid_lx = 0;
        }
        // Actions run before Showinfo, so their output (an alert script or PingLunAdd's text)
        // lands at the top of PgTxt. A review added here already appears in the list Showinfo
        // renders.
        if (act == "appoint")
        {
            PgTxt += AppointBook();

        }
        if (act == "addpinglun")
        {
            PgTxt += AddPingLun();

        }
        PgTxt += Showinfo(dwid_lx);
        ClassText = getCLassTxt();
    }
    private string AddPingLun()
    {
        string back = "";
        // The score is clamped to the 0..5 range offered by the radio buttons; a missing value
        // becomes 0 and defen=9 becomes 5. The text passes through CheckInput before PingLunAdd.
        int defen = Convert.ToInt32(Request["defen"]);
        int infoid = Convert.ToInt32(Request["infoid"]);
        if (defen < 0) { defen = 0; }
        if (defen > 5) { defen = 5; }
        string content = PublicFun.Options.CheckInput(Request["content"]);
        back = PublicFun.UsersSet.PingLunAdd(infoid, 0, defen, content);
        return back;
    }
    private string AppointBook()
    {
        string back = "";
        int readerid = Convert.ToInt32(Session["readerid"]);
        int readerxz = Convert.ToInt32(Session["readerxz"]);
        int infoid = Convert.ToInt32(Request["infoid"]);
        // Books for the reader's session unit (the dwid field), not the dwid in the link, and
        // passes 0 as the reader type. A non-empty reply is shown in an alert that then goes to
        // Login.aspx; an empty reply adds nothing to the page.
        back = PublicFun.DataBase.ReaderAppoint(readerid, 0, infoid, dwid);
        if (back != "") { back = "<script>alert('" + back + "');location='Login.aspx';</script>"; }
        return back;
    }
    private string StoreInfo(int dwid)
    {
        string pgtxt = "";
        string cmdText = "";
        // For unit 0 or below, one row per unit gives the number of schoolbook rows for this book.
        // Each unit name links back with that unit's dwid and stype=1, so the next request lists
        // that unit's individual copies.
        if (dwid <= 0)
        {
            cmdText = "select bookname,dwid,count(infoid) as sl,dwname from schoolbook where infoid=" + infoid + " group by bookname,dwid,dwname";
            pgtxt += "<div><table>\r\n";
            pgtxt += "<tr>\r\n";
            pgtxt += "<td>单位</td>\r\n";
            pgtxt += "<td>数量</td>\r\n";
            pgtxt += "</tr>\r\n";
            DataSet ds = PublicFun.DataBase.DoSqlCommandData(cmdText);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                pgtxt += "<tr>\r\n";
                pgtxt += "<td><a href=\"?infoid=" + infoid + "&dwid=" + dr["dwid"] + "&stype=1\">" + PublicFun.Options.GetTxt(dr["dwname"]) + "</a></td>\r\n";
                pgtxt += "<td>" + PublicFun.Options.GetTxt(dr["sl"]) + "</td>\r\n";
                pgtxt += "</tr>\r\n";
            }
            pgtxt += "</table></div>\r\n";
        }
        else
        {
            // For a positive unit, one row per copy of the book in that unit is listed, with its
            // code, its cabinet and shelf from gui and ceng, and a state label.
            cmdText = "select * from schoolbook where infoid=" + infoid + " and dwid=" + dwid;

            // The link to other schools uses dwid=-1 and is offered only in the cookie mode,
            // because in the other mode Page_Load ignores the requested dwid.
            if (PublicFun.DataBase.GetVerSchools() == 0)
            {
                pgtxt += "<div><a href=\"?infoid=" + infoid + "&dwid=-1&stype=1\">其它学校</a></div>\r\n";
            }
            pgtxt += "<div><table>\r\n";
            pgtxt += "<tr>\r\n";
            pgtxt += "<td>图书编码</td>\r\n";
            pgtxt += "<td>柜号</td>\r\n";
            pgtxt += "<td>状态</td>\r\n";
            pgtxt += "</tr>\r\n";
            DataSet ds = PublicFun.DataBase.DoSqlCommandData(cmdText);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                pgtxt += "<tr>\r\n";
                pgtxt += "<td>" + PublicFun.Options.GetTxt(dr["tCode"]) + "</td>\r\n";
                pgtxt += "<td>" + PublicFun.Options.GetTxt(dr["gui"]) + "柜" + PublicFun.Options.GetTxt(dr["ceng"]) + "层</td>\r\n";
                string bkTxt = "";
                // States 5, 1, 4 and 8 get the labels for in stock, lent, reported lost and
                // cancelled; any other value is shown as unknown.
                switch (Convert.ToInt32(dr["State"]))
                {
                    case 5:
                        bkTxt = "库存";
                        break;
                    case 1:
                        bkTxt = "借出";
                        break;
                    case 4:
                        bkTxt = "挂失";
                        break;
                    case 8:
                        bkTxt = "注销";
                        break;
                    default:
                        bkTxt = "未知";
                        break;
                }
                pgtxt += "<td>" + bkTxt + "</td>\r\n";
                pgtxt += "</tr>\r\n";
            }
            pgtxt += "</table></div>\r\n";
        }
        return pgtxt;
    }
    private string Showinfo(int did)
    {
        string pgtxt = "";
       
        // Takes the first schoolbook row for the book, restricted to the current school when sdwid
        // is positive. With no row the page shows a not-found message, and bookClass stays empty
        // so the tree shows only top-level classes.
        string cmdText = "select top 1 * from schoolbook where infoid=" + infoid;
        if (sdwid > 0)
        {
            cmdText += " and dwid=" + sdwid;
        }
        DataSet ds = PublicFun.DataBase.DoSqlCommandData(cmdText);
        if (ds.Tables[0].Rows.Count > 0)
        {
            DataRow dr = ds.Tables[0].Rows[0];
            // Line breaks in the description become <br/> tags. An empty description is replaced
            // with placeholder text.
            string contentStr = PublicFun.Options.GetTxt(dr["bookcontent"]).Replace("\r\n", "\r\n<br/>\r\n");
            if (contentStr == "")
            {
                contentStr = "暂无简介。";
            }
            // Tabs 1 and 2 replace the description with the holdings table or the reviews; every
            // other stype keeps the description.
            if (stype == 1)
            {
                //馆藏情况
                contentStr = StoreInfo(did);
            }
            if (stype == 2)
            {
                //读者评论
                contentStr =getPingLun(infoid);
            }


            bookClass = dr["bookclass"].ToString().Trim();
            pgtxt += "<div class=\"bk\">\r\n";
            pgtxt += "  <div class=\"h\">\r\n";
            pgtxt += "  <div class=\"pic\"><img src=\"" + PublicFun.Options.GetBookPic(Convert.ToInt32(dr["infoid"]), "BookPics/") + "\"/></div>\r\n";

            pgtxt += "  <div class=\"con\">\r\n";
            pgtxt += "    <div class=\"t\">" + dr["bookname"].ToString().Trim() + "</div>\r\n<br/>\r\n";
            pgtxt += "    <div class=\"c\">主题词：" + dr["subject"].ToString().Trim() + "</div>\r\n";
            pgtxt += "    <div class=\"c\">ISBN：" + dr["barcode"].ToString().Trim() + "</div>\r\n";
            pgtxt += "    <div class=\"c\">出版社：" + dr["press"].ToString().Trim() + "</div>\r\n";
            pgtxt += "    <div class=\"c\">出版日期：" + dr["pressdate"].ToString().Trim() + "</div>\r\n";
            pgtxt += "    <div class=\"c\">分类：" + dr["bookclass"].ToString().Trim() + "</div>\r\n";
            pgtxt += "    <div class=\"c\">作者：" + dr["editor"].ToString().Trim() + "</div>\r\n";
            pgtxt += "    <div class=\"c\">开本：" + dr["booksize"].ToString().Trim() + "</div>\r\n";
            pgtxt += "    <div class=\"c\">单价：" + dr["price"].ToString().Trim() + "</div>\r\n";
            pgtxt += "    <div class=\"c\">页数：" + dr["pages"].ToString().Trim() + "</div>\r\n";
            pgtxt += "    <div class=\"c\">字数：" + dr["wordcount"].ToString().Trim() + "</div>\r\n";
            pgtxt += "    <div class=\"c\">封装：" + dr["packaging"].ToString().Trim() + "</div>\r\n";

            pgtxt += "  </div>\r\n";
            pgtxt += "  <div style=\"clear:both;\"></div>\r\n";
            pgtxt += "  </div>\r\n";
            pgtxt += "  <div style=\"font-size:14px;\">\r\n";
            pgtxt += "    <div style=\"float:left;width:100%;text-align:left;\">";
            string color1 = "#666";
            string color2 = "#666";
            string color3 = "#666";
            // Only the active tab gets the green background; the rest stay grey.
            if (stype == 0)
            {
                color1 = "#090";
            }
            if (stype == 1)
            {
                color2 = "#090";
            }
            if (stype == 2)
            {
                color3 = "#090";
            }
            // The three tab links carry no dwid, so opening the holdings tab from here falls back
            // to the current school in Page_Load.
            pgtxt += "<a href=\"?infoid=" + dr["infoid"] + "&stype=0\" style=\"color:#FFF;height:30px;line-height:30px;background-color:"+color1+";width:90px;float:left;margin:10px;text-align:center;text-decoration:none;\">图书简介</a>";
            pgtxt += "<a href=\"?infoid=" + dr["infoid"] + "&stype=1\" style=\"color:#FFF;height:30px;line-height:30px;background-color:"+color2+";width:90px;float:left;margin:10px;text-align:center;text-decoration:none;\">馆藏情况</a>";
            pgtxt += "<a href=\"?infoid=" + dr["infoid"] + "&stype=2\" style=\"color:#FFF;height:30px;line-height:30px;background-color:"+color3+";width:90px;float:left;margin:10px;text-align:center;text-decoration:none;\">读者评价</a>";
            // The appoint link carries the resolved unit and the current tab, so after the booking
            // the page reloads on the same tab and unit.
            pgtxt += "<a href=\"?act=appoint&infoid=" + dr["infoid"] + "&dwid=" + did + "&stype=" + stype + "\" style=\"color:#FFF;height:30px;line-height:30px;background-color:#090;width:90px;float:left;margin:10px;text-align:center;text-decoration:none;\">预约此书</a>";
            pgtxt += "</div>\r\n";
            pgtxt += "<div style=\"clear:both;\"></div>\r\n";
            pgtxt += "  </div>\r\n";
            pgtxt += "<hr/>\r\n<br/>\r\n";
            pgtxt += "  <div style=\"text-align:left;font-size:14px;padding:15px;\">" + contentStr + "</div>\r\n";
            pgtxt += "</div>\r\n";
        }
        else
        {
            pgtxt += "<div>没有找到这本书。</div>\r\n";
        }
        return pgtxt;
    }
    private string getPingLun(int bid)
    {
        string pgtxt = "";
        // Reviews for this book with btype 0, newest first. The content is HTML-encoded while the
        // score and date are written as stored. The input form is placed above the list.
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select * from PingLun where bid=" + bid + " and btype=0 order by pldate desc");
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            pgtxt += "<div>\r\n";
            pgtxt += "<div><span style='float:left;width:90px;'>" + dr["defen"] + "分</span><span style='float:right;width:90px;'>" + dr["pldate"] + "</span></div>\r\n";
            pgtxt += "<div>" + HttpUtility.HtmlEncode(Convert.ToString(dr["content"])) + "</div>\r\n";
            pgtxt += "</div>\r\n";
        }
        //加入评论框
        return inputPingLunBox() + pgtxt;
    }
    private string inputPingLunBox()
    {
        // The form is shown only when a reader id is in session. It posts back with act=addpinglun
        // and stype=2, so the page returns to the reviews tab after saving.
        if (uid <= 0)
        {
            return "";
        }
        string pgtxt = "";
        pgtxt = "<div>\r\n";
        pgtxt += "<form method=\"post\" action=\"?act=addpinglun&stype=2&infoid=" + infoid + "\">\r\n";
        pgtxt += "<table>\r\n";
        pgtxt += "<tr><td>得分：</td><td>";
        pgtxt += "<input type='radio' name=defen value='0'/>0分 ";
        pgtxt += "<input type='radio' name=defen value='1'/>1分 ";
        pgtxt += "<input type='radio' name=defen value='2'/>2分 ";
        pgtxt += "<input type='radio' name=defen value='3' checked/>3分 ";
        pgtxt += "<input type='radio' name=defen value='4'/>4分 ";
        pgtxt += "<input type='radio' name=defen value='5'/>5分 ";
        pgtxt += "</td></tr>\r\n";
        pgtxt += "<tr><td>文字评论：</td><td><textarea name='content' style='width:250px;height:50px;'></textarea></td></tr>\r\n";
        pgtxt += "<tr><td></td><td><input type='submit' value='提交'></td></tr>\r\n";
        pgtxt += "</table>\r\n";
        pgtxt += "</form>\r\n";
        pgtxt += "</div>\r\n";

        return pgtxt;



    }
    private string getCLassTxt()
    {
        string pgtxt = "";
        // PathStr is reset here and then extended by getClassTxt with each class on the book's
        // classification path.
        PathStr = "您现的位置：<a href='Default.aspx'>首页</a> >> <a href='BookList.aspx'>全部分类</a>";
        pgtxt += "<ul style='margin-left: -20px;'>\r\n";
        pgtxt += "<li class='treeli'>\r\n<img src='images/tree_jian.gif'/><a href=\"BookList.aspx\" title=\"所有分类\">所有分类</a>\r\n";
        pgtxt += getClassTxt("", bookClass);
        pgtxt += "</li>\r\n";
        pgtxt += "</ul>\r\n";
        return pgtxt;
    }
    /// <summary>
    /// Builds one tree level. An empty theKey selects the one-character codes; otherwise it selects
    /// codes one character longer that start with theKey. A class whose code is a prefix of oldkey
    /// is expanded, added to PathStr and recursed into; the others stay collapsed. For bookClass
    /// "TP3", the branches "T", "TP" and "TP3" open in turn, and the recursion ends at the first
    /// level with no rows.
    /// </summary>
    private string getClassTxt(string theKey, string oldkey)
    {
        string cmdText;
        string pgtxt = "";
        if (theKey == "")
        {
            cmdText = "select id,classname,classcode from bookclass where len(classcode)=1";
        }
        else
        {
            // Single quotes in theKey are doubled so the prefix stays a valid SQL string literal.
            cmdText = "select id,classname,classcode from bookclass where len(classcode)=" + Convert.ToString((theKey.Length + 1)) + " and left(classcode," + theKey.Length + ")='" + theKey.Replace("'", "''") + "'";
        }
        DataSet ds = PublicFun.DataBase.DoSqlCommandData(cmdText);
        if (ds.Tables[0].Rows.Count > 0)
        {
            pgtxt += "<ul style='padding-left: 15px;margin:0px;'>\r\n";
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                string classcode = dr["classcode"].ToString().Trim();

                if (oldkey.StartsWith(classcode))
                {
                    pgtxt += "<li class='treeli'>\r\n<img src='images/tree_jian.gif'/><a href=\"BookList.aspx?bookclass=" + classcode + "\" title=\"" + dr["classname"].ToString().Trim() + "\">" + dr["classname"].ToString().Trim() + "</a>\r\n";
                    PathStr = PathStr + " >> <a href=\"BookList.aspx?bookclass=" + classcode + "\" title=\"" + dr["classname"].ToString().Trim() + "\">" + dr["classname"].ToString().Trim() + "</a>";
                    pgtxt += getClassTxt(classcode, oldkey);
                }
                else
                {
                    pgtxt += "<li class='treeli'>\r\n<img src='images/tree_jia.gif'/><a href=\"BookList.aspx?bookclass=" + classcode + "\" title=\"" + dr["classname"].ToString().Trim() + "\">" + dr["classname"].ToString().Trim() + "</a>\r\n";
                }
                pgtxt += "</li>\r\n";
            }
            pgtxt += "</ul>\r\n";

        }
        return pgtxt;
    }
}
