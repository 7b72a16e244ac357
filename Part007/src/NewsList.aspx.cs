/*
 * Lists news items for unit 0, twenty per page, with links to create, edit, delete and view each
 * one. Page_Load checks the session power and reads act and id. When act is del, it runs the
 * delete before rendering, so the list built afterwards no longer contains that row. It then
 * builds the table and pager and prepends a breadcrumb.
 */
using System;
using System.Data;
using System.Web.UI.HtmlControls;

public partial class Admin_NewsList : System.Web.UI.Page
{
    private int dwid;
    private int uPower;
    private int id;


    protected void Page_Load(object sender, EventArgs e)
    {
        uPower = Convert.ToInt32(Session["s_userpower"]);
        // A power of 5 or below is sent to the login page.
        if (uPower <= 5)
        {
            Response.Redirect("../Admin/Login.aspx");
        }
        dwid = 0;
        act = Convert.ToString(Request["act"]);
        id = Convert.ToInt32(Request["id"]);

        if (act == "del")
        {
            PgTxt += DelNews();
        }

        PgTxt += ShowNewsList();
        PgTxt = "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='NewsList.aspx'>新闻通知管理</a></div>\r\n" + PgTxt;
    }

    private string DelNews()
    {
        PublicFun.DataBase.DoSqlCommand("delete from news where id=" + id + " and dwid=" + dwid);
        id = 0;
        return "";
    }

    /// <summary>
    /// 显示新闻通知列表
    /// </summary>
    private string ShowNewsList()
    {
        string fStr = "";

        fStr += "<div><a href='NewsEdit.aspx'><img src='../images/yknew.gif' border='0'>新建</a></div>\r\n";

        int pageSize = 20;
        // A missing page parameter converts to 0; it, like any other value below 1, is raised to
        // 1.
        int jpage = Convert.ToInt32(Request["page"]);
        if (jpage < 1)
        {
            jpage = 1;
        }

        // The count is taken from the news table, while the rows come from newsview; both are
        // filtered by the same dwid.
        int recordNum = Convert.ToInt32(PublicFun.DataBase.DoSqlCommandFirst("select count(*) from news where dwid=" + dwid));

        // The page number and page size go to the paging overload of DoSqlCommandData, newest id
        // first.
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select * from newsview where dwid=" + dwid + " order by id desc", jpage, pageSize);

        fStr += "<div>\r\n";
        fStr += "<table width=\"600\" id=\"maintable\">\r\n";
        fStr += "<tr><td>id</td><td>标题</td><td>时间</td><td>操作</td></tr>";
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            fStr += "<tr>\r\n";
            fStr += "<td>" + dr["id"] + "</td>";
            fStr += "<td>" + PublicFun.Options.GetTxt(dr["title"]) + "</td>";
            fStr += "<td>" + dr["thetime"] + "</td>";
            fStr += "<td><a href='NewsEdit.aspx?id=" + dr["id"] + "'>编辑</a> <a href='?act=del&id=" + dr["id"] + "'>删除</a> <a href='../newscontent.aspx?id=" + dr["id"] + "' target='_blank'>浏览</a></td>";
            fStr += "</tr>\r\n";
        }
        fStr += "</table></div>\r\n";

        // For example, 45 records give 45 / 20 + 1 = 3, and 40 records also give 3.
        int pagenum = (recordNum / pageSize) + 1;
        fStr += "<div>\r\n";
        fStr += "<a href=\"?page=1\">首页</a>";
        // Previous and next links are not bounded. On page 1, the previous link asks for page 0,
        // which the check above turns back into 1.
        fStr += "<a href=\"?page=" + (jpage - 1) + "\">上一页</a>";
        fStr += "<a href=\"?page=" + (jpage + 1) + "\">下一页</a>";
        fStr += "<a href=\"?page=" + pagenum + "\">尾页</a>";
        // Pressing Enter in this box navigates to ?page= with the typed value in place of _page.
        fStr += " 转到第<input type='text' name='page' size='3' maxlength='5' value='" + jpage + "' onKeyPress=\"if (event.keyCode==13){var turl='?page=_page';turl=turl.replace('_page',this.value); window.location=turl;}\">页";
        fStr += "</div>\r\n";
        return fStr;
    }

    protected string PgTxt = "";
    private string act = "";
}
