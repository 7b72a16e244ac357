/*
 * Lets a logged-in administrator upload offline lending and return records in bulk. InputBox emits
 * a form with an editable frame. Script checks a pasted spreadsheet table there, flattens it into
 * tab-separated lines in a hidden field and posts back with act=saveup. SaveData walks those
 * lines, and for each row whose copy is not already in the requested state it sets the shared
 * fields readcode and tCode. It then calls CheckReader to load the reader and their limits, and
 * OutInbook to lend or return the copy. Row failures go into the returned summary, while
 * CheckReader and OutInbook also write alert scripts straight to the response.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Admin_BookOutInLX : System.Web.UI.Page
{
    /// <summary>
    /// Accumulates the page body: breadcrumb, then the upload summary when there is one, then the
    /// input form.
    /// </summary>
    protected string PgTxt = "";
    /// <summary>
    /// Card number of the row being processed; SaveData doubles its quotes before CheckReader and
    /// OutInbook embed it in SQL and links.
    /// </summary>
    protected string readcode = "";
    /// <summary>
    /// Copy code of the row being processed; it must be set together with readcode before
    /// CheckReader and OutInbook run, because both read these fields instead of taking parameters.
    /// </summary>
    private string tCode = "";
    private int userid = 0;
    /// <summary>
    /// Borrowing limits that CheckReader replaces from settings for each reader; OutInbook checks
    /// maxbook against the reader's books with State 1.
    /// </summary>
    private int maxbook = 5;
    private int maxday = 30;
    /// <summary>
    /// Unit id from the session; every reader and book query here is restricted to it.
    /// </summary>
    private int dwid = 0;
    /// <summary>
    /// The reader's bj and userTruename run together, used as the name in success messages.
    /// </summary>
    private string userinfo = "";
    private string sb = "";
    private int uPower = 0;
    private int userxz = 0;
    /// <summary>
    /// Room from the session, forced to at least 1 in Page_Load; copy lookups are restricted to it.
    /// </summary>
    private int room = 1;
    private string act = "";

    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing, zero or negative userpower sends the request to the login page before any
        // data is read.
        uPower = Convert.ToInt32(Session["userpower"]);
        if (uPower <= 0)
        {
            Response.Redirect("Login.aspx");
            return;
        }
       
        // A missing room converts to 0 and is raised to 1 by the next check.
        room = Convert.ToInt16(Session[("room")]);
       
        if (room < 1) { room = 1; }
        dwid = Convert.ToInt32(Session["dwid"]);
        act = PublicFun.Options.CheckInput(Request["act"]);

        // The breadcrumb is put in front of whatever PgTxt already holds, so it stays at the top.
        PgTxt = "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='BookOutInLX.aspx'>上传离线借还</a></div>\r\n" + PgTxt;
        // The upload runs before the form is appended, so its summary shows above a fresh, empty
        // form.
        if (act == "saveup")
        {
            PgTxt += SaveData();
        }

        PgTxt += InputBox();
    }
    /// <summary>
    /// 读取借书证
    /// </summary>
    private bool CheckReader()
    {
        DataSet myReader;
        DataRow myRow;
        // Loads the reader by card number within the unit and fills userid, userxz, userinfo and
        // the limits for OutInbook; returns false after writing an alert when no card matches.
        myReader = PublicFun.DataBase.DoSqlCommandData("select userid,Userxz,bj,userTruename from JieShuZheng where JieShuCard='" + readcode + "' and dwid=" + dwid);
        if (myReader.Tables[0].Rows.Count > 0)
        {

            myRow = myReader.Tables[0].Rows[0];
            userid = Convert.ToInt32(myRow["userid"]);
            userxz = Convert.ToInt16(myRow["Userxz"]);
            userinfo = Convert.ToString(myRow["bj"]) + Convert.ToString(myRow["userTruename"]);
            // userxz 0 takes the _stu settings, with defaults of 5 books and 60 days; any other
            // value takes the _tea settings, with defaults of 10 and 90.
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
            Response.Write("<script>alert(\"无效的借书人!\");</script>");
            return false;
        }
    }
    /// <summary>
    /// 借出还入
    /// </summary>
    private string OutInbook()
    {

        string engstr;
        int bkstate, bkid, infoid;
        string br = "";
        DateTime ReNow = DateTime.Now;
        DataSet myReader;
        DataRow myRow;
        DataSet OKReader;
        DataSet OKReader2;
        // Finds the copy in schoolbook by code, unit and room, skipping rows with State 8 or 4; if
        // none is found, an alert is written and the empty result marks the row as failed.
        myReader = PublicFun.DataBase.DoSqlCommandData("select State,id,dwid,infoid from schoolbook where tCode='" + tCode + "' and State<>8 and State<>4 and dwid=" + dwid + " and room=" + room);
        if (myReader.Tables[0].Rows.Count > 0)
        {
            myRow = myReader.Tables[0].Rows[0];
            bkstate = Convert.ToInt16(myRow["State"]);
            bkid = Convert.ToInt32(myRow["id"]);
            infoid = Convert.ToInt32(myRow["infoid"]);
            // State 5 is the lendable state and leads to a loan; State 1 further down leads to a
            // return.
            if (bkstate == 5)
            {
                //////////////////////////////////借书/////////////////////////
                OKReader = PublicFun.DataBase.DoSqlCommandData("select State,id from books where Reader=" + userid + " and State=1");
                // For example, with maxbook 5, a reader who already holds five State 1 rows in
                // books is refused, br stays empty and SaveData counts an error.
                if (OKReader.Tables[0].Rows.Count >= maxbook)
                {
                    Response.Write("<script>alert(\"你已超出最大借书数，不能继续借书！\");</script>");
                }
                else
                {
                    engstr = "update books set Reader=" + userid + ",State=1,theTime='" + ReNow + "',Readerxz=" + userxz + " where id=" + bkid;
                    PublicFun.DataBase.DoSqlCommand(engstr);
                    // A successful loan also removes the reader's pending request for the same
                    // title (infoid).
                    engstr = "delete from bookwant where bookinfo=" + infoid + " and readerid=" + userid;
                    PublicFun.DataBase.DoSqlCommand(engstr);
                    PublicFun.DataBase.BookLog(ReNow, userid, bkid, 1, userid, userxz, "借书成功");
                    br += "<div id=\"jieshu\" style=\"top:170px;left:100px;width:200px;position:absolute;background-color:#FFFF99;padding:10px;border:solid 2px #666666;text-align:left\">\r\n";
                    br += userinfo + "借书成功!</div>\r\n";
                    // During a batch upload act is "saveup", so no redirect script is added and
                    // only the message div is returned.
                    if (act != "saveup")
                    {
                        br += "<script>setTimeout('hide_message();',1000);";
                        br += "function hide_message(){document.getElementById('jieshu').style.display='none';";
                        br += "window.location='BookOutIn.aspx?act=find&readcode=" + readcode + "&sb=" + tCode + "';}</script>";
                    }
                }
            }
            // bkstate is read once before both branches, so a copy lent above is not also returned
            // in the same call.
            if (bkstate == 1)
            {
                ////////////////////////////还书////////////////////////////
                OKReader2 = PublicFun.DataBase.DoSqlCommandData("select  State,id from books where Reader=" + userid + " and tCode='" + tCode + "'");
                // A return is accepted only when books has a row with this copy code whose Reader
                // is the current reader; otherwise an alert is written and br stays empty.
                if (OKReader2.Tables[0].Rows.Count > 0)
                {
                    engstr = "update books set State=5,Reader=0,theTime='" + ReNow + "',Readerxz=" + userxz + " where id=" + bkid;
                    PublicFun.DataBase.DoSqlCommand(engstr);
                    PublicFun.DataBase.BookLog(ReNow, userid, bkid, (int)PublicFun.Options.BookActionType.Return, userid, userxz, "还书成功");
                    br += "<div id=\"huanshu\" style=\"top:170px;left:100px;width:200px;position:absolute;background-color:#FFFF99;padding:10px;border:solid 2px #666666;text-align:left\">\r\n";
                    br += userinfo + "还书成功!</div>\r\n";
                    if (act != "saveup")
                    {
                        br += "<script>setTimeout('hide_message();',1000);";
                        br += "function hide_message(){document.getElementById('huanshu').style.display='none';";
                        br += "window.location='BookOutIn.aspx?act=find&readcode=" + readcode + "&sb=" + tCode + "';}</script>";
                    }
                }
                else
                {
                    Response.Write("<script>alert(\"还书人不对！!\")</script>");
                }
            }
        }
        else
        {
            Response.Write("<script>alert(\"本图书库无此书！或已注销、挂失！\")</script>");
        }
        // An empty string is the failure signal that SaveData counts as an error; any text counts
        // as a success.
        return br;

    }
    /// <summary>
    /// 保存数据
    /// </summary>
    private string SaveData()
    {
        string Msg = "";
        int sucnum = 0;
        int errnum = 0;
        string studentdata = "";
        int bkstate = 0;
        // The posted field holds one line per table row, each made of tab-separated cells, as
        // produced by the script in InputBox.
        studentdata = Request["studentdata"].ToString();
        var strarray = System.Text.RegularExpressions.Regex.Split(studentdata, "\r\n");
        int i;
        string[] data;
        for (i = 0; i < strarray.Length; i++)
        {
            if (strarray[i].Trim() != "")
            {
                // Each line ends with a trailing tab, so data has an extra empty element; only the
                // first three cells (card, copy code, 借/还) are used.
                data = strarray[i].Split('\t');
                if (data[0].Trim() != "" & data[1].Trim() != "" & data[2].Trim() != "")
                {
                    // The third cell names the target state: "借" means the copy should end up lent
                    // (1); any other text means it should end up back in stock (5).
                    if (data[2].Trim() == "借")
                    {
                        bkstate = 1;
                    }
                    else
                    {
                        bkstate = 5;
                    }
                    DataSet myReader;
                    DataRow myRow;
                    myReader = PublicFun.DataBase.DoSqlCommandData("select State from schoolbook where dwid=" + dwid + " and tCode='" + data[1].Trim().Replace("'", "''") + "' and room=" + room);
                    if (myReader.Tables[0].Rows.Count > 0)
                    {
                        myRow = myReader.Tables[0].Rows[0];
                        // A row acts only if the copy's current State differs from the target. For
                        // example, target 1 with current 5 leads to a loan, and target 5 with
                        // current 1 leads to a return. A copy already in the target state is
                        // reported as an operation error.
                        if (Convert.ToInt16(myRow["State"]) != bkstate)
                        {/////////借还

                            readcode = data[0].Trim().Replace("'", "''");
                            tCode = data[1].Trim().Replace("'", "''");
                            if (CheckReader())
                            {

                                // Other current states, such as 8 or 4, also pass the check above
                                // but then fail inside OutInbook and are counted here as errors.
                                if (OutInbook() != "") { sucnum++; } else { errnum++; }
                            }
                            else
                            {

                                // Row numbers are i + 2 because the client dropped the header row
                                // and i starts at 0, so the first data line, i = 0, is reported as
                                // spreadsheet row 2; skipped blank lines still advance i.
                                Msg += "第" + (i + 2) + "行错误,无此借书证！";
                                errnum++;
                            }
                        }
                        else
                        {/////////////////错误
                            Msg += "第" + (i + 2) + "行,操作错误！";
                            errnum++;
                        }
                    }
                    else
                    {
                        Msg += "第" + (i + 2) + "行错误,无此图书！";
                        errnum++;
                    }


                }
                else
                {

                    Msg += "第" + (i + 2) + "行错误，不能为空！";
                    errnum++;
                }
            }
        }
        // The summary counts every non-blank line as either a success or a failure.
        Msg = Msg + "成功上传离线借还记录" + sucnum + "条。失败" + errnum + "条";
        Msg += "<a href='BookOptionRecord.aspx'>立即查看结果</a><br>";
        return Msg;
    }
    private string InputBox()
    {
        string backStr = "离线上传借还";
        // The frame is turned into an editable document by the script below so that a table copied
        // from the sample spreadsheet can be pasted into it.
        backStr += "<div><iframe name=\"editbox\"  width=\"503\" height=\"150\"></iframe></div>\r\n";
        // The form posts back to this page with act=saveup, which makes Page_Load call SaveData.
        backStr += "<div><form method=\"post\" id=\"editform\" action=\"?act=saveup\">\r\n";
        backStr += "<input type=\"button\" name=\"submitOK\" value=\"提交\" onclick=\"inputOK()\" />\r\n";
        backStr += "<input type=\"hidden\" name=\"studentdata\" id=\"studentdata\" value=\"\" />\r\n";
        backStr += "<a href=\"BookInOut.xls\">下载样表</a> 按样表输入借还信息，并确保每个单元格有数据且合法（否则不能成功添加），然后将数据复制粘贴在上面输入框中，提交就可以了。\r\n";
        backStr += "</form></div>\r\n";
        backStr += "<script>\r\n";
        backStr += "var doc=document.frames[\"editbox\"].document;\r\n";
        backStr += "doc.open();  \r\n";
        backStr += "doc.write('<body><div></div></body>');  \r\n";
        backStr += "doc.designMode = \"on\";  \r\n";
        backStr += "doc.close();  \r\n";
        backStr += "function inputOK()\r\n";
        backStr += "{\r\n";
        // Only the first table pasted into the frame is read.
        backStr += "   var tb=doc.getElementsByTagName(\"table\")[0];\r\n";
        backStr += "   var i,j;\r\n";
        backStr += "   var s=\"\";\r\n";
        backStr += "   var isok=true;\r\n";
        backStr += "   if(tb==null)isok=false;\r\n";
        backStr += "   if(isok)\r\n";
        backStr += "   {\r\n";
        // The header row must have exactly these three captions in this order, matching the
        // columns SaveData reads as card, copy code and 借/还.
        backStr += "     if(tb.rows[0].cells[0].innerText!=\"借书证\")isok=false;\r\n";
        backStr += "     if(tb.rows[0].cells[1].innerText!=\"藏书号\")isok=false;\r\n";
        backStr += "     if(tb.rows[0].cells[2].innerText!=\"借/还\")isok=false;\r\n";
        backStr += "   }  \r\n";
        backStr += "   if(isok==false)\r\n";
        backStr += "   {\r\n";
        backStr += "      alert(\"输入数据格式有误，请检查后提交\");\r\n";
        backStr += "      return;\r\n";
        backStr += "   }\r\n";
        // A table with only the header row is rejected before anything is posted.
        backStr += "   if(tb.rows.length<=1)\r\n";
        backStr += "   {\r\n";
        backStr += "      alert(\"至少要有一本书，才可以导入！\");\r\n";
        backStr += "      return;\r\n";
        backStr += "   }\r\n";
        // Rows start at index 1 to leave out the header; each cell is followed by a tab and each
        // row by CRLF, the separators SaveData splits on.
        backStr += "   for(i=1;i<tb.rows.length;i++)\r\n";
        backStr += "   {\r\n";
        backStr += "      for(j=0;j<tb.rows[i].cells.length;j++)\r\n";
        backStr += "      {\r\n";
        backStr += "         s=s+tb.rows[i].cells[j].innerText+\"\\t\";\r\n";
        backStr += "      }\r\n";
        backStr += "      s=s+\"\\r\\n\";\r\n";
        backStr += "   }\r\n";
        // The submit button is a plain button, so the form is only submitted by this script after
        // the checks pass.
        backStr += "   document.getElementById(\"studentdata\").value=s;\r\n";

        backStr += "document.forms[\"editform\"].submit();\r\n";
        backStr += "}\r\n";

        backStr += "</script>\r\n";


        return backStr;

    }
}
