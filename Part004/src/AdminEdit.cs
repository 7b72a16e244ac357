/*
 * Renders and processes an account-edit form for rows of the adminuser table, limited to the
 * session's dwid. Page_Load works out which account to edit. If the request carries
 * act=savepassword it runs savepass first, then appends the form from showinputbox, so the form
 * shows the row as it stands after any save. Both methods read the uPower, uid and dwid fields set
 * in Page_Load, and savepass can replace uid with the id of a newly inserted row before
 * showinputbox loads it. All output is concatenated into PgTxt, behind a breadcrumb line that adds
 * an administrator-list link only at power 5 and above.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class AdminEdit : System.Web.UI.Page
{
    /// <summary>
    /// Markup built during Page_Load and exposed to the page: savepass output first, then the form,
    /// with the breadcrumb prepended last.
    /// </summary>
    protected string PgTxt = "";
    /// <summary>
    /// Session power level: 0 or below means not signed in, and 5 and above allows editing other
    /// accounts and room assignments.
    /// </summary>
    private int uPower;
    /// <summary>
    /// Id of the adminuser row being edited; 0 means a new account is inserted on save.
    /// </summary>
    private int uid; 
    private int dwid;
    
    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing session value converts to 0, which sends the visitor to Login.aspx; Redirect
        // ends the response there.
        uPower = Convert.ToInt32(Session["userpower"]);
        if (uPower <= 0)
            Response.Redirect("Login.aspx");
        // Below power 5 a user can only edit their own record; otherwise the id comes from the
        // request. Prefixing "0" makes an absent id parse as 0 (new account), while "12" becomes
        // "012", which is 12.
        if (uPower < 5)
            uid = Convert.ToInt32(Session["userid"]);
        else
            uid = Convert.ToInt32("0" + Request["id"]);
        dwid = Convert.ToInt32(Session["dwid"]);

        // Saving runs before the form is built so that showinputbox reads the updated row and any
        // newly assigned uid.
        if (Convert.ToString(Request["act"])== "savepassword")
        {
            PgTxt += savepass();
        }
        PgTxt += showinputbox();
        if (uPower >= 5)
            PgTxt = "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='AdminUser.aspx'>管理员管理</a> >> <a href='AdminEdit.aspx'>编辑管理员</a></div>\r\n" + PgTxt;
        else
            PgTxt = "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='AdminEdit.aspx'>编辑管理员</a></div>\r\n" + PgTxt;
    }
    /// <summary>
    /// 保存密码与名称等属性
    /// </summary>
    /// <returns></returns>
    private string savepass()
    {
        string pgTxt = "";
        // Every text input goes through CheckInput before it is concatenated into the SQL strings
        // below.
        string newpassword1 = PublicFun.Options.CheckInput(Request["newpassword1"]);
        string newpassword2 = PublicFun.Options.CheckInput(Request["newpassword2"]);
        string username = PublicFun.Options.CheckInput(Request["username"]);
        string usertruename = PublicFun.Options.CheckInput(Request["usertruename"]);
        // A missing room converts to 0; the value only reaches the database when uPower is 5 or
        // more.
        int room = Convert.ToInt32(Request["room"]);
        // The checks run in sequence and each failure overwrites pgTxt, so when several fail only
        // the last message shows. For example, a 4-character password that differs from its
        // confirmation reports only the length message.
        if (uid <= 0 && newpassword1 == "")
        {
            pgTxt = "新用户的密码不可以为空！";
        }
        if (newpassword1 != newpassword2)
        {
            pgTxt = ("两次输入的密码不一致，请重试！");
        }
        if (newpassword1!="" && newpassword1.Length < 6)
        {
            pgTxt = ("密码长度至少要六位！");
        }
        // Uniqueness is per dwid and excludes the row being edited. With uid 0 every existing row
        // counts, so a new account cannot reuse a taken user name.
        if (Convert.ToInt32(PublicFun.DataBase.DoSqlCommandFirst("select count(*) from adminuser where username='"+ username +"' and id<>"+ uid +" and dwid="+ dwid +"")) > 0)
        {
            pgTxt = ("这个用户名已经有人使用！");
        }
        // The same per-dwid uniqueness rule is applied to the real name.
        if (Convert.ToInt32(PublicFun.DataBase.DoSqlCommandFirst("select count(*) from adminuser where usertruename='" + usertruename + "' and id<>" + uid + " and dwid=" + dwid + "")) > 0)
        {
            pgTxt = ("这个名字已经有人使用！");
        }
        if (pgTxt == "")
        {
            // A new account is inserted with userpower 4 and no password, then read back by
            // username and dwid to get its id. The username check above is what lets this lookup
            // expect a single match.
            if (uid <= 0)
            {
                PublicFun.DataBase.DoSqlCommand("insert into adminuser(username,usertruename,dwid,userpower) values('"+ username +"','"+ usertruename +"',"+ dwid +",4)");
                this.uid = Convert.ToInt32(PublicFun.DataBase.DoSqlCommandFirst("select id from adminuser where username='"+ username +"' and dwid=" + dwid + ""));
            }
            string mySql;
            // Each optional SET piece ends in a comma, and username is always appended last
            // without one, so the statement stays well formed whichever pieces are included.
            mySql = "update adminuser set ";
            if (uPower >= 5)
                mySql = mySql + "room="+ room +",";
            // The real name can only be changed by power 5+ users on accounts other than their
            // own, which matches the read-only display showinputbox gives one's own record.
            if (uid != Convert.ToInt32(Session["userid"])&&uPower>=5)
                mySql = mySql + "usertruename='"+ usertruename +"',";
            // An empty new password leaves the stored password unchanged.
            if (newpassword1 != "")
                mySql = mySql + "password='" + newpassword1 + "',";
            mySql = mySql+"username='" + username + "' ";
            mySql = mySql + "where id=" + uid + " and dwid="+ dwid +"";
            PublicFun.DataBase.DoSqlCommand(mySql);
            PublicFun.DataBase.SystemLog(Convert.ToInt32(Session["userid"]), 13, 0, 0, "修改改用户信息");
            pgTxt = "保存完毕！";
        }
        // Every outcome, error or success, is returned as a browser alert script.
        if (pgTxt != "")
            pgTxt = "<script>alert(\"" + pgTxt + "\");</script>\r\n";
        return pgTxt;
    }
    
   /// <summary>
   /// 显示输入信息框
   /// </summary>
   /// <returns></returns>
    private string showinputbox()
    {
        string pgTxt="";
        string username="";
        string usertruename="";
        // Defaults used when no row matches, as for uid 0 on a new account: power 4 and room 1.
        int userpower=4;
        int room = 1;
        DataSet theDs = PublicFun.DataBase.DoSqlCommandData("select * from adminuser where dwid="+ dwid +" and id="+ uid +"");
        if (theDs.Tables[0].Rows.Count > 0)
        {
            DataRow theDr = theDs.Tables[0].Rows[0];
            username = PublicFun.Options.GetTxt(theDr["username"]);
            usertruename = PublicFun.Options.GetTxt(theDr["usertruename"]);
            userpower = Convert.ToInt32(theDr["userpower"]);
            room = Convert.ToInt32(theDr["room"]);
        }
        // The form posts back with act=savepassword and the current uid, which Page_Load reads
        // again for power 5+ users.
        pgTxt = pgTxt + "<div><form method=\"post\" action=\"?act=savepassword&id="+ uid +"\"><table>";
        // userpower here belongs to the edited row, not the session user. So power 5+ accounts and
        // the user's own account show the real name as text and post no usertruename field.
        if (userpower>=5||uid==Convert.ToInt32(Session["userid"]))
        {
            pgTxt = pgTxt + "<tr><td align=\"right\">真实姓名：</td><td>" + usertruename + "</td></tr>\r\n";
        }else{
            pgTxt = pgTxt + "<tr><td align=\"right\">真实姓名：</td><td><input type=\"text\" name=\"usertruename\" value=\"" + usertruename + "\"></td></tr>\r\n";
        }
        pgTxt = pgTxt + "<tr><td align=\"right\">用户名：</td><td><input type=\"text\" name=\"username\" value=\"" + username + "\"></td></tr>\r\n";
        pgTxt = pgTxt + "<tr><td align=\"right\">新密码：</td><td><input type=\"password\" name=\"newpassword1\" value=\"\"><span style='font-size:12px;color:#F66;'>空表示不修改原来的密码。</span></td></tr>\r\n";
        pgTxt = pgTxt + "<tr><td align=\"right\">确认密码：</td><td><input type=\"password\" name=\"newpassword2\" value=\"\"></td></tr>\r\n";
        // Only power 5+ sessions get a selector for rooms 1 through 50, with the stored room
        // preselected. Others see the room as text and post no room field, which savepass ignores
        // for them anyway.
        if (uPower>=5)
        {
            pgTxt = pgTxt + "<tr><td align=\"right\">所管理的图书室：</td><td>";
            pgTxt = pgTxt + "<select name='room'>\r\n";
            for (int i = 1; i <= 50; i++)
            {
                if (i == room)
                    pgTxt = pgTxt + "<option value='" + i + "' selected>第" + i + "图书室</option>\r\n";
                else
                    pgTxt = pgTxt + "<option value='" + i + "'>第" + i + "图书室</option>\r\n";
            }
            pgTxt = pgTxt + "</select><span style='font-size:12px;color:#F66;'>如果学校仅有一个图书室，请务必选择第一图书室！</span>\r\n";

            pgTxt = pgTxt + "</td></tr>\r\n";
        }
        else
        {
            pgTxt = pgTxt + "<tr><td align=\"right\">所管理的图书室：</td><td>第" + room + "图书室</td></tr>\r\n";
        }
        pgTxt = pgTxt + "<tr><td align=\"right\"></td><td><input type=\"submit\" name=\"inputOK\" value=\"保存修改\"></td></tr>\r\n";
        pgTxt = pgTxt + "</table></form></div>\r\n";
        return pgTxt;
    }

}
