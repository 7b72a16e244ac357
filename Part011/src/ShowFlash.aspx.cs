/*
 * Reads the "swf" request value on page load, trims and HTML-encodes it, and stores it in a
 * protected field that the page markup can output.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class help_ShowFlash : System.Web.UI.Page
{
    protected string swf="";  //全局变量，保留swf地址
    protected void Page_Load(object sender, EventArgs e)
    {
        // Appending "" turns a missing parameter into an empty string, so Trim does not throw;
        // HtmlEncode escapes characters such as < and quotes.
        swf = HttpUtility.HtmlEncode(Convert.ToString(Request["swf"]+"").Trim());
    }
}
