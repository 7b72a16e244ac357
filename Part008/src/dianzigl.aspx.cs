/*
 * Page class whose load handler is empty, adding no server-side behavior.
 */
using System;
using System.Data.SqlClient;
using PublicFun;

public partial class Admin_dianzigl : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {


    }
}
