/*
 * Builds the header banner for the admin frames. Page_Load sends visitors without a positive power
 * level to Login.aspx, then stores the banner in PgTxt: school, user, role label, any managed
 * room, and navigation links.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public class Top : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    int uPower;
    protected string PgTxt = "";

    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing session value converts to 0, so visitors who are not logged in reach the
        // redirect.
        uPower = Convert.ToInt32(Session["userpower"]);
        if (uPower <= 0)
            Response.Redirect("Login.aspx");

        PgTxt = showuserInfo();
    }
    string showuserInfo()
    {
        string str = "";
        string uType = "普通管理员";
        // A power of 5 or more picks the school-level label; a power of 4 keeps the default.
        if (uPower >= 5)
            uType = "学校管理员";

        string jgroom = "";
        // The room appears only when its number is above 1.
        if (Convert.ToInt32(Session["room"]) > 1)
            jgroom = "管辖：" + Session["room"] + "号图书室 ";

        str = str + "学校：" + Session["dwname"].ToString() + " ";
        str = str + "用户：" + Session["username"].ToString() + " ";
        str = str + "权限：" + uType + " " + jgroom;

        str = str + "[<a href=\"../Default.aspx\" target=\"_blank\">系统首页</a> <a href=\"Main.aspx\" target=\"main\">管理首页</a> <a href=\"../help/index.html\" target=\"_blank\">使用帮助</a> <a href=\"Login.aspx?act=logout&type=1\" target=\"_parent\">退出</a>]";

        return str;
    }
}
