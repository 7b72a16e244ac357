/*
 * Shows the signed-in reader's own SystemLog entries, newest first, ten per page, with first,
 * previous, next, last and jump-to links. Page_Load checks the session reader id, then ReadLogInfo
 * loads every matching row and slices out the requested page in memory.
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



public partial class Users_Logs : System.Web.UI.Page
{
    protected string PgTxt = "";
    private int dwid;
    private int uid;
    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing session value gives 0 and redirects to login.
        uid = Convert.ToInt32(Session["readerid"]);
        if (uid <= 0)
        {
            Response.Redirect("../Login.aspx");
        }
        dwid = Convert.ToInt32(Session["readerdwid"]);
        PgTxt += ReadLogInfo();
        PgTxt = "<div class=\"upath\">您的位置： <a href='Main.aspx'>首页</a> >> <a href='Logs.aspx'>使用日志</a></div>\r\n" + PgTxt;
    }

    private string ReadLogInfo()
    {
        
        string TxtInfo = "";
        int pg;
        // TryParse leaves pg at 0 for a missing or non-numeric value, which the check below turns
        // into page 1.
        int.TryParse(Request["page"], out pg);
        if (pg <= 0)
        {
            pg = 1;

        }
       
        int tPg = 0;
        int iSum = 0;
        int showNum = 10;
        
        int i;
        

        DataSet ds = DataBase.DoSqlCommandData("select * from SystemLog where Reader="+uid+" order by thetime desc");
        TxtInfo += "<div><table width=\"600\" id=\"maintable\">\r\n";

        TxtInfo += "<tr>\r\n";
        TxtInfo += "<td>时间</td>\r\n";
        TxtInfo += "<td>事件</td>\r\n";
        TxtInfo += "</tr>\r\n";

        iSum = ds.Tables[0].Rows.Count;
        // Ceiling division: 25 rows give (25+9)/10 = 3 pages; 0 rows give 0 pages.
        tPg = (iSum + showNum - 1) / showNum;

        // Page 3 covers indexes 20–29; the bound check skips indexes past the end, so a page
        // beyond the last renders an empty table.
        for (i = (pg - 1) * showNum; i < (showNum) * pg; i++)
        {
            if (i < iSum)
            {
                DataRow dr = ds.Tables[0].Rows[i];

                TxtInfo += "<tr>\r\n";
                TxtInfo += "<td>" + dr["theTime"] + "</td>\r\n";
                TxtInfo += "<td>" + dr["theContent"] + "</td>\r\n";
                TxtInfo += "</tr>\r\n";
            }
        }


        TxtInfo += "</table></div>\r\n";
        TxtInfo += "<br/><div>共" + iSum + "条," + (tPg ) + "页";
        TxtInfo+="  <a href='?page=1'>首页</a>";
        // The links are not clamped: page 1 links to page 0, which comes back as page 1.
        TxtInfo += " <a href='?page=" + Convert.ToString(pg - 1 ) + "'>上一页</a>";
        TxtInfo += " <a href='?page=" + Convert.ToString(pg + 1 ) + "'>下一页</a>";
        TxtInfo += " <a href='?page=" + (tPg ) + "'>尾页</a>";
        // On Enter, the typed text replaces _page in the URL, and the browser navigates to it.
        TxtInfo += " 转到<input type='text' size='1' value='" + pg + "' onKeyPress=\"if (event.keyCode==13){var turl='?page=_page';turl=turl.replace('_page',this.value); window.location=turl;}\">页";
        TxtInfo += "</div>\r\n";

        return TxtInfo;
    }
}
