/*
 * Lists the signed-in reader's comments, newest first and ten per page, and deletes one when
 * act=del. Page_Load checks the reader id from the session and runs any delete before the list is
 * read, so the removed comment is already gone from the list. It then puts a breadcrumb in front
 * of the list in PgTxt.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using PublicFun;

public partial class Users_PinLun : System.Web.UI.Page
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
        if (Convert.ToString(Request["act"]) == "del")
        {
            // The readerid condition limits deletion to the reader's own comments; an id owned by
            // someone else matches no row.
            DataBase.DoSqlCommand("delete from PingLun where id=" + Convert.ToInt32(Request["id"]) + " and readerid=" + uid);
        }
        PgTxt += ReadPinLunList();
        PgTxt = "<div class=\"upath\">您的位置： <a href='Main.aspx'>首页</a> >> <a href='PinLun.aspx'>评论管理</a></div>\r\n" + PgTxt;
    }
    #region 评论列表
    private string ReadPinLunList()
    {

        string re = "";
        int page;
        // A failed parse sets page to 0, which the next line raises to 1.
        int.TryParse(Request["page"], out page);
        if (page <= 0) page = 1;
        int pagecount = 0;//总页数
        int pagecrow = 0;//总记录
        int pagesize = 10;//每页放的记录
        int i;
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select * from PingLun where Readerid=" + uid+" order by pldate desc");
        re += "<div><table width=\"600\" id=\"maintable\">\r\n";
        re += "<tr>\r\n";
        re += "<td>时间</td>\r\n";
        re += "<td>打分</td>\r\n";
        re += "<td>论论内容</td>\r\n";
        re += "<td>操作</td>\r\n";
        re += "</tr>\r\n";
        pagecrow = ds.Tables[0].Rows.Count;
        // Ceiling division: 25 rows at 10 per page give (25+9)/10 = 3 pages; no rows give 0.
        pagecount = (pagecrow + pagesize - 1) / pagesize;
        // Walks the slots of the requested page and skips those past the last row. For example,
        // page 3 of 25 rows shows rows 20 to 24, and a page beyond the end shows an empty table.
        for (i = (page - 1) * pagesize; i < pagesize * page; i++)
        {
            if (i < pagecrow)
            {
                DataRow r = ds.Tables[0].Rows[i];
                string url = "";
                int v;
                v = Convert.ToInt32(r["btype"]);//图书类型
                // btype 2 links to eSourceInfo by id; every other value links to BookInfo by
                // infoid.
                if (v == 2)//电子资源
                {
                    url = "eSourceInfo.aspx?id=";
                }
                else//其它为图书资源
                {
                    url = "BookInfo.aspx?infoid=";
                }

                re += "<tr>\r\n";
                re+="<td>"+r["pldate"]+"</td>\r\n";
                re += "<td>" + r["defen"] + "</td>\r\n";
                re += "<td>"+r["Content"]+"</td>\r\n";
                // The delete link carries the current page so the reader stays on it after
                // deleting.
                re += "<td><a href='../" + url + r["bid"] + "&stype=2' target='_blank'>原文</a>  <a href='?act=del&id=" + r["id"] + "&page=" + page + "'>删除</a></td>\r\n";
                re += "</tr>\r\n";
            }
        }
        re += "</table></div>\r\n";
        // The previous and next links are not limited: page 1 links to page=0, which the check
        // above turns back into 1. The text box navigates to the typed page when Enter is pressed.
        re += "<br/><div>共" + pagecrow + "条," + pagecount + "页  <a href='?page=1'>首页</a> <a href='?page=" + Convert.ToString(page - 1) + "'>上一页</a> <a href='?page=" + Convert.ToString(page + 1) + "'>下一页</a> <a href='?page=" + pagecount + "'>尾页</a> 转到<input type='text' size='1' value='" + page + "' onKeyPress=\"if (event.keyCode==13){var turl='?page=_page';turl=turl.replace('_page',this.value); window.location=turl;}\">页</div>\r\n";
        return re;
    }
    #endregion
   
}
