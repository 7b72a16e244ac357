/*
 * Lists news items for the current school together with items stored under dwid 0, 20 per page,
 * with first, previous, next and last links plus a page box. Page_Load takes the school from
 * cookies; when GetVerSchools is non-zero it takes the smallest yk_dw id instead. ShowNews then
 * builds the table and the pager.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class NewsList : System.Web.UI.Page
{
    protected string PgTxt = "";
    private int sdwid = 0;
    private string sdwname = "";
    protected string PathStr = "";
    protected void Page_Load(object sender, EventArgs e)
    {
        sdwid = Convert.ToInt32(PublicFun.DataBase.ReadCookie2("sdwid"));
        sdwname = Convert.ToString(PublicFun.DataBase.ReadCookie2("sdwname"));
        if (PublicFun.DataBase.GetVerSchools() != 0)
        {
            // coalesce returns 0 when yk_dw has no rows, and 0 then picks the default name below.
            sdwid = Convert.ToInt32(PublicFun.DataBase.DoSqlCommandFirst("select coalesce(min(id),0) from yk_dw"));
        }
        if (sdwid == 0)
        {
            sdwname = PublicFun.Options.DwName(0);
        }
        PathStr = "您现的位置：<a href='Default.aspx'>首页</a> >> <a href='NewsList.aspx'>通知新闻</a>";
        PgTxt = ShowNews();
    }
    private string ShowNews()
    {
        string bkTxt = "<br>";
        int pagesize = 20;
        // A missing or non-numeric page fails TryParse, leaving 0, which is raised to 1.
        int.TryParse(Request["page"], out int ipage);
        if (ipage < 1) { ipage = 1; }
        // The total comes from news, while the rows come from newsview with the same school
        // filter. DoSqlCommandData is given the page number and page size.
        int zcount = Convert.ToInt32(PublicFun.DataBase.DoSqlCommandFirst("select count(*) from news where dwid=" + sdwid + " or dwid=0"));
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select id,title,thetime,dwid,dwname,usertruename from newsview where dwid=" + sdwid + " or dwid=0 order by id desc", ipage, pagesize);
        bkTxt += "<div style='margin-left:150px;width:650px;clear:both;'>\r\n";
        bkTxt += "<table width=\"600\">\r\n";
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            string _dwName = PublicFun.Options.GetTxt(dr["dwname"]);
            // Items with dwid 0 and no unit name are labelled as system items.
            if (_dwName == "" && Convert.ToInt32(dr["dwid"]) == 0)
            { _dwName = "系统"; }
            bkTxt += "<tr height='20'>\r\n";
            bkTxt += "<td><img src='images/li1.gif'/><a href='newscontent.aspx?id=" + dr["id"] + "' target='_blank'>" + PublicFun.Options.GetTxt(dr["title"]) + "</a><span style='color:#999;'> " + _dwName + " </span></td>";
            bkTxt += "<td>" + Convert.ToDateTime(dr["thetime"]).ToString("yy/M/d") + "</td>";
            bkTxt += "</tr>\r\n";
        }
        bkTxt += "</table></div>\r\n";
        // Rounds the page count up: 45 items give (45+19)/20 = 3 pages. With 0 items this is 0,
        // and the last-page link ?page=0 is raised back to page 1 on load.
        int countPage = (zcount + pagesize - 1) / pagesize;
        bkTxt += "<div style='text-align:center'>\r\n";

        bkTxt += "<a href=\"?page=1\">首页</a>";

        // The previous and next links are not bounded. Previous on page 1 gives ?page=0, which
        // loads page 1, and next past the end shows an empty table.
        bkTxt += "<a href=\"?page=" + Convert.ToString(ipage - 1) + "\">上一页</a>";

        bkTxt += "<a href=\"?page=" + Convert.ToString(ipage + 1) + "\">下一页</a>";

        bkTxt += "<a href=\"?page=" + countPage + "\">尾页</a>";


        // Pressing Enter in the box navigates to ?page= followed by the typed value, which goes
        // through the same parsing and clamping.
        bkTxt += " 转到第<input type='text' name='page' size='3' maxlength='5' value='" + ipage + "' onKeyPress=\"if (event.keyCode==13){var turl='?page=_page';turl=turl.replace('_page',this.value); window.location=turl;}\">页";

        bkTxt += "</div>\r\n";
        return bkTxt;
    }
}
