/*
 * Lists one unit's news items for an admin, twenty per page, with links to edit, delete and view
 * each, and handles the delete request on the same page. Page_Load checks the session power, runs
 * DelNews when asked, then appends ShowNewsList's HTML to PgTxt, which the markup renders; the
 * session dwid scopes both the delete and the list.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Admin_NewsList : System.Web.UI.Page
{
    protected string PgTxt = "";
    private int dwid;
    private int uPower;
    private string act = "";
    private int id;


    protected void Page_Load(object sender, EventArgs e)
    {
        uPower = Convert.ToInt32(Session["userpower"]);
        // A missing session value converts to 0, so a request without a power value goes to the
        // login page; Response.Redirect with one argument also ends the response.
        if (uPower <= 0)
        {
            Response.Redirect("Login.aspx");
        }
        dwid = Convert.ToInt32(Session["dwid"]);
        act = Convert.ToString(Request["act"]);
        id = Convert.ToInt32(Request["id"]);
        // Deleting before listing means the list built in the same response already leaves out the
        // removed row; each row's delete link points back here with act=del.
        if (act == "del")
        {
            PgTxt += DelNews();
        }
        PgTxt += ShowNewsList();
        PgTxt = "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='NewsList.aspx'>新闻通知管理</a></div>\r\n" + PgTxt;
    }


    private string DelNews()
    {
        // Matching dwid as well means a row of another unit is not removed even when its id is
        // given.
        PublicFun.DataBase.DoSqlCommand("delete from news where id=" + id + " and dwid=" + dwid);
        id = 0;
        return "";
    }

    private string ShowNewsList()
    {
        string reString = "";
        reString += "<div><a href='NewsEdit.aspx'><img src='../images/yknew.gif' border='0'>新建</a></div>\r\n";
        int ppnum = 20;
        int p = Convert.ToInt32(Request["page"]);
        // A missing page parameter converts to 0 and becomes 1, as does the page=0 that the
        // previous-page link produces on page 1.
        if (p < 1) { p = 1; }

        int num = Convert.ToInt32(PublicFun.DataBase.DoSqlCommandFirst("select count(*) from news where dwid=" + dwid));

        DataSet selData = PublicFun.DataBase.DoSqlCommandData("select * from newsview where dwid=" + dwid + " order by id desc", p, ppnum);
        reString += "<div>\r\n";
        reString += "<table width=\"600\" id=\"maintable\">\r\n";
        reString += "<tr><td>id</td><td>标题</td><td>时间</td><td>操作</td></tr>";
        foreach (DataRow dr in selData.Tables[0].Rows)
        {
            reString += "<tr>\r\n";
            reString += "<td>" + dr["id"] + "</td>";
            reString += "<td>" + PublicFun.Options.GetTxt(dr["title"]) + "</td>";
            reString += "<td>" + dr["thetime"] + "</td>";
            reString += "<td><a href='NewsEdit.aspx?id=" + dr["id"] + "'>编辑</a> <a href='?act=del&id=" + dr["id"] + "'>删除</a> <a href='../newscontent.aspx?id=" + dr["id"] + "' target='_blank'>浏览</a></td>";
            reString += "</tr>\r\n";
        }


        reString += "</table></div>\r\n";

        int pagenum = 0;
        // Page count rounds up: 45 rows give 44/20+1 = 3 pages, and 0 rows give -1/20+1 = 1
        // because integer division truncates toward zero.
        pagenum = (num - 1) / ppnum + 1;
        reString += "<div>\r\n";
        reString += "<a href=\"?page=1\">首页</a>";
        reString += "<a href=\"?page=" + (p - 1) + "\">上一页</a>";
        reString += "<a href=\"?page=" + (p + 1) + "\">下一页</a>";
        reString += "<a href=\"?page=" + pagenum + "\">尾页</a>";
        // Pressing Enter in the box reloads the page with the typed value as the page parameter.
        reString += " 转到第<input type='text' name='page' size='3' maxlength='5' value='" + p + "' onKeyPress=\"if (event.keyCode==13){var turl='?page=_page';turl=turl.replace('_page',this.value); window.location=turl;}\">页";
        reString += "</div>\r\n";

        return reString;
    }
}
