/*
 * Lends and returns periodical issues and shows a short history for one reader card, following the
 * same flow as the audio-visual counter page. Page_Load reads the card (readcode), the item code
 * (schcode, kept as tCode) and a highlight code (sb). It shows the history through ShowNowBook
 * when act=find, and runs OutInbook when an item code is present. CheckReader must succeed first
 * in either case, because it sets userid, userinfo and the loan limits that both methods rely on.
 * Items are located through the qkview view, but their state changes are written to qklist by id.
 * A successful transaction reloads into the history view with the item highlighted.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
public partial class Admin_qikanout : System.Web.UI.Page
{

    protected string PgTxt = "";
    protected string readcode = "";
    private int userid;
    private string tCode = "";
    private int dwid;
    private int uPower;
    /// <summary>
    /// Starting limits, overwritten by CheckReader with the stored student or teacher settings once
    /// the card is found.
    /// </summary>
    private int maxbook = 5;
    private int maxday = 30;
    private string userinfo = "";
    private int userxz;
    /// <summary>
    /// sb holds the item code from the previous transaction's reload link and marks its history
    /// row.
    /// </summary>
    private string sb = "";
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
        tCode = PublicFun.Options.CheckInput(Convert.ToString(Request["schcode"]));
        sb = PublicFun.Options.CheckInput(Request["sb"]);
        string act = PublicFun.Options.CheckInput(Request["act"]);

        // Each CheckReader call repeats the card query; with act=find and an item code together,
        // it runs three times in one request.
        if (act == "find" && CheckReader())
        {
            PgTxt += ShowNowBook();
        }
        
        if (tCode != "" && CheckReader())
        {
            PgTxt += OutInbook();
        }
        // The card field gets focus unless the history view is showing, where ShowNowBook focuses
        // the item field instead.
        if (act != "find")
            PgTxt += "<script>document.form1.readcode.focus();</script>";
    }
    /// <summary>
    /// 检查借书人读者证编码有效性
    /// </summary>
    /// <returns></returns>
    private bool CheckReader()
    {
        // Matches the card across all units (no dwid filter) and takes the first row.
        DataSet theDs = PublicFun.DataBase.DoSqlCommandData("select userid,Userxz,bj,userTruename from JieShuZheng where JieShuCard='" + readcode + "'");
        if (theDs.Tables[0].Rows.Count > 0)
        {
            DataRow dr = theDs.Tables[0].Rows[0];
            userid = Convert.ToInt32(dr["userid"]);
            userxz = Convert.ToInt16(dr["Userxz"]);
            // userinfo joins the bj value and the reader's real name, and prefixes the heading and
            // banners.
            userinfo = Convert.ToString(dr["bj"]) + Convert.ToString(dr["userTruename"]);
            // Userxz 0 means the student settings, any other value the teacher settings; both
            // pairs are read through ReadInfo by key.
            if (userxz == 0)
            {
                maxbook = Convert.ToInt32(PublicFun.DataBase.ReadInfo("maxbook_stu", "5"));
                maxday = Convert.ToInt32(PublicFun.DataBase.ReadInfo("maxday_stu", "60"));
            }
            else
            {
                maxbook = Convert.ToInt32(PublicFun.DataBase.ReadInfo("maxbook_tea", "10"));
                maxday = Convert.ToInt32(PublicFun.DataBase.ReadInfo("maxday_tea", "90"));
            }
            return true;
        }
        else
        {
            // Writes the alert directly to the response and returns false, which stops the
            // caller's branch.
            Response.Write("<script>alert(\"无效的借书人!\");</script>");
            return false;
        }
    }
    /// <summary>
    /// 提交借书或还书
    /// </summary>
    /// <returns></returns>
    private string OutInbook()
    {
        string sql;
        int state;
        int bookid;
        string pgTxt = "";
        DateTime theTime = System.DateTime.Now;
        // The lookup goes through qkview filtered by code and dwid, excluding states 8 and 4. Only
        // the first match is used, and states other than 5 or 1 produce no action and no message.
        DataSet theDs = PublicFun.DataBase.DoSqlCommandData("select id,dwid,state,qkid,tCode from qkview where tCode='" + tCode + "' and state<>8 and State<>4 and dwid=" + dwid);
        if (theDs.Tables[0].Rows.Count > 0)
        {
            DataRow stDr = theDs.Tables[0].Rows[0];
            state = Convert.ToInt16(stDr["state"]);
            bookid = Convert.ToInt32(stDr["id"]);
            // State 5 allows a lend while the reader's state-1 rows in qklist number fewer than
            // maxbook. With maxbook 10, a teacher holding 10 issues is refused.
            if (state == 5)
            {
                DataSet theDs1 = PublicFun.DataBase.DoSqlCommandData("select state,id from qklist where Reader=" + userid + " and state=1");
                if (theDs1.Tables[0].Rows.Count >= maxbook)
                {
                    Response.Write("<script>alert(\"你已超出最大借书数，不能继续借书！\");</script>");

                }
                else
                {
                    // The id from qkview is used as the qklist key, and state 1 with the current
                    // time marks the loan start.
                    sql = "update qklist set Reader=" + userid + ",state=1,theTime='" + theTime + "' where id=" + bookid;
                    PublicFun.DataBase.DoSqlCommand(sql);
                    // The log entry uses action code 1 for a lend, with the reader as both subject
                    // and actor.
                    PublicFun.DataBase.BookLog(theTime, userid, bookid, 1, userid, 0, "期刊借成功");
                    pgTxt += "<div id=\"jieshu\" style=\"top:170px;left:100px;width:200px;position:absolute;background-color:#FFFF99;padding:10px;border:solid 2px #666666;text-align:left\">\r\n";
                    pgTxt += userinfo + "期刊借成功!</div>\r\n";
                    // The banner disappears after 1700 ms, and the page then reloads into the
                    // history view with sb set to this code.
                    pgTxt += "<script>setTimeout('hide_message();',1700);";
                    pgTxt += "function hide_message(){document.getElementById('jieshu').style.display='none';";
                    pgTxt += "window.location='qikanout.aspx?act=find&readcode=" + readcode +"&sb="+tCode+"';}</script>";
                }
            }
            // Because the lend branch leaves the local state unchanged, a request performs either
            // a lend or a return, never both.
            if (state == 1)
            {
                // The return goes ahead only when a qklist row with this code currently names this
                // reader.
                DataSet theDs1 = PublicFun.DataBase.DoSqlCommandData("select  state,id from qklist where Reader=" + userid + " and tCode='" + tCode + "'");
                if (theDs1.Tables[0].Rows.Count > 0)
                {
                    // Clearing Reader and setting state 5 makes the issue available for the next
                    // lend check.
                    sql = "update qklist set Reader=0 ,state=5,theTime='" + theTime + "' where id=" + bookid;
                    PublicFun.DataBase.DoSqlCommand(sql);
                    PublicFun.DataBase.BookLog(theTime, userid, bookid, (int)PublicFun.Options.BookActionType.Return, userid, 0, "期刊还成功");
                    pgTxt += "<div id=\"huanshu\" style=\"top:170px;left:100px;width:200px;position:absolute;background-color:#FFFF99;padding:10px;border:solid 2px #666666;text-align:left\">\r\n";
                    pgTxt += userinfo + "期刊还成功!</div>\r\n";
                    pgTxt += "<script>setTimeout('hide_message();',1700);";
                    pgTxt += "function hide_message(){document.getElementById('huanshu').style.display='none';";
                    pgTxt += "window.location='qikanout.aspx?act=find&readcode=" + readcode + "&sb=" + tCode + "';}</script>";
                }
                else
                {
                    // The issue is on loan, but not to this card.
                    Response.Write("<script>alert(\"还书人不对！!\")</script>");
                }

            }

        }
        else
        {
            // No usable row was found for this code in this dwid.
            Response.Write("<script>alert(\"学校图书库无此期刊！或已注销！\")</script>");
        }
        return pgTxt;

    }
    /// <summary>
    /// 显示刚刚发生的借阅的信息
    /// </summary>
    /// <returns></returns>
    private string ShowNowBook()
    {
        string pgTxt = "";
        string acttext = "";
        DateTime theTime;
        // One reference time is captured so all rows are measured against the same instant.
        DateTime theNow = System.Convert.ToDateTime(System.DateTime.Now);
        TimeSpan theSpan= new System.TimeSpan();
        
        // userinfo here still comes from the CheckReader call in Page_Load, since the check below
        // has not run yet.
        pgTxt += "<hr><br><div id=\"jietitle\" align=\"left\" style=\"color:#0000CC; font-size:20px \">" + userinfo + "借还书情况</div><br>";
        if (CheckReader())
        {
            int theInt;
            int daytime;
            int bookstate;
            // The ten most relevant rows for this card in this dwid, ordered by state and then
            // newest first, including the year and issue number.
            DataSet theDs = PublicFun.DataBase.DoSqlCommandData("select top 10 theTime,issn,tCode,qikanname,JieShuCard,zdnian,qihao,state from qkview where dwid=" + dwid + " and JieShuCard='" + readcode + "' order by state ,theTime desc");
            if (theDs.Tables[0].Rows.Count > 0)
            {
                pgTxt += "<table width=\"1000\" id=\"maintable\">";
                pgTxt += "<tr><td>时间</td><td>ISSN编码</td><td>藏书号</td><td>书名</td><td>年份</td><td>期号</td><td>发生天数</td><td>操作</td></tr>";
                for (theInt = 0; theInt < theDs.Tables[0].Rows.Count; theInt++)
                {
                    DataRow theDr = theDs.Tables[0].Rows[theInt];
                    theTime = Convert.ToDateTime(theDr["theTime"]);
                    theSpan = theNow - theTime;
                    // Elapsed days are rounded by Convert.ToInt16 to the nearest integer, ties to
                    // even: 3.5 days shows 4, 4.5 shows 4.
                    daytime = Convert.ToInt16(theSpan.TotalDays);
                    bookstate = Convert.ToInt16(theDr["state"]);
                    if (bookstate == 5)
                        acttext = "还期刊";
                    else
                        acttext = "借期刊";
                    pgTxt += "<tr";
                    // A row not in state 5 whose rounded day count exceeds maxday is coloured and
                    // marked overdue. With maxday 90, 91 days is flagged and 90 is not.
                    if (daytime > maxday && bookstate != 5)
                        pgTxt += " style=\"color:#0C0066\"";
                    // Trimmed comparison with sb picks out the issue just lent or returned; it is
                    // coloured red and its action label is prefixed.
                    if (sb.Trim() == Convert.ToString(theDr["tCode"]).Trim())
                    {
                        pgTxt += " style=\"color:#FF0000\"";
                        acttext = "当前" + acttext;
                    }
                    pgTxt += "><td>" + theDr["theTime"] + "</td>";
                    pgTxt += "<td>" + theDr["issn"] + "</td>";
                    pgTxt += "<td>" + theDr["tCode"] + "</td>";
                    pgTxt += "<td>" + theDr["qikanname"] + "</td>";
                    pgTxt += "<td>" + theDr["zdnian"] + "</td>";
                    pgTxt += "<td>" + theDr["qihao"] + "</td>";
                    pgTxt += "<td>" + daytime + "</td>";
                    pgTxt += "<td>" + acttext;
                    if (daytime > maxday && bookstate != 5)
                        pgTxt += "时间超期！";
                    pgTxt += "</td></tr>";

                }
                pgTxt += "</table><hr><br>";
                pgTxt += "<script>";
                // Focus moves to the item-code field so the operator can enter the next issue for
                // the same card.
                pgTxt += "document.form1.schcode.focus();";
                pgTxt += "</script>";

            }
            else
            {
                // The card is valid but no history rows exist for it in this dwid.
                pgTxt += "暂无借还信息！";
            }
        }
        else
        {
            pgTxt += "借书人无效！";
        }
        return pgTxt;
    }
}
