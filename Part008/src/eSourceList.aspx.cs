/*
 * Lists eSource records to users whose userpower is at least 5, with pass, unpass and delete
 * actions driven by the query-string act and id. Page_Load runs DelSource or PassSource first, so
 * the list that ReadESourceList reads afterwards already reflects the change; it then puts the
 * breadcrumb in front of PgTxt. DelSource, PassSource and the default listing all filter on the
 * session's dwid through updwid. With stype=1, the list instead shows the current uid's own
 * records that have upuserxz=1. The files column holds comma-separated name|path entries, which
 * both DelSource and getfileUrl split.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;

public partial class Users_eSourceList : System.Web.UI.Page
{
    protected string PgTxt = "";
    private int dwid;
    
    private int uid;
    private int upower;
    private int sid;

    private string act = "";
   

    protected void Page_Load(object sender, EventArgs e)
    {
        uid = Convert.ToInt32(Session["userid"]);
        dwid = Convert.ToInt32(Session["dwid"]);
         upower = Convert.ToInt32(Session["userpower"]);
        // A missing userpower converts to 0 and is redirected.
        if (upower < 5)
        {
            Response.Redirect("Login.aspx");
        }

        // A missing id converts to 0.
        sid = Convert.ToInt32(Request["id"]);

       

        act = Convert.ToString(Request["act"]);
        if (act == "del")
        {

            DelSource(sid);

        }
        // Both act values go to the same method, which chooses the passed value from the string.
        if (act == "pass" || act == "nopass")
        {

            PassSource(act,sid);

        }
        dwid = Convert.ToInt32(Session["dwid"]);
        PgTxt += ReadESourceList();
        PgTxt = "<div class=\"upath\">您的位置： <a href='Main.aspx'>首页</a> >> <a href='eSourceList.aspx'>电子资料管理</a></div>\r\n" + PgTxt;
    }
    private string DelSource(int sid)
    {
        string outStr = "";


        string picurl = "";
        string files = "";
        // Because of the updwid condition, a record of another dwid returns no row, so picurl and
        // files stay empty and no file is deleted.
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select * from eSource where id=" + sid+" and updwid="+dwid);
        if (ds.Tables[0].Rows.Count > 0)
        {
            DataRow dr = ds.Tables[0].Rows[0];
            picurl = dr["picurl"]+"";
            files = dr["files"]+"";
        }
        if (picurl.Trim() != "")
        {
            picurl = Server.MapPath(picurl);
            if (System.IO.File.Exists(picurl))
            {
                System.IO.File.Delete(picurl);
            }
        }
        if (files.Trim() != "")
        {

            string[] fjs = files.Split(',');
            for (int i = 0; i < fjs.Length; i++)
            {
                // Appending "||||" guarantees that index 1 exists after Split('|'). For example,
                // "a.pdf" becomes ["a.pdf","","","",""] and is skipped, while
                // "a.pdf|../Upfile/x.fj" gives "../Upfile/x.fj" at index 1.
                fjs[i] = fjs[i] + "||||";
                string[] infixs = fjs[i].Split('|');
                infixs[1] = infixs[1].Trim();
                if (infixs[1] != "")
                {
                    infixs[1] = Server.MapPath(infixs[1]);
                    if (System.IO.File.Exists(infixs[1]))
                    {
                        System.IO.File.Delete(infixs[1]);
                    }
                }
            }


        }


        // The files are removed before the row, and this delete uses the same id and updwid
        // filter.
        PublicFun.DataBase.DoSqlCommand("delete eSource where id=" + sid+" and updwid="+dwid);
        return outStr;
    }
    private string PassSource(string doact,int sid)
    {
        string outStr = "";


        if (doact=="pass")
        {
            // passed is stored as 1 or 0; the listing treats any value below 1 as not yet
            // reviewed.
            PublicFun.DataBase.DoSqlCommand("update eSource set passed=1 where id=" + sid + " and updwid=" + dwid);
        
        }
        if (doact == "nopass")
        {
            PublicFun.DataBase.DoSqlCommand("update eSource set passed=0 where id=" + sid + " and updwid=" + dwid);
        }

        return outStr;
    }


    private string ReadESourceList()
    {
        string TmpTxt = "";
     
        // A missing or zero stype falls through to the dwid listing.
        int stype = Convert.ToInt32(Request["stype"]);
        int iPage = Convert.ToInt32(Request["page"]);
        if (iPage <= 0)
        {
            iPage = 1;
        }
        int mPage = 0;
        int iCount = 0;
        // Paging happens in memory: every matching row is loaded, and only the slice for iPage is
        // rendered.
        int pageSize = 10;
        int i;
        string strSql = "";
        if (stype == 1)
        {
            strSql = "select * from eSource where upuserid=" + uid + " and upuserxz=1 order by id desc";
        }
        else
        {
            strSql = "select * from eSource where updwid=" + dwid + " order by id desc";
        }

        DataSet ds = PublicFun.DataBase.DoSqlCommandData(strSql);
        TmpTxt += "<div><table width=\"800\" id=\"maintable\">\r\n";
        TmpTxt += "<tr>\r\n";
        TmpTxt += "<td>ID</td>\r\n";
        TmpTxt += "<td>标题</td>\r\n";
        TmpTxt += "<td>简介</td>\r\n";

        TmpTxt += "<td>文件列表</td>\r\n";


        TmpTxt += "<td>操作</td>\r\n";
        

        TmpTxt += "</tr>\r\n";
        iCount = ds.Tables[0].Rows.Count;
        // Ceiling division, so 25 rows with pageSize 10 gives (25+9)/10 = 3 pages, and 0 rows
        // gives 0 pages.
        mPage = (iCount + pageSize - 1) / pageSize;

        // For page 3 of 25 rows, i runs from 20 to 29, and the i < iCount guard stops output after
        // row 24; a page beyond mPage renders no rows.
        for (i = (iPage - 1) * pageSize; i < pageSize * iPage; i++)
        {
            if (i < iCount)
            {

                DataRow fbook = ds.Tables[0].Rows[i];
                // Starts as the link that sets passed back to 0, and is replaced below when passed
                // is under 1.
                string strlk= "<a href='?act=nopass&id=" + fbook["id"] + "&page=" + iPage + "&stype=" + stype + "' style='color:#CCC;'>已审</a>";
                     int ipt=1;
                     if (Convert.ToInt32(fbook["passed"]) < 1)
                     {
                        strlk= "<a href='?act=pass&id=" + fbook["id"] + "&page=" + iPage + "&stype=" + stype + "' style='color:#F00;'>未审</a>";
                        ipt=0;
                     }
                // For the current uid's own records with upuserxz 0, ipt is forced to 1 before it
                // is passed to getfileUrl.
                if (Convert.ToInt32(fbook["upuserid"]) == uid && Convert.ToInt32(fbook["upuserxz"])== 0 )
                    {
                    ipt = 1;  
                    }

                
                TmpTxt += "<tr>\r\n";

                TmpTxt += "<td>" + fbook["id"] + "</td>\r\n";
                TmpTxt += "<td width='140'><a href='../eSourceInfo.aspx?id=" + fbook["id"] + "' target='_blank'>" + fbook["title"].ToString().Trim() + "</a></td>\r\n";
                TmpTxt += "<td>" + PublicFun.Options.GetTxt(fbook["content"], 40) + "</td>\r\n";
                TmpTxt += "<td width='200'>" + getfileUrl(fbook["files"]+"",Convert.ToInt32(fbook["id"]),ipt) + "</td>\r\n";

                // The delete link carries no page or stype, so after a delete the list shows page
                // 1 of the dwid listing.
                TmpTxt += "<td width='100'>" + strlk+ " <a href='?act=del&id=" + fbook["id"] + "'>删除</a>";
                TmpTxt += " <a href='eSourceUp.aspx?id=" + fbook["id"] + "'>编辑</a>";
                TmpTxt += "</td>\r\n";
                TmpTxt += "</tr>\r\n";

            }
        }
        TmpTxt += "</table></div>\r\n";

        TmpTxt += "<br/><div>共" + iCount + "条," + mPage + "页 ";
        TmpTxt += " <a href='?page=1&stype=" + stype + "'>首页</a>";
        // From page 1 this link asks for page 0, which the iPage guard turns back into 1; the next
        // link beyond mPage shows a page with no rows.
        TmpTxt += " <a href='?page=" + Convert.ToString(iPage - 1) + "&stype=" + stype + "'>上一页</a>";
        TmpTxt += " <a href='?page=" + Convert.ToString(iPage + 1) + "&stype=" + stype + "'>下一页</a>";
        TmpTxt += " <a href='?page=" + mPage + "&stype=" + stype + "'>尾页</a>";
        // Pressing Enter in the box replaces the _page placeholder with the typed value and
        // navigates there.
        TmpTxt += " 转到<input type='text' size='1' value='" + iPage + "' onKeyPress=\"if (event.keyCode==13){var turl='?page=_page&stype=" + stype + "';turl=turl.replace('_page',this.value); window.location=turl;}\">页</div>\r\n";


        return TmpTxt;
    }
    /// <summary>
    /// Builds one download link for each non-empty entry in the files text. fid is the entry's
    /// index in the comma split, so blank entries still advance the index.
    /// </summary>
    private string getfileUrl(string inTxt, int sid, int passed)
    {
        string outTxt = "";

        inTxt = inTxt.Trim();
        if (inTxt == "")
        {
            return outTxt;
        }
        string[] fjs = inTxt.Split(',');


        for (int i = 0; i < fjs.Length; i++)
        {
            if (fjs[i].Trim() != "")
            {
                // Only the name before the first "|" is shown, HTML-encoded.
                fjs[i] = fjs[i].Trim() + "|";
                string[] infixs = fjs[i].Split('|');

                outTxt += "<a href='../eSourceDown.aspx?sid=" + sid + "&fid=" + i + "' target='_blank'>" + HttpUtility.HtmlEncode(infixs[0].Trim()) + "</a><br/>";

            }
        }
        // Removes the trailing "<br/>", which is five characters long.
        if (outTxt.EndsWith("<br/>"))
        {
            outTxt = outTxt.Substring(0, outTxt.Length - 5);
        }
        return outTxt;

    }
}
