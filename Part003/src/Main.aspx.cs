/*
 * Guards the reader home page, sending any visitor without a positive reader id in the session to
 * the admin login page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Drawing.Imaging;

using System.Data.OleDb;
using System.Data.SqlClient;
using PublicFun;

public partial class Users_Main : System.Web.UI.Page
{
    private int readerid;
    protected void Page_Load(object sender, EventArgs e)
    {
        // Prefixing "0" turns a missing session value into "0", which parses to 0 and triggers the
        // redirect.
        readerid = Convert.ToInt32("0" + Session["readerid"]);
        if (readerid <= 0)
        {
            Response.Redirect("../Admin/Login.aspx");
        }
    }
}
