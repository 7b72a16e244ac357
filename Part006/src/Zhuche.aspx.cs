/*
 * Shows a registration form for a new unit. When the form posts back with act=logOK, userZhuche
 * runs first, and its alert script is placed ahead of the form, which is always rendered.
 * userZhuche checks the captcha against Session["gif"] and clears it, then checks the required
 * fields. It rejects a unit whose region and name already exist in yk_dw. Otherwise it creates the
 * unit through UsersSet.SchoolAdd, reads back its id, creates an "admin" account with user power
 * 5, and sends the browser to Login.aspx.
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
    protected string PgTxt = "";
    protected void Page_Load(object sender, EventArgs e)
    {
        // The result is appended before the form, so a failed submission still shows an empty form
        // below the alert.
        if (Convert.ToString(Request["act"]) == "logOK")
        {
            PgTxt += userZhuche();
        }
        PgTxt += showinputBox();
    }
    private string showinputBox()
    {
        string str = "";
        str += "<div id=\"login-wrapper\" class=\"png_bg\">";
        str += "<div id=\"login-top\">";
        str += "<h1>图书管理系统注册</h1>";
        str += "<a href=\"#\"><img id=\"logo\" src=\"resources/images/logo2.png\" alt=\"Simpla Admin logo\" /></a> </div>";
        str += "<div class=\"login-content\"><form name=\"form0\" method=\"post\" action=\"?act=logOK\" onSubmit=\"return check()\">\r\n";
        str += "<table><tr height=\"50\"><td><span style=\"color: #ff3366\">*</span>所属地区：</td>";
        str += "<td>";
        str += "<select  name=\"ddlProvince\" id=\"ddlProvince\" onchange=\"selectMoreCity(this)\"></select>\r\n";
        str += "<select name=\"ddlCity\" id=\"ddlCity\"><option selected value=\"\">城市</option></select>\r\n";
        // The server reads the region only from this hidden field, not from the two selects.
        str += "<input type=\"hidden\" name=\"diqu\" id=\"diqu\" value=\"\">\r\n";
        str += "</td>";
        str += "<td>请单击进行选择!</td></tr>";
        str += "<tr height=\"30\"><td><span style=\"color: #ff3366\">*</span>单位名称：</td><td colspan=\"2\" ><input type=\"text\" name=\"dwname\" value=\"\" size=\"50\"></td></tr>\r\n";
        str += "<tr height=\"30\"><td text-align=\"right\">地址：</td><td colspan=\"2\"><input type=\"text\" name=\"address\" value=\"\" size=\"50\"></td></tr>\r\n";
        str += "<tr height=\"30\"><td>联系人：</td><td><input type=\"text\" name=\"lxr\" value=\"\"></td><td></td></tr>\r\n";
        str += "<tr height=\"30\"><td><span style=\"color: #ff3366\">*</span>办公电话：</td><td><input type=\"text\" name=\"phone\" value=\"\"></td></tr>\r\n";
        str += "<tr height=\"30\"><td><span style=\"color: #ff3366\">*</span>移动电话：</td><td><input name=\"mphone\" type=\"text\"   value=\"\" /></td><td> </td></tr>\r\n";
        str += "<tr height=\"30\"><td>QQ：</td><td><input name=\"qq\" type=\"text\"   value=\"\" /></td><td> </td></tr>\r\n";
        str += "<tr height=\"30\"><td><span style=\"color: #ff3366\">*</span>Email(找回密码等用)：</td><td><input name=\"email\" type=\"text\"   value=\"\" /></td><td> </td></tr>\r\n";
        str += "<tr height=\"30\"><td><span style=\"color: #ff3366\">*</span>登录密码：</td><td><input type=\"password\" name=\"password\" value=\"\"></td></tr>\r\n";
        str += "<tr height=\"30\"><td><span style=\"color: #ff3366\">*</span>确认密码：</td><td><input type=\"password\" name=\"repassword\" value=\"\"></td></tr>\r\n";
        // The random query value makes each click fetch a new captcha image instead of a cached
        // one.
        str += "<tr height=\"30\"><td><span style=\"color: #ff3366\">*</span>验证码：</td><td><input name=\"yzcode\" type=\"text\"  style=\"width:70px;\" value=\"\" /></td><td><img id=\"Img1\" alt=\"看不清楚,点击刷新\" onclick=\"this.src='../GifCode.aspx?aa=2&b='+Math.random()\" src=\"../GifCode.aspx?aa=2\" />点击更换</td></tr>\r\n";
        str += "<tr height=\"30\"><td></td><td></td><td></td>";
        str += "<tr height=\"30\"><td></td><td><input type=\"submit\" name=\"shenqing\" value=\"提交申请\" class=\"button\"></td>\r\n";
        str += "<td></td></tr></table>\r\n";
        str += "</form></div></div>\r\n";
        // The province select is emitted empty; this inline call runs after the select is in the
        // page.
        str += "<script type=\"text/javascript\" language =\"javascript\">BindProvince();</script>\r\n";
        return str;
    }
    private string userZhuche()
    {
        string str = "";
        string jumpStr = "";
        string diqu = PublicFun.Options.CheckInput(Request["diqu"]);
        string dwname = PublicFun.Options.CheckInput(Request["dwname"]);
        string address = PublicFun.Options.CheckInput(Request["address"]);
        string lxr = PublicFun.Options.CheckInput(Request["lxr"]);
        string phone = PublicFun.Options.CheckInput(Request["phone"]);
        string mphone = PublicFun.Options.CheckInput(Request["mphone"]);
        string qq = PublicFun.Options.CheckInput(Request["qq"]);
        string email = PublicFun.Options.CheckInput(Request["email"]);
        string password = PublicFun.Options.CheckInput(Request["password"]);
        string yzcode = Convert.ToString(Request["yzcode"]);
        // An empty or missing session code always fails, even for an empty input. Only the session
        // value is trimmed, not the typed code.
        if (Convert.ToString(Session["gif"]) == "" || Convert.ToString(Session["gif"] + "").Trim() != yzcode)
        {
            str = "验证码错误！";
        }
        // The code is cleared after every attempt, so each captcha image works for one submission
        // only.
        Session["gif"] = "";
        // Each failing check overwrites str, so only the last failure is shown; a wrong captcha
        // with both phones empty reports only the phone message.
        if (diqu == "" || dwname == "")
        {
            str = "地区或者学校名称不可以为空!";
        }
        if (phone == "" && mphone == "")
        {
            str = "至少需要一个联系电话!";
        }

        if (str == "")
        {
            // A unit counts as a duplicate when both diqu and dwname match.
            DataSet dss = PublicFun.DataBase.DoSqlCommandData("select * from yk_dw where diqu='" + diqu + "' and dwname='" + dwname + "'");
            if (dss.Tables[0].Rows.Count < 1)
            {
                // str takes whatever SchoolAdd returns, and the success text below is appended to
                // it.
                str = PublicFun.UsersSet.SchoolAdd(diqu, dwname, address, lxr, phone, mphone, qq, email);
                DataSet dss1 = PublicFun.DataBase.DoSqlCommandData("select * from yk_dw where diqu='" + diqu + "' and dwname='" + dwname + "'");
                if (dss1.Tables[0].Rows.Count > 0)
                {
                    DataRow dr;
                    dr = dss1.Tables[0].Rows[0];
                    int ids = Convert.ToInt32(dr["id"]);
                    // Every new unit gets an account named "admin" with user power 5 and the
                    // submitted password; usernames can repeat across units because the row is
                    // tied to dwid.
                    string sql = "insert into adminuser(dwid,username,password,userpower,usertruename) values(" + ids + ",'admin','" + password + "',5,'管理员')";
                    PublicFun.DataBase.DoSqlCommand(sql);
                    str += "申请成功,请用\"admin\"进行登录!";
                    jumpStr = "<script>location=\"Login.aspx\"</script>\r\n";
                }
            }
            else
            {
                str = "该学校已经存在！";
            }
        }
        if (str != "")
        {
            // The message is inserted raw inside single quotes in the script. jumpStr follows the
            // alert, so the redirect happens only after the alert is dismissed.
            str = "<script>alert('" + str + "');</script>\r\n";
        }
        str += jumpStr;
        return str;
    }
}
