/*
 * Renders a paged, filterable list of books from Schoolbook for the session's dwid and room, and
 * applies single or batch state changes to them. Page_Load reads session and request values into
 * fields. FindBook then emits the search form, and ShowBook builds the SQL filter into sqlstr and
 * the matching query string into findstr while rendering the table, pager and selection script.
 * ModBook and PlMod run after ShowBook, so their redirects reuse the findstr and dqpage it set.
 * Batch requests carry a toggle log of checkbox values that PlMod decodes through PlMod1 into
 * zbookid before calling the two-argument ModBook for each kept book.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Net;
using System.IO;
using PublicFun;

public partial class bookshow : System.Web.UI.Page
{
    /// <summary>
    /// Markup built up during Page_Load; each section is appended in call order.
    /// </summary>
    protected String PgTxt = "";
    /// <summary>
    /// Comma-terminated list of signed "id|reader" entries that PlMod1 finds still checked; PlMod
    /// strips the final comma before splitting it.
    /// </summary>
    String zbookid = "";
    private string orderby = "";
    /// <summary>
    /// Extra SQL conditions, each starting with " and ", that ShowBook appends to the base
    /// dwid/room filter.
    /// </summary>
    private string sqlstr = "";
    private string fziduan = "";
    private string ftxt = "";
    /// <summary>
    /// Query-string suffix mirroring the active filters, each part starting with "&amp;". It is
    /// appended to sort, page, detail and redirect links so they keep the current search.
    /// </summary>
    private string findstr = "";
    /// <summary>
    /// Status filter; 9 and 0 both mean no status condition.
    /// </summary>
    private int fstate = 9;
    private string FindtCode = "";
    private string EdittCode = "";
    /// <summary>
    /// Room number from the session, forced to at least 1.
    /// </summary>
    private int room = 1;
    private int dwid;
    private int userid;
    private int id;
    private int infoid;
    private int dqpage;
    private int store;
    private int ceng;
    /// <summary>
    /// Set when the request's zdstore equals "ON"; it limits the list to one store/ceng pair and
    /// raises the page size.
    /// </summary>
    private bool zdsg;
    protected void Page_Load(object sender, EventArgs e)
    {
        this.PgTxt += "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='bookshow.aspx'>查询管理图书</a></div>\r\n";
        // A missing session value converts to 0, which fails the check and sends the user to
        // Login.aspx; Response.Redirect ends the request here.
        dwid = Convert.ToInt32(Session["dwid"]);
        if (dwid <= 0)
        {
            Response.Redirect("Login.aspx");
        }
        userid = Convert.ToInt32(Session["userid"]);
        room = Convert.ToInt16(Session["room"]);
        if (room < 1)
        {
            room = 1;
        }
        if(Options.GetTxt(Request["zdstore"]) =="ON"){
            zdsg  =true;
        }
        // store and ceng are parsed as integers, so only numbers reach the SQL built from them;
        // missing values become 0.
        store = Convert.ToInt32(Request["store"]);
        ceng = Convert.ToInt32(Request["ceng"]);
        // The sort column and search column are concatenated into SQL unquoted, so SafeField
        // reduces each to letters and underscores or to an empty string.
        this.orderby = SafeField(Options.CheckInput(Request["order"]));
        this.fziduan = SafeField(Options.CheckInput(Request["fziduan"]));
        this.ftxt = Options.CheckInput(Request["ftxt"]);
        // A missing fstate gives 0, which FindBook turns into 9 for the radio buttons.
        this.fstate = Convert.ToInt16(Request["fstate"]);
        FindtCode = Options.CheckInput(Request["FindtCode"]);
        EdittCode = Options.CheckInput(Request["EdittCode"]);
        // FindBook must run before ShowBook because it normalises fstate. ShowBook fills sqlstr,
        // findstr and dqpage, which the later ModBook and PlMod redirects use.
        this.PgTxt += this.FindBook();
        this.PgTxt += this.ShowBook();
        // A modi value triggers a single-book change; ModBook redirects, so the markup built above
        // is discarded in that case.
        string modstr = Options.CheckInput(Request["modi"]);
        if (modstr != "")
        {
            this.ModBook();
        }
        // Batch changes are applied after the list is rendered; PlMod's output ends with a script
        // that reloads the page so the new states appear.
        string plmod = Options.CheckInput(Request["plmod"]);
        if (plmod == "true")
        {
            this.PgTxt += this.PlMod();
        }
        
    }
    /// <summary>
    /// Accepts only one or more ASCII letters or underscores. For example "bookname" passes, while
    /// "id desc" or an empty string returns "".
    /// </summary>
    private static string SafeField(string name)
    {
        if (name != null && Regex.IsMatch(name, "^[A-Za-z_]+$"))
        {
            return name;
        }
        return "";
    }
    /// <summary>
    /// Doubles single quotes so the value can sit inside a quoted SQL literal; for example O'Neil
    /// becomes O''Neil, and null becomes "".
    /// </summary>
    private static string SqlText(string s)
    {
        return s == null ? "" : s.Replace("'", "''");
    }
    /// <summary>
    /// Builds the filter and counts matching rows, then renders the batch form, one page of rows,
    /// an optional detail panel and the pager. The script block is emitted even when nothing
    /// matches.
    /// </summary>
    private string ShowBook()
    {
        string outstr = "";
        string tCode = "", gui = "", barcode = "", bookname = "", press = "", pressdate = "", sstate = "";
        double price = 0;
        int state;
        int maxRow = 20, maxPage = 1;
        DataSet ds;
        string tr = "";
        // Cabinet mode filters on store and ceng and shows up to 1500 rows per page instead of 20.
        if (zdsg)
        {
            sqlstr = sqlstr + " and store=" + store + " and ceng=" + ceng ;
            findstr =  findstr + "&zdstore=ON&store=" + store + "&ceng=" + ceng;
            maxRow = 1500;
        }
        if (fziduan != "" && ftxt != "")
        {
            // fziduan is already restricted by SafeField, and ftxt is quoted by SqlText inside the
            // LIKE pattern; findstr keeps the raw ftxt.
            sqlstr = sqlstr + " and " + fziduan + " like'%" + SqlText(ftxt) + "%'";
            findstr =  findstr + "&fziduan=" + fziduan + "&ftxt=" + ftxt;
        }
        if (fstate != 9 && fstate != 0)
        {
            sqlstr = sqlstr + " and State=" + fstate;
            findstr =  findstr + "&fstate=" + fstate;
        }
        if (orderby == "")
        {
            orderby = "id";
        }
        // This first query only supplies the total and the page count; the page itself is fetched
        // later with sorting.
        ds = DataBase.DoSqlCommandData("select tCode,barcode,bookname,press,pressdate,price,State from Schoolbook where dwid=" + dwid + " and room=" + room + sqlstr);
        int total = ds.Tables[0].Rows.Count;
        if (ds.Tables[0].Rows.Count > 0)
        {
            // Ceiling division: 45 rows at 20 per page gives 45/20 = 2, and 2*20 = 40 < 45, so
            // maxPage becomes 3.
            maxPage = ds.Tables[0].Rows.Count / maxRow;
            if (maxPage * maxRow < ds.Tables[0].Rows.Count)
            {
                maxPage = maxPage + 1;
            }

            // A missing dqpage gives 0, which is treated as page 1 below.
            dqpage = Convert.ToInt32(Request["dqpage"]);


            // The hidden sebookid field collects the checkbox toggle log written by checkid;
            // plmodi posts this form back with plmod=true and the chosen action.
            outstr += "<form name=\"plcz\" id=\"plcz\" method=\"post\" /><input type=\"hidden\" name=\"sebookid\" id=\"sebookid\" value=\"\">\r\n";
            outstr += "<div class='commands'>对选中的图书批量操作：\r\n";
            outstr +="<input type=\"button\" name=\"plzx\" value=\"注销\" onclick=\"plmodi('plzx')\">\r\n";
            outstr += "<input type=\"button\" name=\"plgs\" value=\"挂失\" onclick=\"plmodi('plgs')\">\r\n";
            outstr += "<input type=\"button\" name=\"plhf\" value=\"恢复正常\" onclick=\"plmodi('plhf')\">\r\n";
            outstr += "<input type=\"button\" name=\"plhf\" value=\"打印条形码\" onclick=\"printTXM(0);\">\r\n";
            outstr += "<input type=\"button\" name=\"plhf\" value=\"打印标签\" onclick=\"printTXM(1);\">\r\n";
            outstr += "<input type=\"button\" name=\"outexcel\" id=\"outexcel\" onclick=\"CellToTable('maintable')\" value=\"生成电子表格\">\r\n";
            outstr += "</div></form>\r\n";

            outstr += "\r\n";
            if (dqpage == 0)
            {
                dqpage = 1;
            }
            // cx holds column labels and cx1 the matching column names by index. Index 0 is the
            // checkbox column, and index 24 reuses barcode for the picture slot.
            string[] cx = { "选择", "藏书号", "书柜号", "ISBN号", "书名", "出版社", "出版日期", "单价", "状态","版次","主编","关键字","开本","分类号","页数","字数","包装","其它","卷册号","借书证","年级","班","姓名","简介","图片" };
            string[] cx1 = {" ", "tCode", "gui", "barcode", "bookname", "press", "pressdate", "price", "State", "revision", "editor", "subject", "booksize", "bookclass", "pages", "wordcount", "packaging", "other", "juance", "JieShuCard", "lj", "ban", "userTruename", "bookcontent", "barcode" };
            // Uses the same filter as the count query, sorted by orderby, with the current page
            // number and page size passed as extra arguments.
            ds = DataBase.DoSqlCommandData("select id,Reader,infoid,tCode,gui,ceng,barcode,bookname,press,pressdate,price,State,revision,editor,subject, booksize, bookclass, pages, wordcount, packaging,bookcontent,other,juance,JieShuCard,Reader,lj,ban,userTruename from Schoolbook where dwid=" + dwid + " and room=" + room + sqlstr + " order by " + orderby + " asc", dqpage, maxRow);

            outstr += "<table width=\"1000\" id=\"maintable\"><tr>";
            // The first nine headers are sort links. The checkbox header sends " ", which
            // SafeField rejects, so sorting falls back to id.
            for (int i = 0; i < 9; i++)
            {
                outstr += "<td><a href=\"?order=" + cx1[i] + this.findstr + "\">" + cx[i] + "</a></td>";
            }
            outstr += "<td>操作</td></tr>";
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                DataRow dr = ds.Tables[0].Rows[i];
                tCode = Options.GetTxt(dr["tCode"]);
                gui = Options.GetTxt(dr["gui"]).Trim() +"柜"+Options.GetTxt(dr["ceng"]).Trim()+"层";
                barcode = Options.GetTxt(dr["barcode"]);
                bookname = Options.GetTxt(dr["bookname"]);
                press = Options.GetTxt(dr["press"]);
                pressdate = Options.GetTxt(dr["pressdate"]);
                try
                {
                    if (dr["price"] != (object)"" || dr["price"] != null)
                    {
                        price = Convert.ToDouble(dr["price"]);
                    }
                }
                catch (Exception)
                {
                    price = 0;
                }
                state = Convert.ToInt16(dr["State"]);
                id = Convert.ToInt32(dr["id"]);
                infoid = Convert.ToInt32(dr["infoid"]);
                string JieShuCard = Options.GetTxt(dr["JieShuCard"]);
                // State codes map to labels: 5 in stock, 4 reported lost and 8 written off. State
                // 1 means borrowed and renders a link to BookOutIn.aspx for that reader, showing
                // lj, ban and userTruename.
                switch (state)
                {
                    case 5:
                        sstate = "库存";
                        break;
                    case 1:
                        sstate = "<a href='BookOutIn.aspx?readerid=" + Convert.ToInt32(dr["Reader"]) + "'>" +Options.CheckInput(dr["lj"]) + Options.CheckInput(dr["ban"]) + Options.CheckInput(dr["userTruename"]) + "借</a>";
                        break;
                    case 4:
                        sstate = "挂失";
                        break;
                    case 8:
                        sstate = "注销";
                        break;
                    case 2:
                        break;
                    case 3:
                        break;
                }
                // The checkbox value is "id|Reader". PlMod later splits it on '|', and the reader
                // part decides the restored state.
                outstr += "<tr height=\"40\">\r\n<td><input name=\"c" + id + "\" id=\"c" + id + "\" type=\"checkbox\" value=\"" + id + "|" + Convert.ToInt32(dr["Reader"]) + "\"  onclick='checkid(\"c" + id + "\")'/></td><td>" + tCode + "</td><td>" + gui + "</td><td>" + barcode + "</td>\r\n";

                outstr += "<td><a href='../BookInfo.aspx?infoid=" + infoid + "' target='_blank'>" + bookname + "</a></td><td>" + press + "</td><td>" + pressdate + "</td><td>" + price + "</td><td>" + sstate + "</td>";

                // The detail icon reloads the same page, sort and filters with FindtCode set to
                // this row's tCode, which opens the detail panel.
                outstr += "<td style='width:65px;'><a href=\"?order=" + orderby + "&dqpage=" + dqpage + this.findstr + "&FindtCode=" + tCode + "\" title=\"详细\"><img src=\"../images/ykfind.gif\" border=\"0\"/></a>";
                outstr += "<a href='#' onclick='openedit(\"" + barcode + "\"," + infoid + ");'><img src='../images/ykedit.gif' border='0'/></a>";
                outstr += "</td>\r\n</tr>\r\n";
                // Only a row on the current page whose tCode matches FindtCode gets a detail
                // panel.
                if (tCode.Trim() == FindtCode.Trim())
                {
                    tr += "<table><tr>\r\n";
                    // b runs from 2 to 25, so cx and cx1 are read at indices 1 to 24. b 9 shows
                    // the state label, b 3 the composed gui text, b 24 the description in a
                    // read-only textarea and b 25 the picture.
                    for (int b = 2; b < 26; b++)
                    {
                        String yobj = dr[cx1[b - 1]].ToString().Trim();
                        if (b == 9)
                        {
                            yobj = sstate;
                        }
                        switch (b)
                        {
                            case 3:
                                tr += "<td align=\"right\">" + cx[b - 1] + "：</td><td>" + gui + "</td>";
                                break;
                            case 24:
                                tr += "<td align=\"right\">" + cx[b - 1] + "：</td><td><textarea name=\"textjie\" cols=\"30\" rows=\"10\" readonly=\"readonly\">" + yobj + "</textarea></td>";
                                break;
                            case 25:
                                tr += "<td align=\"right\">" + cx[b - 1] + "：</td><td><img src=\"" + Options.GetBookPic(infoid, "../BookPics/") + "\" height=\"180\" width=\"130\"/></td>";
                                break;
                            default:
                                tr += "<td align=\"right\">" + cx[b - 1] + "：</td><td>" + yobj + "</td>";
                                break;
                        }
                        // Closes a table row after b 4, 7, 10 … 25, giving three fields per row: b
                        // 2–4, then 5–7, and so on.
                        if ((b-1) % 3 == 0 )
                        {
                            tr += "</tr><tr>";
                        }
                    }
                    tr += "</tr></table>\r\n";
                }
            }
            outstr += "</table>";
            outstr += "<table><tr>";
            // Emits one link per page and wraps every 20 links; each link keeps the sort and
            // filters.
            for (int i = 1; i <= maxPage; i++)
            {
                outstr += "<td><a href=\"?dqpage=" + i + "&order=" + orderby + this.findstr + "\">" + i + "</a> </td> ";
                if (i % 20 == 0)
                {
                    outstr += "</tr><tr>";
                }
            }
            outstr += "</Table>";
             outstr +="总计" + total + "本书，每页" + maxRow + "本，共" + maxPage + "页，当前第" + dqpage + "页";
            // The panel is shown only when a detail was requested. If FindtCode matched no row on
            // this page, it holds only the close button.
            if (FindtCode != "")
            {
                outstr += "<div id=\"inputdiv\" style=\"top:100px;left:50px;width:900px;position:absolute;background-color:#FFFF99;padding:10px;border:solid 2px #666666;text-align:left\">\r\n";
                outstr += tr;
                outstr += "<input type=\"button\" name=\"B2\" value=\"关闭\" onclick=\"javascript:document.getElementById('inputdiv').style.display='none';\">\r\n";
                outstr += "</div>\r\n";
            }
        }
        //添加批量操作脚本
        outstr += "<script language=\"javascript\">\r\n";
        // Each click appends "+value," when checked or "-value," when unchecked, so sebookid
        // becomes a log such as "+12|0,+15|3,-12|0,". PlMod1 later reduces it to the boxes left
        // checked.
        outstr+="function checkid(cid)\r\n";
        outstr += "{";
        outstr+="var ccid = document.getElementById(cid);\r\n";
        outstr+="var addccid = document.getElementById(\"sebookid\");\r\n";
        outstr += "if (ccid.checked)\r\n";
        outstr+="{addccid.value=addccid.value+\"+\"+ccid.value+\",\";}\r\n";
        outstr+="else{addccid.value=addccid.value+\"-\"+ccid.value+\",\";}";
        outstr += "}\r\n";

        outstr += "function plmodi(cz)";
        outstr += "{";
        // Refuses to submit an empty log, which PlMod1 could not process.
        outstr += "if (document.getElementById(\"sebookid\").value==\"\")";
        outstr += "{alert(\"错误！没有选择对象。\");return false;}";
        outstr += "document.plcz.action=\"?order=" + orderby + "&dqpage=" + dqpage + this.findstr + "&plmod=true&plact=\"+cz;";
        outstr += "document.plcz.submit();";
        outstr += "}";
        outstr += "</script>\r\n";
        return outstr;
    }
   
    //查询
    private string FindBook()
    {
        // Builds the search form: column dropdown, search text, status radios, and the cabinet
        // checkbox with hidden store and ceng values. It posts back to bookshow.aspx.
        String outstr = "";
       
        string[] cx1 = { "tCode", "gui", "barcode", "bookname", "press", "pressdate", "price" };
        string[] cx2 = { "学校藏书号", "书柜号", "ISBN号", "书名", "出版社", "出版日期", "单价" };
        // Radio values paired with labels: 9 all, 1 borrowed, 5 in stock, 4 lost, 8 written off.
        int[] jszt = {9, 1, 5, 4, 8 };
        string[] jsztr = {"全部", "借出", "库存", "挂失", "注销" };
        outstr += "<form name=\"find1\" id='find1' method=\"post\" action=\"bookshow.aspx\" >\r\n";

        outstr += "<div style='color:#666;'>\r\n查找项目<select id=\"fziduan\" name=\"fziduan\" style='border:0px;border-bottom:solid 1px #666;'>\r\n";
        for (int i = 0; i < 7; i++)
        {
            if (this.fziduan == cx1[i])
            {
                outstr += "<option value=\"" + cx1[i] + "\" selected>" + cx2[i] + "</option>\r\n";
            }
            else
            {
                outstr += "<option value=\"" + cx1[i] + "\">" + cx2[i] + "</option>\r\n";
            }
        }
        outstr += "</select>\r\n 查找条件<input id=\"ftxt\" name=\"ftxt\" type=\"txt\" value=\"" + this.ftxt + "\" style='width:80px;border:0px;border-bottom:solid 1px #666;'>&nbsp;\r\n查找范围：";
        // Mapping 0 to 9 makes "all" the checked radio when no status was posted; ShowBook treats
        // both values as no filter.
        if (fstate == 0)
        {
            fstate = 9;
        }
        for (int i = 0; i < 5; i++)
        {
            if (fstate == jszt[i])
            {
                outstr += "<input name=\"fstate\" type=\"radio\" value=\"" + jszt[i] + "\" checked=\"checked\" />" + jsztr[i] + "\r\n";
            }
            else
            {
                outstr += "<input name=\"fstate\" type=\"radio\" value=\"" + jszt[i] + "\" />" + jsztr[i] + "\r\n";
            }
        }

        // Hidden fields carry the chosen store and ceng so the next search keeps them.
        outstr += "<input type='hidden' name='store' id='store' value='"+store+"'/>";
        outstr += "<input type='hidden' name='ceng' id='ceng' value='"+ceng+"'/>";
        outstr += "<input type='checkbox' name='zdstore' value='ON'";
        if (zdsg)
        {
            outstr += " checked";
        }

        outstr += " onclick='setshugui(this);'>指定书柜<span id='sgtxt'>";
        if (zdsg)
        {
            outstr += "&nbsp;&nbsp;[<a href='#' onclick='selectStor(this);'>";
            // With a store chosen, the label is that store's gui from storeroom for this dwid,
            // followed by the ceng number. With store 0 it shows the not-shelved text.
            if (store > 0)
            {
                outstr += DataBase.DoSqlCommandFirst("select gui from storeroom where dwid=" + dwid + " and id=" + store) + "柜" + ceng + "层";
            }
            else
            {
               outstr +="未入柜";
            }

            outstr += "</a>]";
        }
        outstr += "</span>\r\n";
        outstr += "<a href='#' onclick='document.forms[\"find1\"].submit();'>\r\n<img src='../images/ykfind.gif' border='0'/>查找</a>\r\n";
        outstr += "</div>\r\n";
        outstr +="</form>\r\n<br/>\r\n";
        return outstr;
       
      
    }
    //修改书目
    private string ModBook()
    {
       // Single-book change selected by modi: "guashi" sets state 4, "zhuxiao" sets state 8, and
       // "huifu" restores the book. Any other value changes nothing and is returned.
       String modstr=Options.CheckInput(Request["modi"]);
        int bookid= Convert.ToInt32(Request["id"]);
        string sqlstr = "";
        // The Reader parameter holds the book's current reader id; 0 means no reader.
        int stateint = Convert.ToInt16(Request["Reader"]);
        switch(modstr){
            case "guashi":
                sqlstr = "update books set State=4 ,theTime='" + DateTime.Now + "' where id=" + bookid + " and dwid=" + dwid;
                // The log entry is written only when the update affected at least one row.
                if (DataBase.DoSqlCommand(sqlstr) > 0)
                    DataBase.BookLog(userid, bookid, 4,  0, "挂失此书");
                // Redirects to the same sort, page and filters; findstr and dqpage were set by
                // ShowBook earlier in Page_Load.
                Response.Redirect("bookshow.aspx?order=" + orderby + "&dqpage=" + dqpage + this.findstr);
                break;
            case "zhuxiao":
                sqlstr = "update books set State=8 ,theTime='" + DateTime.Now + "' where id=" + bookid + " and dwid=" + dwid;
                if (DataBase.DoSqlCommand(sqlstr) > 0)
                    DataBase.BookLog(userid, bookid, 8,  0, "注销此书");
                Response.Redirect("bookshow.aspx?order=" + orderby + "&dqpage=" + dqpage + this.findstr);
                break;
            case "huifu":
                // Restoring gives state 5 for a book with no reader and state 1 otherwise; the log
                // records code 3 in both cases.
                if (stateint == 0)
                {
                    stateint = 5;
                }
                else
                {
                    stateint = 1;
                }
                sqlstr = "update books set State=" + stateint + " ,theTime='" + DateTime.Now + "' where id=" + bookid + " and dwid=" + dwid;
                if (DataBase.DoSqlCommand(sqlstr) > 0)
                    DataBase.BookLog(userid, bookid, 3,  0, "恢复正常");
                Response.Redirect("bookshow.aspx?order=" + orderby + "&dqpage=" + dqpage + this.findstr);
                break;
        }
        return modstr;
    }
    /// <summary>
    /// Batch counterpart of ModBook. sid is "id|reader" without its sign, so "15|3" gives book 15
    /// and reader 3. plgs sets state 4, plzx sets state 8, and plhf restores to 5 or 1 as huifu
    /// does. It does not redirect, so PlMod can call it once per book.
    /// </summary>
    private void ModBook(string sid,string modi)
    {
        string sqlstr = "";
        // Both parts must be present and numeric for the conversions below.
        string[] cc = sid.Split('|');
        int sid1 = Convert.ToInt32(cc[0]);
        int readerid = Convert.ToInt32(cc[1]);
        switch(modi)
        {
            case "plgs":
                sqlstr = "update books set State=4 ,theTime='" + DateTime.Now + "' where id=" + sid1 + " and dwid=" + dwid;
                if (DataBase.DoSqlCommand(sqlstr) > 0)
                    DataBase.BookLog(userid, sid1, 4,  0, "挂失此书");
                break;
            case "plzx":
                sqlstr = "update books set State=8 ,theTime='" + DateTime.Now + "' where id=" + sid1 + " and dwid=" + dwid;
                if (DataBase.DoSqlCommand(sqlstr) > 0)
                    DataBase.BookLog(userid, sid1, 8,  0, "注销此书");
                break;
            case "plhf":
                // readerid is reused to hold the new state: a reader of 0 gives 5, any other
                // reader gives 1.
                if (readerid == 0)
                {
                    readerid = 5;
                }
                else
                {
                    readerid = 1;
                }
                sqlstr = "update books set State=" + readerid + " ,theTime='" + DateTime.Now + "' where id=" + sid1 + " and dwid=" + dwid;
                if (DataBase.DoSqlCommand(sqlstr) > 0)
                    DataBase.BookLog(userid, sid1, 3,  0, "恢复正常");
                break;
        }
    }
    private string EditBook()
    {
        string bookname = Options.CheckInput(Request["bookname"]);
        string press = Options.CheckInput(Request["press"]);
        string pressdate = Options.CheckInput(Request["pressdate"]);
        double price = Convert.ToDouble(Request["price"]);
        String editor = Options.CheckInput(Request["editor"]);
        String revision = Options.CheckInput(Request["revision"]);
        String other = Options.CheckInput(Request["other"]);
        String subject = Options.CheckInput(Request["subject"]);
        String booksize = Options.CheckInput(Request["booksize"]);
        String bookclass = Options.CheckInput(Request["bookclass"]);
        String pages = Options.CheckInput(Request["pages"]);
        String wordcount = Options.CheckInput(Request["wordcount"]);
        string packaging = Options.CheckInput(Request["packaging"]);
        string bookcontent=Options.CheckInput(Request["bookcontent"]);
        string juance=Options.CheckInput(Request["juance"]);
        infoid = Convert.ToInt32(Request["infoid"]);
        String picurl = Options.CheckInput(Request["picurl"]);
        // The picture is fetched before the update, so an exception from the download stops the
        // edit before any SQL runs.
        if (picurl != "")
        {
            this.downLoadPic(picurl, infoid);
        }
        id = Convert.ToInt32(Request["bookid"]);

        dqpage = Convert.ToInt32(Request["dqpage"]);
        string sqlstr = "update bookinfo set bookname='" + SqlText(bookname) + "',price=" + price + ",press='" + SqlText(press) + "',pressdate='" + SqlText(pressdate) + "',editor='" + SqlText(editor) + "',revision='" + SqlText(revision) + "',other='" + SqlText(other) + "',subject='" + SqlText(subject) + "',booksize='" + SqlText(booksize) + "',bookclass='" + SqlText(bookclass) + "',pages='" + SqlText(pages) + "',wordcount='" + SqlText(wordcount) + "',packaging='" + SqlText(packaging) + "',bookcontent='" + SqlText(bookcontent) + "',juance='" + SqlText(juance) + "' where id=" + infoid;
        DataBase.DoSqlCommand(sqlstr);
        Response.Redirect("bookshow.aspx?order=" + orderby + "&dqpage=" + dqpage + this.findstr);
        return bookname;

    }
    /// <summary>
    /// Saves the image at picUrl as BookPics/{bookid}.jpg, replacing any file already there. An
    /// empty URL or an id of 0 or less does nothing, and the result is always an empty string.
    /// </summary>
    private string downLoadPic(String picUrl, int bookid)
    {
        String outstr = "";
        if (picUrl == "")
        {
            return outstr;
        }
        if (bookid <= 0)
        {
            return outstr;
        }
        string filepath = MapPath("../BookPics/");
        filepath = filepath + bookid + ".jpg";
        WebClient wc = new WebClient();
        wc.Headers.Add("User-Agent", "Chrome");
        wc.DownloadFile(picUrl, filepath); 
        wc.Dispose();
        // A downloaded file of exactly 5886 bytes is deleted rather than kept.
        if (File.Exists(filepath))
        {
            FileInfo fi = new FileInfo(filepath);
            if (fi.Length == 5886)
            {
                fi.Delete();
            }
        }
        return outstr;
    }
    /// <summary>
    /// Decodes the toggle log into zbookid by calling PlMod1 until at most one part remains. It
    /// then applies plact to each selected book and returns a script that reloads the list.
    /// </summary>
    private string PlMod()
    {
        String outstr="";
        string sbookid = Options.CheckInput(Request["sebookid"]);
        sbookid = PlMod1(sbookid);
        string[] arrdbid = sbookid.Split(',');
        // Each PlMod1 call settles the first id in the log and returns the rest. Splitting
        // "+15|3," gives two parts, so another call runs; "" gives one part and ends the loop.
        while (arrdbid.Length > 1)
        {
            sbookid = PlMod1(sbookid);
            arrdbid = sbookid.Split(',');
        }
        string plact = Options.CheckInput(Request["plact"]);
        // An empty zbookid means every box toggled in the log ended unchecked; the alert reports
        // an invalid selection.
        if (zbookid != "")
        {
            // Removes the trailing comma; Substring(1) then drops each entry's sign before ModBook
            // splits it.
            zbookid = zbookid.Substring(0, zbookid.Length - 1);
            string[] bookidarr = zbookid.Split(',');
            switch (plact)
            {
                case "plzx":
                    for (int i = 0; i < bookidarr.Length; i++)
                    {
                        this.ModBook(Options.CheckInput(bookidarr[i].Substring(1)),"plzx");
                    }
                    break;
                case "plgs":
                    for (int i = 0; i < bookidarr.Length; i++)
                    {
                        this.ModBook(Options.CheckInput(bookidarr[i].Substring(1)), "plgs");
                    }
                    break;
                case "plhf":
                    for (int i = 0; i < bookidarr.Length; i++)
                    {
                        this.ModBook(Options.CheckInput(bookidarr[i].Substring(1)), "plhf");
                    }
                    break;
            }
        }
        else
        {
            outstr += "<script>alert(\"选择无效！\");</script>";
        }
        // Reloads the list with the same sort, page and filters.
        outstr += "<script>window.location='bookshow.aspx?order=" + orderby + "&dqpage=" + dqpage + findstr + "';</script>";
        return outstr;
    }
    /// <summary>
    /// Takes a comma-terminated log, settles its first entry, and returns all entries with a
    /// different id, each with its comma. Entries with the first entry's id are counted by sign,
    /// and the first entry itself counts as a check. If checks and unchecks differ, the box is
    /// still checked and the first entry goes into zbookid. Example: "+12|0,+15|3,-12|0," counts
    /// one check and one uncheck for 12, so 12 is dropped and "+15|3," is returned.
    /// </summary>
    private string PlMod1(string ss)
    {
        string mstr = "";        
        int add=1,sub=0;
        // ss must hold at least one character, or Substring throws; plmodi's empty check prevents
        // an empty log from reaching here.
        ss = ss.Substring(0, ss.Length - 1);
        string[] arru = ss.Split(',');
        for(int i=1;i<arru.Length;i++)
        {
            if(arru[0].Substring(1)!=arru[i].Substring(1))
            {
                mstr = mstr + arru[i] + ",";
            }
            else
            {
                if(arru[i].Substring(0,1)=="+")
                {
                  add = add + 1  ;
                }else
                {
                    sub = sub + 1;
                }
            }
        }
        if (add != sub)
        {
            zbookid = zbookid + arru[0] + ",";
        }
        return mstr;
    }
}
