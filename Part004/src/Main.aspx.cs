/*
 * Acts as the landing page after login: it sends sessions without power to Login.aspx and units
 * failing checkActive() to ActiveMe.aspx. In the school edition it also adds a line showing the
 * unit's serial, or a link to obtain one.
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
    protected string PgTxt = "";
    int uPower;
    string sn = "";
    int dwid;
    protected void Page_Load(object sender, EventArgs e)
    {
        uPower = Convert.ToInt32(Session["userpower"]);
        dwid = Convert.ToInt32(Session["dwid"]);

        if (uPower <= 0)
        {
            Response.Redirect("Login.aspx");
        }

        //未通过激活验证时转到获取授权页面
        if (!PublicFun.Options.checkActive()) {
            Response.Redirect("ActiveMe.aspx");
        }

        else {
            if (PublicFun.DataBase.GetVerSchools() == 1) {
                // DoSqlCommandFirst returns text. An empty result is treated as no serial yet,
                // while a stored serial is shown through formatSN and HTML-encoded.
                sn = PublicFun.DataBase.DoSqlCommandFirst("select top 1 sn from yk_dw where id=" + dwid);
                if (sn == "") {
                    PgTxt += "<div style='font-size:11px;'><a href='ActiveMe.aspx'>获取序列号</a></div>";
                }
                else {
                    PgTxt += "<div style='font-size:11px;'>序列号：" + HttpUtility.HtmlEncode(PublicFun.Options.formatSN(sn)) + "&nbsp;[<a href='ActiveMe.aspx'>修改序列号</a>]</div>";
                }
            }
        }
    }
}
