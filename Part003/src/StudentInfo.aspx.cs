/*
 * Shows and saves a student account form for two kinds of user, told apart by the userpower
 * session value. At power 5 or above, the unit comes from dwid and the record from the request id,
 * and the form has a class picker and an editable name. Below 5, the unit and record come from the
 * reader's own session values, and class and name are shown read-only. Page_Load saves first when
 * act=savestu, then always appends the edit box, so the result script comes before the form in
 * PgTxt.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using PublicFun;

public partial class Users_StudentInfo : System.Web.UI.Page
{
    protected string PgTxt = "";
    private int dwid;
    private int id;
    private int upower;
    private string act = "";
    protected void Page_Load(object sender, EventArgs e)
    {
        // Prefixing "0" turns a missing value into "0", so power is 0; a stored "7" becomes "07",
        // which parses to 7.
        upower = Convert.ToInt32("0" + Session["userpower"]);
        if (upower >= 5)
        {
            dwid = Convert.ToInt32(Session["dwid"]);
        }
        else
        {
            dwid = Convert.ToInt32("0" + Session["readerdwid"]);
        }
        if (dwid <= 0)
        {
            // With no unit from either session key, the visitor is sent to the admin login.
            Response.Redirect("../Admin/Login.aspx");
        }
        id = Convert.ToInt32(Request["id"]);           //ID
        // Below power 5 the request id is replaced by the reader's own id, so these users can load
        // and save only their own record.
        if (upower < 5)
        {
            id = Convert.ToInt32(Session["readerid"]);
        }
        act = Convert.ToString(Request["act"]);
        if (act == "savestu")
        {
            PgTxt += SaveStudent();//保存学生帐号
        }

        // Runs after a save too, so the form is rendered beneath the alert script, which then
        // navigates away.
        PgTxt += showEditBox(id);//显示学生编辑框
        if (upower < 5)
        {
            PgTxt = "<div class=\"upath\">您的位置： <a href='Main.aspx'>首页</a> >> <a href='StudentInfo.aspx'>修改个人信息</a></div>\r\n" + PgTxt;
        }
    }

  
    #region 保存学生信息

    /// <summary>
    /// Reads and filters the posted fields, checks that the passwords match, and calls
    /// UsersSet.StudentEdit. Its text result is then turned into a script: a message gives an alert
    /// and goes back in history, while an empty result gives a success alert and a redirect.
    /// </summary>
    private string SaveStudent()
    {
        string re = "";
        int ban = Convert.ToInt32(Request["ban"]);
        #region 条件判断
        //StudentEdit会转义单引号，姓名等不再CheckInput（登录名、密码照旧，登录时按此比较）
        string username = PublicFun.Options.CheckInput(Request["username"]);
        string truename = PublicFun.Options.GetTxt(Request["truename"]);
        string password = PublicFun.Options.CheckInput(Request["password"]);
        string password2 = PublicFun.Options.CheckInput(Request["password2"]);
        string sfz = PublicFun.Options.GetTxt(Request["sfz"]);
        string qq = PublicFun.Options.GetTxt(Request["qq"]);
        string phone = PublicFun.Options.GetTxt(Request["phone"]);
        string address = PublicFun.Options.GetTxt(Request["address"]);
        string sex = PublicFun.Options.CheckInput(Request["sex"]);
        DateTime birthday;
        // A missing or unparsable birthday becomes the current time.
        if (!DateTime.TryParse(Request["birthday"], out birthday)) { birthday = DateTime.Now; }
        string xjCode = PublicFun.Options.GetTxt(Request["xjCode"]);
        string nation = PublicFun.Options.GetTxt(Request["nation"]);
        #endregion
        // Two empty fields also count as matching; the form tells the user that an empty password
        // keeps the old one.
        if (password == password2)//判断输入密码
        {
            // Readers have no inputs for class or real name, so both are taken from their stored
            // row, overriding any posted ban or truename.
            if (upower < 5)
            {
                DataSet ds = DataBase.DoSqlCommandData("select * from JieShuZheng where id=" + id);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    ban = Convert.ToInt32(ds.Tables[0].Rows[0]["banid"]);
                    truename = Convert.ToString(ds.Tables[0].Rows[0]["usertruename"]).Trim();
                }
            }
            re = UsersSet.StudentEdit(id, username, truename, password, birthday, ban, xjCode, sfz, qq, phone, address, sex, nation);
        }
        else
        {
            re = "两次密码输入不一致";
        }
        // An empty string from StudentEdit is taken as success; any text is shown as the error.
        if (re != "")
        {
            re = "<script>alert('" + re + "');history.go(-1);</script>\r\n";
        }
        else
        {
            if (upower >= 5)
            {
                // Admins return to the member list of the class just saved.
                re = "<script>alert('保存成功！');location='JieShuZheng.aspx?act=find&banid=" + ban + "'</script>\r\n";
            }
            else
            {
                re = "<script>alert('保存成功！');location='StudentInfo.aspx'</script>\r\n";
            }
        }
        return re;
    }
    #endregion

    #region 显示编辑框
    /// <summary>
    /// Prefills the form from the JieShuZheng row matching id and unit. With no match, the fields
    /// are empty, sex defaults to 男, birthday to now, and ban to the bid request value.
    /// </summary>
    private string showEditBox(int id)
    {
        string re = "";
        int ban = Convert.ToInt32(Request["bid"]);
        string username = "";
        string truename = "";
        string spassword = "";
        string sfz = "";
        string qq = "";
        string phone = "";
        string address = "";
        string ssex = "男";
        string classstr = "";
        string xjcode = "", nation = "";
        DateTime bir = DateTime.Now;
        DataSet ds;
        ds = DataBase.DoSqlCommandData("select * from JieShuZheng where id=" + id + " and dwid=" + dwid);
        if (ds.Tables[0].Rows.Count > 0)
        {
            //已有资料
            DataRow r = ds.Tables[0].Rows[0];
            ban = Convert.ToInt32(r["banid"]);
            username = r["username"].ToString().Trim();
            truename = r["userTruename"].ToString().Trim();
            spassword = r["password"].ToString().Trim();
            sfz = r["sfz"].ToString().Trim();
            qq = r["qq"].ToString().Trim();
            phone = r["phone"].ToString().Trim();
            address = r["address"].ToString().Trim();
            ssex = r["sex"].ToString().Trim();
            bir = Convert.ToDateTime(r["birthday"]);
            // Grade and class text are joined for the read-only department cell.
            classstr = r["lj"].ToString().Trim()+r["ban"].ToString().Trim();
            xjcode = r["xjcode"].ToString().Trim();
            nation = r["nation"].ToString().Trim();
        }
        re += "<form action=\"?act=savestu\" method='post'>\r\n";
        re += "<table>\r\n";
        //选择班级
        if (upower >= 5)
        {
            re += "<tr><td align='right'>所在部门:</td><td>" + SelectBan(ban, "ban") + "</td><td style='color:#CCC;font-size:11px'></td></tr>\r\n";
            re += "<tr><td align='right'>姓名:</td><td><input type='text' name='truename' value='" + HttpUtility.HtmlEncode(truename) + "'></td><td style='color:#CCC;font-size:11px'></td></tr>\r\n";
        }
        else
        {
            re += "<tr><td align='right'>所在部门:</td><td>" + HttpUtility.HtmlEncode(classstr) + "</td><td style='color:#CCC;font-size:11px'></td></tr>\r\n";
            re += "<tr><td align='right'>姓名:</td><td>" + HttpUtility.HtmlEncode(truename) + "</td><td style='color:#CCC;font-size:11px'></td></tr>\r\n";

        }
        re += "<tr><td align='right'>登录名:</td><td><input type='text' name='username' value='" + HttpUtility.HtmlEncode(username) + "'></td><td style='color:#CCC;font-size:11px'></td></tr>\r\n";
        // Both password inputs always start empty.
        re += "<tr><td align='right'>密码:</td><td><input type='password' name='password' value=''></td><td style='color:#CCC;font-size:11px'>空表示不修改原来的密码</td></tr>\r\n";
        re += "<tr><td align='right'>确认密码:</td><td><input type='password' name='password2' value=''></td><td style='color:#CCC;font-size:11px'></td></tr>\r\n";
        re += "<tr><td align='right'>性别:</td><td>";
        // Any stored sex other than 男 checks the 女 radio.
        if (ssex == "男")
        {
            re += "<input type='radio' value='男' checked name='sex'>男 ";
            re += "<input type='radio' value='女' name='sex'>女";
        }
        else
        {
            re += "<input type='radio' value='男'name='sex'>男 ";
            re += "<input type='radio' value='女'  checked name='sex'>女";
        }
        re += "</td><td style='color:#CCC;font-size:11px'></td></tr>\r\n";
        // Written without leading zeros; DateTime.TryParse reads this format back on save.
        re += "<tr><td align='right'>出生日期:</td><td><input type='text' name='birthday' value='" + bir.ToString("yyyy-M-d") + "'></td><td style='color:#CCC;font-size:11px'></td></tr>\r\n";
        re += "<tr><td align='right'>身份证:</td><td><input type='text' name='sfz' value='" + HttpUtility.HtmlEncode(sfz) + "'></td><td style='color:#CCC;font-size:11px'></td></tr>\r\n";
        re += "<tr><td align='right'>QQ:</td><td><input type='text' name='qq' value='" + HttpUtility.HtmlEncode(qq) + "'></td><td style='color:#CCC;font-size:11px'></td></tr>\r\n";
        re += "<tr><td align='right'>联系电话:</td><td><input type='text' name='phone' value='" + HttpUtility.HtmlEncode(phone) + "'></td><td style='color:#CCC;font-size:11px'></td></tr>\r\n";
        re += "<tr><td align='right'>住址:</td><td><input type='text' name='address' value='" + HttpUtility.HtmlEncode(address) + "'></td><td style='color:#CCC;font-size:11px'></td></tr>\r\n";

        // The form action has no id, so the hidden id field is what Request["id"] finds on save.
        // xjCode and nation have no visible inputs and travel through hidden fields to keep their
        // stored values.
        re += "<tr><td align='right'></td><td><input type='hidden' name='id' value='" + id + "'><input type='hidden' name='xjCode' value='" + HttpUtility.HtmlEncode(xjcode) + "'><input type='hidden' name='nation' value='" + HttpUtility.HtmlEncode(nation) + "'><input type='submit' name='inputok' value='保存'>";
        if (upower >= 5)
        {
            re += "<input type='button' name='returnban' value='返回' onclick='location=\"JieShuZheng.aspx?act=find&banid=" + ban + "\"'>";
        }
        re += "</td><td style='color:#CCC;font-size:11px'></td></tr>\r\n";
        re += "</table>\r\n";
        re += "</form>\r\n";
        return re;
    }
    #endregion

    #region 选择班级
    /// <summary>
    /// Builds a select of every class in the unit from v_ban, ordered by grade name then class, and
    /// marks the option whose id equals bid. When none matches, the browser shows the first option.
    /// </summary>
    private string SelectBan(int bid, string formTagName)
    {
        string str = "";
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select ljName,ban,id from v_ban where dwid=" + dwid + " order by ljname,ban");
        str += "<select name='" + formTagName + "'>\r\n";
        foreach (DataRow r in ds.Tables[0].Rows)
        {
            if (Convert.ToInt32(r["id"]) == bid)
            {
                str += "<option value='" + r["id"] + "' selected>" + HttpUtility.HtmlEncode(r["ljname"].ToString().Trim() + r["ban"].ToString().Trim()) + "</option>\r\n";
            }
            else
            {
                str += "<option value='" + r["id"] + "'>" + HttpUtility.HtmlEncode(r["ljname"].ToString().Trim() + r["ban"].ToString().Trim()) + "</option>\r\n";
            }
        }
        str += "</select>\r\n";
        return str;
    }
    #endregion
}
