/*
 * Manages the departments and sub-departments of the session's dwid and redirects to the login
 * when dwid is 0 or less. Page_Load first runs any saving action named by act (bansave, resetjsz
 * or savelj), which may change act and ban. Only then does it choose the view: NewBanBox's edit
 * form for editban or newlj, BanList otherwise. The ban query value names the sub-department being
 * edited or renumbered. ResetJsz renumbers every member's card from a typed starting number.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;


public partial class Users_Students : System.Web.UI.Page
{
    private int dwid, ban;
    protected string PgTxt = "";
    private string act = "";

    protected void Page_Load(object sender, EventArgs e)
    {
        dwid = Convert.ToInt32(Session["dwid"]);
        // A missing ban converts to 0, and NewBanBox then loads nothing and shows an empty form.
        ban = Convert.ToInt32(Request["ban"]);

        if (dwid <= 0 )
        {
            Response.Redirect("../Login.aspx");
        }
        act = Convert.ToString(Request["act"]);
        // These run before the view is chosen because they can rewrite act: SaveLJ turns it into
        // editban so the edit form returns with the new department listed, and a successful
        // SaveBan clears it so the list shows.
        if (act == "bansave")
        {
            PgTxt += SaveBan();
        }
        if (act == "resetjsz")
        {
            PgTxt += ResetJsz();
        }
        if (act == "savelj")
        {
            PgTxt += SaveLJ();
        }
        // Any other act falls through to the list, including bansave after a failed save, resetjsz
        // and resetJszBox.
        switch (act)
        {
            case "editban":
            case "newlj":
                PgTxt += NewBanBox();
                break;
            default:
                PgTxt += BanList();
                break;
        }
    }
    
    private string SaveLJ()
    {
        string txt = "";
        string ljname = PublicFun.Options.CheckInput(Request["ljname"]);
        int yid = DateTime.Now.Year;

        // GradeEdit receives 0, a fixed category label, the typed name and the current year.
        PublicFun.UsersSet.GradeEdit(0, "其它", ljname, yid);
        act = "editban";
        return txt;
    }

    private string SaveBan()
    {
        string txt = "";
        
        int njid = Convert.ToInt32(Request["njid"]);
        string banname = PublicFun.Options.CheckInput(Request["banname"]);
        // A non-empty result from BanEdit is treated as an error message and repeated in an alert;
        // an empty one counts as success and resets act and ban.
        txt = PublicFun.UsersSet.BanEdit(ban, njid, banname);
        if (txt != "")
        {
            txt = txt + "<script>alert(\"" + txt + "\");</script>";
        }
        else
        {
            act = "";
            ban = 0;
        }
        return txt;
    }

    private string NewBanBox()
    {
        string txt = "";
        int njid = 0;
        string bname = "";
        
        DataSet ds;
        // Only an existing sub-department (ban above 0) is read back to preselect its department
        // and fill in its name.
        if (ban > 0)
        {
            ds = PublicFun.DataBase.DoSqlCommandData("select nj,lj,ban from v_ban where id=" + ban);
            if (ds.Tables[0].Rows.Count > 0)
            {
                njid = Convert.ToInt32(ds.Tables[0].Rows[0]["nj"]);
                string lj = Convert.ToString(ds.Tables[0].Rows[0]["lj"]).Trim();
                bname = Convert.ToString(ds.Tables[0].Rows[0]["ban"]).Trim();
            }
        }

        txt += "<div>\r\n";
        // The form posts bansave with the same ban, so SaveBan passes that id, or 0 when none was
        // chosen, to BanEdit.
        txt += "<form method=\"post\" id=\"editform\" action=\"?act=bansave&ban="+ ban +"\">\r\n";
        txt += "<table>\r\n";
        txt += "<tr><td align=\"right\">所在部门：</td><td>";
        // Only departments of the session's dwid are offered, and the one matching njid is marked
        // selected.
        ds = PublicFun.DataBase.DoSqlCommandData("select id,nianjiname,ljname from nianjis where dw=" + dwid);
        txt += "<select name=\"njid\">";
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            txt += "<option value=\""+ dr["id"] + "\"";
            if (Convert.ToInt32(dr["id"]) == njid)
            {
                txt += " selected";
            }
            txt += ">"+ dr["ljname"] +"</option>";
        }
        // The new-department link reloads this page with act=newlj, which draws the overlay below
        // over the same form.
        txt += "</select><a href='?act=newlj' title='新建部门'><img src='../images/yknew.gif' border=0/></a>";
        txt += "</td><td>选择部门</td></tr>";
        txt += "<tr><td align=\"right\">子部门：</td><td><input type=\"text\" name=\"banname\" value=\"" + bname + "\"></td><td>与学籍库一致的班名，如1班，2班</td></tr>";
        txt += "<tr><td></td><td><input type=\"submit\" name=\"njOK\" value=\"提交\"></td><td></td></tr>";
        txt += "</table>\r\n";
        txt += "</form>\r\n";
        txt += "</div>\r\n";
        txt += "<div>注意，如果选择的所在年级、班名与学籍库中不一致，将无法导入学籍库中的学生数据。</div>\r\n";
        if (act == "newlj")
        {
            txt += "<div id=\"inputdiv\" style=\"top:100px;left:50px;width:400px;position:absolute;background-color:#97A3CF;padding:10px;border:solid 2px #666666;text-align:left\">\r\n";
            txt += "<form method=\"post\" action=\"?act=savelj\">\r\n";
            txt += "<table>\r\n";
            txt += "<tr><td align='right'>请输入新的部门名:</td><td><input type='text' name='ljname' value=''><br/><br/><span style='color:#ccc;font-size:11px;'>比如三年级,销售部,其下还可以建立二级部门.</span></td><td></td></tr>\r\n";
            txt += "<tr><td align='right'></td>";
            txt += "<td><input type='submit' name='savenj' value='保存'>";
            txt += "<input type=\"button\" name=\"B2\" value=\"关闭\" onclick=\"javascript:document.getElementById('inputdiv').style.display='none';\">";
            txt += "</td><td style='color:#ccc'></td></tr>\r\n";
            txt += "</table>\r\n";
            txt += "</form>\r\n";
            txt += "</div>\r\n";
        }
        return txt;
    }

    private string StudentList()
    {
        string txt = "";
        string jszstart = "0";
        txt += "<div><table width=\"600\" id=\"maintable\">\r\n";
        txt += "<tr><td>姓名</td><td>性别</td><td>出生年月</td><td>借书证</td><td>操作</td></tr>\r\n";
        
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select sex,birthday,id,userTrueName,jieshuCard from JieShuZheng where banid=" + ban + " order by usertruename");
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            if (jszstart == "0")
            {
                jszstart = Convert.ToString(dr["jieshuCard"]) + "";
            }
            txt += "<tr>";
            txt += "<td>" + dr["usertruename"].ToString().Trim() + "</td>";
            txt += "<td>" + dr["sex"].ToString().Trim() + "</td>";
            txt += "<td>" + Convert.ToDateTime(dr["birthday"]).ToString("yyyy-MM") + "</td>";
            txt += "<td>" + dr["jieshuCard"].ToString().Trim() + "</td>";
            txt += "<td>";
            txt += "<a href=\"jieshuzheng.aspx?act=find&banid=" + ban + "&userid=" + dr["id"] + "&userxz=0\" title=\"修改\"><img src=\"../images/ykedit.gif\" border=\"0\"/></a>";
            txt += "<a href=\"../BookOutIn.aspx?readcode=" + dr["jieshuCard"].ToString().Trim() + "\" title=\"借书\"><img src=\"../images/ykout.gif\" border=\"0\"/></a>";
            txt += "</td>";
            txt += "</tr>\r\n";
        }
        txt += "</table></div>\r\n";
        string title = "";
        ds = PublicFun.DataBase.DoSqlCommandData("select * from v_ban where id=" + ban);
        if (ds.Tables[0].Rows.Count > 0)
        {
            title = "<a href=\"../Main.aspx\">" + ds.Tables[0].Rows[0]["dwname"].ToString().Trim() + "</a> >> <a href=\"?ban=0\">所有部门</a> >> " + ds.Tables[0].Rows[0]["nianji"].ToString().Trim() + ds.Tables[0].Rows[0]["ban"].ToString().Trim();
        }
        txt = 
            "<br/>\r\n" +
            "<div>" + title + "</div>\r\n" +
            "<br/>\r\n" +
            txt;
        return txt;
    }

    private string BanList()
    {
        string txt = "";
        // Rows are limited to this dwid and ordered by department, then sub-department.
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select * from v_ban where dwid=" + dwid + " order by lj,ban");
        txt += "<tr>\r\n";
        txt += "<td>部门</td>\r\n";
        txt += "<td>子部门</td>\r\n";
        txt += "<td>操作</td>\r\n";
        txt += "</tr>\r\n";

        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            txt += "<tr>";
            txt += "<td>" + dr["lj"].ToString().Trim() + "</a></td>";
            txt += "<td><a href=\"jieshuzheng.aspx?act=find&banid=" + dr["id"] + "\">" + dr["ban"].ToString().Trim() + "</a></td>";
            txt += "<td>";
            // Each row passes its id as ban, so the edit form and the renumbering overlay both act
            // on that row.
            txt += "<a href=\"?act=editban&ban=" + dr["id"] + "\" title=\"修改部门设置\"><img src=\"../images/ykedit.gif\" border=\"0\"></a>";
            txt += "<a href=\"jieshuzheng.aspx?act=find&banid=" + dr["id"] + "\" title=\"成员管理\"><img src=\"../images/ykgroup.gif\" border=\"0\"></a>";
            txt += "<a href=\"?act=resetJszBox&ban=" + dr["id"] + "\" title=\"重置借书证号\"><img src=\"../images/ykreset.gif\" border=\"0\"></a>";
            txt += "</td>";
            txt += "</tr>\r\n";
        }
        // The rows are wrapped afterwards: first the table, then a new-entry link above it, then a
        // breadcrumb with the session's dwname on top.
        txt = "<table width=\"600\" id=\"maintable\">\r\n" + txt + "</table>\r\n";
        txt = "<div><a href=\"?act=editban\" title=\"新建部门\"><img src=\"../images/yknew.gif\" border=\"0\"></a></div><br/>\r\n<div>" + txt + "</div>";
        txt = 
            "<br/>\r\n<div><a href=\"../Main.aspx\">" + Session["dwname"] + "</a> >> 所有部门</div>\r\n<br/>\r\n" +
            txt;
        // The overlay's form posts resetjsz with the chosen ban, so Page_Load runs ResetJsz and
        // then shows the list again.
        if (act == "resetJszBox")
        {
            txt += "<div id=\"inputdiv\" style=\"top:100px;left:50px;width:400px;position:absolute;background-color:#97A3CF;padding:10px;border:solid 2px #666666;text-align:left\">\r\n";
            txt += "<div><form method=\"post\" id=\"resetjsz\" action=\"?act=resetjsz&ban=" + ban + "\">请输入开始借书证号：<input type=\"text\" name=\"startjsz\" value=\"\">";
            txt += "<span style='color:#CCC;font-size:11px;'><br/><br/>填入第一个读者的借书证号,比如:Read001,系统会自动生成Read002,Read003...<br/>警告!本操作将会同时修改使本部门所有借书证号!<br/><br/></span>\r\n";
            txt += "<input type=\"submit\" name=\"resetjsz\" value=\"重置全班借书证\">";
            txt += "<input type=\"button\" name=\"B2\" value=\"关闭\" onclick=\"javascript:document.getElementById('inputdiv').style.display='none';\">";
            txt += "</form></div>\r\n";
            txt += "</div>\r\n";
        }
        return txt;
    }

    /// <summary>
    /// Splits the typed start into a text prefix and a trailing number. Members in usertruename
    /// order get that number, then the next, each padded to the original digit count.
    /// </summary>
    private string ResetJsz()
    {
        string txt = "";
        long basenum = 0;
        string preStr = "";
        int numLen = 0;
        string jsz = PublicFun.Options.CheckInput(Request["startjsz"]);
        if (jsz == "")
        {
            return txt;
        }

        int i;
        // Walks back from the end, keeping the longest suffix that parses as a long; the first
        // failure, overflow included, stops the loop. For Read001: i=6 "1", i=5 "01" and i=4 "001"
        // parse to 1, and i=3 "d001" fails, so basenum is 1 and i is 3.
        for (i = jsz.Length - 1; i >= 0; i--)
        {
            try
            {
                basenum = long.Parse(jsz.Substring(i));
            }
            catch
            {
                break;
            }
        }
        // No trailing number, or one equal to 0 such as Read000, leaves every card unchanged.
        if (basenum == 0)
        {
            return txt;
        }
        // i reaches -1 only when the whole text parsed, and then the prefix stays empty.
        if (i >= 0)
        {
            preStr = jsz.Substring(0, i + 1);
        }
        // For Read001 the prefix is Read and numLen is 3.
        numLen = jsz.Length - preStr.Length;
        
        string zeroStr = "0000000000000000000000000000000000000000000000";
        // Only members of this sub-department within the session's dwid are renumbered.
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select id from JieShuZheng where banid=" + ban + " and dwid=" + dwid + " order by usertruename");
        string jszStr;
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            // A custom format of numLen zeros pads to at least that many digits: 1 becomes 001,
            // then 002. Once the number needs more digits, as 1000 does, it simply grows longer.
            jszStr = preStr + basenum.ToString(zeroStr.Substring(0, numLen));
            PublicFun.DataBase.SetJieShuZheng(0, Convert.ToInt32(dr["id"]), jszStr);
            basenum++;
        }
       
        return txt;
    }

}
