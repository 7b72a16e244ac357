/*
 * Records entries and exits at the reading room by reader card and lists the unit's 30 latest
 * visits. With act=find and a card found in JieShuZheng, ylinout either closes the card's open
 * visit or opens a new one, so the same card alternates between entry and exit. showyl is called
 * on every request after the session check. An open visit is one whose outtheTime still holds the
 * marker 2000-1-1 0:00:00.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Admin_Yueinout : System.Web.UI.Page
{
    protected string PgTxt="";
    protected string readcode = "";
    string tCode = "";
    int userid;
    int dwid;
    int uPower;
    string userinfo = "";
    int userxz;
    string sb = "";

    protected void Page_Load(object sender, EventArgs e)
    {
        uPower = Convert.ToInt32(Session["userpower"]);
        if (uPower <= 0)
        {
            Response.Redirect("Login.aspx");
            return;
        }
        readcode = PublicFun.Options.CheckInput(Convert.ToString(Request["readcode"]));
        dwid = Convert.ToInt32(Session["dwid"]);
        string act = PublicFun.Options.CheckInput(Request["act"]);
        // Short-circuit evaluation means CheckReader runs only for act=find. On failure it has
        // already written the alert, and only the list is rendered.
        if (act == "find" && CheckReader())
        {
            PgTxt += ylinout();               
        }
        PgTxt += showyl();
    }

    //检查借书人是否存在
    private bool CheckReader()
    {
        // The card lookup is not limited to the session's unit; the yuelanview queries below add
        // the dwid filter.
        string sql = "select userid,Userxz,bj,userTruename,JieShuCard from JieShuZheng where JieShuCard='" + (readcode ?? "").Replace("'", "''") + "'";
        DataSet ds = PublicFun.DataBase.DoSqlCommandData(sql);
        if (ds.Tables[0].Rows.Count > 0)
        {
            DataRow dr = ds.Tables[0].Rows[0];
            // These fields are filled as a side effect, and ylinout uses userid for a new visit
            // row.
            userid = Convert.ToInt32(dr["userid"]);
            userxz = Convert.ToInt16(dr["Userxz"]);
            userinfo = Convert.ToString(dr["bj"]) + Convert.ToString(dr["userTruename"]);
            return true;
        }
        else
        {
            Response.Write("<script>alert(\"无效的借阅人!\");</script>");
            return false;
        }

    }

    private string ylinout()
    {
        string strTxt = "";
        string sql = "";
        strTxt += "<hr><br><div id=\"jietitle\" align=\"left\" style=\"color:#0000CC; font-size:20px \">阅览室出入登记</div><br>";
        // CheckReader runs a second time here, with a second query, and refreshes the same fields.
        if (CheckReader())
        {
            // Looks for an open visit of this card in this unit, newest first. Only the first
            // row's entry time is used.
            sql = "select top 30 * from yuelanview where dwid=" + dwid + " and JieShuCard='" + (readcode ?? "").Replace("'", "''") + "'and outtheTime='2000-1-1 0:00:00' order by intheTime desc";
            DataSet ds = PublicFun.DataBase.DoSqlCommandData(sql);
            if (ds.Tables[0].Rows.Count > 0)
            {
                DataRow dr = ds.Tables[0].Rows[0];
                DateTime dt1 = Convert.ToDateTime(dr["intheTime"]);
                DateTime dt2 = Convert.ToDateTime(System.DateTime.Now);
                TimeSpan ts;
                ts = dt2 - dt1;
                // Convert.ToInt32 on TotalMinutes rounds, so an entry at 9:00 and a current time
                // of 9:45:40 give 45.67, stored as 46分钟.
                string sj = Convert.ToString(Convert.ToInt32(ts.TotalMinutes)) + "分钟";
                // The update closes every open visit of the card in the unit, not only the row
                // read above. DateTime.Now is written in the server culture's text form.
                sql = "update yuelanview set outtheTime='" + System.DateTime.Now + "' ,ztheTime='" + sj + "' where dwid=" + dwid + " and JieShuCard='" + (readcode ?? "").Replace("'", "''") + "'and outtheTime='2000-1-1 0:00:00'";
                PublicFun.DataBase.DoSqlCommand(sql);
            }
            else
            {

                // A new visit starts with the marker as its exit time, which is what the
                // open-visit search above matches.
                sql = "insert yuelan(intheTime,outtheTime,readerid,dwid) values ('" + System.DateTime.Now + "','2000-1-1 0:00:00'," + userid + "," + dwid + ")";
                PublicFun.DataBase.DoSqlCommand(sql);
            }
        }
        else
        {
            strTxt += "借书人无效！";
        }

        return strTxt;

    }
    private string showyl()
    {
        string strTxt="";
        string sql = "";



            // Lists up to 30 latest visits of the unit whether or not an action ran. Nothing is
            // rendered when there are none.
            sql = "select top 30 * from yuelanview where dwid=" + dwid + " order by intheTime desc";
            DataSet ds = PublicFun.DataBase.DoSqlCommandData(sql);
            if (ds.Tables[0].Rows.Count > 0)
            {
                strTxt += "<table width=\"1000\" id=\"maintable\">";
                strTxt += "<tr><td>年级</td><td>班</td><td>姓名</td><td>进入时间</td><td>离开时间</td><td>阅读时间</td></tr>";
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    DataRow dr = ds.Tables[0].Rows[i];
                    strTxt += "<td>" + dr["lj"] + "</td>";
                    strTxt += "<td>" + dr["ban"] + "</td>";
                    strTxt += "<td>" + dr["userTruename"] + "</td>";
                    strTxt += "<td>" + dr["intheTime"] + "</td>";
                    strTxt += "<td>" + dr["outtheTime"] + "</td>";
                    strTxt += "<td>" + dr["ztheTime"] + "</td>";
                    strTxt += "<tr>";
                }
                strTxt += "</table><hr><br>";
                strTxt += "<script>";
                
                // Focus returns to the readcode field of form1 so the next card can be entered.
                // This script is only emitted when the list has rows.
                strTxt += "document.form1.readcode.focus();";
                strTxt += "</script>";
            }
        return strTxt;
    }
}
