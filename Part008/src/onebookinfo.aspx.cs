/*
 * Looks up a school book by its collection code and keeps recent scans in numbered per-user slots
 * in tempbook. Page_Load renders the search form and runs ShowOneBook when a code is posted with
 * act=find; showone then lists the slots up to the current one. ShowOneBook advances the slot
 * number, cycling 1 to maxre, and stores the found book in that slot. It then shows the book in a
 * box whose script submits form0 after one second, reloading the list without a new lookup.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using PublicFun;

public partial class Admin_onebookinfo : System.Web.UI.Page
{
    private string schoolbook;
    private int dwid;
    private int userid;
    /// <summary>
    /// Current slot number, carried between requests in the xuhao1 field and query value.
    /// </summary>
    private int xuhao;

    protected string PgTxt = "";
    /// <summary>
    /// Number of slots before numbering wraps back to 1.
    /// </summary>
    private int maxre = 20;

    protected void Page_Load(object sender, EventArgs e)
    {
        PgTxt += "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='onebookinfo.aspx'>" + "快速扫描" + "</a></div>\r\n";

        dwid = Convert.ToInt32(Session["dwid"]);
        userid = Convert.ToInt32(Session["userid"]);
        if (dwid <= 0)
        {
            Response.Redirect("Login.aspx");
        }

        schoolbook = Options.CheckInput(Request["schcode"]);
        string act = Options.CheckInput(Request["act"]);

        // A missing xuhao1 converts to 0, which makes showone list no rows.
        xuhao = Convert.ToInt16(Request["xuhao1"]);

        PgTxt += showfind();
        // ShowOneBook runs before showone because it advances xuhao, so the list already includes
        // the slot just written.
        if (act == "find" && schoolbook != "")
        {
            PgTxt += ShowOneBook();
        }
        PgTxt += showone();
    }
    
    private string showfind()
    {
        string strshow = "";

        // The action keeps the current slot number in the query string for the next lookup.
        strshow += " <form  name=\"form1\"   method=\"post\"  action=\"?act=find&xuhao1=" + xuhao +"\" onsubmit=\"return checkcode();\">";
        strshow += "学校藏书号：<input type=\"text\" name=\"schcode\"　id=\"schcode\" value=\"\"/>";
        strshow += " <input type=\"submit\" value=\"提交\" name=\"findbook\">手动输入后请直接回车";
        strshow += "</form>\r\n<hr>";
        return strshow;
    }

    /// <summary>
    /// Doubles single quotes for use inside a quoted SQL literal.
    /// </summary>
    private static string SqlText(object value)
    {
        return Convert.ToString(value).Replace("'", "''");
    }

    private string ShowOneBook()
    {
        string strshow = "";
        // strC and strE are parallel arrays of display labels and column names; index 0 (gui) is
        // shown as the combined location text rather than the raw column.
        string[] strC = { "书柜号","藏书号","ISBN号","书名","出版社","出版日期","单价","状态","版次","主编","其它"};
        string[] strE = { "gui", "tCode","barcode","bookname","press","pressdate","price","State","revision","editor","other"};
        
        string gui = "";
        string strsql="";
        string tempstr="";
        DataSet myDataSet;
        DataRow mydRow;
        DataSet tempDataSet;
        strsql = "select id,infoid,tCode,gui,ceng,barcode,bookname,press,pressdate,price,State,revision,editor,other " +
                            " from Schoolbook where dwid=" + dwid + " and tCode='" + SqlText(schoolbook) + "'";
        myDataSet = DataBase.DoSqlCommandData(strsql);

        strshow += "<div id=\"finddiv\" style=\"top:170px;left:120px;width:600px;position:absolute;background-color:#FFFF99;padding:10px;border:solid 2px #666666;text-align:left\">\r\n";
        if (myDataSet.Tables[0].Rows.Count > 0)
        {
            mydRow = myDataSet.Tables[0].Rows[0];
            // Joins the gui and ceng columns into one location text, used both for display and for
            // tempbook's bookshelf column.
            gui = Options.GetTxt(mydRow["gui"]) + "柜" + mydRow["ceng"] + "层";


            // Slots cycle 1 to maxre: xuhao 5 becomes 6, while xuhao 20 becomes 0 and then 1,
            // overwriting slot 1.
            if (xuhao+1> maxre)
            {
                xuhao = 0;
                
            }
            xuhao++;
            
            strshow += "<form name=\"form0\" id=\"form0\" method=\"post\" action=\"onebookinfo.aspx" +"\" />\r\n";
            // An existing row for this user, unit and slot is overwritten by update; otherwise a
            // new row is inserted.
            tempDataSet = DataBase.DoSqlCommandData("select * from tempbook where dwid=" + dwid + " and userid=" + userid + " and id=" + xuhao);
            if (tempDataSet.Tables[0].Rows.Count > 0)
            {
                // Copies columns strE[1] to strE[10] (tCode to other); State at index 7 is written
                // as a bare number, and the rest as quoted text.
                for (int i = 1; i < 11; i++)
                {
                    if (i == 7)
                    {
                        tempstr = tempstr + "," + strE[i] + "=" + mydRow[strE[i]].ToString().Trim();
                    }
                    else
                    {
                        tempstr = tempstr + "," + strE[i] + "='" + SqlText(mydRow[strE[i]].ToString().Trim()) + "'";
                    }
                
                }
                tempstr = "update tempbook set bookshelf='" + SqlText(gui) + "'" + tempstr + " where dwid=" + dwid + " and userid=" + userid + " and id=" + xuhao;
                DataBase.DoSqlCommand(tempstr);
            }
            else
            {
                // The insert writes price and State unquoted and every other column as quoted
                // text.
                tempstr = "insert tempbook(id,userid,dwid,bookshelf,tCode,barcode,bookname,press,pressdate,price,State,revision,editor,other) "
                                + "values(" + xuhao + "," + userid + "," + dwid + ",'" + SqlText(gui) + "','" + SqlText(mydRow["tCode"]) + "','" + SqlText(mydRow["barcode"])
                                            + "','" + SqlText(mydRow["bookname"]) + "','" + SqlText(mydRow["press"]) + "','" + SqlText(mydRow["pressdate"]) + "'," + mydRow["price"]
                                            + "," + mydRow["State"] + ",'" + SqlText(mydRow["revision"]) + "','" + SqlText(mydRow["editor"]) + "','" + SqlText(mydRow["other"]) + "')";
                DataBase.DoSqlCommand(tempstr);
            }

            // form0 posts back only the new slot number, without act or schcode.
            strshow = strshow+"<input type=\"hidden\" value=\"" + xuhao + "\" name=\"xuhao1\">";
            strshow += "</form>\r\n";
            strshow += "<table><tr>";
            // Fields are laid out two per table row, with a new row after each even j, so the
            // eleventh field sits alone on the last row.
            for (int j = 1; j < 12; j++)
            {
                if (j == 1)
                {
                    strshow += "<td>" + strC[j-1] + ":</td><td style=\"color:#0000CC\"><input type=\"text\" readonly=\"readonly\" name=\"" + strE[j-1] + "\" value=\"" + Server.HtmlEncode(gui) + "\"></td>";
                }
                else
                {
                    strshow += "<td>" + strC[j-1] + ":</td><td style=\"color:#0000CC\"><input type=\"text\" readonly=\"readonly\" name=\"" + strE[j-1] + "\" value=\"" + Server.HtmlEncode(mydRow[strE[j-1]].ToString().Trim()) + "\"></td>";
                }
                if (j % 2 == 0)
                {
                    strshow += "</tr><tr>";
                }
            }
            strshow += "</tr></table>\r\n";
            
            // Warns once the last slot is filled, because the next scan reuses slot 1.
            if (xuhao == maxre)
            {
                Response.Write("<script>alert(\"已达到最大显示数，继续将重新开始，请注意保存！\")</script>");
            }
            // After one second the box is hidden and form0 is submitted, which reloads the list
            // with the new slot.
            strshow += "<script>setTimeout('hide_message();',1000);";
            strshow += "function hide_message(){document.getElementById('finddiv').style.display='none';document.getElementById('form0').submit();}</script>";
        }
        else
        {
            strshow += "查无此书!</div>\r\n";
        }
        return strshow;
    }

    private string showone()
    {
        string strshow = "";

        // Returns only the first xuhao rows by id, so after wrapping, higher slots from the
        // previous round stay hidden; xuhao 3 shows at most three rows.
        string sqlstr = "select top " + xuhao + " * from tempbook where dwid=" + dwid + " and userid=" + userid + " order by id";
        DataSet oneDataSet = DataBase.DoSqlCommandData(sqlstr);

        if (oneDataSet.Tables[0].Rows.Count > 0)
        {
            strshow += "<table id=\"maintable\"　width=\"1000\"><tr><td>序号</td><td>书柜号</td><td>藏书号</td><td>ISBN号</td><td>书名</td><td>出版社</td><td>出版日期</td><td>单价</td><td>状态</td>" +
                 "<td>版次</td><td>主编</td><td>其它</td></tr>";


            for (int i = 0; i < oneDataSet.Tables[0].Rows.Count; i++)
            {
                DataRow mydRow = oneDataSet.Tables[0].Rows[i];
                strshow += "<tr";
                // The row at position xuhao-1 is shown in red; it is the newest slot when all
                // lower slots exist.
                if (i == xuhao-1)
                {
                    strshow += " style=\"color:#FF0000\"";
                }
                strshow += "><td>" + mydRow["id"] + "</td><td>" + Server.HtmlEncode(Convert.ToString(mydRow["bookshelf"])) + "</td><td>" + Server.HtmlEncode(Convert.ToString(mydRow["tCode"])) + "</td><td>" + Server.HtmlEncode(Convert.ToString(mydRow["barcode"])) + "</td><td>" + Server.HtmlEncode(Convert.ToString(mydRow["bookname"])) + "</td><td>" + Server.HtmlEncode(Convert.ToString(mydRow["press"])) + "</td>";
                strshow += "<td>" + Server.HtmlEncode(Convert.ToString(mydRow["pressdate"])) + "</td><td>" + mydRow["price"] + "</td><td>" + mydRow["State"] + "</td><td>" + Server.HtmlEncode(Convert.ToString(mydRow["revision"])) + "</td><td>" + Server.HtmlEncode(Convert.ToString(mydRow["editor"])) + "</td><td>" + Server.HtmlEncode(Convert.ToString(mydRow["other"])) + "</td></tr>";
            }


            strshow += "</table>";
        }
        else
        {
            strshow += "无记录";
        }
        return strshow;
    }

}
