/*
 * Shows one electronic resource from eSource, chosen by the id query value, on one of three tabs
 * selected by stype: description, download links or user ratings. Page_Load first stores a posted
 * rating when act is addpinglun. It then renders the resource through Showinfo and only afterwards
 * builds the category tree with getCLassTxt, because Showinfo sets sClass, which decides which
 * tree branches open. Showinfo hides resources without approval unless session values mark the
 * viewer as the uploader, a unit manager or a system administrator. The tree and the breadcrumb
 * are both built by recursion over prefix-coded class codes.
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
    private int sdwid;
    private string sdwname = "";
    private int dwid;
    private int uid;
    /// <summary>
    /// Class code of the shown resource, set by Showinfo and read by getCLassTxt; it stays empty
    /// when the resource is not found or is hidden, which leaves the tree collapsed.
    /// </summary>
    private string sClass = "";
    /// <summary>
    /// Selected tab: 1 shows download links, 2 shows ratings, and any other value shows the
    /// description.
    /// </summary>
    private int stype;
    private int id;
    protected void Page_Load(object sender, EventArgs e)
    {
        sdwid = Convert.ToInt32(PublicFun.DataBase.ReadCookie2("sdwid"));
        sdwname = Convert.ToString(PublicFun.DataBase.ReadCookie2("sdwname"));
        if (sdwid == 0)
        {
            sdwname = PublicFun.Options.DwName(0);
        }

        id = Convert.ToInt32(Request["id"]);
        this.dwid = Convert.ToInt32(Session["readerdwid"]);
        // Reader id from the session; it is 0 when no reader is logged in, which hides the rating
        // form.
        uid = Convert.ToInt32(Session["readerid"]);

        stype = Convert.ToInt32(Request["stype"]);

        int dwid = Convert.ToInt32(Request["dwid"]);
        //添加评论
        string act = PublicFun.Options.GetTxt(Request["act"]);

        // The rating is handled before Showinfo runs, so a stored rating appears on the ratings
        // tab rendered in this same request, and the message from PingLunAdd appears above the
        // resource.
        if (act == "addpinglun")
        {
            PgTxt = PgTxt + AddPingLun();
        }

        if (dwid == 0)
        {
            dwid = sdwid;
        }
        else if (dwid == -1)
        {
            //没有学校资料
            dwid = 0;
        }
        PgTxt = PgTxt + Showinfo(id);
        ClassText = getCLassTxt();
    }


    /// <summary>
    /// Clamps the score to 0..5, so a posted 7 becomes 5 and -2 becomes 0. It stores the rating
    /// with type 2, the same btype that getPingLun reads back.
    /// </summary>
    private string AddPingLun()
    {
        string ret = "";
        int defen = Convert.ToInt32(Request["defen"]);
        int bid = Convert.ToInt32(Request["id"]);
        if (defen < 0) { defen = 0; }
        if (defen > 5) { defen = 5; }
        string atxt = PublicFun.Options.CheckInput(Request["content"]);
        ret = PublicFun.UsersSet.PingLunAdd(bid, 2, defen, atxt);
        return ret;
    }


    private string StoreInfo(int dwid)
    {
        string ret = "";




        return ret;
    }

    private string Showinfo(int sid)
    {
        string ret = "";
        // The left join supplies the uploading unit's dwname, which is null when no yk_dw row
        // matches.
        string sqltxt = "select top 1 eSource.*,yk_dw.dwname from eSource left join yk_dw on eSource.updwid=yk_dw.id where eSource.id=" + sid;
        DataSet dsbook = PublicFun.DataBase.DoSqlCommandData(sqltxt);

        if (dsbook.Tables[0].Rows.Count > 0)
        {

            DataRow dr = dsbook.Tables[0].Rows[0];
            int updwid = Convert.ToInt32(dr["updwid"]);
            int upuserid = Convert.ToInt32(dr["upuserid"]);
            int upuserxz = Convert.ToInt32(dr["upuserxz"]);
            int passed = Convert.ToInt32(dr["passed"]);

            // Any one of the four checks below grants viewing: the reader's own upload (upuserxz
            // 0), a manager with power 5 or more in the uploading unit, power 9 or more, or passed
            // above 0.
            int hasseeinto = 0;
            if (upuserxz == 0 && upuserid == Convert.ToInt32(Session["readerid"]))
            {
                //资料网上传的可以看
                hasseeinto = 1;
            }
            if (updwid == Convert.ToInt32(Session["dwid"]) && Convert.ToInt32(Session["userpower"]) >= 5)
            {
                //本单位的资料管理员或者更高权限可以看
                hasseeinto = 1;
            }
            if (Convert.ToInt32(Session["userpower"]) >= 9)
            {
                //系统管理员可以看
                hasseeinto = 1;
            }
            if (passed > 0)
            {
                hasseeinto = 1;
            }
            if (hasseeinto <= 0)
            {
                ret = "没有找到或者还没有审核通过！";
                return ret;
            }


            // Stored line breaks become br tags, and an empty description gets a placeholder text.
            string bookinfo = PublicFun.Options.GetTxt(dr["content"]).Replace("\r\n", "\r\n<br/>\r\n");
            if (bookinfo == "") { bookinfo = "暂无简介。"; }

            // The download and ratings tabs replace the description in the body area rather than
            // adding to it.
            if (stype == 1)
            {
                bookinfo = getfileUrl(dr["files"].ToString() + "",
                    Convert.ToInt32(dr["id"]), passed);
            }
            if (stype == 2)
            {
                //评论
                bookinfo = getPingLun(id);
            }
            string bname = PublicFun.Options.GetTxt(dr["title"]);
            string pic = PublicFun.Options.GetTxt(dr["picurl"]);

            if (pic == "")
            {
                pic = "BookPics/nopic.gif";
            }
            else
            {
                // Rewrites a stored ../Upfile/ path so it resolves as Upfile/ from this page.
                pic = pic.Replace("../Upfile/", "Upfile/");
            }

            sClass = dr["sclass"].ToString().Trim();

            string upusername = "";
            // When upuserxz is above 0 the uploader is looked up in adminuser by id, otherwise in
            // jieshuzheng by userid; an upuserid of 0 leaves the name blank.
            if (upuserid > 0)
            {
                if (upuserxz > 0)
                {
                    upusername = PublicFun.DataBase.DoSqlCommandFirst("select usertruename from adminuser where id=" + upuserid);
                }
                else
                {
                    upusername = PublicFun.DataBase.DoSqlCommandFirst("select usertruename from jieshuzheng where userid=" + upuserid);
                }
            }

            ret = ret + "<div class=\"bk\">\r\n";
            ret = ret + "  <div class=\"h\">\r\n";
            ret = ret + "  <div class=\"pic\"><img src=\"" + pic + "\" width='127' height='180'/></div>\r\n";
            ret = ret + "  <div class=\"con\">\r\n";
            ret = ret + "    <div class=\"t\">" + bname + "</div>\r\n<br/>\r\n";
            ret = ret + "<div class=\"i\">上传单位:" + PublicFun.Options.GetTxt(dr["dwname"]) + "</div>";
            ret = ret + "<div class=\"i\">上传人:" + upusername + "</div>";
            ret = ret + "<div class=\"c\">分类编号:" + PublicFun.Options.GetTxt(dr["sclass"]) + "</div>";
            ret = ret + "<div class=\"c\">下载次数:" + dr["clicked"] + "</div>";
            ret = ret + "  </div>\r\n";
            ret = ret + "  <div style=\"clear:both;\"></div>\r\n";
            ret = ret + "  </div>\r\n";
            ret = ret + "  <div style=\"font-size:14px;\">\r\n";
            ret = ret + "    <div style=\"float:left;width:100%;text-align:left;\">";

            // The active tab gets background #090 and the others #666; each tab links back here
            // with the same id and its own stype.
            string color1 = "#666", color2 = "#666", color3 = "#666";
            if (stype == 0) { color1 = "#090"; }
            if (stype == 1) { color2 = "#090"; }
            if (stype == 2) { color3 = "#090"; }

            ret = ret + "<a href=\"?id=" + dr["id"] + "&stype=0\" style=\"color:#FFF;height:30px;line-height:30px;background-color:" + color1 + ";width:90px;float:left;margin:10px;text-align:center;text-decoration:none;\">资源简介</a>";
            ret = ret + "<a href=\"?id=" + dr["id"] + "&stype=1\" style=\"color:#FFF;height:30px;line-height:30px;background-color:" + color2 + ";width:90px;float:left;margin:10px;text-align:center;text-decoration:none;\">资源下载</a>";
            ret = ret + "<a href=\"?id=" + dr["id"] + "&stype=2\" style=\"color:#FFF;height:30px;line-height:30px;background-color:" + color3 + ";width:90px;float:left;margin:10px;text-align:center;text-decoration:none;\">用户评价</a>";
            ret = ret + "</div>\r\n";
            ret = ret + "<div style=\"clear:both;\"></div>\r\n";
            ret = ret + "  </div>\r\n";
            ret = ret + "<hr/>\r\n<br/>\r\n";
            ret = ret + "  <div style=\"text-align:left;font-size:14px;padding:15px;\">" + bookinfo + "</div>\r\n";

            ret = ret + "</div>\r\n";
        }
        else
        {
            ret = ret + "<div>没有找到这本书。</div>\r\n";
        }


        return ret;
    }

    /// <summary>
    /// Builds the ratings tab: the rating form when allowed, followed by entries for the page's id
    /// field with btype 2, newest first, with the comment text HTML-encoded.
    /// </summary>
    private string getPingLun(int bid)
    {
        string ret = "";
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select * from PingLun where bid=" + id + " and btype=2 order by pldate desc");
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            ret = ret + "<div>\r\n";
            ret = ret + "<div><span style='float:left;width:90px;'>" + dr["defen"] + "分</span><span style='float:right;width:90px;'>" + dr["pldate"] + "</span></div>\r\n";
            ret = ret + "<div>" + HttpUtility.HtmlEncode(Convert.ToString(dr["content"])) + "</div>\r\n";
            ret = ret + "</div>\r\n";
        }
        return inputPingLunBox() + ret;
    }
    /// <summary>
    /// Returns nothing for visitors without a reader id. The form posts back with act=addpinglun
    /// and stype=2 so the saved rating shows on the ratings tab, and score 3 is checked by default.
    /// </summary>
    private string inputPingLunBox()
    {
        if (uid <= 0) { return ""; }
        string ret = "";
        ret = "<div>\r\n";
        ret = ret + "<form method=\"post\" action=\"?act=addpinglun&stype=2&id=" + id + "\">\r\n";
        ret = ret + "<table>\r\n";
        ret = ret + "<tr><td>得分：</td><td>";
        ret = ret + "<input type='radio' name=defen value='0'/>0分 ";
        ret = ret + "<input type='radio' name=defen value='1'/>1分 ";
        ret = ret + "<input type='radio' name=defen value='2'/>2分 ";
        ret = ret + "<input type='radio' name=defen value='3' checked/>3分 ";
        ret = ret + "<input type='radio' name=defen value='4'/>4分 ";
        ret = ret + "<input type='radio' name=defen value='5'/>5分 ";
        ret = ret + "</td></tr>\r\n";
        ret = ret + "<tr><td>文字评论：</td><td><textarea name='content' style='width:250px;height:50px;'></textarea></td></tr>\r\n";
        ret = ret + "<tr><td></td><td><input type='submit' value='提交'></td></tr>\r\n";
        ret = ret + "</table>\r\n";
        ret = ret + "</form>\r\n";
        ret = ret + "</div>\r\n";
        return ret;
    }
    private string getCLassTxt()
    {
        string ret = "";
        // PathStr is reset here and then extended by getClassTxt for each expanded level, so the
        // breadcrumb ends at the resource's class.
        PathStr = "您现的位置：<a href='Default.aspx'>首页</a> >> <a href='eSourceList.aspx'>全部电子资源</a>";
        ret = ret + "<ul style='margin-left: -20px;'>\r\n";
        ret = ret + "<li class='treeli'>\r\n";
        ret = ret + "<img src='images/tree_jian.gif'/>";
        ret = ret + "<a href=\"eSourceList.aspx\" title=\"所有分类\">所有分类</a>\r\n";
        ret = ret + getClassTxt("", sClass);
        ret = ret + "</li>\r\n";
        ret = ret + "</ul>\r\n";

        return ret;
    }
    /// <summary>
    /// Lists the children of theKey, which are codes one character longer that start with it, or
    /// the one-character roots when theKey is empty; any child that is a prefix of oldkey is
    /// expanded by recursion. For oldkey TP3, root T opens, then TP, then TP3, whose four-character
    /// children are listed; a level with no rows adds nothing, not even an empty ul.
    /// </summary>
    private string getClassTxt(string theKey, string oldkey)
    {
        string sqlText;
        string ret = "";
        if (theKey == "")
        {
            sqlText = "select id,classname,classcode from bookclass where len(classcode)=1";
        }
        else
        {
            sqlText =
            "select id,classname,classcode from bookclass where len(classcode)="
            + System.Convert.ToString(theKey.Length + 1)
            + " and left(classcode," + theKey.Length
            + ")='" + theKey + "'";
        }
        DataSet ds = PublicFun.DataBase.DoSqlCommandData(sqlText);
        if (ds.Tables[0].Rows.Count > 0)
        {
            ret = ret + "<ul style='padding-left: 15px;margin:0px;'>\r\n";
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                string key = dr["classcode"].ToString().Trim();
                if (oldkey.StartsWith(key) == true)
                {
                    ret = ret + "<li class='treeli'>\r\n";
                    ret = ret + "<img src='images/tree_jian.gif'/>";
                    ret = ret + "<a href=\"eSourceList.aspx?sClass=" + key + "\" title=\"" + dr["classname"].ToString().Trim() + "\">" + dr["classname"].ToString().Trim() + "</a>\r\n";
                    PathStr = PathStr + " >> <a href=\"eSourceList.aspx?sClass=" + key + "\" title=\"" + dr["classname"].ToString().Trim() + "\">" + dr["classname"].ToString().Trim() + "</a>";
                    ret = ret + getClassTxt(key, oldkey);
                }
                else
                {
                    ret = ret + "<li class='treeli'>\r\n";
                    ret = ret + "<img src='images/tree_jia.gif'/>";
                    ret = ret + "<a href=\"eSourceList.aspx?sClass=" + key + "\" title=\"" + dr["classname"].ToString().Trim() + "\">" + dr["classname"].ToString().Trim() + "</a>\r\n";
                }

                ret = ret + "</li>\r\n";
            }
            ret = ret + "</ul>\r\n";
        }
        return ret;
    }


    private string getfileUrl(string inTxt, int sid, int passed)
    {
        // Download links need a reader or user id in the session; otherwise a login prompt
        // replaces them.
        if (Convert.ToInt32(Session["readerid"]) <= 0 && Convert.ToInt32(Session["userid"]) <= 0)
        {
            return "请在<a href='Login.aspx'>登录</a>后下载。";
        }
        string ret = "";
        inTxt = inTxt.Trim();
        if (inTxt == "")
        {
            return ret;
        }

        // files holds comma-separated entries whose text before the first | is the display name.
        // fid is the entry's position in the full split, blanks included, so a,,b links fid 0 and
        // fid 2.
        string[] tmParr = inTxt.Split(',');
        for (int i = 0; i < tmParr.Length; i++)
        {
            if (tmParr[i].Trim() != "")
            {
                tmParr[i] = tmParr[i].Trim() + "|";
                string[] tmParr2 = tmParr[i].Split('|');

                ret = ret + "<img src=\"images/ico_down.gif\"/> <a href='eSourceDown.aspx?sid=" + sid + "&fid=" + i + "' target='_blank'>" + tmParr2[0].Trim() + "</a><br/>";

            }

        }
        // Drops the final br, five characters long, so no break follows the last link.
        if (ret.EndsWith("<br/>"))
        {
            ret = ret.Substring(0, ret.Length - 5);
        }
        return ret;
    }

    protected string PgTxt = "";
    protected string ClassText = "";
    protected string PathStr = "";
}
