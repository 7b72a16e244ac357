/*
 * Keeps only sessions whose s_userpower converts to a number above 5. A missing value converts to
 * 0, so it, like any value of 5 or less, redirects to the admin login.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Users_Main : System.Web.UI.Page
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
    }
}
