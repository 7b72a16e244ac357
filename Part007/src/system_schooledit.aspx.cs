/*
 * Edits the name of one yk_dw unit for sessions with power above 5. Page_Load runs SaveInput first
 * when act is save, then always renders the form. SaveInput passes the id and the posted dwname to
 * UsersSet.SchoolEdit. An empty result string is treated as success and redirects to
 * SchoolList.aspx; any other string is shown through AlertTxt.
 */
using System;
using System.Data;

public partial class System_SchoolEdit : System.Web.UI.Page
{
    private int uPower;
    private int id;


    protected void Page_Load(object sender, EventArgs e)
    {
        uPower = Convert.ToInt32(Session["s_userpower"]);
        if (uPower <= 5)
        {
            Response.Redirect("../Admin/Login.aspx");
        }
        id = Convert.ToInt32(Request["id"]);
        act = Convert.ToString(Request["act"]);
        if (act == "save")
        {
            PgTxt += SaveInput();
        }
        PgTxt += ShowInput();
    }

    private string SaveInput()
    {
        string fStr = "";

        // A missing dwname field is passed as an empty string rather than null.
        fStr = PublicFun.UsersSet.SchoolEdit(id, Request["dwname"] ?? "", 0, 0);
        if (fStr == "")
        {
            Response.Redirect("SchoolList.aspx");
        }

        return PublicFun.Options.AlertTxt(fStr);
    }

    private string ShowInput()
    {
        string fStr = "";
        string dwname = "";
        string smalldwname = "";

        if (id > 0)
        {
            DataSet ds = PublicFun.DataBase.DoSqlCommandData("select * from yk_dw where id=" + id);
            if (ds.Tables[0].Rows.Count > 0)
            {
                DataRow dr = ds.Tables[0].Rows[0];
                // The input is filled with the short name, while the heading above it combines the
                // address and the full dwname.
                smalldwname = dr["nameshort"].ToString().Trim();
                dwname += PublicFun.Options.GetTxt(dr["address"]) + " " + PublicFun.Options.GetTxt(dr["dwname"]);
            }
        }

        // Posting back with act=save and the same id makes the next request save this unit.
        fStr += "<form action=\"?act=save&id=" + id + "\" method=\"post\">\r\n";

        fStr += "<div>" + dwname + "</div>\r\n";
        fStr += "<table>\r\n";
        fStr += "<tr><td>学校名字:</td><td><input type=\"text\" name=\"dwname\" value=\"" + smalldwname + "\"></td></tr>";
        fStr += "</table>\r\n";
        fStr += "<input type=\"submit\" value=\"保存\" name=\"editOK\"/>\r\n";
        fStr += "</form>\r\n";
        return fStr;
    }
    protected string PgTxt = "";
    private string act = "";
}
