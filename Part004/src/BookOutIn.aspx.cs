/*
 * Serves a lending desk for one unit: it identifies a borrower, lists that borrower's
 * reservations, and emits the HTML for recording loans and returns. Page_Load first checks
 * activation and login, then resolves the borrower by numeric readerid or by card code, which
 * fills the reader fields that later methods share. With act=find it validates the card against
 * the session's dwid through CheckReader and lists reservations. With act=Up it adds a paste-in
 * form for offline records. ShowInputBox and ShowJieHuanBox then show either a card-entry form or
 * the lending panel, depending on whether a readerid was found. SaveData parses tab-separated
 * offline rows and compares each book's State with the requested operation.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;


public partial class BookOutIn : System.Web.UI.Page
{
   
    protected string PgTxt = "";
    protected int readerid = 0;
    protected string readcode = "";
    private string readerbj = "";
    private string readerTrueName= "";
    private string tCode = "";
    private int readerbjid = 0;
    /// <summary>
    /// Loan limits default to 5 books and 30 days until CheckReader replaces them according to the
    /// borrower type.
    /// </summary>
    private int maxbook = 5;
    private int maxday = 30;
    private string userinfo = "";
    private int userid;
    private int dwid;
    private int uPower;//权限
    private int userxz;
    private string sb = "";
    /// <summary>
    /// Room number from the session, used to scope book lookups in SaveData; values below 1 are
    /// raised to 1.
    /// </summary>
    private int room = 1;
    private String act = "";
    protected void Page_Load(object sender, EventArgs e)
    {
 
     
        if (!PublicFun.Options.checkActive())
            Response.Redirect("ActiveMe.aspx");
        uPower = Convert.ToInt32(Session["userpower"]);
        if (uPower <= 0)
            Response.Redirect("Login.aspx");//返回登陆
        else
        {
             room = Convert.ToInt16(Session["room"]);
            if (room < 1) room = 1;
            readcode = PublicFun.Options.CheckInput(Request["readcode"]);
            // An absent readerid converts to 0, so the card-code branch runs instead; an id takes
            // precedence when both are sent.
            readerid = Convert.ToInt32(Request["readerid"]);
            if (readerid > 0)
            {
                PgTxt += ReadReaderInfo(readerid);  //读读者信息
            }
            else if (readcode != "")
            {
                PgTxt += ReadReaderInfo(readcode);  //读读者信息
            }
            // dwid is read only after the reader lookups, which do not filter by unit. CheckReader
            // and YuyueBook do filter by unit, so they must run after this line.
            dwid = Convert.ToInt32(Session["dwid"]);//显示所在单位的图书

          
            tCode = PublicFun.Options.CheckInput(Convert.ToString(Request["schcode"]));
            sb = PublicFun.Options.CheckInput(Request["sb"]);
            act = PublicFun.Options.CheckInput(Request["act"]);
            if (act == "find")
            {
                // Reservations are listed only when the card belongs to this unit; otherwise
                // CheckReader has already written an alert.
                if (CheckReader())
                {
                    PgTxt += YuyueBook();//预约的查找
                  
                }
            }
            if (act == "Up")
                PgTxt += InputBox();
        }

        // Both boxes are built from whatever readerid the lookups above produced.
        PgTxt += ShowInputBox();

        PgTxt += ShowJieHuanBox();
        PgTxt = "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='BookOutIn.aspx'>图书借还</a></div>\r\n" + PgTxt;

    }

    /// <summary>
    /// Fills readcode and userinfo from the card row with this id; the class, name and class-id
    /// fields stay empty on this path. It always returns an empty string, so appending the result
    /// to PgTxt adds nothing.
    /// </summary>
    private string ReadReaderInfo(int readerid)
    {//读借阅证信息
        string s = "";
        DataSet ds = PublicFun.DataBase.DoSqlCommandData( "select * from jieshuzheng where id=" + readerid);
        if (ds.Tables[0].Rows.Count > 0)
        {
            DataRow dr = ds.Tables[0].Rows[0];
            readcode = PublicFun.Options.GetTxt(dr["jieshucard"]);
            userinfo = PublicFun.Options.GetTxt(dr["bj"]) + " " + PublicFun.Options.GetTxt(dr["usertruename"]);
        }
        return s;

    }
    /// <summary>
    /// Looks up the card by the readcode field, which Page_Load has just set from the request, and
    /// fills readerid plus the class and name fields that ShowInputBox displays. If no card
    /// matches, readerid stays 0 and the entry form is shown.
    /// </summary>
    private string ReadReaderInfo(string readCode)
    {//读借阅证信息按代码
        string s = "";
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select * from jieshuzheng where jieshucard='" + readcode+"'");
        if (ds.Tables[0].Rows.Count > 0)
        {
            DataRow dr = ds.Tables[0].Rows[0];
            readerid = Convert.ToInt32(dr["id"]);
            userinfo = PublicFun.Options.GetTxt(dr["bj"]) + " " + PublicFun.Options.GetTxt(dr["usertruename"]);
            readerbj = PublicFun.Options.GetTxt(dr["bj"]);
            readerTrueName = PublicFun.Options.GetTxt(dr["usertruename"]);
            readerbjid = Convert.ToInt32(dr["banid"]);
        }
        return s;

    }

    private string ShowInputBox()
    {//显示借阅证输入框
        string txt = "";

        txt += "<div>\r\n";
        // With a known reader, the page shows the reader's details, links and a call-number box;
        // otherwise a form posting act=find asks for a card code.
        if (readerid > 0)
        {
            txt += "<div class='rinfo'>借书人班级：<a href='../Users/JieShuZheng.aspx?act=find&banid=" + readerbjid + "'>" + readerbj + "</a>&nbsp;姓名：<a href='../Users/StudentInfo.aspx?id=" + readerid + "'>" + readerTrueName + "</a>&nbsp;&nbsp;条形码：" + readcode + "</div>\r\n";
            txt += "<br/>";

            txt += "<div style='color:#000;'><a href=\"BookOutInLX.aspx\"><img src='../images/ykcount.gif' border='0'/>上传离线记录</a>";
            txt += "&nbsp;&nbsp;<a href=\"BookOptionRecord.aspx?readerid=" + readerid + "\"><img src='../images/ykedit.gif' border='0'/>借阅记录</a>";
            txt += "&nbsp;&nbsp;<a href=\"BookOutIn.aspx\" ><img src='../images/ykout.gif' border='0' />下一位</a>\r\n";
            txt += "&nbsp;&nbsp;藏书号：<input type='text' name='tCode0' id='tCode0' value='' class='tCode' onkeypress='doKey(event,0)' /></div><br/><br/>\r\n";
        }
        else
        {
            txt += "<form  name=\"form1\"   method=\"post\"  action=\"?act=find\">\r\n";
            txt += "借书人： <input type=\"text\" name=\"readcode\" id=\"readcode\" value=\"" + readcode + "\"/>\r\n";
            txt += "<input type=\"submit\" name=\"finder\" value=\"确定\"/>\r\n";
            txt += "</form>\r\n";
        }
        txt += "</div>\r\n";

        return txt;
    }

    private string ShowJieHuanBox()
    {//显示借还输入框
        string s = "";
        // Without a reader there is no lending panel at all.
        if (readerid <= 0)
            return "";
        s += "<div>\r\n";
         s += "<div>" + userinfo + "借阅操作</div>\r\n";
        // This method writes only the header rows of the InOut and inputTable tables, plus a
        // hidden iframe named bookoutin.
        s += "<table id='InOut'>\r\n";
        s += "<tr class='trh'><td>学校藏书号</td><td>书柜</td><td>书名</td><td>状态</td><td>结果</td><td>说明与提示</td></tr>\r\n";
        s += "</table>\r\n<hr>";
        s += "<div>" + userinfo + "借书与预约状况</div>\r\n";
        s += "<table id='inputTable'>\r\n";
        s += "<tr class='trh'><td>时间</td><td>ISBN条形码</td><td>藏书号</td><td>书名</td><td>书柜号</td><td>发生天数</td><td>状态(●正常借,×超期,○预约)</td></tr> ";
        s += "</table>\r\n";

        s += "<iframe src=\"about:blank\" id=\"bookoutin\" style=\"display:none;\"></iframe>\r\n";
        s += "</div>\r\n";
  
        return s;
    }

    /// <summary>
    /// Matches the card within the session's unit only. On success it sets userid, userxz, userinfo
    /// and the loan limits; on failure it writes an alert straight to the response and returns
    /// false.
    /// </summary>
    private bool CheckReader()
    {//检查读者
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select userid,Userxz,bj,userTruename from JieShuZheng where JieShuCard='" + readcode + "' and dwid=" + dwid);
        if (ds.Tables[0].Rows.Count > 0)
        {
            DataRow dr = ds.Tables[0].Rows[0];
            userid = Convert.ToInt32(dr["userid"]);
            userxz = Convert.ToInt16(dr["Userxz"]);
            userinfo = Convert.ToString(dr["bj"]) + Convert.ToString(dr["userTruename"]);                       
            // Userxz 0 selects the student keys (second arguments "5" and "60"); any other value
            // selects the teacher keys ("10" and "90").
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
    private string YuyueBook()
    {//查预约信息的图书
        string s = "";
        s += "<br><div id=\"yuyuetitle\"  align=\"left\" style=\"color:#0000CC; font-size:20px \">" + userinfo + "预借书情况</div><br>";
        // Reservations for this card in this unit, newest first.
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select thetime,bookinfo,barcode,bookname,press,JieShuCard from bookwantview where dwid=" + dwid + " and JieShuCard='" + readcode + "' order by theTime desc");
        if (ds.Tables[0].Rows.Count > 0)
        {//有图书记录
            s += "<table width=\"1000\" id=\"maintable\"><tr><td>时间</td><td>书名</td><td>ISBN条形码</td><td>藏书号</td><td>出版社</td><td>书柜号</td><td>当前状况</td></tr>";
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                DataRow dr = ds.Tables[0].Rows[i];
                string theTime = Convert.ToString(dr["thetime"]);
                int infoid = Convert.ToInt32(dr["bookinfo"]);
                // Book fields are HTML-encoded before insertion, while the time string is inserted
                // as converted.
                string iBarcode = HttpUtility.HtmlEncode(Convert.ToString(dr["barcode"]));
                string bName = HttpUtility.HtmlEncode(Convert.ToString(dr["bookname"]));
                string press = HttpUtility.HtmlEncode(Convert.ToString(dr["press"]));
                // For each reservation, a second query finds this unit's copies of the same book
                // with State 5, highest tCode first. For example, if copies A003, A002 and A001
                // match, the row shows A003 with its shelf and the text 还有3本未借. No match produces
                // the grey 此书已借完 row.
                DataSet ds2 = PublicFun.DataBase.DoSqlCommandData("select tCode,bookshelf from Schoolbook where infoid=" + infoid + " and dwid=" + dwid + " and State=5 order by tCode desc");
                if (ds2.Tables[0].Rows.Count > 0)
                {//有此书
                    DataRow dr2 = ds2.Tables[0].Rows[0];
                    string tCode = HttpUtility.HtmlEncode(Convert.ToString(dr2["tCode"]));
                    string bookshelf = HttpUtility.HtmlEncode(Convert.ToString(dr2["bookshelf"]));
                    s += "<tr style=\"color:#006600\"><td>" + theTime + "</td><td>" + bName + "</td><td>" + iBarcode + "</td><td style=\"color:#003399\"><strong>" + tCode + "</strong></td><td>" + press + "</td><td style=\"color:#003399\"><strong>" + bookshelf + "</strong></td><td>还有" + ds2.Tables[0].Rows.Count + "本未借</td></tr>";
                }
                else
                {//图书已经借完
                    s += "<tr style=\"color:#999999\" ><td>" + theTime + "</td><td>" + bName + "</td><td>" + iBarcode + "</td><td>无</td><td>" + press + "</td><td>无</td><td style=\"color:#FF0000\">此书已借完！</td></tr>";
                }


            }
            s += "</table>";
        }
        else
            s += "暂无预约信息！";
        return s;
    }
    private string SaveData()
    {//上传数据
        string Txt = "";
        string studentdata;
        int outin=0;
        studentdata = Request["studentdata"].ToString();
        // Each CRLF-separated line is one spreadsheet row, as serialized by the inputOK script in
        // InputBox.
        string[] kk = System.Text.RegularExpressions.Regex.Split(studentdata, "\r\n");//每行数据
        for (int i = 0; i < kk.Length; i++)
        {//第一行或最后一行是空格，不处理
            if (kk[i].Trim() != "")
            {//检查是否为空格
                string[] k = kk[i].Split('\t');
                // A row needs a card, a call number and an operation. Serialized rows end with a
                // tab, so an extra empty field after the third is expected.
                if (k[0].Trim() != "" && k[1].Trim() != "" && k[2].Trim() != "")
                {//数据是否合法
                    // The text 借 maps to 1 and anything else maps to 5; the row is accepted only
                    // if the book's current State differs from that value.
                    if (k[2].Trim() == "借")
                        outin = 1;
                    else
                        outin = 5;
                    //考虑到表格会有错位，因此先读出来判断图书信息是否相同
                    DataSet ds2 = PublicFun.DataBase.DoSqlCommandData("select State from schoolbook where dwid=" + dwid + " and tCode='" + k[1].Trim().Replace("'", "''") + "' and room=" + room);
                    // The book is matched by call number within this unit and the session room;
                    // when no copy matches, the 无此图书 message is added.
                    if (ds2.Tables[0].Rows.Count > 0)
                    {
                        DataRow dr2 = ds2.Tables[0].Rows[0];
                        if (Convert.ToInt16(dr2["State"]) != outin)
                        {
                            // The card is checked through CheckReader, which also resets the loan
                            // limits for that borrower type.
                            readcode = PublicFun.Options.CheckInput(k[0].Trim());
                            tCode = k[1].Trim();
                            if (!CheckReader())
                            {//判断借阅证号是否有
                                // Reported row numbers are i+2. The first data line (i=0) is
                                // reported as row 2, because the heading row of the pasted table
                                // is dropped before upload.
                                Txt += "第" + (i + 2) + "行错误,无此借书证！";
                            }
                        }
                        else
                            Txt += "第" + (i + 2) + "行,操作错误！";
                    }
                    else
                        Txt += "第" + (i + 2) + "行错误,无此图书！";

                }
                else
                {
                    Txt += "第" + (i + 2) + "行错误，不能为空！";
                }

            }



        }

       
        // After one second, the browser is sent back to the find view for the last processed card
        // and call number.
        Txt += "<script>setTimeout('hide_message();',1000);";
        Txt += "function hide_message(){";
        Txt += "window.location='BookOutIn.aspx?act=find&readcode=" + readcode + "&sb=" + tCode + "';}</script>";
        return Txt;
    }
    private string InputBox()
    {//输入图书信息
        // Builds the offline upload form; the data is pasted into an editable iframe and posted to
        // BookOutInLX.aspx rather than to this page.
        string result = "离线上传借还";
        result += "<div><iframe name=\"editbox\"  width=\"503\" height=\"150\"></iframe></div>\r\n";
        result += "<div><form method=\"post\" id=\"editform\" action=\"BookOutInLX.aspx?act=saveup\">\r\n";
        result+="<input type=\"button\" name=\"submitOK\" value=\"提交\" onclick=\"inputOK()\" />\r\n";
        result=result+"<input type=\"hidden\" name=\"studentdata\" id=\"studentdata\" value=\"\" />\r\n";
        result = result + "<a href=\"BookInOut.xls\">下载样表</a> 按样表输入借还信息，并确保每个单元格有数据且合法（否则不能成功添加），然后将数据复制粘贴在上面输入框中，提交就可以了。\r\n";
        result+="</form></div>\r\n";
        result += "<script>\r\n";
        result += "var doc=document.frames[\"editbox\"].document;\r\n";
        result += "doc.open();  \r\n";
        result += "doc.write('<body><div></div></body>');  \r\n";
        // designMode makes the blank iframe document editable, so a copied spreadsheet table can
        // be pasted into it.
        result += "doc.designMode = \"on\";  \r\n";
        result += "doc.close();  \r\n";
        result += "function inputOK()\r\n";
        result += "{\r\n";
        result += "   var tb=doc.getElementsByTagName(\"table\")[0];\r\n";
        result += "   var i,j;\r\n";
        result += "   var s=\"\";\r\n";
        result += "   var isok=true;\r\n";
        result += "   if(tb==null)isok=false;\r\n";
        result += "   if(isok)\r\n";
        result += "   {\r\n";
        // The first row must hold the three sample-sheet headings exactly; otherwise submission is
        // refused.
        result += "     if(tb.rows[0].cells[0].innerText!=\"借书证\")isok=false;\r\n";
        result += "     if(tb.rows[0].cells[1].innerText!=\"藏书号\")isok=false;\r\n";
        result += "     if(tb.rows[0].cells[2].innerText!=\"借/还\")isok=false;\r\n";
        result += "   }  \r\n";
        result += "   if(isok==false)\r\n";
        result += "   {\r\n";
        result += "      alert(\"输入数据格式有误，请检查后提交\");\r\n";
        result += "      return;\r\n";
        result += "   }\r\n";
        // A table with only the heading row has no books to import.
        result += "   if(tb.rows.length<=1)\r\n";
        result += "   {\r\n";
        result += "      alert(\"至少要有一本书，才可以导入！\");\r\n";
        result += "      return;\r\n";
        result += "   }\r\n";
        // Rows from index 1 onward are joined cell by cell, with a tab after each cell and CRLF
        // after each row, producing the format that SaveData splits.
        result += "   for(i=1;i<tb.rows.length;i++)\r\n";
        result += "   {\r\n";
        result += "      for(j=0;j<tb.rows[i].cells.length;j++)\r\n";
        result += "      {\r\n";
        result += "         s=s+tb.rows[i].cells[j].innerText+\"\\t\";\r\n";
        result += "      }\r\n";
        result += "      s=s+\"\\r\\n\";\r\n";
        result += "   }\r\n";
        result += "   document.getElementById(\"studentdata\").value=s;\r\n";
        result += "   document.getElementById(\"editform\").submit();\r\n";
        result += "}\r\n";
        result += "</script>\r\n";
        return result ;

    }

}
