/*
 * Lets a session continue only when its s_userpower value is exactly 9; any other value is
 * redirected to the admin login page.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;

public partial class Users_Default : System.Web.UI.Page
{
    private int uPower;
    protected void Page_Load(object sender, EventArgs e)
    {
        uPower = Convert.ToInt32(Session["s_userpower"]);
        if (uPower != 9)
        {
            Response.Redirect("../Admin/Login.aspx");
        }
    }

    protected string PgTxt = "";
}
