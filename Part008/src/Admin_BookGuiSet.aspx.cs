/*
 * Lists, edits, adds and deletes shelf records in the StoreRoom table for the unit and room held
 * in session. Page_Load first sends away users whose session power is missing or not positive. It
 * then runs the action named by act, either a delete by id or a batch save, and renders the editor
 * only after that, so the list already reflects the change. Each editor row is numbered so SaveGui
 * can read the rows back as G1/Gname1 up to the count posted in zhs.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class Admin_BookGuiSet : System.Web.UI.Page
{
    protected string PgTxt = "";
    private string act = "";
    private int uPower;
    /// <summary>
    /// dwid and room come from session and scope the queries. A missing session value converts to
    /// 0, and Page_Load overwrites the initial room of 1.
    /// </summary>
    private int dwid;
    private int room = 1;
    /// <summary>
    /// Holds the row id from the query string for a delete. SaveGui reuses the field inside its
    /// loop, overwriting the request value.
    /// </summary>
    private int id;


    protected void Page_Load(object sender, EventArgs e)
    {
        PgTxt += "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='BookGuiSet.aspx'>书柜设置</a></div>\r\n";
        uPower = Convert.ToInt32(Session["userpower"]);
        if (uPower <= 0)
        {
            // The one-argument Response.Redirect ends the response, so none of the code below runs
            // for a user without a positive power.
            Response.Redirect("Login.aspx");
        }
        dwid = Convert.ToInt32(Session["dwid"]);
        room = Convert.ToInt32(Session["room"]);
        act = PublicFun.Options.CheckInput(Request["act"]);
        id = Convert.ToInt32(Request["id"]);
        if (act == "delgui")
        {

            DelGui();

        }
        if (act == "savegui")
        {
            PgTxt += SaveGui();
        }
        // Rendering comes last so that a delete or save made above is already stored when the
        // listing is read.
        PgTxt += ShowGuiEdit();
        
    }

    private string ShowGuiEdit()
    {
        string str = "";
        string msg="";
        int i;
        int num = 0;
        int id = 0;
        System.Data.DataSet Rs;
        DataRow Rs_rows;
        string gui;
        string sql;

        sql = "select * from StoreRoom where dwid=" + dwid + " and Room=" + room + " order by id";
        Rs = PublicFun.DataBase.DoSqlCommandData(sql);

        str += "<form name=\"form0\" method=\"post\" action='?act=savegui'>\r\n";
        msg += "<table id=\"maintable\" width=\"600\">\r\n<tr>\r\n";
        msg += "<td>书柜号</td>\r\n";
        msg += "<td>操作</td>\r\n";
        msg += "</tr>\r\n";
        if (Rs.Tables[0].Rows.Count > 0)
        {
            i = 0;
            while (i < Rs.Tables[0].Rows.Count)
            {
                // num counts rows from 1 and names each row's input pair: G{num} carries the
                // record id and Gname{num} the HTML-encoded shelf name.
                num = num + 1;
                Rs_rows = Rs.Tables[0].Rows[i];//给对象赋值 （表格的第i条）
                gui = HttpUtility.HtmlEncode(PublicFun.Options.GetTxt(Rs_rows["gui"]));
                id = Convert.ToInt32(Rs_rows["id"]);
                msg += "<tr>\r\n";
                msg += "<td><input type='hidden' name='G" + num + "' id='G" + num + "' value='" + id + "'/><input type='text' name='Gname" + num + "' id='Gname" + num + "'  value='" + gui + "' class='tCode' /></td>\r\n";
                msg += "<td><a href='?act=delgui&id=" + id + "'onclick=\"return TrueDel()\">删除</a>" + "<a href='?act=delgui&id=" + id + "'onclick=\"return TrueDel()\"></a></td>\r\n ";
                msg += "</tr>\r\n";
                i = i + 1;
            }
        }
        msg += "</table>\r\n";
        // zhs tells SaveGui how many numbered rows to read back. With no records it is 0.
        msg += "<input type='hidden' name='zhs' id='zhs' value='" + num + "'>\r\n";
        msg += "<br/><a href='#' onclick='addline();'><img src='../images/yknew.gif' border='0'/>添加</a>";
        msg += "<a href='#' onclick='modi2();'><img src='../images/yksave.gif' border='0'/>保存</a> \r\n";
        msg += "</form>\r\n</div>\r\n";

        str += msg;
        return str;
    }

    private void DelGui()
    {
        string sql;
        // The dwid condition limits the delete to the current unit's records. An id of 0 or an
        // unknown id deletes nothing.
        sql = "delete from StoreRoom where id=" + id + " and dwid=" + dwid;
        PublicFun.DataBase.DoSqlCommand(sql);
    }
    private string SaveGui()
    {
        string msg = "";
        string sql="";
        string gui = "";
        System.Data.DataSet Rs;
        // A missing zhs converts to 0 and skips the loop, leaving only the completion message. A
        // non-numeric value makes Convert.ToInt32 throw.
        int zhs = Convert.ToInt32(Request["zhs"]);
        for (int i = 1; i <= zhs; i++)
        {
            id = Convert.ToInt32(Request["G" + i]);
            gui = PublicFun.Options.CheckInput(Request["Gname" + i]);
            // A name may appear once per unit and room, not counting the row's own id. Each insert
            // runs before the next row is checked. So if two new rows in one post are both named
            // A, the first is inserted and the second gets a duplicate message.
            sql = "select * from StoreRoom where dwid="+dwid+" and room="+room+" and gui='" + gui + "' and id<>"+id;
            Rs = PublicFun.DataBase.DoSqlCommandData(sql);
            if (Rs.Tables[0].Rows.Count > 0)
            {
                msg += "第" + i + "行重复，不能添加或保存！";

            }
            else
            {
                // A row whose G field is empty or 0 has no record yet and is inserted into the
                // session's room. An existing row only has its name changed and keeps its room.
                if (id == 0)
                {

                    sql = "insert into StoreRoom(dwid,gui,room) values (" + dwid + ",'" + gui + "'," +room+")";
                }
                else
                {

                    sql = "update StoreRoom set gui='" + gui + "' where id=" + id + " and dwid=" + dwid;
                }
                PublicFun.DataBase.DoSqlCommand(sql);
            }

        }
        // This text is appended even when rows were rejected, so the alert lists each rejected row
        // number and then the completion text.
        msg += "保存完毕！";
        msg = "<script>alert('" + msg + "')</script>";
        return msg;
    }
    
}
