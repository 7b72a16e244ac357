/*
 * Edits one JieShuZheng record belonging to the unit in session dwid. Page_Load redirects when
 * dwid is missing or zero. It runs SaveStudent when act is savestu, then always appends the edit
 * form for the id in the request. showEditBox fills the form from the record that matches both id
 * and unit, or leaves defaults when none matches. SaveStudent returns a script that alerts and
 * then either steps back in history or moves to the jieshuzheng.aspx listing for the chosen class.
 */
using System;
using System.Data;
using System.Web.UI.HtmlControls;
using PublicFun;

public partial class Users_StudentInfo : System.Web.UI.Page
{
    private int dwid;
    private int id;

    protected void Page_Load(object sender, EventArgs e)
    {
        dwid = Convert.ToInt32(Session["dwid"]);
        id = Convert.ToInt32(Request["id"]);
        if (dwid <= 0)
        {
            Response.Redirect("../Admin/Login.aspx");
        }
        act = Convert.ToString(Request["act"]);
        if (act == "savestu")
        {
            PgTxt += SaveStudent();
        }
        PgTxt += showEditBox(id);
    }

    //保存学生档案
    private string SaveStudent()
    {
        string tempResult = "";

        // The class id comes from the posted select named ban, which SelectBan builds.
        int fBan = Convert.ToInt32(Request["ban"]);
        string fUserName = Options.CheckInput(Request["username"]);
        string fRename = Options.CheckInput(Request["truename"]);
        string fPassword = Options.CheckInput(Request["password"]);
        string fPassword2 = Options.CheckInput(Request["password2"]);        
        string fSfz = Options.CheckInput(Request["sfz"]);
        string fQQ = Options.CheckInput(Request["qq"]);
        string fPhone = Options.CheckInput(Request["phone"]);
        string fAddress = Options.CheckInput(Request["address"]);
        string fSex = Options.CheckInput(Request["sex"]);
        // A missing birthday field yields DateTime.MinValue. Text that cannot be parsed, including
        // an empty string, throws.
        DateTime fBirth = Convert.ToDateTime(Request["birthday"]);
        string xjCode = Options.CheckInput(Request["xjCode"]);
        string nation = Options.CheckInput(Request["nation"]);
        // The two passwords are compared after CheckInput, so two empty fields count as equal and
        // are passed on.
        if (fPassword == fPassword2)
        {
            // An empty string from StudentEdit is treated as success; any other string is shown as
            // the error message.
            tempResult = UsersSet.StudentEdit(id, fUserName, fRename, fPassword, fBirth, fBan, xjCode, fSfz, fQQ, fPhone, fAddress, fSex,nation);
        }
        else
        {
            tempResult = "两次密码输入不一致";
        }
        if (tempResult != "")
        {
            // On error, the message is alerted and history.go(-1) returns to the previous page.
            tempResult = "<script>alert('" + tempResult + "');history.go(-1);</script>\r\n";
        }
        else
        {
            // On success, the browser is sent to the jieshuzheng.aspx find view for the saved
            // class.
            tempResult = "<script>alert('保存成功！');location='jieshuzheng.aspx?act=find&banid=" + fBan + "'</script>\r\n";
        }
        return tempResult;
    }

    private string showEditBox(int id)
    {
        string fStr = "";
        // The default class comes from bid in the query string; when a record is found, it is
        // replaced by the record's banid.
        int fBan = Convert.ToInt32(Request["bid"]);

        string fUserName = "";
        string fRename = "";
        string fSfz = "";
        string fQQ = "";
        string fPhone = "";
        string fAddress = "";
        string fSex = "男";
        // A blank form defaults to the first sex option and to today's date of birth.
        DateTime fBirth = System.DateTime.Now;


        // Filtering on dwid as well as id limits the form to records of the session's unit. With
        // no match, the defaults above stay.
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select * from JieShuZheng where id=" + id + " and dwid=" + dwid);
        if (ds.Tables[0].Rows.Count > 0)
        {
            DataRow dr = ds.Tables[0].Rows[0];
            fBan = Convert.ToInt32(dr["banid"]);
            fUserName = dr["username"].ToString().Trim();
            fRename = dr["userTruename"].ToString().Trim();

            fSfz = dr["sfz"].ToString().Trim();
            fQQ = dr["qq"].ToString().Trim();
            fPhone = dr["phone"].ToString().Trim();
            fAddress = dr["address"].ToString().Trim();
            fSex = dr["sex"].ToString().Trim();
            fBirth =Convert.ToDateTime(dr["birthday"]);

        }

        fStr += "<form action=\"?act=savestu\" method='post'>\r\n";
        fStr += "<table>\r\n";
        fStr += "<tr><td align='right'>所在部门:</td><td>" + SelectBan(fBan, "ban") + "</td><td style='color:#CCC;font-size:11px'></td></tr>\r\n";
        fStr += "<tr><td align='right'>姓名:</td><td><input type='text' name='truename' value='" + fRename + "'></td><td style='color:#CCC;font-size:11px'></td></tr>\r\n";
        fStr += "<tr><td align='right'>登录名:</td><td><input type='text' name='username' value='" + fUserName + "'></td><td style='color:#CCC;font-size:11px'></td></tr>\r\n";
        fStr += "<tr><td align='right'>密码:</td><td><input type='password' name='password' value=''></td><td style='color:#CCC;font-size:11px'>空表示不修改原来的密码</td></tr>\r\n";
        fStr += "<tr><td align='right'>确认密码:</td><td><input type='password' name='password2' value=''></td><td style='color:#CCC;font-size:11px'></td></tr>\r\n";
        fStr += "<tr><td align='right'>性别:</td><td>";
        // Any stored sex other than the first value checks the second radio button.
        if (fSex == "男")
        {
            fStr += "<input type='radio' value='男' checked name='sex'>男 ";
            fStr += "<input type='radio' value='女' name='sex'>女";
        }
        else
        {
            fStr += "<input type='radio' value='男'name='sex'>男 ";
            fStr += "<input type='radio' value='女'  checked name='sex'>女";
        }
        fStr += "</td><td style='color:#CCC;font-size:11px'></td></tr>\r\n";
        // The birthday is written as year-month-day without zero padding; on save,
        // Convert.ToDateTime reads it back.
        fStr += "<tr><td align='right'>出生日期:</td><td><input type='text' name='birthday' value='" + fBirth.ToString("yyyy-M-d") + "'></td><td style='color:#CCC;font-size:11px'></td></tr>\r\n";
        fStr += "<tr><td align='right'>身份证:</td><td><input type='text' name='sfz' value='" + fSfz + "'></td><td style='color:#CCC;font-size:11px'></td></tr>\r\n";
        fStr += "<tr><td align='right'>QQ:</td><td><input type='text' name='qq' value='" + fQQ + "'></td><td style='color:#CCC;font-size:11px'></td></tr>\r\n";
        fStr += "<tr><td align='right'>联系电话:</td><td><input type='text' name='phone' value='" + fPhone + "'></td><td style='color:#CCC;font-size:11px'></td></tr>\r\n";
        fStr += "<tr><td align='right'>住址:</td><td><input type='text' name='address' value='" + fAddress + "'></td><td style='color:#CCC;font-size:11px'></td></tr>\r\n";

        // The id travels as a hidden field while the form action carries only act. Because
        // Request["id"] also searches form values, the save applies to the same record.
        fStr += "<tr><td align='right'></td><td><input type='hidden' name='id' value='" + id + "'><input type='submit' name='inputok' value='保存'><input type='button' name='returnban' value='返回' onclick='location=\"jieshuzheng.aspx?act=find&banid=" + fBan + "\"'></td><td style='color:#CCC;font-size:11px'></td></tr>\r\n";

        fStr += "</table>\r\n";
        fStr += "</form>\r\n";

        return fStr;
    }


    /// <summary>
    /// 选择年级，班级的通用dropdownlist
    /// </summary>
    private string SelectBan(int bid, string formTagName)
    {
        string fStr = "";
        // The options list every class of the unit from v_ban, sorted by grade name and then by
        // class. Each option is labelled with the grade name followed by the class.
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select ljName,ban,id from v_ban where dwid=" + dwid + " order by ljname,ban");
        fStr += "<select name='" + formTagName + "'>\r\n";
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            // Only the option whose id equals bid is marked selected; if none matches, the browser
            // shows the first option.
            if (Convert.ToInt32(dr["id"]) == bid)
            {
                fStr += "<option value='" + dr["id"] + "' selected>" + dr["ljname"].ToString().Trim() + dr["ban"].ToString().Trim() + "</option>\r\n";
            }
            else
            {
                fStr += "<option value='" + dr["id"] + "'>" + dr["ljname"].ToString().Trim() + dr["ban"].ToString().Trim() + "</option>\r\n";
            }
        }
        fStr += "</select>\r\n";
        return fStr;
    }

    protected string PgTxt = "";
    private string act = "";
}
