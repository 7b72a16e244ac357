/*
 * Sends visitors whose session user power is missing, zero or negative to Login.aspx; otherwise
 * the page renders with no server-side work.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class _Default : System.Web.UI.Page
{
    private int Userpower;
    protected void Page_Load(object sender, EventArgs e)
    {
        Userpower = Convert.ToInt32(Session["userpower"]);
        if (Userpower <= 0)
        {
            Response.Redirect("Login.aspx");
        }
        
    }
}
