/*
 * Renders the unit administrator's reader-card page, with the unit taken from Session["dwid"].
 * Page_Load reads the action and the search filters from the request. It runs a card save or a
 * reader delete first, then appends the search form and, for a search, the result list to PgTxt.
 * The fields act, userid and userxz are shared between methods, and SaveJsz rewrites them so the
 * same request falls through into a fresh listing. Links in the list carry the current filters in
 * the query string, so each action redisplays the same search.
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

public partial class Users_JieShuZheng : System.Web.UI.Page
{
    /// <summary>
    /// Collects the page body from each step in order; the breadcrumb is put in front only at the
    /// end of Page_Load.
    /// </summary>
    protected string PgTxt = "";
    private int dwid;
    private int userid;
    private string act = "";
    private string xm = "";
    private string jsz = "";
    /// <summary>
    /// -1 is the value of the "all classes" option; Page_Load always replaces this default with the
    /// request value.
    /// </summary>
    private int banid = -1;
    /// <summary>
    /// Reader kind: in DelReader, "0" deletes from bbt_students and "1" deletes from ykuser.
    /// </summary>
    private int userxz;
    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing session value converts to 0, so a request with no unit is sent to the login
        // page.
        dwid = Convert.ToInt32(Session["dwid"]);
        if (dwid <= 0)
        {
            Response.Redirect("../Login.aspx");
        }
        act = Convert.ToString(Request["act"]);
        banid = Convert.ToInt32(Request["banid"]);
        xm = PublicFun.Options.CheckInput(Request["xm"]);
        jsz = PublicFun.Options.CheckInput(Request["jsz"]);
        userid = Convert.ToInt32(Request["userid"]);
        userxz = Convert.ToInt32(Request["userxz"]);
        // The save runs before the form and list are built, so the list shows the new card number;
        // SaveJsz sets act to "find", so the check below also runs.
        if (act == "savejsz")
        {
            PgTxt += this.SaveJsz();
        }
        // The delete also runs before rendering, but act stays "del", so only the search form
        // follows, with no result list.
        if (act == "del")
        {
            this.DelReader();
        }

        PgTxt += this.ShowinputBox();
        if (act == "find")
        {
            PgTxt += this.StudentList();
        }
        PgTxt = "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='JieShuZheng.aspx'>借书证管理</a></div>\r\n" + PgTxt;
    }

    /// <summary>
    /// Posts the popup's newjsz value with the reader kind and id to DataBase.SetJieShuZheng and
    /// returns that call's text as a message. It then zeroes userid and userxz so StudentList
    /// matches no row and skips the edit popup. It also switches act to "find" so Page_Load lists
    /// the search again.
    /// </summary>
    private string SaveJsz()
    {
        string TxtInfo = "";
        string newjsz = PublicFun.Options.CheckInput(Request["newjsz"]);
        TxtInfo = DataBase.SetJieShuZheng(userxz, userid, newjsz);
        act = "find";
        userxz = 0;
        userid = 0;
        return TxtInfo;
    }
    //删除本单位的一个读者（学生或教师）
    private void DelReader()
    {
        // id is the userid carried by the delete link in StudentList.
        int id = Convert.ToInt32(Request["id"]);
        // The kind lookup is limited to the session unit; a result other than "0" or "1" leaves
        // both deletes unrun.
        string xz = DataBase.DoSqlCommandFirst("select userxz from jieshuzheng where userid=" + id + " and dwid=" + dwid);
        if (xz == "0")
        {
            DataBase.DoSqlCommand("delete bbt_students where id=" + id, true);
        }
        if (xz == "1")
        {
            DataBase.DoSqlCommand("delete ykuser where id=" + id, true);
        }
    }
    /// <summary>
    /// Builds the search form, which posts back with act=find and refills the name and card fields
    /// with the current filter values.
    /// </summary>
    private string ShowinputBox()
    {
        string TxtInfo = "";

        TxtInfo += "<div><form method=\"post\" id=\"findform\" action=\"?act=find\">\r\n";
        TxtInfo += "<table>\r\n";
        TxtInfo += "<tr><td class='ltd'>借书证号：</td><td><input class='txt' type=\"text\" name=\"jsz\" value=\"" + jsz + "\"></td><td></td></tr>\r\n";
        TxtInfo += "<tr><td class='ltd'>姓名：</td><td><input class='txt' type=\"text\" name=\"xm\" value=\"" + xm + "\"></td><td class='suoming'>支持模糊查找，如“李”、“张”</td></tr>\r\n";
        TxtInfo += "<tr><td class='ltd'>班级：</td><td>";
        TxtInfo += "<select name=\"banid\" id=\"banid\">\r\n";
        // The "all" option is preselected only when banid is exactly -1.
        if (banid == -1)
        {
            TxtInfo += "<option value=\"-1\" selected>全部</option>\r\n";
        }
        else
        {
            TxtInfo += "<option value=\"-1\">全部</option>\r\n";
        }
        // Lists the classes of the session unit ordered by nj then ban; each label is lj trimmed
        // followed by ban, HTML-encoded.
        DataSet ds = DataBase.DoSqlCommandData("select id,lj,ban from v_ban where dwid=" + Session["dwid"] + " order by nj,ban");
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            if (banid == Convert.ToInt32(dr["id"]))
            {
                TxtInfo += "<option value=\"" + dr["id"] + "\" selected>" + HttpUtility.HtmlEncode(Convert.ToString(dr["lj"]).Trim() + dr["ban"]) + "</option>\r\n";
            }
            else
            {
                TxtInfo += "<option value=\"" + dr["id"] + "\">" + HttpUtility.HtmlEncode(Convert.ToString(dr["lj"]).Trim() + dr["ban"]) + "</option>\r\n";
            }
        }
        TxtInfo += "</select>\r\n";
        TxtInfo += "</td><td></td></tr>\r\n";
        TxtInfo += "<tr><td></td><td>";
        TxtInfo += "<a href='#' onclick='document.forms[\"findform\"].submit();' title='查找'><img src='../images/ykfind.gif' border='0'>查找</a>&nbsp;&nbsp;";
        // The "new" link reads the dropdown in the browser at click time and passes that class id
        // as bid.
        TxtInfo += "<a href='#'  onclick='location=\"StudentInfo.aspx?bid=\"+document.getElementById(\"banid\").value;' title='新建'><img src='../images/yknew.gif' border='0'>新建</a>";
        // Unlike the "new" link, batch import uses the banid from the request, not the dropdown's
        // current choice.
        TxtInfo += "&nbsp;&nbsp;<a href='StudentInputAll.aspx?ban=" + banid + "' title='批量导入'><img src='../images/ykfolder.gif' border='0'>批量导入</a>";
        TxtInfo += "&nbsp;&nbsp;<a href='#'  onclick='printJSZ();' title='打印条码'><img src='../images/ykprint.gif' border='0'>打印条码</a></td><td></td></tr>";
        TxtInfo += "</table>\r\n";
        TxtInfo += "</form></div>\r\n";
        return TxtInfo;
    }

    /// <summary>
    /// Builds a query on jieshuzheng from the filters and renders one table row per reader. act2
    /// picks extra work: "resetpass" resets a password before the query, and "edit" adds a popup
    /// form for the row matching userid and userxz.
    /// </summary>
    private string StudentList()
    {
        string act2 = Convert.ToString(Request["act2"]);
        string TxtInfo = "";
        string editTxt = "0";
        string wstr = "";
        int iSum = 0;
        // Resetting before the select lets the same response already show the unlocked icon for
        // that reader.
        if (act2 == "resetpass")
        {
            DataBase.ResetReaderPassword(userid, userxz, "123456");
        }

        // Only a negative banid means "no class filter", so banid 0 counts as a set condition and
        // passes this check.
        if (xm == "" && jsz == "" && banid < 0)
        {
            return "<script>alert('您必须设置一个查询条件！');</script>\r\n";
        }
        // Name is a substring match; for example, xm "李" adds usertruename like '%李%'.
        if (xm != "")
        {
            wstr += " and usertruename like '%" + xm + "%'";
        }
        // The card number must match exactly.
        if (jsz != "")
        {
            wstr += " and jieshucard='" + jsz + "'";
        }
        if (banid >= 0)
        {
            wstr += " and banid=" + banid;
        }

        // The unit condition goes first so every filter can start with "and"; for example, xm 李
        // and banid 3 give "where dwid=N and usertruename like '%李%' and banid=3".
        wstr = " where dwid=" + Session["dwid"] + wstr;
        wstr = "select * from jieshuzheng " + wstr + " order by bj,usertruename";

        TxtInfo += "<div></div>\r\n";

        TxtInfo += "<div><table width=\"600\" id=\"maintable\">\r\n";
        TxtInfo += "<tr><td>部门</td><td>姓名</td><td>借书证</td><td>操作</td></tr>\r\n";
        DataSet ds = DataBase.DoSqlCommandData(wstr);
        iSum = ds.Tables[0].Rows.Count;
        string vipTxt = "";
        string t;
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            // A blank card number is shown as 无 so the edit link still has visible text.
            t = Convert.ToString(dr["jieshucard"]);
            if (t == null)
            {
                t = "";
            }
            t = t.Trim();
            if (t == "")
            {
                t = "无";
            }
            if (editTxt == "0")
            {
                editTxt = Convert.ToString(dr["jieshuCard"]) + "";
            }
            TxtInfo += "<tr>";
            TxtInfo += "<td>" + HttpUtility.HtmlEncode(dr["bj"].ToString().Trim()) + "</td>";
            TxtInfo += "<td>" + HttpUtility.HtmlEncode(dr["usertruename"].ToString().Trim()) + "</td>";
            // The edit link reloads the same search with act2=edit and this row's userid and
            // userxz; only xm is URI-escaped.
            TxtInfo += "<td><a href=\"?act=find&act2=edit&xm=" + System.Uri.EscapeUriString(xm) + "&jsz=" + jsz + "&banid=" + banid + "&userid=" + dr["userid"] +
                "&userxz=" + dr["userxz"] + "\" title=\"编辑借书证\">" + t + "</a></td>";
            TxtInfo += "<td>";
            TxtInfo += "<a href=\"StudentInfo.aspx?id=" + dr["userid"] + "\" title=\"编辑\"><img src=\"../images/ykedit.gif\" border=\"0\"/></a>";
            TxtInfo += "<a href=\"?act=find&act2=resetpass&xm=" + System.Uri.EscapeUriString(xm) + "&jsz=" + jsz + "&banid=" + banid + "&userid=" + dr["userid"] +
                "&userxz=" + dr["userxz"] + "\" title=\"重置密码\">";
            // The unlocked icon marks a stored password equal to the default value that resetpass
            // writes.
            if (Convert.ToString(dr["password"]).Trim() == "123456")
            {
                TxtInfo += "<img src=\"../images/ykunlock.gif\" border=\"0\"/>";
            }
            else
            {
                TxtInfo += "<img src=\"../images/yklock.gif\" border=\"0\"/>";
            }
            TxtInfo += "</a>";

            TxtInfo += "<a href=\"?act=del&id=" + dr["userid"] + "\" title=\"删除\"><img src=\"../images/ykdel.gif\" border=\"0\"/></a>";
            TxtInfo += "<a href=\"../Admin/BookOptionRecord.aspx?readerid=" + dr["userid"] + "\" title=\"借阅记录\"><img src=\"../images/ykcount.gif\" border=\"0\"/></a>";
            TxtInfo += "<a href=\"../Admin/BookOutIn.aspx?readcode=" + (t) + "\" title=\"借书\"><img src=\"../images/ykout.gif\" border=\"0\"/></a>";
            TxtInfo += "</td>\r\n";
            TxtInfo += "</tr>\r\n";
            // The placeholder is cleared so the edit box starts empty instead of showing 无.
            if (t == "无")
            {
                t = "";
            }
            // Both id and kind must match, together with act2 "edit", for this row to fill the
            // popup.
            if (Convert.ToInt32(dr["userid"]) == userid && Convert.ToInt32(dr["userxz"]) == userxz && act2 == "edit")
            {
                vipTxt = vipTxt + "<table>\r\n";
                vipTxt = vipTxt + "<tr><td align=\"right\">班级：</td><td>" + HttpUtility.HtmlEncode(dr["bj"].ToString().Trim()) + "</td></tr>";
                vipTxt = vipTxt + "<tr><td align=\"right\">姓名：</td><td>" + HttpUtility.HtmlEncode(dr["usertruename"]) + "</td></tr>";
                vipTxt = vipTxt + "<tr><td align=\"right\">借书证：</td><td><input type=\"text\" id=\"newjsz\" name=\"newjsz\" value=\"" + t + "\"/></td></tr>";
                vipTxt = vipTxt + "</table>\r\n";
                vipTxt = vipTxt + "<script>\r\n";
                
                // Focusing and selecting the box lets typing replace the old number at once.
                vipTxt = vipTxt + "var jszin=document.getElementById(\"newjsz\");jszin.focus();jszin.select();\r\n";
               
                vipTxt = vipTxt + "</script>\r\n";
            }

        }
        TxtInfo += "</table></div>\r\n";
        TxtInfo += "<div>共找到" + iSum + "人。</div>\r\n";
        // The form posts to act=savejsz with the filters and target reader, so the next request
        // saves and then relists the same search.
        if (userid > 0 && act2 == "edit")
        {
            TxtInfo += "<div id=\"inputdiv\" style=\"top:170px;left:220px;width:260px;position:absolute;background-color:#FFFF99;padding:10px;border:solid 2px #666666;text-align:left\">\r\n";
            TxtInfo += "<form method=\"post\" action=\"?act=savejsz&xm=" + System.Uri.EscapeUriString(xm) + "&jsz=" + jsz + "&banid=" + banid + "&userid=" + userid + "&userxz=" + userxz + "\">\r\n";
            TxtInfo += vipTxt;
            TxtInfo += "<input type=\"submit\" name=\"newjsOK\" value=\"确定\">\r\n";
            // Cancel only hides the popup in the browser; nothing is sent to the server.
            TxtInfo += "<input type=\"button\" name=\"B2\" value=\"取消\" onclick=\"javascript:document.getElementById('inputdiv').style.display='none';\">\r\n";
            TxtInfo += "</form>\r\n";
            TxtInfo += "</div>\r\n";
        }
        return TxtInfo;
    }
}
