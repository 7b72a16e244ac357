/*
 * Lists, edits and creates the departments of the session's dwid and renumbers the borrowing cards
 * of one department. Page_Load first runs any save handler (bansave, resetjsz or savelj). These
 * handlers may rewrite the act and ban fields before the switch picks the view, so a save falls
 * through to a fresh form or list. NewBanBox serves editban and newlj and BanList serves
 * everything else; each returns HTML that is appended to PgTxt.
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
    protected string PgTxt="";
    /// <summary>
    /// The request's act, which the save handlers may change to steer the view that follows.
    /// </summary>
    private string act="";
    private int dwid;
    /// <summary>
    /// 0 when the request gives none; NewBanBox then shows an empty form.
    /// </summary>
    private int ban;
    protected void Page_Load(object sender, EventArgs e)
    {
        dwid=Convert.ToInt32(Session["dwid"]);
        ban=Convert.ToInt32(Request["ban"]);
        if (dwid <= 0)
        {
            Response.Redirect("../Login.aspx");
        }
        act=Convert.ToString(Request["act"]);
        // The handlers are separate ifs that run before the switch because each may reset act. Act
        // values are compared case-sensitively, so resetjsz and resetJszBox lead to different
        // paths.
        if(act=="bansave")
        {
            PgTxt=PgTxt+SaveBan();
        }
        if(act=="resetjsz")
        {
            PgTxt=PgTxt+ResetJsz();
        }
        if(act=="savelj")
        {
            PgTxt=PgTxt+SaveLJ();
        }
        switch(act)
        {
            case "editban":
            case "newlj":
                PgTxt=PgTxt+NewBanBox();
                break;
            
            default:
                PgTxt=PgTxt+BanList();
                break;
        }
    }
    
    /// <summary>
    /// Passes the entered name with id 0 and the current year to GradeEdit, then sets act to
    /// editban so the department form is shown again.
    /// </summary>
    private string SaveLJ()
    {
        string resultstring="";
        string ljname=PublicFun.Options.CheckInput(Request["ljname"]);
        PublicFun.UsersSet.GradeEdit(0,"其它",ljname,DateTime.Now.Year);
        act="editban";
        return resultstring;
    }
    
    /// <summary>
    /// BanEdit's return is treated as error text. Non-empty text is shown on the page and in an
    /// alert, and act stays bansave. Empty text clears act and ban, so the plain list follows.
    /// </summary>
    private string SaveBan()
    {
        string resultstring="";
        int nj=Convert.ToInt32(Request["njid"]);
        string banname=PublicFun.Options.CheckInput(Request["banname"]);
        resultstring=PublicFun.UsersSet.BanEdit(ban,nj,banname);
        if(resultstring!="")
        {
            resultstring=resultstring+@"<script>alert("""+resultstring+@""");</script>";
        }else{
            act="";
            ban=0;
        }
        return resultstring;
    }
    
    /// <summary>
    /// Renders the department form, which posts to bansave with the current ban. A positive ban
    /// with a v_ban match preselects its nj in the parent select and fills the name box; otherwise
    /// nothing is preselected and the name is empty.
    /// </summary>
    private string NewBanBox()
    {
        string resultstring="";
        int njid=0;
        string banname="";
        DataSet ds;
        if(ban>0)
        {
            ds=PublicFun.DataBase.DoSqlCommandData("select nj,lj,ban from v_ban where id="+ban);
            if(ds.Tables[0].Rows.Count>0)
            {
                njid=Convert.ToInt32(ds.Tables[0].Rows[0]["nj"]);
                banname=Convert.ToString(ds.Tables[0].Rows[0]["ban"]).Trim(); 
            }
        }
        resultstring=resultstring+@"<div>
";
        resultstring=resultstring+@"<form method=""post"" id=""editform"" action=""?act=bansave&ban="+ban+@""">
";
        resultstring=resultstring+@"<table>
";
        resultstring=resultstring+@"<tr><td align=""right"">所在部门：</td><td>";
        ds=PublicFun.DataBase.DoSqlCommandData("select id,nianjiname,ljname from nianjis where dw="+dwid);
        resultstring=resultstring+"<select name=\"njid\">";
        foreach (DataRow dr in ds.Tables[0].Rows) 
        {
            resultstring=resultstring+"<option value=\""+dr["id"]+"\"";
            if(Convert.ToInt32(dr["id"])==njid)
            {
                resultstring=resultstring+" selected";
            }
            resultstring=resultstring+">"+HttpUtility.HtmlEncode(dr["ljname"])+"</option>";
        }
        resultstring=resultstring+@"</select><a href='?act=newlj' title='新建部门'><img src='../images/yknew.gif' border=0/></a>";
        resultstring=resultstring+@"</td><td>选择部门</td></tr>";
        resultstring=resultstring+@"<tr><td align=""right"">子部门：</td><td><input type=""text"" name=""banname"" value="""+HttpUtility.HtmlEncode(banname)+@"""></td><td>与学籍库一致的班名，如1班，2班</td></tr>";
        resultstring=resultstring+@"<tr><td></td><td><input type=""submit"" name=""njOK"" value=""提交""></td><td></td></tr>";
        resultstring=resultstring+@"</table>
";
        resultstring=resultstring+@"</form>
";
        resultstring=resultstring+@"</div>
";
        resultstring=resultstring+@"<div>注意，如果选择的所在年级、班名与学籍库中不一致，将无法导入学籍库中的学生数据。</div>
";
        // For act newlj an absolutely positioned overlay with its own form posts ljname to savelj;
        // its close button only hides the overlay.
        if(act=="newlj")
        {
            resultstring=resultstring+@"<div id=""inputdiv"" style=""top:100px;left:50px;width:400px;position:absolute;background-color:#97A3CF;padding:10px;border:solid 2px #666666;text-align:left"">
";
            resultstring=resultstring+@"<form method=""post"" action=""?act=savelj"">
";
            resultstring=resultstring+@"<table>
";
            resultstring=resultstring+@"<tr><td align='right'>请输入新的部门名:</td><td><input type='text' name='ljname' value=''><br/><br/><span style='color:#ccc;font-size:11px;'>比如三年级,销售部,其下还可以建立二级部门.</span></td><td></td></tr>
";
            resultstring=resultstring+@"<tr><td align='right'></td>";
            resultstring=resultstring+"<td><input type='submit' name='savenj' value='保存'>";
            resultstring=resultstring+"<input type=\"button\" name=\"B2\" value=\"关闭\" onclick=\"javascript:document.getElementById('inputdiv').style.display='none';\">";
            resultstring=resultstring+"</td><td style='color:#ccc'></td></tr>\r\n";
            resultstring=resultstring+@"</table>
";
            resultstring=resultstring+@"</form>
";
            resultstring=resultstring+@"</div>
";
        }
        return resultstring;
    }
    
    /// <summary>
    /// Renders the readers of department ban from JieShuZheng, sorted by name, each with edit and
    /// borrowing links keyed by its id and card. A breadcrumb built from the v_ban row is prefixed
    /// when that row exists.
    /// </summary>
    private string StudentList()
    {
        string resultstring="";
        string defaultStr="0";
        resultstring=resultstring+@"<div><table width=""600"" id=""maintable"">
";
        resultstring=resultstring+@"<tr><td>姓名</td><td>性别</td><td>出生年月</td><td>借书证</td><td>操作</td></tr>
";
        DataSet ds=PublicFun.DataBase.DoSqlCommandData("select sex,birthday,id,userTrueName,jieshuCard from JieShuZheng where banid="+ban+" order by usertruename");
        foreach (DataRow dr in ds.Tables[0].Rows) 
        {
            if( defaultStr == "0")defaultStr = Convert.ToString(dr["jieshuCard"])+"";
            resultstring=resultstring+@"<tr>";
            resultstring=resultstring+@"<td>"+HttpUtility.HtmlEncode(dr["usertruename"].ToString().Trim())+"</td>";
            resultstring=resultstring+@"<td>"+dr["sex"].ToString().Trim()+"</td>";
            resultstring=resultstring+@"<td>"+Convert.ToDateTime(dr["birthday"]).ToString("yyyy-MM")+"</td>";
            resultstring=resultstring+@"<td>"+dr["jieshuCard"].ToString().Trim()+"</td>";
            resultstring=resultstring+@"<td>";
            resultstring=resultstring+"<a href=\"JieShuZheng.aspx?act=find&banid="+ban+"&userid="+dr["id"]+"&userxz=0\" title=\"修改\"><img src=\"../images/ykedit.gif\" border=\"0\"/></a>";
            resultstring=resultstring+"<a href=\"../Admin/BookOutIn.aspx?readcode="+dr["jieshuCard"].ToString().Trim()+"\" title=\"借书\"><img src=\"../images/ykout.gif\" border=\"0\"/></a>";
            resultstring=resultstring+@"</td>";
            resultstring=resultstring+@"</tr>
";
        }
        resultstring=resultstring+@"</table></div>
";
        string banName="";
        ds=PublicFun.DataBase.DoSqlCommandData("select * from v_ban where id="+ban);
        if(ds.Tables[0].Rows.Count>0)
        {
            banName=@"<a href=""../Admin/Main.aspx"">"+ds.Tables[0].Rows[0]["dwname"].ToString().Trim()+@"</a> >> <a href=""?ban=0"">所有部门</a> >> "+HttpUtility.HtmlEncode(ds.Tables[0].Rows[0]["nianji"].ToString().Trim()+ds.Tables[0].Rows[0]["ban"].ToString().Trim());
        }
        resultstring=@"<br/>
"+
        "<div>"+banName+"</div>\r\n<br/>\r\n"
        +resultstring;
        return resultstring;
    }
    
    /// <summary>
    /// Renders dwid's department table sorted by lj then ban, with links to reader management and
    /// to the card reset box. The edit and new links appear only when DZ_DWNAME is empty. The
    /// breadcrumb is prefixed last, and for act resetJszBox an overlay form is appended that posts
    /// startjsz to resetjsz with the current ban.
    /// </summary>
    private string BanList()
    {
        string resultstring="";
        DataSet ds=PublicFun.DataBase.DoSqlCommandData("select * from v_ban where dwid="+dwid+" order by lj,ban");
        resultstring=resultstring+@"<tr>
";
        resultstring=resultstring+@"<td>部门</td>
";
        resultstring=resultstring+@"<td>子部门</td>
";
        resultstring=resultstring+@"<td>操作</td>
";
        resultstring=resultstring+@"</tr>
";
        foreach (DataRow dr in ds.Tables[0].Rows) 
        {
            resultstring=resultstring+@"<tr>";
            resultstring=resultstring+@"<td>"+HttpUtility.HtmlEncode(dr["lj"].ToString().Trim())+"</a></td>";
            resultstring=resultstring+@"<td><a href=""JieShuZheng.aspx?act=find&banid="+dr["id"]+@""">"+HttpUtility.HtmlEncode(dr["ban"].ToString().Trim())+@"</a></td>";
            resultstring=resultstring+@"<td>";
            if (PublicFun.Options.DZ_DWNAME=="" )
            {
                resultstring=resultstring+"<a href=\"?act=editban&ban="+dr["id"]+"\" title=\"修改部门设置\"><img src=\"../images/ykedit.gif\" border=\"0\">修改</a>";
            }
            resultstring=resultstring+"<a href=\"JieShuZheng.aspx?act=find&banid="+dr["id"]+"\" title=\"成员管理\"><img src=\"../images/ykgroup.gif\" border=\"0\">读者管理</a>";
            // This link sets act=resetJszBox and ban, so the reload draws the list plus the reset
            // overlay for that department.
            resultstring=resultstring+"<a href=\"?act=resetJszBox&ban="+dr["id"]+"\" title=\"重置借书证号\"><img src=\"../images/ykset.gif\" border=\"0\">重置借书证</a>";
            resultstring=resultstring+@"</td>";
            resultstring=resultstring+@"</tr>
";  
        }
        resultstring=@"<table width=""600"" id=""maintable"">
"+
        resultstring+
        @"</table>
";
        if (PublicFun.Options.DZ_DWNAME == "")
        {
            resultstring = "<div><a href=\"?act=editban\" title=\"新建部门\"><img src=\"../images/yknew.gif\" border=\"0\"></a></div><br/>\r\n<div>" + resultstring + "</div>";
        }
        resultstring=@"<br/>
<div><a href=""../Admin/Main.aspx"">"+Session["dwname"]+@"</a> >> 所有部门</div>
<br/>
"+
        resultstring;
        if(act=="resetJszBox")
        {
            resultstring=resultstring+@"<div id=""inputdiv"" style=""top:100px;left:50px;width:400px;position:absolute;background-color:#97A3CF;padding:10px;border:solid 2px #666666;text-align:left"">
";
            resultstring=resultstring+"<div><form method=\"post\" id=\"resetjsz\" action=\"?act=resetjsz&ban="+ban+"\">请输入开始借书证号：<input type=\"text\" name=\"startjsz\" value=\"\">";
            resultstring=resultstring+"<span style='color:#CCC;font-size:11px;'><br/><br/>留空表示使用系统默认形式(建议留空)<br/>填入第一个读者的借书证号,比如:Read001,系统会自动生成Read002,Read003...<br/>警告!本操作将会同时修改使本部门所有借书证号!<br/><br/></span>\r\n";
            resultstring=resultstring+"<input type=\"submit\" name=\"resetjsz\" value=\"重置全班借书证\">";
            resultstring=resultstring+"<input type=\"button\" name=\"B2\" value=\"关闭\" onclick=\"javascript:document.getElementById('inputdiv').style.display='none';\">";
            resultstring=resultstring+"</form></div>\r\n";
            resultstring=resultstring+@"</div>
";
        }
        return resultstring;
    }

    /// <summary>
    /// Renumbers the cards of every reader in department ban of dwid, in name order, and always
    /// returns an empty string. With a start value, its trailing digits become a counter and the
    /// rest a prefix. Without one, each card is built from dwid and userid.
    /// </summary>
    private string ResetJsz()
    {
        string resultstring="";
        long starti=0;
        string starts="";
        int tlen=0;
        string jstr=PublicFun.Options.CheckInput(Request["startjsz"]);
        int i;
        if(jstr!="")
        {
            // Parses ever longer suffixes until one fails. For Read001, the suffixes 1, 01 and 001
            // parse and d001 fails at i=3, so starti is 1. An all-digit entry such as 123 never
            // fails and ends with i=-1.
            for(i=jstr.Length-1;i>=0;i--)
            {
                try{
                    starti=Int64.Parse(jstr.Substring(i));
                }catch{
                    break;
                }
            }
            // No trailing digits, or digits worth 0 such as Read000, leave starti at 0, and
            // nothing is changed.
            if(starti==0)return resultstring;
            if(i>=0)
            {
                // The prefix is everything before the digits, Read in the example; with i=-1 it
                // stays empty.
                starts=jstr.Substring(0,i+1);
            }
            // The counter width is the digit count, at least two: Read001 gives 3, and A1 gives 2,
            // producing A01, A02.
            tlen=jstr.Length-starts.Length;
            if(tlen<2)tlen=2;
        }
        // These zeros serve as a custom numeric format. Substring picks tlen of them, so 000 pads
        // 7 to 007 and leaves 1234 whole.
        string lstr="0000000000000000000000000000000000000000000000";
        DataSet ds;
        string jhzstr;
        ds=PublicFun.DataBase.DoSqlCommandData("select userid from JieShuZheng where banid="+ban+" and dwid="+dwid+" order by usertruename");
        foreach (DataRow dr in ds.Tables[0].Rows) 
        {
            if(jstr!="")
            {
                // Read001 yields Read001, Read002, Read003 for successive readers.
                jhzstr=starts+starti.ToString(lstr.Substring(0,tlen));
            }else{
                // The default card is 1, then dwid to three digits, then userid to eight, so dwid
                // 7 and userid 42 give 100700000042.
                jhzstr="1"+dwid.ToString(lstr.Substring(0,3))+Convert.ToInt32(dr["userid"]).ToString(lstr.Substring(0,8));
            }
            PublicFun.DataBase.SetJieShuZheng(0,Convert.ToInt32(dr["userid"]),jhzstr);
            starti++;
        }
        return resultstring;
    }
    
}
