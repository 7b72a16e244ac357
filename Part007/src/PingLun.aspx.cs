/*
 * Shows the pinglun table to sessions whose s_userpower is above 5, twenty rows per page with the
 * newest pldate first, as HTML gathered in PgTxt. A request with act=del deletes the row with the
 * given id before the list is built, so the page that follows already leaves it out. ShowPingLun
 * counts the rows, fetches one page and writes the table. It then adds first, previous, next and
 * last links, plus a box that jumps to a typed page on Enter.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class PingLun : System.Web.UI.Page
{
    private int dwid, uPower;
    protected string PgTxt = "";

    protected void Page_Load(object sender, EventArgs e)
    {
        uPower = Convert.ToInt32(Session["s_userpower"]);
        if (uPower <= 5)
        {
            // Redirect with one argument ends the response, so nothing below runs for these
            // sessions.
            Response.Redirect("../Admin/Login.aspx");
        }
        dwid = Convert.ToInt32(Session["dwid"]);
        if (Convert.ToString(Request["act"]) == "del")
        {
            // A missing id converts to 0; a non-numeric one throws before the delete runs.
            PublicFun.DataBase.DoSqlCommand("delete pinglun where id=" + Convert.ToInt32(Request["id"]));
        }
        PgTxt += ShowPingLun();
    }

    private string ShowPingLun()
    {
        string txt = "";
        int pagesize = 20;
        int page = Convert.ToInt32(Request["page"]);
        // A missing page converts to 0 and, like any value below 1, is raised to the first page.
        if (page < 1)
        {
            page = 1;
        }
        int recordcount = Convert.ToInt32(PublicFun.DataBase.DoSqlCommandFirst("select count(*) from pinglun"));
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select * from pinglun order by pldate desc", page, pagesize);
        txt += "<div>\r\n";
        txt += "<table width=\"600\" id=\"maintable\">\r\n";
        txt += "<tr><td>id</td><td>时间</td><td>内容</td><td>得分</td><td>时间</td><td>操作</td></tr>";
        int btype;
        string btypename;
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            btype = Convert.ToInt32(dr["btype"]);
            btypename = "图书";
            // Type 2 gets the second label and, below, the eSourceInfo browse link; every other
            // type gets the first label and links to BookInfo.
            if (btype == 2) btypename = "数字";
            txt += "<tr>\r\n";
            txt += "<td>" + dr["id"] + "</td>";
            txt += "<td>" + dr["pldate"] + "</td>";
            txt += "<td>" + HttpUtility.HtmlEncode(Convert.ToString(dr["content"])) + "</td>";
            txt += "<td>" + dr["defen"] + "</td>";
            txt += "<td>" + btypename + "</td>";
            txt += "<td>";
            txt += "<a href='?act=del&id=" + dr["id"] + "'><img src='../images/ykdel.gif' border='0'>删除</a>";
            if (btype == 2)
            {
                txt += "<a href='../eSourceInfo.aspx?id=" + dr["bid"] + "&stype=2' target='_blank'><img src='../images/ykie.gif' border='0'>浏览</a>";
            }
            else
            {
                txt += "<a href='../BookInfo.aspx?infoid=" + dr["bid"] + "&stype=2' target='_blank'><img src='../images/ykie.gif' border='0'>浏览</a>";
            }
            txt += "</td>";
            txt += "</tr>\r\n";
        }
        txt += "</table></div>\r\n";
        // Integer division plus one: 45 rows give 45/20+1 = 3 pages.
        int pagecount = recordcount / pagesize + 1;
        txt +=
            "<div>\r\n" +
            "<a href=\"?page=1\">首页</a>" +
            "<a href=\"?page=" + (page - 1) + "\">上一页</a>" +
            "<a href=\"?page=" + (page + 1) + "\">下一页</a>" +
            "<a href=\"?page=" + pagecount + "\">尾页</a>" +
            " 转到第<input type='text' name='page' size='3' maxlength='5' value='" + page + "' onKeyPress=\"if (event.keyCode==13){var turl='?page=_page';turl=turl.replace('_page',this.value); window.location=turl;}\">页" +
            "</div>\r\n";
        return txt;
    }
}
