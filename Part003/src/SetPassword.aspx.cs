/*
 * Code-behind whose Page_Load is empty, so this class does no server-side work or session check.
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
public partial class Users_SetPassword : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
    }
}
