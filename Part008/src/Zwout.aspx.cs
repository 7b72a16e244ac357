/*
 * Renders one of four ledger tables for the logged-in unit, chosen by the select request value
 * when act is "out". Each ledger reads the unit's rows and keeps a running total in sum, shown as
 * the balance column after each row. Periodicals add price times issues received, and audio-visual
 * items and books add their price. The general ledger adds income entries and subtracts all
 * others.
 */
using System;
using System.Data;
using PublicFun;

public partial class Admin_Zwout : System.Web.UI.Page
{
    /// <summary>
    /// Output for the page markup; it stays empty unless act is "out".
    /// </summary>
    protected string PgTxt="";
    private int dwid, uPower;

    protected void Page_Load(object sender, EventArgs e)
    {
        uPower = Convert.ToInt32(Session["userpower"]);
        // Missing or non-positive permission goes to the login page before the unit id is read.
        if (uPower <= 0)
        {
            Response.Redirect("Login.aspx");
            return;
        }
        dwid = Convert.ToInt32(Session["dwid"]);
        string act= Options.CheckInput(Request["act"]);

        // Any other act value renders nothing beyond the page markup.
        if (act == "out")
        {
            PgTxt += outprice();
        }
        

    }

    /// <summary>
    /// Returns an empty string for an unknown or missing select value.
    /// </summary>
    private string outprice()
    {   
        string PgTxt="" ;
        string strSql = "";
        string select = Options.CheckInput(Request["select"]);

        // Running balance across all rows of the chosen ledger. The queries have no ORDER BY, so
        // the balance follows whatever order the database returns.
        double sum = 0;
        double redou = 0;

        DataSet ds;
        //期刊账簿
        switch (select)
        {
            case "qikan":
 
                // Only periodicals with at least one received issue are listed.
                strSql = "select id,qikanname,price,ydqishu from qikan where dwid=" + dwid + " and ydqishu>0";
                ds = DataBase.DoSqlCommandData(strSql);
                PgTxt = PgTxt + "期刊账簿<br><br>";
                PgTxt = PgTxt + "<table width=\"1000\" id=\"maintable\">";
                PgTxt = PgTxt + "<tr><td>id</td><td>名称</td><td>单价</td><td>已到期数</td><td>合计</td><td>余额</td></tr>";
                if (ds.Tables[0].Rows.Count > 0)
                {
                    for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                    {
                        DataRow dr = ds.Tables[0].Rows[j];
                        PgTxt = PgTxt + "<tr><td>" + dr["id"] + "</td>";
                        PgTxt = PgTxt + "<td>" + dr["qikanname"] + "</td>";
                        PgTxt = PgTxt + "<td>" + dr["price"] + "</td>";
                        PgTxt = PgTxt + "<td>" + dr["ydqishu"] + "</td>";
                        // Line total is price times issues received: price 12.5 with 4 issues
                        // gives 50, which is added to the running balance.
                        redou = Convert.ToDouble(dr["price"]) * Convert.ToInt16(dr["ydqishu"]);
                        PgTxt = PgTxt + "<td>" + redou + "</td>";
                        sum += redou;
                        PgTxt = PgTxt + "<td>" + sum + "</td></tr>";
                    }
                    PgTxt = PgTxt + "</table>";
                }
                break;
            case "mvview":
                PgTxt = PgTxt + "音像品账簿<br><br>";
                strSql = "select id,mvname,price from mvview where dwid=" + dwid;
                ds = DataBase.DoSqlCommandData(strSql);
                PgTxt = PgTxt + "<table width=\"1000\" id=\"maintable\">";
                PgTxt = PgTxt + "<tr><td>id</td><td>名称</td><td>单价</td><td>余额</td></tr>";
                if (ds.Tables[0].Rows.Count > 0)
                {
                    for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                    {
                        DataRow dr = ds.Tables[0].Rows[j];
                        PgTxt = PgTxt + "<tr><td>" + dr["id"] + "</td>";
                        PgTxt = PgTxt + "<td>" + dr["mvname"] + "</td>";
                        PgTxt = PgTxt + "<td>" + dr["price"] + "</td>";
                        // Each item adds its full price to the running balance.
                        sum += Convert.ToDouble(dr["price"]);
                        PgTxt = PgTxt + "<td>" + sum + "</td></tr>";
                    }
                    PgTxt = PgTxt + "</table>";
                }
                break;
            case "schoolbook":
                strSql = "select id,bookname,price from schoolbook where dwid=" + dwid;
                ds = DataBase.DoSqlCommandData(strSql);
                PgTxt = PgTxt + "图书账簿<br><br>";
                PgTxt = PgTxt + "<table width=\"1000\" id=\"maintable\">";
                PgTxt = PgTxt + "<tr><td>id</td><td>名称</td><td>单价</td><td>余额</td></tr>";
                if (ds.Tables[0].Rows.Count > 0)
                {
                    for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                    {
                        DataRow dr = ds.Tables[0].Rows[j];
                        PgTxt = PgTxt + "<tr><td>" + dr["id"] + "</td>";
                        PgTxt = PgTxt + "<td>" + dr["bookname"] + "</td>";
                        PgTxt = PgTxt + "<td>" + dr["price"] + "</td>";
                        sum += Convert.ToDouble(dr["price"]);
                        PgTxt = PgTxt + "<td>" + sum + "</td></tr>";
                    }
                    PgTxt = PgTxt + "</table>";
                }
                break;
            case "rckz":
                strSql = "select sclass,zaiyao,price,sz,theTime from rckz where dwid=" + dwid;
                ds = DataBase.DoSqlCommandData(strSql);
                PgTxt = PgTxt + "图书账簿<br><br>";
                PgTxt = PgTxt + "<table width=\"1000\" id=\"maintable\">";
                PgTxt = PgTxt + "<tr><td>日期</td><td>分类</td><td>摘要</td><td>单价</td><td>收/支</td><td>余额</td></tr>";
                if (ds.Tables[0].Rows.Count > 0)
                {
                    for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                    {
                        DataRow dr = ds.Tables[0].Rows[j];
                        PgTxt = PgTxt + "<tr><td>" + dr["theTime"] + "</td>";
                        PgTxt = PgTxt + "<td>" + dr["sclass"] + "</td>";
                        PgTxt = PgTxt + "<td>" + dr["zaiyao"] + "</td>";
                        PgTxt = PgTxt + "<td>" + dr["price"] + "</td>";
                        PgTxt = PgTxt + "<td>" + dr["sz"] + "</td>";
                        // Only an sz value of 收入 (income) is credited; any other value, including
                        // empty, is subtracted.
                        if (Options.CheckInput(dr["sz"]) == "收入")
                        {
                            sum += Convert.ToDouble(dr["price"]);
                        }
                        else
                        {
                            sum -= Convert.ToDouble(dr["price"]);
                        }
                        // The opening tag is left open so a red style can be inserted when the
                        // balance drops below zero.
                        PgTxt = PgTxt + "<td"; //设置负数颜色
                        // Income of 100 followed by an expense of 150 leaves -50, which is shown
                        // in red.
                        if (sum < 0)                        
                        {
                            PgTxt += "  style=\"color:#FF0000\"";
                        }
                        PgTxt = PgTxt + ">"+ sum +"</td></tr>";
                    }
                    PgTxt = PgTxt + "</table>";
                }
                break;
            default:
                break;
        }
        
        return PgTxt;
    }
}
