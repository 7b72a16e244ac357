using System;
using System.Data;

// /ClassSelect.aspx?bookclass= : the book classification tree in the frame beside Admin/bookinput's
// form; the branch leading to the chosen class is open, a click sets the form's class field.
public partial class ClassSelect : System.Web.UI.Page
{
    protected string PgTxt = "";
    private string bookclass = "";

    protected void Page_Load(object sender, EventArgs e)
    {
        bookclass = PublicFun.Options.CheckInput(Request["bookclass"]);
        PgTxt += ShowClass("");
    }

    //显示下一级分类
    private string ShowClass(string code)
    {
        string ret = "<ul>\r\n";
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select classcode,classname from bookclass where len(classcode)=" + (code.Length + 1) + " and classcode like '" + code + "%' order by classcode");
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            string key = dr["classcode"].ToString().Trim();
            ret += "<li><a href=\"?bookclass=" + key + "\" onclick=\"setClass('" + key + "')\">" + key + " " + dr["classname"].ToString().Trim() + "</a>";
            if (bookclass.StartsWith(key, StringComparison.OrdinalIgnoreCase))
            {
                ret += ShowClass(key);
            }
            ret += "</li>\r\n";
        }
        return ret + "</ul>\r\n";
    }
}
