/*
 * Lists every unit from yk_dw by name, each with links to manage its administrators, edit it,
 * enter it as its administrator and delete it. Page_Load redirects callers without a positive
 * session power. It runs a requested delete first and then appends the table to PgTxt, so the
 * table is read after the delete attempt.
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
using System.Data.OleDb;

public partial class System_SchoolList : System.Web.UI.Page
{
    protected string PgTxt = "";
    private string act = "";
    private int uPower;
    private int id;
   
    protected void Page_Load(object sender, EventArgs e)
    {       
         
             uPower = Convert.ToInt32(Session["s_userpower"]);
             // A missing session value converts to 0 and is redirected too; Redirect with one
             // argument ends the request.
             if (uPower <= 0)
             {
                 Response.Redirect("../Admin/Login.aspx");
             }
             id = Convert.ToInt32(Request["id"]);
             act = Convert.ToString(Request["act"]);

             if (act == "del") //删除学校
             {
                 // The result of UsersSet.SchoolDelete is passed to Options.AlertTxt and placed
                 // ahead of the list.
                 PgTxt = PgTxt + PublicFun.Options.AlertTxt(PublicFun.UsersSet.SchoolDelete(id));
             }
             PgTxt = PgTxt + ShowList();
        
    }
    private string ShowList()
    {
        string s = "";
         
        DataSet ds = DataBase.DoSqlCommandData("select * from yk_dw order by dwname");

        s = s + "<table width=\"600\" id=\"maintable\">\r\n";
        s = s + "<tr>\r\n";
        s = s + "<td>ID</td>\r\n";
        s = s + "<td>单位名称</td>\r\n";
        s = s + "<td>单位简称</td>\r\n";
        s = s + "<td>操作";
        s = s + "</td>\r\n";
        s = s + "</tr>\r\n";
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            s = s + "<tr>\r\n";
            s = s + "<td>" + dr["id"] + "</td>\r\n";
            // Trim removes surrounding whitespace stored with the names.
            s = s + "<td>" + dr["dwname"].ToString().Trim() + "</td>\r\n";
            s = s + "<td>" + dr["nameshort"].ToString().Trim() + "</td>\r\n";
            s = s + "<td>";
            // The administrator link opens AdminUser with this unit's dwid, which filters that
            // page to the unit and enables its add link.
            s = s + "<a href=\"../jwManage/AdminUser.aspx?dwid=" + dr["id"] + "\"><img src=\"../images/ykgroup.gif\" border=\"0\" title=\"管理员设置\"/>管理员</a>";
            s = s + "<a href=\"SchoolEdit.aspx?id=" + dr["id"] + "\"><img src=\"../images/ykedit.gif\" border=\"0\" title=\"修改学校名\"/>修改</a>";
            s = s + "<a href=\"../jwManage/SchoolEnter.aspx?dwid=" + dr["id"] + "\" ><img src=\"../images/yklogin.gif\" border=\"0\" title=\"以学校管理员身份进入学校\"/>登录</a>";
            // The confirm dialog cancels the navigation when declined, so no delete request is
            // sent.
            s = s + "<a href=\"?act=del&id=" + dr["id"] + "\" onclick=\"return confirm('确定删除吗？')\"><img src=\"../images/ykdel.gif\" border=\"0\" title=\"删除学校\"/>删除</a>";
            s = s + "</td>\r\n";
            s = s + "</tr>\r\n";
             
        }
        s = s + "</table>\r\n";
       
        return s;
       

    }
    
}
