/*
 * Renders the top bar text for the admin frames from session values: school, user name, a power
 * label and, for room numbers above 1, the managed room. It follows these with links to the system
 * home, admin main, help and logout pages.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using PublicFun;

public partial class Top : System.Web.UI.Page
{
    //首页DIV
    private int uPower;
    protected string PgTxt="";
    protected void Page_Load(object sender, EventArgs e)
    {

        //读取权限
        uPower = Convert.ToInt32(Session["userpower"]);
        //没有权限返回到登录界面
        if (uPower <= 0)
        {
            // The single-argument Redirect ends the response, so showuserInfo runs only for a
            // positive power level.
            Response.Redirect("Login.aspx");
        }
        PgTxt = showuserInfo();
    }
    /// <summary>
    /// 显示管理用户信息
    /// </summary>
    /// <returns></returns>
    private string showuserInfo()
    {
        string html;
        html="";
        string upowers="普通管理员";
        // Power 5 or above shows 学校管理员; lower positive values show 普通管理员.
        if (uPower >= 5)
        {
            upowers="学校管理员";
        }
        string rooms = "";
        // Room 1 or a missing room value adds nothing; for example, room 3 adds 管辖：3号图书室.
        if ((Convert.ToInt32(Session["room"])) >1 )
        {
            rooms = "管辖：" + Session["room"] + "号图书室 ";
        }
        // Session["dwname"] and Session["username"] are converted with ToString, so a missing
        // entry throws NullReferenceException here.
        html += "学校：" + Session["dwname"].ToString() + " ";
        html += "用户："+Session["username"].ToString()+" ";
        html += "权限：" + upowers + " " + rooms;
        // The logout link targets _parent, so the page that holds this frame is replaced rather
        // than only the top bar.
        html+="[<a href=\"../Default.aspx\" target=\"_blank\">系统首页</a> <a href=\"Main.aspx\" target=\"main\">管理首页</a> <a href=\"../help/index.html\" target=\"_blank\">使用帮助</a> <a href=\"Login.aspx?act=logout&type=1\" target=\"_parent\">退出</a>]";
        return html;
    }
}
