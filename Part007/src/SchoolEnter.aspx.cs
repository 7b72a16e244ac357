/*
 * Takes a unit id from the request and, for a session with power above 5, loads the first
 * adminuser row of that unit into session values. These are username, userpower, userid, room,
 * dwid and the unit name from yk_dw. It also writes a system log entry. If the unit has no admin
 * user, PublicFun.UsersSet.ReSetDw is called and the query is run once more. The page renders
 * nothing itself, because EnterSchool always returns an empty string.
 */
using System;
using System.Data;
using System.Web.UI.HtmlControls;

public partial class jwManage_SchoolEnter : System.Web.UI.Page
{
    private int uPower;
    private int id;

    protected void Page_Load(object sender, EventArgs e)
    {
        int dwid = Convert.ToInt32(Request["dwid"]);
        uPower = Convert.ToInt32(Session["s_userpower"]);
        if (uPower <= 5)
        {
            Response.Redirect("../Admin/Login.aspx");
            return;
        }
        EnterSchool(dwid);
    }


    private string EnterSchool(int dwid)
    {
        string fStr = "";

        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select top 1 * from adminuser where  dwid=" + dwid);
        if (ds.Tables[0].Rows.Count <= 0)
        {
            // The same query runs a second time after ReSetDw; if it is still empty, the session
            // is left unchanged.
            PublicFun.UsersSet.ReSetDw(dwid);
            ds = PublicFun.DataBase.DoSqlCommandData("select top 1 * from adminuser where  dwid=" + dwid);
        }
            if (ds.Tables[0].Rows.Count > 0)
            {
                Session["username"] = Convert.ToString(ds.Tables[0].Rows[0]["username"]).Trim();
                Session["userpower"] = (Convert.ToInt32(ds.Tables[0].Rows[0]["userpower"]));
                Session["userid"] = (Convert.ToInt32(ds.Tables[0].Rows[0]["id"]));
                Session["room"] = (Convert.ToInt32(ds.Tables[0].Rows[0]["room"]));
                // dwid is replaced by the row's own value before it is stored and used to look up
                // dwname.
                dwid = Convert.ToInt32(ds.Tables[0].Rows[0]["dwid"]);
                Session["dwid"] = (dwid);
                Session["dwname"] = (PublicFun.DataBase.DoSqlCommandFirst("select dwname from yk_dw where id=" + dwid));
                // The log entry uses the userid and username just written to the session.
                PublicFun.DataBase.SystemLog(Convert.ToInt32(Session["userid"]), 11, 0, 0, Session["username"] + "进入系统。");
            }


        return fStr;
    }

    protected string PgTxt = "";
    private string act = "";
}
