/*
 * Shows the unit's system log twenty entries per page, newest first, with the operator name joined
 * from the admin users and links to move between pages.
 */
using System;
using System.Data;

public partial class SystemLog : System.Web.UI.Page,System.Web.SessionState.IRequiresSessionState
{
    protected string PgTxt = "";
    private int dwid;
    private int uPower;

    protected void Page_Load(object sender, EventArgs e)
    {
        uPower = Convert.ToInt32(Session["userpower"]);
        if (uPower <= 0)
        {
            Response.Redirect("Login.aspx");
        }
        dwid = Convert.ToInt32(Session["dwid"]);
        PgTxt += ShowLog();
    }
    private string ShowLog()
    {
        string sb = "";
        int page_size = 20;
        // A missing page parameter converts to 0 and, like the 0 produced by the previous-page
        // link on page 1, is raised to 1.
        int page = Convert.ToInt32(Request["page"]);
        if (page < 1)
        {
            page = 1;
        }
        
        // The total count only drives the last-page number; the page query itself receives page
        // and page_size.
        int sp = Convert.ToInt32(PublicFun.DataBase.DoSqlCommandFirst("select count(*) from systemlog where dwid=" + dwid));
        DataSet LogDS = PublicFun.DataBase.DoSqlCommandData("select systemlog.*,adminuser.username from systemlog left join adminuser on systemlog.userid=adminuser.id where systemlog.dwid=" + dwid + " order by systemlog.thetime desc", page, page_size);
        sb += "<div>\r\n";
        sb += "<table width=\"600\" id=\"maintable\">\r\n";
        sb += "<tr><td>IP地址</td><td>时间</td><td>操作员</td><td>操作说明</td></tr>";

        foreach (DataRow l_row in LogDS.Tables[0].Rows)
        {
            sb += "<tr>\r\n";
            sb += "<td>" + l_row["ipaddress"] + "</td>";
            sb += "<td>" + l_row["thetime"] + "</td>";
            sb += "<td>" + l_row["username"] + "</td>";
            sb += "<td>" + l_row["thecontent"] + "</td>";
            sb += "</tr>\r\n";
        }
        sb += "</table></div>\r\n";
        // Ceiling division: 41 entries give (41 + 19) / 20 = 3 pages. An empty log gives 0, which
        // is raised to 1 so the last-page link still points at a page.
        int pageMax = (sp + page_size - 1) / page_size;
        if (pageMax < 1)
        {
            pageMax = 1;
        }
        sb += "<div>\r\n";
        sb += "<a href=\"?page=1\">首页</a>";
        sb += "<a href=\"?page=" + (page - 1) + "\">上一页</a>";
        sb += "<a href=\"?page=" + (page + 1) + "\">下一页</a>";
        sb += "<a href=\"?page=" + pageMax + "\">尾页</a>";
        // Pressing Enter in the box navigates to ?page= followed by the typed value.
        sb += " 转到第<input type='text' name='page' size='3' maxlength='5' value='" + page + "' onKeyPress=\"if (event.keyCode==13){var turl='?page=_page';turl=turl.replace('_page',this.value); window.location=turl;}\">页";
        sb += "</div>\r\n";
        return (sb);
    }
}
