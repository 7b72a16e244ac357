/*
 * Lists administrator accounts, optionally for one unit, and edits, saves or deletes them, as
 * chosen by the act query value. Page_Load copies the session power and the id, dwid and act
 * request values into fields. AdminList, SaveUser and ShowEditBox then read those fields, and each
 * returns HTML that is appended to PgTxt. Save and delete run before the list is built, so the
 * list shows their effect and a save alert comes first; edit returns early so only the form is
 * shown. SaveUser can reset the dwid field to 0, which widens the list that follows to every unit.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using PublicFun;

public partial class jwManage_AdminUser : System.Web.UI.Page
{
    protected string PgTxt = "";
    private string act = "";
    /// <summary>
    /// Power level of the signed-in user; deletes, saves and assigned powers are all bounded by it.
    /// </summary>
    private int uPower;
    private int id;
    private int dwid;
    protected void Page_Load(object sender, EventArgs e)
    {
             // Convert.ToInt32 turns a missing session value into 0, so a visitor with no session
             // falls under the redirect below, as does any power of 5 or less.
             uPower = Convert.ToInt32(Session["s_userpower"]);
             dwid = Convert.ToInt32(Request["dwid"]);
             if (uPower <= 5)
             {
                 // Redirect with a single argument ends the request here, so nothing below runs
                 // for these users.
                 Response.Redirect("../Admin/Login.aspx");
             }
             id = Convert.ToInt32(Request["id"]);
             act = Convert.ToString(Request["act"]);
             if (act == "save") //保存用户
             {
                 PgTxt = PgTxt + SaveUser();
             }
             if (act == "del")
             {
                 // The userpower condition leaves alone any account whose power exceeds the
                 // current user's; the delete runs before AdminList, so the list is read
                 // afterwards.
                 DataBase.DoSqlCommand("delete adminuser where id=" + id + " and userpower<=" + uPower);
             }
             if (act == "edit")
             {
                 PgTxt += ShowEditBox();
                 // Returning here keeps the list out of the output so only the edit form is shown.
                 return;
             }
             PgTxt = PgTxt + AdminList();
        
    }
    private string AdminList()
    {
        string s = "";
        string flt = "";
        // Without a positive dwid every account is listed and no add link is offered; the add link
        // passes id=0, which SaveUser treats as a new account because id is 0 or less.
        if (dwid > 0)
        {
            flt = " where adminuser.dwid=" + dwid;
            s = s + "<div><a href='?act=edit&id=0&dwid=" + dwid + "'><img src='../images/yknew.gif' border='0'>新增管理员</a></div>\r\n";
        }
        // The left join keeps accounts whose dwid matches no unit, giving them a null unit name;
        // rows sort by power, highest first, then by unit name.
        DataSet ds = DataBase.DoSqlCommandData("select adminuser.*,yk_dw.dwname from adminuser left join yk_dw on adminuser.dwid=yk_dw.id" + flt+" order by adminuser.userpower desc,yk_dw.dwname");

        s = s + "<table id='maintable'>\r\n";
        s = s + "<tr>\r\n";
        s = s + "<td>单位ID</td>\r\n";
        s = s + "<td>单位名</td>\r\n";
        s = s + "<td>姓名</td>\r\n";
        s = s + "<td>用户名</td>\r\n";
        s = s + "<td>图书室</td>\r\n";
        s = s + "<td>权限</td>\r\n";
        s = s + "<td>操作</td>\r\n";
        s = s + "</tr>\r\n";
        string dwm;
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            dwm = Options.GetTxt(dr["dwname"]);
            // A dwid of 0 or less marks an account not tied to a unit, shown with the system
            // label.
            if(Convert.ToInt32(dr["dwid"])<=0)
            {
               dwm="系统";
            }
            s = s + "<tr>\r\n";
            s = s + "<td>" + dr["dwid"] + "</td>\r\n";
            s = s + "<td>" + dwm + "</td>\r\n";
            s = s + "<td>" + Options.GetTxt(dr["usertruename"]) + "</td>\r\n";
            s = s + "<td>" + Options.GetTxt(dr["username"]) + "</td>\r\n"; 
            s = s + "<td>" + dr["room"] + "</td>\r\n"; 
            s = s + "<td>" + dr["userpower"] + "</td>\r\n";
            s = s + "<td>";
            // The edit link carries the row's own dwid so the form posts back with the account's
            // unit, which SaveUser uses for its uniqueness checks and the insert.
            s = s + "<a href='?act=edit&id=" + dr["id"] + "&dwid="+dr["dwid"]+"' title='修改'><img src='../images/ykedit.gif' border='0'>修改</a>\r\n";
            s = s + "<a href='?act=del&id=" + dr["id"] + "' title='删除'><img src='../images/ykdel.gif' border='0'>删除</a>\r\n";
            s = s + "</td>\r\n";
            s = s + "</tr>\r\n";
        }
        return s;
    }
    private string SaveUser()
    {
        string s = "";
        string pw1 = Options.CheckInput(Request["newpassword1"]);
        string pw2 = Options.CheckInput(Request["newpassword2"]);
        string un = Options.CheckInput(Request["username"]);
        string utn = Options.CheckInput(Request["usertruename"]);
        // A missing field converts to 0; a non-numeric one makes Convert.ToInt32 throw
        // FormatException.
        int po = Convert.ToInt32(Request["userpower"]);
        int rm = Convert.ToInt32(Request["room"]);
        // Requested power is capped at 9 and then at the caller's own power, e.g. a caller with 7
        // asking for 9 gets 7; any result above 5 clears dwid, so such accounts belong to no unit.
        if (po > 9) po = 9;
        if (po > uPower) po = uPower;
        if (po > 5) dwid = 0;
       
        // Each failed check overwrites s, so only the message of the last failing check in this
        // order is shown, e.g. a short mismatched password reports the length message.
        if (id <= 0 && pw1 == "")
        {
            s = "新用户的密码不可以为空！";
        }
        if (pw1 != pw2)
        {
            s = "两次输入的密码不一致，请重试！";
        }
        if (pw1 != "" && pw1.Length < 6)
        {
            s = "密码长度至少要六位！";
        }
        // Names must be unique only within the unit, and the id<>id condition excludes the account
        // being edited.
        if (Convert.ToInt32(DataBase.DoSqlCommandFirst("select count(*) from adminuser where username='" + un + "' and id<>" + id+" and dwid="+dwid)) > 0)
        {
            s = "这个用户名已经有人使用！";
        }
        if (Convert.ToInt32(DataBase.DoSqlCommandFirst("select count(*) from adminuser where usertruename='" + utn + "' and id<>" + id+" and dwid="+dwid)) > 0)
        {
            s = "这个名字已经有人使用！";
        }
        // Blocks edits to an account whose stored power exceeds the caller's.
        if (Convert.ToInt32(DataBase.DoSqlCommandFirst("select count(*) from adminuser where id=" + id + " and userpower>" + uPower)) > 0)
        {
            s = "不可以修改权限比自己高的管理员！";
        }
        if (s == "")
        {
            if (id <= 0)
            {
                // New accounts are inserted with power 4 and only the name fields, then fetched
                // back by username and unit to get their id; the update below writes the real
                // power, room and password for new and existing accounts alike.
                DataBase.DoSqlCommand("insert into adminuser(username,usertruename,dwid,userpower) values('" + un + "','" + utn + "'," + dwid + ",4)");
                id = Convert.ToInt32(DataBase.DoSqlCommandFirst("select id from adminuser where username='" + un + "' and dwid=" + dwid));
            }
            string sql = "update adminuser set ";
            sql = sql + "room=" + rm + ",";
            sql = sql + "userpower=" + po + ",";
            sql = sql + "usertruename='" + utn + "',";
            // An empty password leaves the stored one unchanged, matching the hint on the edit
            // form.
            if (pw1 != "")
            {
                sql = sql + "password='" + pw1 + "',";
            }
            sql = sql + "username='" + un + "' ";
            sql = sql + "where id=" + id;
            DataBase.DoSqlCommand(sql);
            s = "保存完毕！";
        }
        if (s != "")
        {
            // Any message, success or failure, is returned as a script that shows it in a browser
            // alert.
            s = "<script>alert(\"" + s + "\");</script>\r\n";
        }
        return s;
    }
    private string ShowEditBox()
    {
        string s = "";
        
        string un = "", uru = "";
        // Defaults used when id matches no row, as for a new account: power 5 and room 1.
        int up = 5;
        int room=1;
        DataSet ds = DataBase.DoSqlCommandData("select * from adminuser where id=" + id);
        if (ds.Tables[0].Rows.Count > 0)
        {
            DataRow dr = ds.Tables[0].Rows[0];
            un = Options.GetTxt(dr["username"]);
            uru = Options.GetTxt(dr["usertruename"]);
            up = Convert.ToInt32(dr["userpower"]);
            room= Convert.ToInt32(dr["room"]);
        }
        
        // The form posts back with act=save and the same id and dwid, so SaveUser updates this
        // account or, when id is 0 or less, inserts one under this unit.
        s = s + "<div><form method=\"post\" action=\"?act=save&id=" + id + "&dwid=" + dwid + "\"><table>";
        s = s + "<tr><td align=\"right\">真实姓名：</td><td><input type=\"text\" name=\"usertruename\" value=\"" + uru + "\"></td></tr>\r\n";
        s = s + "<tr><td align=\"right\">用户名：</td><td><input type=\"text\" name=\"username\" value=\"" + un + "\"></td></tr>\r\n";
        s = s + "<tr><td align=\"right\">新密码：</td><td><input type=\"password\" name=\"newpassword1\" value=\"\"><span style='font-size:12px;color:#F66;'>空表示不修改原来的密码。</span></td></tr>\r\n";
        s = s + "<tr><td align=\"right\">确认密码：</td><td><input type=\"password\" name=\"newpassword2\" value=\"\"></td></tr>\r\n";

        s = s + "<tr><td align=\"right\">所管理的图书室：</td><td>";
        s = s + "<select name='room'>\r\n";
        // Rooms 1 to 50 are offered and the stored room is preselected.
        for (int i = 1; i <= 50; i++)
        {
            if (i == room)
            {
                s = s + "<option value='" + i + "' selected>第" + i + "图书室</option>\r\n";
            }
            else
            {
                s = s + "<option value='" + i + "'>第" + i + "图书室</option>\r\n";
            }
        }
        s = s + "</select><span style='font-size:12px;color:#F66;'>如果学校仅有一个图书室，请务必选择第一图书室！</span>\r\n";
        s = s + "</td></tr>\r\n";

        s = s + "<tr><td align=\"right\">权限：</td><td><input type=\"text\" name=\"userpower\" value=\"" + up + "\"></td></tr>\r\n";
        s = s + "<tr><td align=\"right\"></td><td><input type=\"submit\" name=\"inputOK\" value=\"保存修改\"></td></tr>\r\n";
        s = s + "</table></form></div>\r\n";
        return s;
    }
}
