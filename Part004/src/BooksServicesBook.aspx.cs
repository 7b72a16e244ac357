/*
 * Handles one lending-desk request. The session supplies the operator, unit and room; the request
 * supplies the reader and a book, given by id or by tCode. readBookInfo runs first and fills the
 * shared fields bookid, infoid, State, tCode, bookName, bookWZ and bookState. OutInbook then uses
 * those fields to lend a shelved book or take back a lent one. Every request that passes the login
 * check ends with GetResetInfo, which lists the reader's current loans and reservations. Both
 * results are appended to PgTxt as script calls to functions of the parent frame, with fields
 * separated by '|'.
 */
using System;
using System.Data;
using System.Web;

public partial class BookOutIn_1 : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Room taken from the session; values below 1 fall back to 1, and every query on this page is
    /// limited to it.
    /// </summary>
    int room = 1;
    /// <summary>
    /// Book code typed by the operator; after a successful lookup in readBookInfo it holds the
    /// stored code instead.
    /// </summary>
    string tCode="";               
    string sb ="";
    string userinfo = "";
    protected string PgTxt="";
    int readerid;
    int uPower;
    string act = "";
    int dwid;
    int userid;
    string bookState = "--";
    string bookName = "";
    string bookWZ = "";
    /// <summary>
    /// Status code of the looked-up book: 1 is lent, 5 is in stock, and 3 and 8 get their own
    /// labels; OutInbook acts only on 1 and 5.
    /// </summary>
    int State;
    int infoid;
    int bookid;
    int dqh;
    
    protected void Page_Load(object sender, EventArgs e)
    {
        uPower = Convert.ToInt32(Session["userpower"]);
        dwid = Convert.ToInt32(Session["dwid"]);
        userid = Convert.ToInt32(Session["userid"]);

        // A missing or zero user power in the session is treated as not logged in, and
        // Response.Redirect ends the request here.
        if (uPower <= 0)
        {
            Response.Redirect("Login.aspx");
        }
        room = Convert.ToInt32(Session["room"]);
        if (room < 1)
        {
            room = 1;
        }
        act = Convert.ToString(Request["act"]);
        dqh = Convert.ToInt32(Request["dqh"]);
        bookid = Convert.ToInt32(Request["bookid"]); 
        tCode = PublicFun.Options.CheckInput(Request["tCode"]);        
        readerid = Convert.ToInt32(Request["readerid"]);

        // Must run before OutInbook, which decides entirely from the fields it sets. Because it
        // overwrites tCode with the stored code, a request carrying only bookid also reaches
        // OutInbook when that book exists.
        readBookInfo();
        if (tCode != "")
        {
            PgTxt += OutInbook();
        }
        // Runs on every request, so the reader's list is rebuilt after each lend or return.
        PgTxt += GetResetInfo();        
    }
 
    /// <summary>
    /// Builds the reader's panel: one record per current loan, then one per reservation, each with
    /// seven '|' separated fields and a trailing '+'. With readerid 0 nothing is queried, and an
    /// empty string is still sent to parent.showresult2.
    /// </summary>
    private string GetResetInfo()
    {
        string resultstring = "";
        string Treturn = "";
        string ShuGuiInfo = "";
        // Loan limit in days, 60 when the setting is absent.
        int maxday = Convert.ToInt32(PublicFun.DataBase.ReadInfo("maxday_stu", "60"));//学生借书最大天数
        DateTime BTime;
        DateTime MyTime = DateTime.Now;
        TimeSpan MyDay;
        MyDay=new TimeSpan();
        if (readerid != 0)
        {
            //显示超期的图书信息
            DataSet MyDS = PublicFun.DataBase.DoSqlCommandData("select  theTime,barcode,tCode,bookname,gui,ceng,JieShuCard,State from Schoolbook where dwid=" + dwid + " and reader='" + readerid + "' and State=1 and room=" + room + " order by State ,theTime desc");
            DataRow l_row;
            int days;
            int State = 0;
            if (MyDS.Tables[0].Rows.Count > 0)
            {
                for (int i = 0; i < MyDS.Tables[0].Rows.Count; i++)
                {
                    l_row = MyDS.Tables[0].Rows[i];
                    ShuGuiInfo = HttpUtility.HtmlEncode(PublicFun.Options.GetTxt(l_row["gui"])) + "柜" + Convert.ToString(l_row["ceng"]).Trim();
                    BTime = Convert.ToDateTime(l_row["theTime"]);
                    MyDay = MyTime - BTime;
                    // Convert.ToInt16 rounds to the nearest whole day, so a loan of 60.6 days
                    // counts as 61 and is marked overdue against the default limit of 60.
                    days = Convert.ToInt16(MyDay.TotalDays);//时间差
                    State = Convert.ToInt16(l_row["State"]);
                    Treturn = "●正常借";
                    resultstring += PublicFun.Options.CheckInput(l_row["theTime"]) + "|";
                    resultstring += HttpUtility.HtmlEncode(PublicFun.Options.GetTxt(l_row["barcode"])) + "|";
                    resultstring += HttpUtility.HtmlEncode(PublicFun.Options.GetTxt(l_row["tCode"])) + "|";
                    resultstring += HttpUtility.HtmlEncode(PublicFun.Options.GetTxt(l_row["bookname"])) + "|";
                    resultstring += (ShuGuiInfo) + "|";
                    resultstring += days + "|";
                    if (days > maxday)
                    {
                        Treturn = "×超期";
                    }
                    resultstring += Treturn;
                    resultstring += "+";

                }
            }
            else
            {
                // A placeholder record keeps the seven-field layout when the reader has no loans.
                resultstring += "--|--|--|--|--|--|暂无借还信息！+";
            }

            DataSet MyDS2 = PublicFun.DataBase.DoSqlCommandData("select thetime,bookinfo,barcode,bookname from bookwantview where dwid=" + dwid + " and readerid=" + readerid + " order by theTime desc");
            DataRow MyDR;
            string thetime, barcode, bookname;
            int infoid;
            string tcode;
            if (MyDS2.Tables[0].Rows.Count > 0)
            {
                for (int i = 0; i < MyDS2.Tables[0].Rows.Count; i++)
                {
                    MyDR = MyDS2.Tables[0].Rows[i];
                    BTime = Convert.ToDateTime(MyDR["theTime"]);
                    MyDay = MyTime - BTime;
                    days = Convert.ToInt16(MyDay.TotalDays);//时间差
                    thetime = Convert.ToString(MyDR["thetime"]).Trim();
                    infoid = Convert.ToInt32(MyDR["bookinfo"]);
                    barcode = HttpUtility.HtmlEncode(Convert.ToString(MyDR["barcode"]).Trim());
                    bookname = HttpUtility.HtmlEncode(Convert.ToString(MyDR["bookname"]).Trim());
                    // Looks for in-stock copies (State 5) of the reserved title in this room;
                    // ordering by tCode descending makes the first row the copy with the highest
                    // code.
                    DataSet BookDS = PublicFun.DataBase.DoSqlCommandData("select tCode,dwname,room,gui,ceng from Schoolbook where  dwid=" + dwid + " and room=" + room + " and infoid=" + infoid + " and State=5 order by tCode desc");
                    if (BookDS.Tables[0].Rows.Count > 0)
                    {
                        DataRow BookDR = BookDS.Tables[0].Rows[0];
                        tcode = HttpUtility.HtmlEncode(Convert.ToString(BookDR["tCode"]));
                        ShuGuiInfo = HttpUtility.HtmlEncode(PublicFun.Options.GetTxt(BookDR["gui"])) + "柜" + Convert.ToString(BookDR["ceng"]).Trim() + "层";

                        resultstring += thetime + "|";
                        resultstring += barcode + "|";
                        resultstring += tcode + "|";
                        resultstring += bookname + "|";
                        resultstring += (ShuGuiInfo) + "|";
                        resultstring += days + "|";
                        // The record shows that first copy's code and location, plus how many
                        // in-stock copies there are.
                        resultstring += "○预约书还有" + BookDS.Tables[0].Rows.Count + "本未借+";
                    }
                    else
                    {
                        resultstring += thetime + "|";
                        resultstring += barcode + "|";
                        resultstring += "--|";
                        resultstring += bookname + "|";
                        resultstring += "--|";
                        resultstring += days + "|";
                        resultstring += "○本图书室预约书已借完！+";
                    }
                }
            }
            else
            {
                resultstring += "--|--|--|--|--|--|暂无预约信息！+";
            }
        }
        // JavaScriptStringEncode keeps quotes and line breaks in book data from breaking out of
        // the single-quoted script argument.
        resultstring = "<script>parent.showresult2('" + HttpUtility.JavaScriptStringEncode(resultstring) + "',7);</script>";
        return (resultstring);
    }  //返回读者信息
    #region 读取单本图书信息

    /// <summary>
    /// Loads one book of this unit and room, preferring bookid over tCode. It returns an empty
    /// string in every case; its real output is the fields it sets.
    /// </summary>
    private string readBookInfo()
    {
        string sqlstr = "";
        if (bookid <= 0)
        {
            if (tCode != "")
            {
               // Doubling single quotes keeps a quote in the typed code inside the SQL string
               // literal.
               sqlstr = "select * from schoolbook where dwid=" + dwid + " and room=" + room + " and tCode='" + tCode.Replace("'", "''") + "'";
            }
        }
        else
        {
            sqlstr = "select * from schoolbook where id=" + bookid + " and dwid=" + dwid + " and room=" + room; 
        }
        // Clearing these before the lookup means a missing book leaves bookid at 0, which
        // OutInbook reports as not found.
        bookid = 0; infoid = 0; //置0 让新输入
        if (sqlstr != "")
        {
            DataSet MyDS = PublicFun.DataBase.DoSqlCommandData(sqlstr);
            if (MyDS.Tables[0].Rows.Count > 0)
            {
                DataRow l_row = MyDS.Tables[0].Rows[0];
                bookName = PublicFun.Options.GetTxt(l_row["bookname"]);
                bookWZ =  PublicFun.Options.GetTxt(l_row["gui"]) + "柜" + PublicFun.Options.GetTxt(l_row["ceng"]) + "层";
                tCode = PublicFun.Options.GetTxt(l_row["tCode"]);
                bookid = Convert.ToInt32(l_row["id"]);
                State = Convert.ToInt32(l_row["State"]);
                infoid = Convert.ToInt32(l_row["infoid"]);
                // States 2 and 4, and any unlisted code, keep bookState at its initial "--".
                switch (State)
                {
                    case 1:
                        bookState = "借出";
                        break;
                    case 5:
                        bookState = "库存";
                        break;
                    case 3:
                        bookState = "挂失";
                        break;
                    case 2:
                        break;
                    case 4:
                        break;
                    case 8:
                        bookState = "注销";
                        break;
                    default:
                        break;
                }
            }
        }
        return ("");
    }

    #endregion
    #region 进行借还处理
    /// <summary>
    /// Lends the book when State is 5 and takes it back when State is 1. Other states change
    /// nothing and report the default unknown-reason text with a cross mark. The result is one
    /// six-field record for parent.showresult3.
    /// </summary>
    private string OutInbook()
    {
        int Wday = Convert.ToInt32(PublicFun.DataBase.ReadInfo("maxday_stu", "60"));
        // Loan count limit per reader, 5 when the setting is absent.
        int maxbook_stu = Convert.ToInt32(PublicFun.DataBase.ReadInfo("maxbook_stu", "5"));  //学生最多借5本书

        string TxtResult = "未知原因";
        string AllTxt = "×";
        string sqlstr = "";
        string returntxt = "";
        DateTime MyT = DateTime.Now;
        if (bookid > 0)
        {
            //借出
            if (State == 5)
            {
                DataSet Maxbook = PublicFun.DataBase.DoSqlCommandData("select State,id from books where Reader=" + readerid + " and State=1");
                // The reader check comes before the limit check, so a missing reader gets its own
                // message.
                if (readerid <= 0)
                {
                    TxtResult = "无效的借书人!";
                }
                else if (Maxbook.Tables[0].Rows.Count >= maxbook_stu)
                {
                    TxtResult = "超出最大借书数";
                }                
                else
                {
                    // Marks the copy as lent to this reader and stamps the lend time.
                    sqlstr = "update books set Reader=" + readerid + ",State=1,theTime='" + MyT + "' where id='" + bookid + "'";
                    PublicFun.DataBase.DoSqlCommand(sqlstr);
                    // Lending a title fulfils the reader's reservation for it, so the reservation
                    // row for this infoid and reader is removed.
                    sqlstr = "delete from bookwant where bookinfo=" + infoid + " and readerid=" + readerid;
                    PublicFun.DataBase.DoSqlCommand(sqlstr);
                    PublicFun.DataBase.BookLog(MyT, readerid, bookid, 1, userid, 0, "借书成功");
                    TxtResult = "借书成功";
                    AllTxt = "√";
                    bookState = "借出";
                }
            }
            //归还
            if (State == 1)
            {
                // Only the reader who holds the book may return it, so the row must match both the
                // book id and readerid. State is not changed by the lend branch above, so a book
                // lent in this call never reaches this branch.
                DataSet Yes_BookOut = PublicFun.DataBase.DoSqlCommandData("select  State,id from books where Reader=" + readerid + " and id='" + bookid + "'");
                if (Yes_BookOut.Tables[0].Rows.Count > 0)
                {
                    sqlstr = "update books set State=5,Reader=0,theTime='" + MyT + "' where id='" + bookid + "'";
                    PublicFun.DataBase.DoSqlCommand(sqlstr);
                    PublicFun.DataBase.BookLog(MyT, readerid, bookid, (int)PublicFun.Options.BookActionType.Return, userid, 0, "还书成功");
                    TxtResult = "还书成功";
                    AllTxt = "√";
                    bookState = "库存";
                }
                else
                {
                    // On a mismatch, the current holder is read and linked, so the operator can
                    // open that reader's page instead.
                    sqlstr = PublicFun.DataBase.DoSqlCommandFirst("select  Reader from books where id=" + bookid + "");
                    TxtResult = "<a href=\"BookOutIn.aspx?readerid=" + Convert.ToInt32(sqlstr) + "\">还书人</a>不对！";
                }
            }
        }
        else
        {
            // With no book found, placeholders fill the location and name fields.
            bookWZ = "--";
            bookName = "--";
            TxtResult = "无此书！或已注销、挂失！";
        }
        // Field order is code, location, name, state label, success mark and message. The message
        // is left un-encoded because it may carry the reader link.
        string returntxt1 = HttpUtility.HtmlEncode(tCode) + "|" + HttpUtility.HtmlEncode(bookWZ) + "|" + HttpUtility.HtmlEncode(bookName) + "|" + bookState + "|" + AllTxt + "|" + TxtResult;
        returntxt1 = "<script>parent.showresult3('" + HttpUtility.JavaScriptStringEncode(returntxt1) + "',6);</script>";
        return (returntxt1);
    }  //进行借还处理
    #endregion
   

}
