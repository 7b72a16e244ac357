/*
 * Checks the session reader id like the other reader pages, then builds the HTML-encoded welcome
 * line that the markup shows.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Users_Left : System.Web.UI.Page
{
    protected string WellcomeTxt = "";
    private int readerid;
    protected void Page_Load(object sender, EventArgs e)
    {
        readerid=Convert.ToInt32("0"+Session["readerid"]);
        if (readerid <= 0)
        {
             Response.Redirect("../Login.aspx");
        }
        // Only reached with a valid id, since Redirect ends the response.
        WellcomeTxt="欢迎你，来自"+HttpUtility.HtmlEncode(Session["readerdwname"]+"的"+Session["readername"]);
    }
}
