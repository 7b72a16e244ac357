/*
 * Writes a status line for sessions whose s_userpower is above 5: the user name, the power level,
 * and links to Main.aspx in the main frame and to logout in the parent window.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Users_Top : System.Web.UI.Page
{
    private int uPower;
    protected string PgTxt = "";

    protected void Page_Load(object sender, EventArgs e)
    {
        uPower = Convert.ToInt32(Session["s_userpower"]);
        if (uPower <= 5)
        {
            Response.Redirect("../Admin/Login.aspx");
        }
        PgTxt += showuserInfo();
    }

    private string showuserInfo()
    {
        string txt = "";
        // s_username has to be in the session here, since ToString on a missing entry throws.
        txt = txt + "用户：" + Session["s_username"].ToString() + " ";
        txt = txt + "权限：" + Session["s_userpower"].ToString() + " ";
        txt += "[<a href=\"Main.aspx\" target=\"main\">首页</a> <a href=\"../Admin/Login.aspx?act=logout\" target=\"_parent\">退出</a>]";
        return txt;
    }

}
