/*
 * Renders and edits an admin list of audio-video items for the unit held in Session["dwid"].
 * Page_Load reads the filter, sort and paging values from the request. It applies a submitted edit
 * through EditBook, then appends the search form (FindBook) and the paged table (ShowBook) to
 * PgTxt. It runs ModBook last for state-change links. ShowBook fills findstr and dqpage, and
 * ModBook's redirect URL reuses them, so ShowBook has to run before ModBook. Records come from
 * mvview, while updates go to the mvunit and mvjb tables, always limited by dwid.
 */
using System;
using System.Data;
using System.Security.Permissions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.Profile;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;


public partial class Admin_SVgl : System.Web.UI.Page
{
    /// <summary>
    /// Accumulates all HTML produced during the request; every step appends to it rather than
    /// replacing it.
    /// </summary>
    protected string PgTxt = "";
    private int dwid;
    private int userid;
    /// <summary>
    /// Sort column from the query string; ShowBook resets it to "id" unless it appears in the Fzdok
    /// whitelist.
    /// </summary>
    private string orderby = "";
    /// <summary>
    /// WHERE-clause suffix built by ShowBook from the field filter and state filter; it starts with
    /// " and " so it can follow "dwid=...".
    /// </summary>
    private string sqlstr = "";
    private string fziduan = "";
    private string ftxt = "";
    /// <summary>
    /// Query-string fragment repeating the active filters, appended to every sort, page, detail and
    /// action link so they keep the current search.
    /// </summary>
    private string findstr = "";
    /// <summary>
    /// Set per row inside ShowBook's loop; when the edit panel is built they hold the mvunit id and
    /// mvid of the row being edited.
    /// </summary>
    private int id,infoid;
    /// <summary>
    /// State filter code; 9 means no state filter, and 0 (no request value) is turned into 9 by
    /// FindBook.
    /// </summary>
    private int fstate = 9;
    /// <summary>
    /// tCode of the row whose read-only detail panel is shown; EdittCode selects the row whose edit
    /// form is shown.
    /// </summary>
    private string FindtCode = "";
    private string EdittCode = "";
    private int dqpage = 0;

    protected void Page_Load(object sender, EventArgs e)
    {
        this.PgTxt += "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='SVgl.aspx'>音像资料管理</a></div>\r\n";
        // Convert.ToInt32 of a missing session value gives 0, so a session without a unit id fails
        // the check below.
        dwid = Convert.ToInt32(Session["dwid"]);
        if (dwid <= 0)
        {
            // Response.Redirect(string) ends the response, so nothing below runs for an
            // unauthenticated request.
            Response.Redirect("Login.aspx");
        }
        userid = Convert.ToInt32(Session["userid"]);

        orderby = PublicFun.Options.CheckInput(Request["order"]);
        fziduan = PublicFun.Options.CheckInput(Request["fziduan"]);
        ftxt = PublicFun.Options.CheckInput(Request["ftxt"]);
        // A missing fstate converts to 0; a non-numeric value would throw a FormatException here.
        fstate = System.Convert.ToInt16(Request["fstate"]);
        FindtCode = PublicFun.Options.CheckInput(Request["FindtCode"]);
        EdittCode = PublicFun.Options.CheckInput(Request["EdittCode"]);

        if (PublicFun.Options.CheckInput(Request["editlist"]) == "true")
        {
            // Runs before rendering so its redirect happens before any table is built; on a bad
            // price it only appends an alert script and rendering continues.
            EditBook();
        }

        // FindBook must run before ShowBook because it turns fstate 0 into 9, which ShowBook then
        // treats as no state filter.
        this.PgTxt += FindBook();
        this.PgTxt += ShowBook();

        if (PublicFun.Options.CheckInput(Request["modi"]) != "")
        {
            // Runs after ShowBook so findstr and dqpage are already set for the redirect back to
            // the list.
            ModBook();
        }
    }
    /// <summary>
    /// Builds the search form, posting back to SVgl.aspx with ftxt, the fstate radio group and the
    /// fziduan select, and pre-selects the current request values.
    /// </summary>
    private string FindBook()
    {
        string s = "";
        string[] Fzd ={ "tCode", "mvshelf",  "isrc", "mvname", "press", "pressdate", "price" };
        string[] Fzdtxt ={ "收藏号", "专柜号",  "ISRC号", "音像名", "出版社", "出版日期", "单价" };
        // State codes in the same order as the labels in Fzttxt; 9 is the no-filter choice.
        int[] Fzt ={ 9, 1, 5,4,8 };
        string[] Fzttxt ={ "全部", "借出", "库存","挂失","注销"};

        int i;

        s += "<form name=\"find1\" method=\"post\" action=\"SVgl.aspx\" >\r\n";
        s += "<table>\r\n";
        s += "<tr><td>查找条件：</td><td><input id=\"ftxt\" name=\"ftxt\" type=\"txt\" value=\"" + ftxt + "\"></td></tr>";

        s += "<tr><td>查找范围：</td><td>";
        if (fstate == 0) fstate = 9;//设置初始值
        // Marks as checked the radio whose code equals fstate; a code not in Fzt leaves none
        // checked.
        for (i = 0; i < 5; i++)
        {
            if (fstate == Fzt[i])
            {
                s += "<input name=\"fstate\" type=\"radio\" value=\"" + Fzt[i] + "\" checked=\"checked\" />" + Fzttxt[i];
            }
            else
            {
                s += "<input name=\"fstate\" type=\"radio\" value=\"" + Fzt[i] + "\" />" + Fzttxt[i];
            }
        }
        s += "</td></tr>";

      

        s += "<tr><td>查找项目：</td><td><select id=\"fziduan\" name=\"fziduan\" >";
        int j;
        for (j = 0; j < 7; j++)
        {
            if (fziduan == Fzd[j])
            {
                s += "<option value=\"" + Fzd[j] + "\" selected>" + Fzdtxt[j] + "</option>";
            }
            else
            {
                s += "<option value=\"" + Fzd[j] + "\">" + Fzdtxt[j] + "</option>";
            }
        }
        s+="</select></td></tr>";
        s += "<tr><td></td><td><input type=\"submit\" name=\"findrecord\" value=\"查找\">";
        s += "<input type=\"submit\" name=\"findrecord\" value=\"注销\">";
        s += "<input type=\"submit\" name=\"findrecord\" value=\"挂失\">";
        s += "<input type=\"submit\" name=\"outexcel\" value=\"生成电子表格\"></td></tr>";
        s += "</table>\r\n";
        s += "</form>\r\n";
        return s;
    }
    /// <summary>
    /// Counts the matching rows and pages them 20 at a time. It renders a sortable table with
    /// detail and edit links. It also collects into n the detail panel or edit form for the row
    /// named by FindtCode or EdittCode.
    /// </summary>
    private string ShowBook()
    {
        string isrc,mvshelf,tCode,mvname,press,pressdate,s="",n="";

        int state, maxRow, maxPage;
        double price=0;
        maxRow = 20;//每页几条
        maxPage = 1;
        string zt = "";
        string[] Fzdok ={ "id", "tCode", "mvshelf", "isrc", "mvname", "press", "pressdate", "price", "State" };
        // Only field names found in Fzdok are placed in the SQL; an unknown fziduan leaves no text
        // filter at all.
        if (fziduan != "" && ftxt != "" && Array.IndexOf(Fzdok, fziduan) >= 0)
        {
            sqlstr = " and " + fziduan + " like'%" + ftxt + "%'";
            findstr = "&fziduan=" + fziduan + "&ftxt=" + ftxt;
        }
        if (fstate != 9 && fstate != 0)
        {
            sqlstr += " and State=" + fstate;
            findstr += "&fstate=" + fstate;
        }
        if (orderby == "" || Array.IndexOf(Fzdok, orderby) < 0)
        {
            orderby = "id";//默认按原始录入顺序
        }
        DataSet tjds;
        tjds = PublicFun.DataBase.DoSqlCommandData("select tCode,mvshelf,isrc,mvname,press,pressdate,price,State from mvview where dwid=" + dwid + sqlstr);
        if (tjds.Tables[0].Rows.Count > 0)
        {
            // Ceiling division: for 45 rows, 45/20 = 2 and 2*20 = 40 < 45, so maxPage becomes 3.
            maxPage = tjds.Tables[0].Rows.Count / maxRow;
            if (maxPage * maxRow < tjds.Tables[0].Rows.Count)
                maxPage = maxPage + 1;
            dqpage = System.Convert.ToInt32(Request["dqpage"]);
            // A missing dqpage converts to 0 and is shown as page 1.
            if (dqpage == 0)
            {
                dqpage = 1;
            }


            string[] Fzd ={ "选择", "收藏号", "专柜号", "ISRC号", "音像名", "出版社", "出版日期", "单价", "状态", "主编", "借阅证", "年级", "班", "姓名","简介" };
            string[] Fzddb ={ " ", "tCode", "mvshelf", "isrc", "mvname", "press", "pressdate", "price", "State", "editor", "JieShuCard", "lj", "ban", "userTruename","mvcontent" };


            DataSet ds;
            // Same filter as the count query above, plus ordering, and it passes dqpage and maxRow
            // so only the current page's rows are returned.
            ds = PublicFun.DataBase.DoSqlCommandData("select id,mvid,tCode,mvshelf,isrc,mvname,press,pressdate,price,State,editor,mvcontent,JieShuCard,lj,ban,userTruename from mvview where dwid=" + dwid + sqlstr + " order by " + orderby + " asc", dqpage, maxRow);

            s += "<table width=\"1000\" id=\"maintable\"><tr>";
            int i3;
            // The first nine headers become sort links; the checkbox column sends order=" ", which
            // is not in Fzdok, so it falls back to sorting by id.
            for (i3 = 0; i3 < 9; i3++)
            {
                s += "<td><a href=\"?order=" + Fzddb[i3] + findstr + "\">" + Fzd[i3] + "</a></td>";
            }
            s += "<td>详细</td><td>编辑</td></tr>";
            int i1;
            for (i1 = 0; i1 < ds.Tables[0].Rows.Count; i1++)
            {
                DataRow dr = ds.Tables[0].Rows[i1];
                tCode = System.Convert.ToString(dr["tCode"]);
                mvshelf = System.Convert.ToString(dr["mvshelf"]);
                 
                isrc = System.Convert.ToString(dr["isrc"]);
                mvname = System.Convert.ToString(dr["mvname"]);
                press = System.Convert.ToString(dr["press"]);
                pressdate = System.Convert.ToString(dr["pressdate"]);
                price = 0;
                // A NULL price is shown as 0 rather than causing a conversion error.
                if (dr["price"] != DBNull.Value)
                {
                    price = Convert.ToDouble(dr["price"]);
                }
                state = System.Convert.ToInt16(dr["State"]);
                string sjkh;
                id = Convert.ToInt32(dr["id"]);
               infoid= Convert.ToInt32(dr["mvid"]);
                sjkh = Convert.ToString(dr["JieShuCard"]);

                // Maps the State code to the label shown in the table and the detail panels; the
                // codes match those used in FindBook and ModBook.
                switch (state)
                {
                    case 5:
                        zt = "库存";
                        break;
                    case 1: zt = "借出"; break;
                    case 4: zt = "挂失"; break;
                    case 8: zt = "注销"; break;
                }

                s += "<tr height=\"40\"><td><input name=\"c" + i1 + "\" type=\"checkbox\" value=\"\" /></td><td>" + tCode + "</td><td>" + mvshelf + "</td><td>" + isrc + "</td><td>" + mvname + "</td><td>" + press + "</td><td>" + pressdate + "</td><td>" + price + "</td><td>" + zt + "</td>";
                s += "<td><a href=\"?order=" + orderby + "&dqpage=" + dqpage + findstr + "&FindtCode=" + tCode + "\" title=\"详细\"><img src=\"../images/ykfind.gif\" border=\"0\"/></a></td>";
                s += "<td><a href=\"?order=" + orderby + "&dqpage=" + dqpage + findstr + "&EdittCode=" + tCode + "\" title=\"操作\"><img src=\"../images/ykedit.gif\" border=\"0\"/></a></td>";
                // The detail and edit panels are only built when the matching tCode is on the
                // current page, since only those rows are looped over.
                if (tCode.Trim() == FindtCode.Trim())//如果是查看该记录
                {

                    n += "<table><tr>\r\n";

                    // i5 runs 2..15 and reads Fzddb[i5-1], which covers indexes 1..14 and skips
                    // the checkbox column; at i5 = 9 (State) the numeric code is replaced by its
                    // label.
                    for (int i5 = 2; i5 < 16; i5++)
                    {

                        string str;
                        str = dr[Fzddb[i5 - 1]].ToString().Trim();
                        if (i5 == 9) str = zt;

                        switch (i5)
                        {
                            case 15://简介
                                n += "<td align=\"right\">" + Fzd[i5 - 1] + "：</td><td><textarea name=\"textjie\" cols=\"30\" rows=\"10\" readonly=\"readonly\">" + str + "</textarea></td>";
                                break;
                            default:
                                n += "<td align=\"right\">" + Fzd[i5 - 1] + "：</td><td>" + str + "</td>";
                                break;
                        }
                        // Closes a table row after i5 = 3, 6, 9, 12 and 15, so the first row holds
                        // two fields and the later rows hold three.
                        if (i5 % 3 == 0) n += "</tr><tr>";
                    }
                    n += "</tr></table>\r\n";
                }
                if (tCode.Trim() == EdittCode.Trim())
                {
                    n += "<table><tr>\r\n";
                    for (int i4 = 2; i4 < 16; i4++)
                    {
                        string str;
                        str = dr[Fzddb[i4 - 1]].ToString().Trim();
                        if (i4 == 9) str = zt;

                        // The cases listed here are shown as plain text: tCode, isrc, mvname,
                        // State, JieShuCard, lj, ban and userTruename. The default branch makes
                        // text inputs for mvshelf, press, pressdate, price and editor. The
                        // description gets a textarea named textjie. Those are the names EditBook
                        // reads.
                        switch (i4)
                        {
                            case 2:
                            case 4:
                            case 5://音像名
                            case 9://状态
                            case 11:
                            case 12:
                            case 13:
                            case 14:
                                
                                n += "<td align=\"right\">" + Fzd[i4 - 1] + "：</td><td>" + str + "</td>";
                                break;
                            case 15://简介
                                n += "<td align=\"right\">" + Fzd[i4 - 1] + "：</td><td><textarea name=\"textjie\" cols=\"30\" rows=\"10\" >" + str + "</textarea></td>";
                                break;
                            default:
                                n += "<td align=\"right\">" + Fzd[i4 - 1] + "：</td><td><input type=\"text\"  id=\"" + Fzddb[i4 - 1] + "\" name=\"" + Fzddb[i4 - 1] + "\" value=\"" + str + "\"/ ></td>";
                                break;
                        }
                        if (i4 % 3 == 0) n += "</tr><tr>";
                    }
                    n += "</table>\r\n";
                    n += "<input type=\"submit\" name=\"editOK\" value=\"保存修改\"><input type=\"hidden\" value=\"\" name=\"picurl\" id=\"picurl\"/>\r\n";
                    n += "<div id=\"bookselect\" style=\"position: absolute;top:85px;left:10px; width: 320px;background-color:#FF0;border:solid 1px #666;font-size:12px;padding:6px;display:none;\"></div>\r\n";
                    n += "<input type=\"button\" value=\"自动获取\" onclick=\"getbookinfo(0,0);\">\r\n";
                    n += "<input type=\"button\" name=\"B2\" value=\"关闭\" onclick=\"javascript:document.getElementById('inputdiv').style.display='none';\">\r\n";
                    // Items in state 5 get the zhuxiao and guashi links; items in state 4 or 8 get
                    // huifu; any other state gets none.
                    if (state == 5)
                    {
                        n += "<a href=\"?dqpage=" + dqpage + "&order=" + orderby + findstr + "&modi=zhuxiao" + "&id=" + id + "\">注销</a>\r\n";
                    }
                    else
                    {
                        n += "\r\n";
                    }
                    if (state == 5)
                    {
                        n += "<td><a href=\"?dqpage=" + dqpage + "&order=" + orderby + findstr + "&modi=guashi" + "&id=" + id + "\">挂失</a>\r\n";
                    }
                    else
                    {
                        n += "\r\n";
                    }
                    if (state == 4 || state == 8)
                    {
                         n += "<td><a href=\"?dqpage=" + dqpage + "&order=" + orderby + findstr + "&modi=huifu" + "&id=" + id + "\">恢复</a>\r\n";
                     }
                    else
                    {
                        n += "\r\n";
                    }

                    // Carries the mvunit id and mvid of the edited row to EditBook, which uses
                    // them to pick the rows to update.
                    n += "<input type=\"hidden\" name=\"mvunitid\" value=\"" + id + "\">";
                    n += "<input type=\"hidden\" name=\"mvid\" value=\"" + infoid + "\">";
                }
            }
            s += "</table><table><tr>";

            // Links every page and starts a new row of links after each 20.
            for (int i2 = 1; i2 <= maxPage; i2++)
            {
                s += "<td><a href=\"?dqpage=" + i2 + "&order=" + orderby + findstr + "\">" + i2 + "</a> </td> ";
                if (i2 % 20 == 0) s += "</tr><tr>";
            }
            s += "</Table>";
            s += "总计" + tjds.Tables[0].Rows.Count + "本书，每页" + maxRow + "本，共" + maxPage + "页，当前第" + dqpage + "页";

            if (FindtCode != "")
            {
                s += "<div id=\"inputdiv\" style=\"top:100px;left:50px;width:900px;position:absolute;background-color:#FFFF99;padding:10px;border:solid 2px #666666;text-align:left\">\r\n";
                s += n;
                s += "<input type=\"button\" name=\"B2\" value=\"关闭\" onclick=\"javascript:document.getElementById('inputdiv').style.display='none';\">\r\n";
                s += "</div>\r\n";
            }


            if (EdittCode != "")
            {
                s += "<div id=\"inputdiv\" style=\"top:100px;left:50px;width:900px;position:absolute;background-color:#97A3CF;padding:10px;border:solid 2px #666666;text-align:left\">\r\n";
                // The form posts with editlist=true so Page_Load calls EditBook, and it keeps the
                // current order, page and filters in the action URL.
                s += "<form name=\"formedit\" id=\"formedit\" method=\"post\" action=\"?editlist=true&order=" + orderby + "&dqpage=" + dqpage + findstr + "\" onsubmit=\"return checkedit()\"/>\r\n";
                s += n;
                s += "</form>\r\n";
                s += "</div>\r\n";
                s+="<script language=\"javascript\">";
                s+="function checkedit()";
                s+="{";
                // Client-side check that press and pressdate are non-empty and price is neither
                // empty nor "0"; the field ids are the Fzddb names given to the inputs.
                s+="if (trim(document.getElementById(\"press\").value)==\"\")";
                s+="{";
                s += "alert(\"出版社不能为空，请重新输入！\");";
                s+="document.getElementById(\"press\").focus();";
                s+=" return false;";
                s+=" }";
                s+="if (trim(document.getElementById(\"pressdate\").value)==\"\")";
                s+="{";
                s+="alert(\"出版日期不能为空，请重新输入！\");";
                s+="document.getElementById(\"pressdate\").focus();";
                s+=" return false;";
                s+=" }";
                s+="if (trim(document.getElementById(\"price\").value)==\"\"||trim(document.getElementById(\"price\").value)==\"0\")";
                s+="{";
                s+="alert(\"单价不合法，请重新输入！\");";
                s+="document.getElementById(\"price\").focus();";
                s+=" return false;";
                s+=" }";
                s+="}";
                s+="</script>";
                s += "<div style=\"display:none\"><iframe id=\"bookiframe\" src=\"about:blank\"></iframe></div>";
            }
        }
        return s;
    }
    /// <summary>
    /// Applies the state change named by modi to the mvunit row given by id, limited to the current
    /// dwid. It writes a BookLog entry, then redirects to the list. A modi value not listed does
    /// nothing and is simply returned.
    /// </summary>
    private string ModBook()
    {
        string modi = PublicFun.Options.CheckInput(Request["modi"]);
        int id = System.Convert.ToInt32(Request["id"]);
        string sqlStr = "";

        switch (modi)
        {
            case "guashi":
                // guashi sets State 4 and stamps theTime with the current server time.
                sqlStr = "update mvunit set State=4 ,theTime='" + System.DateTime.Now + "' where id=" + id + " and dwid=" + dwid;
                PublicFun.DataBase.DoSqlCommand(sqlStr);
                PublicFun.DataBase.BookLog(userid, id, 4, 0, "挂失此音像");
                 Response.Redirect("SVgl.aspx?order=" + orderby + "&dqpage=" + dqpage + findstr);
                break;
            case "zhuxiao":
                sqlStr = "update mvunit set State=8 ,theTime='" + System.DateTime.Now + "' where id=" + id + " and dwid=" + dwid;
                PublicFun.DataBase.DoSqlCommand(sqlStr);
                PublicFun.DataBase.BookLog(userid, id, 8, 0, "注销此音像");
                 Response.Redirect("SVgl.aspx?order=" + orderby + "&dqpage=" + dqpage + findstr);
                break;
            case "huifu":
                sqlStr = "update mvunit set State=5 ,theTime='" + System.DateTime.Now + "' where id=" + id + " and dwid=" + dwid;
                PublicFun.DataBase.DoSqlCommand(sqlStr);
                // The log code passed here is 2 while the row's State is set to 5.
                PublicFun.DataBase.BookLog(userid, id, 2, 0, "恢复正常音像");
                Response.Redirect("SVgl.aspx?order=" + orderby + "&dqpage=" + dqpage + findstr);
                break;
        }
        return modi;
    }
    /// <summary>
    /// Saves the edit form. The shared fields go to the mvjb row given by mvid and the shelf goes
    /// to the mvunit row given by mvunitid. Both updates are limited to the current dwid, and then
    /// the page redirects to the list.
    /// </summary>
    private string EditBook()
    {
        string press = PublicFun.Options.CheckInput(Request["press"]);
        string pressdate = PublicFun.Options.CheckInput(Request["pressdate"]);
        double  price;
        // A price that does not parse stops the method before any update; the appended script
        // shows an alert and steps the browser back.
        if (!double.TryParse(Request["price"], out price))
        {
            this.PgTxt += "<script>alert('单价不合法，请重新输入！');history.go(-1);</script>\r\n";
            return press;
        }
        string  mvshelf, editor;
        mvshelf = PublicFun.Options.CheckInput(Request["mvshelf"]);
        editor = PublicFun.Options.CheckInput(Request["editor"]);
        int infoid;
        string mls = PublicFun.Options.CheckInput(Request["textjie"]);
        infoid = Convert.ToInt32(Request["mvid"]);
        id = Convert.ToInt32(Request["mvunitid"]);
        dqpage = Convert.ToInt32(Request["dqpage"]);
        string sqlStr;
        // The subquery only matches when some mvunit row of this dwid references the mvid, so an
        // mvid from another unit updates nothing.
        sqlStr = "update mvjb set price=" + price + ",press='" + press + "',pressdate='" + pressdate + "',editor='" + editor + "',mvcontent='" + mls + "' where id=" + infoid + " and id in (select mvid from mvunit where dwid=" + dwid + ")";
        PublicFun.DataBase.DoSqlCommand(sqlStr);
        sqlStr = "update mvunit set mvshelf='" + mvshelf + "' where id=" + this.id + " and dwid=" + dwid;
        PublicFun.DataBase.DoSqlCommand(sqlStr);
        // Redirect ends the request, so the rendering in Page_Load never runs after a successful
        // save.
        Response.Redirect("SVgl.aspx?order=" + orderby + "&dqpage=" + dqpage + findstr);
        return press;
    }
}
