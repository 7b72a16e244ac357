using System;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Top : System.Web.UI.Page
{
    /// <summary>
    /// Set in Page_Load from the session and read by showuserInfo, so Page_Load must run first.
    /// </summary>
    private int uPower;
    protected String PgTxt = "";

    //页面加载操作
    protected void Page_Load(object sender, EventArgs e)
    {
        //用户权限
        uPower = Convert.ToInt32(Session["userpower"]);
        // A missing session value converts to 0, so an absent login also redirects here.
        if (uPower <= 0)
        {
            // Redirect ends the response, so the user info below is never built for a visitor
            // without rights.
            Response.Redirect("Login.aspx");
        }

        PgTxt = showuserInfo();
    }

    //显示用户信息
    String showuserInfo()
    {

        String str = "";
       
        String uType = "普通管理员";//用户权限
        // Level 5 and up gets the school administrator label, and 1 to 4 keep the ordinary one.
        if (uPower >= 5) { uType = "学校管理员"; }
        
        String jgroom = "";
        // Room 1 or no room value adds no jurisdiction text.
        if (Convert.ToInt32(Session["room"]) > 1)
        {
            jgroom = "管辖：" + Session["room"] + "号图书室 ";
        }

        str += "学校：" + Session["dwname"].ToString() + " ";
        str += "用户：" + Session["username"].ToString() + " ";
        str += "权限：" + uType + " " + jgroom;
        str += "[<a href=\"../Default.aspx\" target=\"_blank\">系统首页</a> <a href=\"Main.aspx\" target=\"main\">管理首页</a> <a href=\"../help/index.html\" target=\"_blank\">使用帮助</a> <a href=\"Login.aspx?act=logout&type=1\" target=\"_parent\">退出</a>]";

        return str;
    }
}
