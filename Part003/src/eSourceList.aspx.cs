/*
 * Lists e-resource records for the signed-in reader, ten per page. stype 1 shows the reader's own
 * uploads in any state, and any other value shows approved records of the reader's unit. Each row
 * shows a title link, a status, a shortened summary and the file links built by getfileUrl. The
 * pager and jump links repeat stype so the chosen list is kept.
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



public partial class Users_eSourceList : System.Web.UI.Page
{
    protected string PgTxt = "";
    private int dwid;
    private int uid;
    protected void Page_Load(object sender, EventArgs e)
    {
        uid = Convert.ToInt32(Session["readerid"]);
        if (uid <= 0)
        {
            Response.Redirect("../Login.aspx");
        }
        dwid = Convert.ToInt32(Session["readerdwid"]);
        PgTxt += ReadESourceList();
        PgTxt = "<div class=\"upath\">您的位置： <a href='Main.aspx'>首页</a> >> <a href='Logs.aspx'>电子资源</a></div>\r\n" + PgTxt;
    }

    private string ReadESourceList()
    {

        string TxtInfo = "";
        // A missing stype converts to 0 and selects the unit list.
        int stype = Convert.ToInt32(Request["stype"]);
        int pg;
        int.TryParse(Request["page"], out pg);
        if (pg <= 0)
        {
            pg = 1;

        }

        int tPg = 0;
        int iSum = 0;
        int showNum = 10;

        int i;
        string sqlStr = "";
        if (stype == 1)
        {
            // Own uploads are matched on upuserid alone, whether approved or not.
            sqlStr = "select * from eSource where upuserid=" + uid + " order by id desc";
        }
        else
        {
            sqlStr = "select * from eSource where passed=1  and updwid=" + dwid + " order by id desc";
        }

        DataSet ds = DataBase.DoSqlCommandData(sqlStr);
        TxtInfo += "<div><table width=\"600\" id=\"maintable\">\r\n";

        TxtInfo += "<tr>\r\n";
        TxtInfo += "<td>ID</td>\r\n";
        TxtInfo += "<td>标题</td>\r\n";
        TxtInfo += "<td>状态</td>\r\n";
        TxtInfo += "<td>简介</td>\r\n";
        TxtInfo += "<td>文件列表</td>\r\n";
        TxtInfo += "</tr>\r\n";

        iSum = ds.Tables[0].Rows.Count;
        // Ceiling division, as in the log page: 11 records give 2 pages.
        tPg = (iSum + showNum - 1) / showNum;

        for (i = (pg - 1) * showNum; i < (showNum) * pg; i++)
        {
            if (i < iSum)
            {
                DataRow dr = ds.Tables[0].Rows[i];
                string sta="已审";
                // dbeditor is 1 for approved rows; unapproved rows get 0 unless they were uploaded
                // by this uid with upuserxz 0.
                int dbeditor=1;
                if (Convert.ToInt32(dr["passed"]) < 1)
                {
                    sta = "未审";
                    dbeditor = 0;
                }
                if (Convert.ToInt32(dr["upuserid"]) == uid && Convert.ToInt32(dr["upuserxz"]) == 0)
                {
                    dbeditor = 1;
                }
                TxtInfo += "<tr>\r\n";
                TxtInfo += "<td>" + dr["id"] + "</td>\r\n";
                TxtInfo += "<td><a href='../eSourceInfo.aspx?id="+dr["id"]+"' target='_blank'>" + dr["title"].ToString().Trim() + "</a></td>\r\n";
                TxtInfo += "<td>" + sta + "</td>\r\n";
                TxtInfo += "<td>" + Options.GetTxt(dr["content"], 80) + "</td>\r\n";
                TxtInfo += "<td>" + this.getfileUrl(Convert.ToString(dr["files"]+""), Convert.ToInt32(dr["id"]), dbeditor) + "</td>\r\n";
                TxtInfo += "</tr>\r\n";
            }
        }


        TxtInfo += "</table></div>\r\n";
        TxtInfo += "<br/><div>共" + iSum + "条," + (tPg) + "页";
        TxtInfo += "  <a href='?page=1&stype=" + stype + "'>首页</a>";
        TxtInfo += " <a href='?page=" + Convert.ToString(pg - 1) + "&stype=" + stype + "'>上一页</a>";
        TxtInfo += " <a href='?page=" + Convert.ToString(pg + 1) + "&stype=" + stype + "'>下一页</a>";
        TxtInfo += " <a href='?page=" + (tPg) + "&stype=" + stype + "'>尾页</a>";
        TxtInfo += " 转到<input type='text' size='1' value='" + pg + "' onKeyPress=\"if (event.keyCode==13){var turl='?page=_page&stype=" + stype + "';turl=turl.replace('_page',this.value); window.location=turl;}\">页";
        TxtInfo += "</div>\r\n";

        return TxtInfo;
    }

    /// <summary>
    /// Turns the comma-separated files field into download links, one per non-blank entry. The link
    /// text is the part of the entry before the first '|'. fid is the entry's position in the comma
    /// list, blanks included; for example, "a.doc|x, ,b.pdf" gives a.doc with fid 0 and b.pdf with
    /// fid 2.
    /// </summary>
    private string getfileUrl(string inTxt, int sid, int passed)
    {
        string TxtInfo = "";
        inTxt = inTxt.Trim();
        if (inTxt == "")
        {
            return TxtInfo;
        }
        string[] s = inTxt.Split(',');
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i].Trim() != "")
            {
                s[i] = s[i].Trim() + "|";
                string[] d = s[i].Split('|');

                TxtInfo += "<a href='../eSourceDown.aspx?sid=" + sid + "&fid=" + i + "' target='_blank'>" + HttpUtility.HtmlEncode(d[0].Trim()) + "</a><br/>";
            }
        }
        // Removes the five-character trailing break after the last link.
        if (TxtInfo.EndsWith("<br/>"))
        {
            TxtInfo = TxtInfo.Substring(0, TxtInfo.Length - 5);
        }
        return TxtInfo;
    }
}
