/*
 * Serves the reader login page. Page_Load first settles the return URL (from the session,
 * otherwise the referrer) and the school sdwid/sdwname, then handles act=login or act=logout, and
 * last either renders the login form or a script sending the parent window to Default.aspx. Markup
 * and scripts collect in PgTxt, except the post-login redirect, which userLogin writes straight to
 * Response. A successful login fills the reader session keys that logout resets and that Page_Load
 * tests through readerid.
 */
using System;
using System.Configuration.Provider;
using System.Web;
using System.Web.Security;
using System.Web.Profile;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.Common;


public partial class Login : System.Web.UI.Page
{
    protected string PgTxt = "";
    string oldurl = "";
    string sdwname = "";

    int sdwid;
    protected void Page_Load(object sender, EventArgs e)
    {

        oldurl = Convert.ToString(Session["oldurl"]) + "";
        // Only the first visit takes the referrer. Later posts to this page keep the session value
        // rather than replacing it with this page's own URL.
        if (oldurl == "")
        {
            if (Request.UrlReferrer != null)
            {
                oldurl = Request.UrlReferrer.PathAndQuery;
                Session["oldurl"] = oldurl;
            }
        }
        // A target pointing back at this page is dropped, so a login never returns to the form.
        // PathAndQuery starts with '/', so /Login.aspx?act=logout gives index 1 and is cleared.
        if (oldurl.IndexOf("Login.aspx") > 0)
        {
            oldurl = "";
            Session["oldurl"] = "";
        }

        //单位信息
        int sdwcount = PublicFun.DataBase.GetVerSchools();
        // When GetVerSchools returns 0, the school comes from the sdwid/sdwname cookies that
        // userLogin writes, and DwName(0) supplies the name when there is no id. Otherwise the
        // first yk_dw row is used.
        if (sdwcount == 0)
        {
            sdwid = Convert.ToInt32(PublicFun.DataBase.ReadCookie2("sdwid"));
            sdwname = Convert.ToString(PublicFun.DataBase.ReadCookie2("sdwname"));

            if (sdwid == 0)
            {
                sdwname = PublicFun.Options.DwName(0);
            }
        }
        else
        {
            DataSet mytb = PublicFun.DataBase.DoSqlCommandData("select top 1 * from yk_dw");
            // An empty yk_dw table gets a default school row and is queried again, so Rows[0]
            // below has a row to read.
            if (mytb.Tables[0].Rows.Count < 1)
            {
                PublicFun.UsersSet.SchoolAdd("北京市", "测试学校", "北京", "admin", "010-99999999", "1390000000", "111111",
                     "guest@mail.example");

                mytb = PublicFun.DataBase.DoSqlCommandData("select top 1 * from yk_dw");
            }
            sdwid = Convert.ToInt32(mytb.Tables[0].Rows[0]["id"]);
            sdwname = Convert.ToString(mytb.Tables[0].Rows[0]["dwname"]);
        }
        //用户登录
        if (Convert.ToString(Request["act"]) == "login")
        {
            PgTxt += userLogin();
        }
        if (Convert.ToString(Request["act"]) == "logout")
        {
            PgTxt += userlogout();
        }
        // Runs after the act handlers so it sees their session changes. After a failed login or a
        // logout, readerid is 0 and the form is shown again. After a successful login, the
        // redirect is already written and no Default.aspx script is added.
        if (Convert.ToInt32(Session["readerid"]) <= 0)
        {
            PgTxt += showinputBox();
        }
        else if (Convert.ToString(Request["act"]) != "login")
        {
            PgTxt += "<script>parent.window.location='Default.aspx';</script>\r\n";
        }

    }

    //用户登录输入框
    private string showinputBox()
    {
        string txt = "";

        string tmpurl = PublicFun.Options.GetTxt(Request["oldurl"]);
        if (tmpurl != "")
        {
            oldurl = tmpurl;
        }
        txt += "<div><form method=\"post\" action=\"?act=login\">\r\n";
        txt += "<table class=\"ltb\">\r\n";
        txt += "<tr><td>学　校：</td><td>" + sdwname;
        // The switch-school link appears under the same condition that makes Page_Load read the
        // school from cookies.
        if (PublicFun.DataBase.GetVerSchools() == 0)
        {
            txt += " [<a href='SchoolSelect.aspx'>切换学校</a>]";
        }

        txt += "</td></tr>\r\n";
        txt += "<tr><td>借书证：</td><td><input type=\"text\" name=\"username\" value=\"\"></td></tr>\r\n";
        txt += "<tr><td>密码：</td><td><input type=\"password\" name=\"password\" value=\"\"></td></tr>\r\n";
        txt += "<tr><td>验证码：</td><td><input name=\"yzcode\" type=\"text\"  style=\"width:70px;\" value=\"\" /><img id=\"Img1\" alt=\"看不清楚,点击刷新\" onclick=\"this.src='GifCode.aspx?aa=2&b='+Math.random()\" src=\"GifCode.aspx?aa=2\" style='margin-left:20px;'/></td></tr>\r\n";
        txt += "<tr><td></td><td>";
        txt += "<input type=\"hidden\" name=\"school\" value=\"" + sdwid + "\">";
        txt += "<input type=\"submit\" name=\"logOK\" value=\"登录\" class=\"b\"></td></tr>\r\n";
        txt += "</table>\r\n";
        txt += "</form></div>\r\n";
        return txt;
    }
    //退出登录
    private string userlogout()
    {
        string txt = "";

        // The entry is logged before the session is cleared, because it uses the reader id and
        // name.
        PublicFun.DataBase.SystemLog(0,12,Convert.ToInt32(Session["readerid"]),0,Session["readername"]+"退出系统。");
        Session["readername"] = "";
        Session["readerpower"] = 0;
        Session["readerid"] = 0;
        Session["readerdwid"] = 0;
        Session["readerdwname"] = "";
        Session["oldurl"] = "";

        // oldurl still holds the value read in Page_Load, even though the session copy was just
        // cleared.
        if (oldurl != "")
        {
            txt = "<script>parent.window.location='" + HttpUtility.JavaScriptStringEncode(oldurl) + "';</script>\r\n";
        }
        else
        {
            txt = "<script>parent.window.location='Default.aspx';</script>\r\n";
        }
        return txt;
    }
    //登录检验
    private string userLogin()
    {
        string txt = "";
        string myname = PublicFun.Options.CheckInput(Request["username"]);
        string mypwd = PublicFun.Options.CheckInput(Request["password"]);
        string mycode = Convert.ToString(Request["yzcode"]);


        // Each failed check overwrites txt, so only the last failing message shows. A missing
        // school wins over a bad captcha, which wins over an empty name or password.
        if ((myname == "") || (mypwd == ""))
        {
            txt = "用户名或者密码不可以为空！";
        }
        // Session["gif"] holds the expected captcha. An empty value fails whatever was typed, and
        // clearing it right after means a second post fails until a new code is stored.
        if (Convert.ToString(Session["gif"]) == "" || (Convert.ToString(Session["gif"]) + "").Trim() != mycode)
        { txt = "验证码错误！"; }
        Session["gif"] = "";
        if (sdwid <= 0)
        {
            txt = "请选择一个学校!";
        }
        if (txt == "")
        {
            // Quotes are doubled so the values fit inside the single-quoted SQL literals, and a
            // null is treated as empty.
            string sqlname = (myname ?? "").Replace("'", "''");
            string sqlpwd = (mypwd ?? "").Replace("'", "''");
            DataSet mytb;
            int mydwid;
            mytb = PublicFun.DataBase.DoSqlCommandData("select * from JieShuZheng where username='" + sqlname + "' and password='" + sqlpwd + "' and dwid=" + sdwid + "");
            // If no username matches, the same text is tried against jieshuCard, with the same
            // password and school sdwid.
            if (mytb.Tables[0].Rows.Count <= 0)
            {
                mytb.Dispose();
                mytb = PublicFun.DataBase.DoSqlCommandData("select * from JieShuZheng where jieshuCard='" + sqlname + "' and password='" + sqlpwd + "' and dwid=" + sdwid + "");
            }
            if (mytb.Tables[0].Rows.Count > 0)
            {
                mydwid = 0;
                Session["readername"] = Convert.ToString(mytb.Tables[0].Rows[0]["usertruename"]).Trim();
                Session["readerpower"] = 1;
                Session["readerid"] = Convert.ToInt32(mytb.Tables[0].Rows[0]["id"]);
                // readerdwid and readerdwname come from the matched row, not from sdwid/sdwname.
                mydwid = Convert.ToInt32(mytb.Tables[0].Rows[0]["dwid"]);
                Session["readerdwid"] = mydwid;
                Session["readerdwname"] = Convert.ToString(mytb.Tables[0].Rows[0]["dwname"]).Trim();


                PublicFun.DataBase.SystemLog(0, 11, Convert.ToInt32(Session["readerid"]), 0, Session["readername"]+"进入系统。");
                // The school is stored in cookies so that Page_Load, when GetVerSchools returns 0,
                // preselects it on the next visit.
                PublicFun.DataBase.WriteCookie2("sdwname",Session["readerdwname"].ToString());
                PublicFun.DataBase.WriteCookie2("sdwid",Session["readerdwid"].ToString());
                Response.Flush();
                Session["oldurl"] = "";
                if (oldurl != "")
                {
                    Response.Write("<script>location='" + HttpUtility.JavaScriptStringEncode(oldurl) + "';</script>");
                }
                else
                {
                    Response.Write("<script>location='Users/Default.aspx';</script>");
                }
                
            }
            else
            {
                txt = "用户名或者密码错误，请重试！";
            }
        }
        if (txt != "")
        {
            // Any message is returned as an alert script, which Page_Load appends to PgTxt.
            txt = "<script>alert('" + txt + "');</script>\r\n";
        }
        return txt;
    }
}
