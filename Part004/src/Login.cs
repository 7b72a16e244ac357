/*
 * Serves the login page for both readers and administrators and also handles logout. Page_Load
 * first works out a default unit and formats it as "[id]name". When GetVerSchools returns 0 the
 * unit comes from the sdwid and sdwname cookies that successful logins write; otherwise it is the
 * first row of yk_dw. A posted act selects login or logout, and userLogin hands reader logins to
 * ReaderLogin and unit-less administrator logins to SystemLogin. Each successful path fills its
 * own set of session keys, which userlogout later resets, and redirects by script.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Login : System.Web.UI.Page
{
    protected string PgTxt="";
    /// <summary>
    /// Unit name and id chosen in Page_Load; ulogindwvalue joins them as "[id]name", the text the
    /// login methods parse.
    /// </summary>
    private string sdwname = "";
    private string ulogindwvalue="";
    private int sdwid;
    /// <summary>
    /// Page to return to after a reader logs in or out, kept in Session["oldurl"] across requests.
    /// </summary>
    private string oldurl = "";

    protected void Page_Load(object sender, EventArgs e)
    {
        oldurl = Convert.ToString(Session["oldurl"]) + "";
        // On the first visit from another page the referrer is stored in the session, so it
        // survives the post back to ?act=login, which has this page as its referrer.
        if (oldurl == "" & Request.UrlReferrer != null)
        {
            oldurl = Request.UrlReferrer.PathAndQuery;
            Session["oldurl"] = oldurl;
        }
        if (PublicFun.DataBase.GetVerSchools() == 0)
        {

            sdwid = Convert.ToInt32(PublicFun.DataBase.ReadCookie2("sdwid"));
            sdwname = Convert.ToString(PublicFun.DataBase.ReadCookie2("sdwname"));
            // With no unit cookie the id stays 0 and only the name is taken from DwName(0); the
            // "[id]name" value is then left empty.
            if (sdwid == 0)
            {
                sdwname = PublicFun.Options.DwName(0);
            }
        }
        else
        {
            DataSet ds0 = PublicFun.DataBase.DoSqlCommandData("select top 1 * from yk_dw");
            // An empty unit table gets one unit created through SchoolAdd and is read again, so
            // Rows[0] below has a row to read.
            if (ds0.Tables[0].Rows.Count < 1)
            {
                PublicFun.UsersSet.SchoolAdd("北京市", "测试学校","北京","admin", "010-99999999","1390000000" , "111111", "guest@school.example");
                ds0 = PublicFun.DataBase.DoSqlCommandData("select top 1 * from yk_dw");
            }
            sdwid = Convert.ToInt32(ds0.Tables[0].Rows[0]["id"]);
            sdwname = Convert.ToString(ds0.Tables[0].Rows[0]["dwname"]);
        }
        if (sdwid > 0)
        {
            // For example, id 12 gives "[12]" followed by the name, which pre-fills the unit field
            // and is the fallback when no unit field is posted.
            ulogindwvalue = "[" + sdwid + "]" + sdwname;
        }


        if (Convert.ToString(Request["act"]) == "login")
        {
            PgTxt += userLogin();
        }
        if (Convert.ToString(Request["act"]) == "logout")
        {
            PgTxt += userlogout();
        }
        // A user counts as logged in when either readerid or userid in the session is above 0;
        // otherwise the form is shown.
        if ((Convert.ToInt32(Session["readerid"]) <= 0 & Convert.ToInt32(Session["userid"]) <= 0))
        {
            PgTxt += showinputBox();
        }
        else if (Convert.ToString(Request["act"]) != "login")
        {
            PgTxt += "<script>parent.window.location='../Default.aspx';</script>\r\n";
        }

    }
    /// <summary>
    /// 显示输入登陆框
    /// </summary>
    private string showinputBox()
    {
        string back = "";
        back += "<div id=\"login-wrapper\" class=\"png_bg\">";
        back += "<div id=\"login-top\">";
        back += "<h1>图书管理系统登录</h1>";
        back += "<a href=\"#\"><img id=\"logo\" src=\"resources/images/logo2.png\" alt=\"Simpla Admin logo\" /></a> </div>";
        back += "<div class=\"login-content\"><form method=\"post\" action=\"?act=login\">\r\n";
        back += "<table>";
        // logintype 1 (administrator) is pre-selected; userLogin sends any other value to
        // ReaderLogin.
        back += "<tr height=\"30\"><td>登录类型：</td><td><input type='radio' value='0' name='logintype'>读者 <input type='radio' value='1' name='logintype' checked>管理员  [<a href='../Default.aspx'>回首页</a>  ";
        if (PublicFun.DataBase.GetVerSchools() == 0)
        {
            back += "<a href='../SchoolSelect.aspx'>更换单位</a>";
        }
        back += "]</td></tr>\r\n";
        // The unit field is only rendered when GetVerSchools returns 0; without it the login
        // methods fall back to ulogindwvalue.
        if (PublicFun.DataBase.GetVerSchools() == 0)
        {
            back += "<tr height=\"50\"><td>单   位：</td>";
            back += "<td><input type=\"text\" id=\"ShowText\" name=\"ShowText\" value=\"" + ulogindwvalue + "\" onblur=\"javascript:setTimeout('HideTTip()',300);\" onkeyup=\"javascript:if(this.value!=''){ShowTip();}else{HideTTip();}\" size=\"50\" autocomplete=\"off\"/>";
            back += "<div id=\"ShowTip\" style=\"display:none\"></div></td><td></td></tr>";
        }
        back += "<tr height=\"30\"><td>用户名：</td><td><input type=\"text\" name=\"username\" value=\"\" ><span style='color:#999'>用户名或者借书证号</span></td><td></td></tr>\r\n";
        back += "<tr height=\"30\"><td>密  码：</td><td><input type=\"password\" name=\"password\" value=\"\"></td></tr>\r\n";
        // The random query parameter makes the browser fetch a new image on click; the typed code
        // is checked against Session["gif"] at login.
        back += "<tr height=\"30\"><td>验证码：</td><td><input name=\"yzcode\" type=\"text\"  style=\"width:70px;\" value=\"\" />&nbsp;&nbsp;<img id=\"Img1\" alt=\"看不清楚,点击刷新\" onclick=\"this.src='../GifCode.aspx?aa=2&b='+Math.random()\" src=\"../GifCode.aspx?aa=2\" /></td><td></td></tr>\r\n";
        back += "<tr height=\"30\"><td></td><td></td><td></td>";
        back += "<tr height=\"30\"><td></td><td><input type=\"submit\" name=\"logOK\" value=\"登   录\" class=\"button\">";
        if (PublicFun.DataBase.GetVerSchools() == 0)
        {
            back += "&nbsp;&nbsp;<input type=\"button\" name=\"zhuche\" value=\"注   册\" class=\"button\" onclick=\"javascript:window.open('Zhuche.aspx');\" >";
        }
        back += "&nbsp;<a href='../Default.aspx' target='_parent'>回首页</a>]</td>\r\n";
        back += "<td></td>";
        back += "</tr></table>\r\n";
        back += "</form></div></div>\r\n";
        return back;
    }
    /// <summary>
    /// 注销退出
    /// </summary>
    private string userlogout()
    {
        string back = "";
        // type 1 ends an administrator session; any other value ends the reader session and also
        // clears the keys SystemLogin sets.
        int logint = Convert.ToInt32(Request["type"]);
        if (logint == 1)
        {
            // The logout is logged as action 12 before the session values it uses are cleared.
            PublicFun.DataBase.SystemLog(Convert.ToInt32(Session["userid"]), 12, 0, 0, Session["username"] + "退出系统。");
            Session["username"] = "";
            Session["userpower"] = 0;
            Session["userid"] = 0;

            Session["dwid"] = 0;
            Session["dwname"] = "";
            Session["room"] = 0; 
            back = "<script>parent.window.location='Login.aspx';</script>\r\n";
        }
        else
        {
            PublicFun.DataBase.SystemLog(0, 12, Convert.ToInt32(Session["readerid"]), 0, Session["readername"] + "退出系统。");
            Session["readername"] = "";
            Session["readerpower"] = 0;
            Session["readerid"] = 0;
            Session["readerdwid"] = 0;
            Session["readerdwname"] = "";
            Session["s_username"] = "";
            Session["s_userpower"] = 0;
            Session["s_userid"] = 0;
            if (oldurl != "") {
                Session["oldurl"] = "";
                // The stored page is encoded for a single-quoted script string and cleared, so it
                // is used only once.
                back = "<script>parent.window.location='" + HttpUtility.JavaScriptStringEncode(oldurl) + "';</script>\r\n";

            }
            else
            {
                back = "<script>parent.window.location='../Default.aspx';</script>\r\n";
            }
        }
        return back;

    }
    /// <summary>
    /// 读者登陆
    /// </summary>
    private string ReaderLogin() {
        string back = "";
        string username = PublicFun.Options.CheckInput(Request["username"]);
        string password = PublicFun.Options.CheckInput(Request["password"]);
        // Uses the posted unit field, or the "[id]name" default when the form had no unit field.
        string dwid = PublicFun.Options.CheckInput(Request["ShowText"] ?? ulogindwvalue);
        int dwid1 = 0;
        if (dwid != "")
        {
            // The id is the text between the first character and the last "]": "[12]name" has "]"
            // at index 3, so Substring(1, 2) gives "12". Text with no "]" after index 1 leaves the
            // unit id at 0.
            if (dwid.LastIndexOf("]") - 1 > 0)
            {
                dwid = dwid.Substring(1, dwid.LastIndexOf("]") - 1);
                dwid1 = Convert.ToInt32(dwid);
            }
        }
        string vcode = Convert.ToString(Request["yzcode"]);
        if (username == "" || password == "")
        {
            back = "用户名或者密码不可以为空！";
        }
        // Checked after the empty-field test, so a wrong code replaces that message; only one
        // message is shown.
        if (Convert.ToString(Session["gif"]) == "" || Convert.ToString("" + Session["gif"]).Trim() != vcode)
        {
            back = "验证码错误！";
        }
        // The stored code is cleared after every attempt, so each captcha image can be used for
        // one try only.
        Session["gif"] = "";
        if (back == "")
        {
            DataSet myReader;
            int dwid2;
            // The name is tried first as username, then as card number, both within the chosen
            // unit.
            myReader = PublicFun.DataBase.DoSqlCommandData("select * from JieShuZheng where username='" + username + "' and password='" + password + "' and dwid=" + dwid1);
            if (myReader.Tables[0].Rows.Count <= 0)
            {
                myReader.Dispose();
                myReader = PublicFun.DataBase.DoSqlCommandData("select * from JieShuZheng where jieshuCard='" + username + "' and password='" + password + "' and dwid=" + dwid1);
            }
            if (myReader.Tables[0].Rows.Count > 0)
            {
                dwid2 = 0;
                Session["readername"] = Convert.ToString(myReader.Tables[0].Rows[0]["usertruename"]).Trim();
                Session["readerpower"] = 1;
                Session["readerid"] = Convert.ToInt32(myReader.Tables[0].Rows[0]["id"]);
                dwid2 = Convert.ToInt32(myReader.Tables[0].Rows[0]["dwid"]);
                Session["readerdwid"] = dwid2;
                Session["readerdwname"] = Convert.ToString(myReader.Tables[0].Rows[0]["dwname"]).Trim();
                PublicFun.DataBase.SystemLog(0, 11, Convert.ToInt32(Session["readerid"]), 0, Session["readername"] + "进入系统。");
                PublicFun.DataBase.WriteCookie2("sdwname", Session["readerdwname"].ToString());
                PublicFun.DataBase.WriteCookie2("sdwid", Session["readerdwid"].ToString());
                // The redirect is written straight to the response, and back stays empty, so no
                // alert is added to the page.
                Response.Flush();
                Session["oldurl"] = "";
                if (oldurl != "")
                {
                    Response.Write("<script>location='" + HttpUtility.JavaScriptStringEncode(oldurl) + "';</script>");
                }
                else
                {
                    Response.Write("<script>location='../Users/Default.aspx';</script>");
                }

            }
            else
            {
                back = "用户名或者密码错误，请重试！";
            }
        }
        if (back != "")
        {
            // Every failure message is returned as an alert script that Page_Load appends to the
            // page.
            back = "<script>alert('" + back + "');</script>\r\n";
        }
        return back;
    }

    /// <summary>
    /// 管理员登陆
    /// </summary>
    private string userLogin()
    {
        // Any logintype other than 1, including a missing one, is handled as a reader login.
        if (Convert.ToInt32(Request["logintype"]) != 1)
        {
            return ReaderLogin();
        }
        string back = "";
        string username = PublicFun.Options.CheckInput(Request["username"]);
        string password = PublicFun.Options.CheckInput(Request["password"]);
        string dwid = PublicFun.Options.CheckInput(Request["ShowText"] ?? ulogindwvalue);
        int dwid1 = 0;
        if (dwid != "")
        {
            if (dwid.LastIndexOf("]") - 1 > 0)
            {
                dwid = dwid.Substring(1, dwid.LastIndexOf("]") - 1);
                dwid1 = Convert.ToInt32(dwid);
            }
            else {
                dwid1 = 0;
            }
        }
        string vcode = Convert.ToString(Request["yzcode"]);
        if (username == "" || password == "")
        {
            back = "用户名或者密码不可以为空！";
        }
        if (Convert.ToString(Session["gif"]) == "" || Convert.ToString("" + Session["gif"]).Trim() != vcode)
        {
            back = "验证码错误！";
        }
        Session["gif"] = "";


        if (back == "")
        {
            DataSet myReader;
            int dwid2;
            // When GetVerSchools returns 0, an administrator with no unit id is checked by
            // SystemLogin, and its result is returned as is: a redirect script or a plain message
            // that is not wrapped in an alert.
            if (PublicFun.DataBase.GetVerSchools() == 0)
            {
                if (dwid1 <= 0)
                {
                    return SystemLogin(username, password);
                }
                else
                {
                    myReader = PublicFun.DataBase.DoSqlCommandData("select * from adminuser where username='" + username + "' and password='" + password + "' and dwid=" + dwid1);
                }
            }
            else
            {
                // When GetVerSchools returns anything other than 0, the account is matched across
                // all units, taking the first row found.
                myReader = PublicFun.DataBase.DoSqlCommandData("select top 1 * from adminuser where username='" + username + "' and password='" + password + "'");
            }
            // When no row matches admin/admin, ReSetDw is called for the parsed unit and the query
            // is repeated within that unit.
            if (myReader.Tables[0].Rows.Count <= 0 & username == "admin" & password == "admin")
            {
                PublicFun.UsersSet.ReSetDw(dwid1);
                myReader = PublicFun.DataBase.DoSqlCommandData("select * from adminuser where username='" + username + "' and password='" + password + "' and dwid=" + dwid1);
            }
            if (myReader.Tables[0].Rows.Count > 0)
            {
                dwid2 = 0;
                Session["username"] = Convert.ToString(myReader.Tables[0].Rows[0]["username"]).Trim();
                Session["userpower"] = Convert.ToInt32(myReader.Tables[0].Rows[0]["userpower"]);
                Session["userid"] = Convert.ToInt32(myReader.Tables[0].Rows[0]["id"]);
                // room and dwid stored here are what BookOutInLX reads; a room below 1 is treated
                // there as room 1.
                Session["room"] = Convert.ToInt32(myReader.Tables[0].Rows[0]["room"]);
                dwid2 = Convert.ToInt32(myReader.Tables[0].Rows[0]["dwid"]);
                Session["dwid"] = dwid2;
                Session["dwname"] = PublicFun.DataBase.DoSqlCommandFirst("select dwname from yk_dw where id=" + dwid2);

                PublicFun.DataBase.SystemLog(Convert.ToInt32(Session["userid"]), 11, 0, 0, Session["username"] + "进入系统。");
                PublicFun.DataBase.WriteCookie2("sdwname", Session["dwname"].ToString());
                PublicFun.DataBase.WriteCookie2("sdwid", Session["dwid"].ToString());
                Response.Flush();
                // On success back stays empty, so only this redirect is written and no alert
                // follows.
                Response.Write("<script>location='Default.aspx';</script>");
            }
            else
            {
                back = "用户名或者密码错误，请重试！";
            }
        }
        if (back != "")
        {
            back = "<script>alert('" + back + "');</script>\r\n";
        }
        return back;
    }
    /// <summary>
    /// Checks accounts with dwid 0 and userpower above 5, and fills the s_ session keys rather than
    /// the unit administrator keys, so Page_Load does not treat the session as logged in.
    /// </summary>
    private string SystemLogin(string username,string password) {
        string back = "";
        DataSet myReader;
        myReader = PublicFun.DataBase.DoSqlCommandData("select * from adminuser where username='" + username + "' and password='" + password + "' and dwid=0 and userpower>5");
        if (myReader.Tables[0].Rows.Count > 0)
        {
            Session["s_username"] = Convert.ToString(myReader.Tables[0].Rows[0]["username"]).Trim();
            Session["s_userpower"] = Convert.ToInt32(myReader.Tables[0].Rows[0]["userpower"]);
            Session["s_userid"] = Convert.ToInt32(myReader.Tables[0].Rows[0]["id"]);
            back = "<script>location='../jwManage/Default.aspx';</script>";
        }
        else
        {
            back = "用户名或者密码错误，请重试！";

        }
        return back;
    }
}
