/*
 * Checks the session and, in the school edition (GetVerSchools() returns 1), supplies an extra
 * menu entry that opens ActiveMe.aspx in the frame named main.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Left : System.Web.UI.Page
{
    protected string PgTxt = "";
    protected string OtherMenu = "";
    int uPower;

    protected void Page_Load(object sender, EventArgs e)
    {
        uPower = Convert.ToInt32(Session["userpower"]);
        if (uPower <= 0)
        {
            // Sessions without a positive power go to the login page before any menu text is set.
            Response.Redirect("Login.aspx");
        }

        //学校版时显示获取授权按钮
        if (PublicFun.DataBase.GetVerSchools() == 1) {
            OtherMenu = "<div class=\"b\"><a href=\"ActiveMe.aspx\" target='main'>获取授权</a></div>\r\n";
        }

    }
}
