/*
 * Renders the grade page for the unit held in the session, choosing its content from the act
 * value. Page_Load first runs any delete or save through UsersSet and appends the returned alert,
 * then clears act so the grade list follows. act=edit builds the edit form instead. Both builders
 * read yk_lj filtered by the session unit, and all output collects in PgTxt.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class Users_LjEdit : System.Web.UI.Page
{
    /// <summary>
    /// Holds the page's HTML; each branch below appends to it rather than replacing it.
    /// </summary>
    protected string PgTxt = "";
    private int dwid,id;
    private string act = "";
    #region 页面事件
    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing session value converts to 0, which fails the check below and sends the visitor
        // to login.
        dwid = Convert.ToInt32(Session["dwid"]);
        id = Convert.ToInt32(Request["id"]);
        if (dwid <= 0)
        {
            Response.Redirect("../Login.aspx");
        }
        // Request["act"] is a string, so a missing act stays null after Convert.ToString;
        // appending "" makes it empty so it reaches the list branch.
        act = Convert.ToString(Request["act"])+"";
        PgTxt += "<h1>年级管理</h1>\r\n";
        if (act == "del")
        {
            PgTxt += PublicFun.Options.AlertTxt(PublicFun.UsersSet.GradeDelete(id));
            // Clearing act lets the final branch show the list beneath the delete result.
            act = "";
        }
        if (act == "save")
        {
            // A missing nian converts to 0; a non-numeric one throws a FormatException.
            PgTxt += PublicFun.Options.AlertTxt(PublicFun.UsersSet.GradeEdit(id, Request["ljxz"] + "", Request["ljname"] + "", Convert.ToInt32(Request["nian"])));
            act = "";
        }
        if (act == "edit")
        {
            PgTxt += showLjEdit();//编辑年级
        }
        if (act == "")
        {
            PgTxt += showljList();//年级列表
        }
    }
    #endregion

    #region 显示编辑年级
    /// <summary>
    /// Builds a form that posts back with act=save and the same id. When no row matches, the fields
    /// stay empty and the year defaults to the current one.
    /// </summary>
    private string showLjEdit()
    {
        string re = "";
        string ljname = "";
        DataSet ds;
        string sql;
        int year = DateTime.Now.Year;
        string ljxz = "";
        int snian = year;
        // The dw condition means an id from another unit returns no row, leaving the form empty.
        sql = "select * from yk_lj where id=" + id + " and dw=" + dwid;
        ds = PublicFun.DataBase.DoSqlCommandData(sql);
        DataRow r;
        if (ds.Tables[0].Rows.Count > 0)
        {
            r = ds.Tables[0].Rows[0];
            ljxz = r["ljxz"].ToString().Trim();//性质
            ljname = r["ljname"].ToString().Trim();
            snian = Convert.ToInt32(r["nian"]);//毕业年份
        }
        re += "<form action='?act=save&id=" + id + "' method='post'>\r\n";
        re += "<table>\r\n";
        re += "<tr><td align='left'>性质:</td><td>";
        re += "<input type='text' name='ljxz' value='" + HttpUtility.HtmlEncode(ljxz) + "'>";
        re += "</td></tr>\r\n";
        re += "<tr><td align='left'>年级名:</td><td><input type='text' name='ljname' value='" + HttpUtility.HtmlEncode(ljname)+"'></td></tr>\r\n";
        re += "<tr><td align='left'>毕业时间:</td><td>";
        re += "<select name='nian'>\r\n";
        // The select has a single option, the stored or current year, so the posted nian is always
        // that value.
        re += "<option value='" + snian + "' selected>" + snian + "</option>\r\n";
        re += "</select>\r\n";
        re += "</td></tr>\r\n";
        re += "<tr><td align='left'></td><td><input type='submit' value='保存' name='inputok'><input type='button' name='rebutton' value='返回' onclick=\"history.go(-1);\"></td></tr>\r\n";
        re += "</table>\r\n";
        re += "</form>\r\n";
        return re;
    }
    #endregion

    #region 查看年级列表
    /// <summary>
    /// Lists every grade of the session unit, one table row each, with edit and delete links that
    /// re-enter this page through act and a class link to Students.aspx.
    /// </summary>
    private string showljList()
    {
        string re = "";
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select * from yk_lj where dw=" + dwid);
        re += "<table width=\"600\" id=\"maintable\">\r\n";
        re += "<tr><td>性质</td><td>年级名</td><td>毕业时间</td><td>操作</td></tr>\r\n";
        foreach (DataRow r in ds.Tables[0].Rows)
        {
            re += "<tr>";
            re += "<td>" + HttpUtility.HtmlEncode(r["ljxz"].ToString().Trim()) + "</td>";
            re += "<td>" + HttpUtility.HtmlEncode(r["ljname"].ToString().Trim()) + "</td>";
            re += "<td>" + HttpUtility.HtmlEncode(r["nian"].ToString().Trim()) + "</td>";
            re += "<td>";
            re += "<a href=\"?act=edit&id=" + r["id"] + "\" title=\"修改年级\"><img src=\"../images/ykedit.gif\" border=\"0\"></a>";
            // The grade id is passed as ban here.
            re += "<a href=\"Students.aspx?act=&ban=" + r["id"] + "\" title=\"班级管理\"><img src=\"../images/ykgroup.gif\" border=\"0\"></a>";
            re += "<a href=\"?act=del&id=" + r["id"] + "\" title=\"删除年级\"><img src=\"../images/ykdel.gif\" border=\"0\"></a>";
            re += "</td>";
            re += "</tr>\r\n";
        }
        re += "</table>\r\n";
        return re;
    }
    #endregion


    
}
