/*
 * Page_Load does nothing, so only the page markup is rendered.
 */
using System;
using System.Data.OleDb;

public partial class Users_SetPassword : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {

    }
}
