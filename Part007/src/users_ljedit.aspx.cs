/*
 * Manages grades, stored as yk_lj rows, for the unit held in session dwid; a missing or zero dwid
 * redirects to the site login. The act value selects the view. With del, the grade is deleted
 * through UsersSet.GradeDelete and its message is shown through AlertTxt; act is then cleared, so
 * the list follows. With edit, one grade's form is shown. An empty act lists all grades of the
 * unit. Any other act value renders only the heading.
 */
using System;
using System.Data;
using System.Web.UI.HtmlControls;

public partial class Users_LjEdit : System.Web.UI.Page
{
    private int dwid;
    private int id;
    protected void Page_Load(object sender, EventArgs e)
    {
        dwid = Convert.ToInt32(Session["dwid"]);
        id = Convert.ToInt32(Request["id"]);
        if (dwid <= 0)
        {
            Response.Redirect("../Login.aspx");
        }
        // Request["act"] is a string, so Convert.ToString passes null through. Appending "" turns
        // a missing act into "", so the list branch runs.
        act = Convert.ToString(Request["act"]) + "";
        PgTxt += "<h1>年级管理</h1>\r\n";
        if (act == "del")
        {
            PgTxt += PublicFun.Options.AlertTxt(PublicFun.UsersSet.GradeDelete(id));
            // Clearing act lets the grade list render below the delete message.
            act = "";
        }
        if (act == "edit")
        {
            PgTxt += showLjEdit();
        }
        if (act == "")
        {
            PgTxt += showljList();
        }
    }


    private string showLjEdit()
    {
        string fStr = "";

        string ljxz = "";
        string ljname = "";
        // When the id matches no row, the form shows empty names and the current year.
        int nian = DateTime.Now.Year;

        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select * from yk_lj where id=" + id);
        if (ds.Tables[0].Rows.Count > 0)
        {
            DataRow dr = ds.Tables[0].Rows[0];
            ljxz = dr["ljxz"].ToString().Trim();
            ljname = dr["ljname"].ToString().Trim();
            nian = Convert.ToInt32(dr["nian"]);
        }

        // The form posts to the relative path savelj. The nian select offers only the stored year,
        // or the current one.
        fStr += "<form action='savelj' method='post'>\r\n";
        fStr += "<table>\r\n";
        fStr += "<tr><td align='left'>性质:</td><td></td></tr>\r\n";
        fStr += "<tr><td align='left'>年级名:</td><td><input type='text' name='ljname' value='" + ljname + "'></td></tr>\r\n";
        fStr += "<tr><td align='left'>毕业时间:</td><td>";
        fStr += "<select name='nian'>\r\n";
        fStr += "<option value='" + nian + "' selected>" + nian + "</option>\r\n";
        fStr += "</select>\r\n";
        fStr += "</td></tr>\r\n";
        fStr += "<tr><td align='left'></td><td><input type='submit' value='保存' name='inputok'><input type='button' name='rebutton' value='返回' onclick=\"history.go(-1);\"></td></tr>\r\n";
        fStr += "</table>\r\n";
        fStr += "</form>\r\n";

        return fStr;
    }

    private string showljList()
    {
        string fStr = "";
        // yk_lj rows are filtered on their dw column using the session unit id.
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select * from yk_lj where dw=" + dwid);
        fStr += "<table width=\"600\" id=\"maintable\">\r\n";
        fStr += "<tr><td>性质</td><td>年级名</td><td>毕业时间</td><td>操作</td></tr>\r\n";
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            fStr += "<tr>";
            fStr += "<td>" + dr["ljxz"].ToString().Trim() + "</td>";
            fStr += "<td>" + dr["ljname"].ToString().Trim() + "</td>";
            fStr += "<td>" + dr["nian"].ToString().Trim() + "</td>";
            fStr += "<td>";
            fStr += "<a href=\"?act=edit&id=" + dr["id"] + "\" title=\"修改年级\"><img src=\"../images/ykedit.gif\" border=\"0\"></a>";
            // The class link passes the grade id as ban to student.aspx.
            fStr += "<a href=\"student.aspx?act=&ban=" + dr["id"] + "\" title=\"班级管理\"><img src=\"../images/ykgroup.gif\" border=\"0\"></a>";
            fStr += "<a href=\"?act=del&id=" + dr["id"] + "\" title=\"删除年级\"><img src=\"../images/ykdel.gif\" border=\"0\"></a>";
            fStr += "</td>";
            fStr += "</tr>\r\n";
        }
        fStr += "</table>\r\n";

        return fStr;
    }

    protected string PgTxt = "";
    private string act = "";
}
