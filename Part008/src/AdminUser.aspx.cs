/*
 * Serves the administrator list for the unit whose id is held in the session as dwid. Page_Load
 * checks the session power level and runs a delete when act=del. It then calls AdminList, which
 * renders that unit's administrators as an HTML table into PgTxt for the page markup to output.
 * Because the delete runs before the list is built, a removed row is already gone from the table
 * in the same response, and the breadcrumb line is prepended last.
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

public partial class Admin_AdminUser : System.Web.UI.Page
{
    /// <summary>
    /// dwid is read from the session in Page_Load and limits both the delete and the listing query
    /// to one unit.
    /// </summary>
    private int uPower, room = 1, dwid;
    protected string PgTxt = "";
    private string act = "";
    protected void Page_Load(object sender, EventArgs e)
    {
        
        //主界面
		uPower=Convert.ToInt32(Session["userpower"]);
        //没有权限
        if (uPower <= 0)
        {
            // Response.Redirect with a single argument ends the response, so a session without a
            // positive power level (a missing value converts to 0) never reaches the delete or the
            // list.
            Response.Redirect("Login.aspx");
        }
        if (uPower < 5)//权限小于5者，转到权限设置
        {
            // Power levels 1 to 4 are sent to AdminEdit.aspx; only level 5 or above stays on this
            // list.
            Response.Redirect("AdminEdit.aspx");
        }
        room = Convert.ToInt16(Session["room"]);
        if (room<1) room = 1;
        dwid = Convert.ToInt32(Session["dwid"]);
        act = Convert.ToString(Request["act"]);
        if (act == "del")
        {
            // Convert.ToInt32 turns a missing id into 0 and throws FormatException on non-numeric
            // text; the dwid condition keeps the delete to rows of the session's own unit.
            DataBase.DoSqlCommand("delete adminuser where id=" + Convert.ToInt32(Request["id"]) + " and dwid=" + dwid);
        }
        PgTxt += AdminList();

        PgTxt = "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='AdminUser.aspx'>管理员管理</a></div>\r\n" + PgTxt;

    }
    /// <summary>
    /// 显示管理员
    /// </summary>
    /// <returns></returns>
    private string AdminList()
    {
        string txt = "";
        txt += "<div><a href='AdminEdit.aspx?act=addnew'><img src='../images/yknew.gif' border='0'>新增管理员</a></div>\r\n";
        DataSet ds = DataBase.DoSqlCommandData("select * from adminuser where dwid=" + dwid + " order by usertruename");//读取管理员
        txt += "<table id='maintable' width='450'>";
        txt += "<tr>\r\n";
        txt += "<td>姓名</td>\r\n";
        txt += "<td>用户名</td>\r\n";
        txt += "<td>权限</td>\r\n";
        txt += "<td>管理</td>\r\n";
        txt += "<td>操作</td>\r\n";
        txt += "</tr>\r\n";

        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            int upowers =Convert.ToInt32(dr["userpower"]);
            string upowers1 = "普通管理员";
            // Only power 5 gets the 学校管理员 label; every other value, for example 3 or 6, shows
            // 普通管理员.
            if (upowers == 5)
            {
                upowers1 = "学校管理员";
            }
            txt += "<tr>\r\n";
            txt += "<td>" + Options.GetTxt(dr["usertruename"]) + "</td>\r\n";
            txt += "<td>" + Options.GetTxt(dr["username"]) + "</td>\r\n";
            txt += "<td>" + upowers1 + "</td>\r\n";
            txt += "<td>第" + dr["room"] + "图书室</td>\r\n";
            txt += "<td>";
            txt += "<a href='AdminEdit.aspx?id=" + dr["id"] + "'><img src='../images/ykedit.gif' border='0'></a>\r\n";
            // The delete link points back to this same page with act=del, which Page_Load handles
            // before rebuilding this table.
            txt += "<a href='?act=del&id=" + dr["id"] + "'><img src='../images/ykdel.gif' border='0'></a>\r\n";
            txt += "</td>\r\n";
            txt += "</tr>\r\n";
        }
        txt += "</table>\r\n";
        return txt;
    }
}
