/*
 * On an act=in request, inserts one rckz row for the session's dwid built from the posted
 * seleclass, zy, price and radiobutton values. It then renders up to 30 rckz rows of that dwid as
 * an HTML table into PgTxt. Any other act leaves PgTxt empty.
 */
using System;
using System.Data;

public partial class Admin_Zwin : System.Web.UI.Page
{
    private int dwid;

    #region ============================公用的========================
    protected string PgTxt = "";
    private int uPower;
    #endregion

    protected void Page_Load(object sender, EventArgs e)
    {

     
       


        uPower = Convert.ToInt32(Session["userpower"]);
        if (uPower <= 0)
        {
            // The return stops the rest of Page_Load after the redirect.
            Response.Redirect("Login.aspx"); return;
        }

        dwid = Convert.ToInt32(Session["dwid"]);

        string tempStr = PublicFun.Options.CheckInput(Request["act"]);
        

        if (tempStr == "in")
        {
            PgTxt += inprice();
        }
    }
    private string inprice()
    {
        string nsql = "";
        string outTxt = "";
        string seleclass = PublicFun.Options.CheckInput(Request["seleclass"]);
        string zy = PublicFun.Options.CheckInput(Request["zy"]);
        // A missing price converts to 0, while non-numeric text makes Convert.ToSingle throw a
        // FormatException.
        float price = Convert.ToSingle(Request["price"]);
        string sz = PublicFun.Options.CheckInput(Request["radiobutton"]);

        // theTime receives DateTime.Now as text in the server's current culture, and price is
        // concatenated using the float's default formatting.
        nsql = "insert rckz(theTime,sclass,zaiyao,price,sz,dwid) values ('" + System.DateTime.Now + "','" + seleclass + "','" + zy + "'," + price + ",'" + sz + "'," + this.dwid + ")";
        PublicFun.DataBase.DoSqlCommand(nsql);

        // With no order by clause, the database decides which 30 rows are returned.
        nsql = "select top 30 * from rckz where dwid=" + dwid;
        DataSet nds = PublicFun.DataBase.DoSqlCommandData(nsql);

        outTxt += "<table width=\"1000\" id=\"maintable\">";
        outTxt += "<tr><td>日期</td><td>类别</td><td>摘要</td><td>金额</td><td>收/支</td></tr>";
        // An empty result leaves only the header row.
        if (nds.Tables[0].Rows.Count > 0)
        {
            for (int i = 0; i < nds.Tables[0].Rows.Count; i++)
            {
                DataRow ndr = nds.Tables[0].Rows[i];
                outTxt += "<tr><td>" + ndr["theTime"] + "</td>";
                outTxt += "<td>" + ndr["sclass"] + "</td>";
                outTxt += "<td>" + ndr["zaiyao"] + "</td>";
                outTxt += "<td>" + ndr["price"] + "</td>";
                outTxt += "<td>" + ndr["sz"] + "</td></tr>";
            }
        }
        return outTxt;
    }

}
