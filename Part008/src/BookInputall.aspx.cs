/*
 * Lets a logged-in user paste a spreadsheet of books and add them in bulk to the unit's catalogue
 * and shelves. On a plain request the page renders an editable frame and a script. The script
 * checks the pasted table's header row, flattens the data rows into tab- and CRLF-separated text
 * and posts it back with act=save. On that post each text row is split into columns and passed
 * first to AddBookinfo, which finds or inserts the shared bookinfo record and leaves its id in the
 * infoid field. It then goes to AddBookschool, which inserts the unit's copy into a storage
 * cabinet and logs it.
 */
using System;
using System.Data;
using PublicFun;
using System.Text.RegularExpressions;

public partial class BookInputall : System.Web.UI.Page
{
    /// <summary>
    /// HTML built up by Page_Load for the page markup; the helper methods build their own local
    /// strings, which are appended here.
    /// </summary>
    protected string PgTxt = "";
    /// <summary>
    /// Unit id, permission level and user id, read from session on each load; a missing session
    /// value converts to 0.
    /// </summary>
    private int dwid, uPower, userid;
    /// <summary>
    /// AddBookinfo sets this for each row, and SaveData then passes it to AddBookschool; 0 marks a
    /// row whose book record could not be found or created.
    /// </summary>
    private int infoid; //存储图书信息id
    /// <summary>
    /// Replaced by the session value on every load that passes the permission check, before any
    /// save runs; a missing session value gives 0, not 1.
    /// </summary>
    private int room = 1;

    protected void Page_Load(object sender, EventArgs e)
    {
        PgTxt += "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='bookinput.aspx'>图书入库</a> >> <a href='BookInputall.aspx'>批量导入图书</a></div>\r\n";
        uPower = Convert.ToInt32(Session["userpower"]);
        dwid = Convert.ToInt32(Session["dwid"]);
        userid = Convert.ToInt32(Session["userid"]);

        if (uPower <= 0)
        {
            Response.Redirect("Login.aspx");
            return;
        }

        room = Convert.ToInt32(Session["room"]);
        // The form from InputBox posts to ?act=save, so a submitted batch lands here; any other
        // request shows the paste form.
        if (Convert.ToString(Request["act"]) == "save")
        {
            PgTxt += SaveData();
            return;
        }
        PgTxt += InputBox();

    }
    /// <summary>
    /// Handles the posted batch, one text line per book; a line counts as a success only when
    /// AddBookschool inserts a copy.
    /// </summary>
    private string SaveData()
    {
        string PgTxt = "";
        int sucnum = 0, failnum = 0;
        string strUserData = Request["studentdata"].ToString();
        // The client script ends every row with CRLF, so the element after the last CRLF is empty
        // and the blank check below skips it.
        string[] array = Regex.Split(strUserData, "\r\n");
        for (int i = 0; i < array.Length; i++)
        {
            if (array[i].Trim() != "")
            {
                // Indexes 0 to 17 are read below, so each line must carry at least 18
                // tab-separated fields; the client's trailing tab after the last cell adds one
                // more, empty field.
                string[] userdata = array[i].Split('\t');
                // Rows with a blank book name (column 1) are skipped and counted in neither tally.
                if (userdata[1].Trim() != "")
                {
                    // Must run before AddBookschool because it sets the infoid field read by the
                    // next call. Columns 5 to 7 (collection number, cabinet, shelf level) are held
                    // back for AddBookschool. i is the zero-based data-line index used in error
                    // row numbers.
                    PgTxt += AddBookinfo(userdata[0], userdata[1], userdata[2], userdata[3], userdata[4], userdata[8], userdata[9], userdata[10], userdata[11], userdata[12], userdata[13], userdata[14], userdata[15], userdata[16], userdata[17], i);
                    string tCode = Options.CheckInput(userdata[5]), gui = Options.CheckInput(userdata[6]);
                    int ceng;
                    // A non-numeric or empty shelf level leaves ceng at 0 and does not fail the
                    // row.
                    int.TryParse(userdata[7], out ceng);
                    // infoid here is the field just set by AddBookinfo; when it is 0 the row
                    // counts as failed.
                    if (AddBookschool(infoid, tCode, gui, ceng, i))
                    {
                        sucnum++;
                    }
                    else
                    {
                        failnum++;
                    }

                }
            }
        }
        // Messages from AddBookschool go straight to the response through Response.Write and do
        // not appear in this text.
        PgTxt += "成功添加学校图书信息" + sucnum + "条。失败" + failnum + "条";

        return PgTxt;
    }
    /// <summary>
    /// 添加图书基本信息（不含计算机专用）
    /// </summary>
    /// <param name="price1">价格转成double型字符串</param>
    /// <returns></returns>
    private string AddBookinfo(string barcode, string bookname, string press, string pressdate
        , string price1, string editor, string subject, string booksize, string bookclass, string pages, string wordcount
        , string packaging, string bookcontent, string revision, string other, int i)
    {
        string PgTxt = "";
        DataSet ds;
        double price = 0;
        // Only barcode and book name are cleaned before the lookup, because they form the key for
        // finding an existing record.
        barcode = Options.CheckInput(barcode).Trim();
        bookname = Options.CheckInput(bookname).Trim();
        // Removing hyphens turns "978-7-111-12345-6" into "9787111123456", so both forms match the
        // same record; the stripped 13 characters pass the length check for inserts.
        barcode = barcode.Replace("-","").Trim();//去掉分割符
        ds = DataBase.DoSqlCommandData("select id from bookinfo where barcode='" + barcode + "' and bookname='" + bookname + "'");
        // An existing barcode and name match is reused as is; the row's other columns are ignored
        // and no validation runs, so the row cannot fail here.
        if (ds.Tables[0].Rows.Count > 0)
        {
            //如果这条书已存在
            DataRow dr = ds.Tables[0].Rows[0];
            infoid = Convert.ToInt32(dr["id"]);
        }
        else
        {   
            press = Options.CheckInput(press).Trim();
            bool priceok = double.TryParse(price1, out price);

            pressdate = Options.CheckInput(pressdate).Trim();
            editor = Options.CheckInput(editor).Trim();
            subject = Options.CheckInput(subject).Trim();
            booksize = Options.CheckInput(booksize).Trim();
            bookclass = Options.CheckInput(bookclass).Trim();
            pages = Options.CheckInput(pages).Trim();
            wordcount = Options.CheckInput(wordcount).Trim();
            packaging = Options.CheckInput(packaging).Trim();
            bookcontent = Options.CheckInput(bookcontent).Trim();
            revision = Options.CheckInput(revision).Trim();
            other = Options.CheckInput(other).Trim();
            string strSql = "";

            // An insert requires a parsable price, a barcode over 9 characters, a name and
            // publisher over 1 character, and every other column non-empty except the publication
            // date, which may be blank.
            if (priceok && barcode.Length > 9 && bookname.Length > 1 && press.Length > 1 && editor.Length > 0 && subject.Length > 0 && booksize.Length > 0 && bookclass.Length > 0 && pages.Length > 0 && wordcount.Length > 0 && packaging.Length > 0 && bookcontent.Length > 0 && revision.Length > 0 && other.Length > 0)
            {
                strSql = "insert bookinfo (barcode,bookname,press,pressdate,price,editor,subject,booksize,bookclass,pages,wordcount,packaging,bookcontent,revision,other) values('" + barcode + "','" + bookname + "','" + press + "','" + pressdate + "'," + price + ",'" + editor + "','" + subject + "','" + booksize + "','" + bookclass + "','" + pages + "','" + wordcount + "','" + packaging + "','" + bookcontent + "','" + revision + "','" + other + "')";

                DataBase.DoSqlCommand(strSql);

                // The new id is read back by the same barcode and name key, taking the first
                // matching row.
                ds = DataBase.DoSqlCommandData("select id from bookinfo where barcode='" + barcode + "' and bookname='" + bookname + "'");
                DataRow dr = ds.Tables[0].Rows[0];
                infoid = Convert.ToInt32(dr["id"]);
            }
            else
            {
                    PgTxt += "第" + (i + 2) + "行基本信息为空或非法！<br>";
                    // A value of 0 makes AddBookschool reject this row.
                    infoid = 0;//标记为0
            }
        }
        return PgTxt;
    }
    /// <summary>
    /// 添加图书信息（不含计算机专用）
    /// </summary>
    /// <param name="infoid"></param>
    /// <param name="tCode">GBK码</param>
    /// <returns></returns>
    private bool AddBookschool(int infoid, string tCode, string gui, int ceng, int i)
    {
        string strSql = "";
        // An empty collection number or a missing book record returns false with no message;
        // SaveData still counts it as a failure.
        if (tCode == "" || infoid == 0)
        {
            return false;
        }
        // The collection number must not already appear in the schoolbook table; a match writes a
        // message and rejects the row.
        DataSet ds = DataBase.DoSqlCommandData("select id from schoolbook where tCode='" + tCode + "'");
        if (ds.Tables[0].Rows.Count > 0)
        {
            Response.Write("第" + (i + 2) + "行学校藏书号\"" + tCode + "\"已存在！不能添加！<br>");
            return false;
        }

        strSql = "";


        // The cabinet is looked up within this unit and the session's room, and the first match's
        // StoreRoom id becomes the new copy's Store value.
        strSql = "select * from StoreRoom where dwid=" + dwid + " and room=" + room + " and  gui='" + gui + "'";
        DataSet gui1 = DataBase.DoSqlCommandData(strSql);
        if (gui1.Tables[0].Rows.Count > 0)
        {
            DataRow dr = gui1.Tables[0].Rows[0];
            // A new copy gets Reader 0, State 5 and the current server time as theTime.
            strSql = "insert books (dwid,infoid,tCode,Ceng,Store,Reader,State,theTime) values(" + dwid + "," + infoid + ",'" + tCode + "'," + ceng + "," + Convert.ToInt16(dr["id"]) + ",0,5,'" + DateTime.Now + "')";
            DataBase.DoSqlCommand(strSql);
            // The inserted copy's id is read back by unit and collection number so the log entry
            // can reference it.
            string sid = DataBase.DoSqlCommandFirst("select id,dwid,tCode from books where dwid=" + dwid + " and tCode='" + tCode + "'"); //返回最新插入的信息
            DataBase.BookLog(userid, Convert.ToInt32(sid),0,3,"新增图书");
            return true;
        }
        else
        {
            Response.Write("第" + (i + 2) + "行学校柜号\"" + gui + "\"无效！不能添加！<br>");
            return false;
        }
        
    }

    /// <summary>
    /// 输入框
    /// </summary>
    /// <returns></returns>
    private string InputBox()
    {
        // Builds only the paste form; nothing is read from the request here.
        string PgTxt = "图书批量入库";
        PgTxt += "<div><iframe name=\"editbox\"  width=\"503\" height=\"150\"></iframe></div>\r\n";
        PgTxt += "<div><form method=\"post\" id=\"editform\" action=\"?act=save\">\r\n";
        PgTxt += "<input type=\"button\" name=\"submitOK\" value=\"提交\" onclick=\"inputOK()\" />\r\n";
        PgTxt += "<input type=\"hidden\" name=\"studentdata\" id=\"studentdata\" value=\"\" />\r\n";
        PgTxt += "<a href=\"bookinfo.xls\">下载样表</a> 按样表输入书本信息，并确保每个单元格有数据且合法（否则不能添加），然后将数据复制粘贴在上面输入框中，提交就可以了。\r\n";
        PgTxt += "</form></div>\r\n";
        PgTxt += "<script>\r\n";
        // Turns the iframe into an editable document, so a table copied from the spreadsheet can
        // be pasted into it as HTML.
        PgTxt += "var doc=document.frames[\"editbox\"].document;\r\n";
        PgTxt += "doc.open();  \r\n";
        PgTxt += "doc.write('<body><div></div></body>');  \r\n";
        PgTxt += "doc.designMode = \"on\";  \r\n";
        PgTxt += "doc.close();  \r\n";
        PgTxt += "function inputOK()\r\n";
        PgTxt += "{\r\n";
        // Only the first table in the pasted content is read.
        PgTxt += "   var tb=doc.getElementsByTagName(\"table\")[0];\r\n";
        PgTxt += "   var i,j;\r\n";
        PgTxt += "   var s=\"\";\r\n";
        PgTxt += "   var isok=true;\r\n";
        PgTxt += "   if(tb==null)isok=false;\r\n";
        PgTxt += "   if(isok)\r\n";
        PgTxt += "   {\r\n";
        // Header cells 0 to 17 must match the template headings exactly, which fixes the column
        // order that SaveData indexes by.
        PgTxt += "     if(tb.rows[0].cells[0].innerText!=\"ISBN号(*)\")isok=false;\r\n";
        PgTxt += "     if(tb.rows[0].cells[1].innerText!=\"书名(*)\")isok=false;\r\n";
        PgTxt += "     if(tb.rows[0].cells[2].innerText!=\"出版社(*)\")isok=false;\r\n";
        PgTxt += "     if(tb.rows[0].cells[3].innerText!=\"出版日期\")isok=false;\r\n";
        PgTxt += "     if(tb.rows[0].cells[4].innerText!=\"单价(*)\")isok=false;\r\n";
        PgTxt += "     if(tb.rows[0].cells[5].innerText!=\"学校藏书号(*)\")isok=false;\r\n";
        PgTxt += "     if(tb.rows[0].cells[6].innerText!=\"柜号\")isok=false;\r\n";
        PgTxt += "     if(tb.rows[0].cells[7].innerText!=\"层号\")isok=false;\r\n";
        PgTxt += "     if(tb.rows[0].cells[8].innerText!=\"主编\")isok=false;\r\n";
        PgTxt += "     if(tb.rows[0].cells[9].innerText!=\"关键字\")isok=false;\r\n";
        PgTxt += "     if(tb.rows[0].cells[10].innerText!=\"开本\")isok=false;\r\n";
        PgTxt += "     if(tb.rows[0].cells[11].innerText!=\"分类号\")isok=false;\r\n";
        PgTxt += "     if(tb.rows[0].cells[12].innerText!=\"页数\")isok=false;\r\n";
        PgTxt += "     if(tb.rows[0].cells[13].innerText!=\"字数\")isok=false;\r\n";
        PgTxt += "     if(tb.rows[0].cells[14].innerText!=\"包装\")isok=false;\r\n";
        PgTxt += "     if(tb.rows[0].cells[15].innerText!=\"简介\")isok=false;\r\n";
        PgTxt += "     if(tb.rows[0].cells[16].innerText!=\"版次\")isok=false;\r\n";
        PgTxt += "     if(tb.rows[0].cells[17].innerText!=\"其它\")isok=false;\r\n";
        PgTxt += "   }  \r\n";
        PgTxt += "   if(isok==false)\r\n";
        PgTxt += "   {\r\n";
        PgTxt += "      alert(\"输入数据格式有误，请检查后提交\");\r\n";
        PgTxt += "      return;\r\n";
        PgTxt += "   }\r\n";
        // Row 0 is the header, so at least two rows are needed.
        PgTxt += "   if(tb.rows.length<=1)\r\n";
        PgTxt += "   {\r\n";
        PgTxt += "      alert(\"至少要有一本书，才可以导入！\");\r\n";
        PgTxt += "      return;\r\n";
        PgTxt += "   }\r\n";
        PgTxt += "   for(i=1;i<tb.rows.length;i++)\r\n";
        PgTxt += "   {\r\n";
        PgTxt += "      for(j=0;j<tb.rows[i].cells.length;j++)\r\n";
        PgTxt += "      {\r\n";
        // Every cell, including the last, is followed by a tab, and each row by CRLF; the header
        // row is not sent.
        PgTxt += "         s=s+tb.rows[i].cells[j].innerText+\"\\t\";\r\n";
        PgTxt += "      }\r\n";
        PgTxt += "      s=s+\"\\r\\n\";\r\n";
        PgTxt += "   }\r\n";
        PgTxt += "   document.getElementById(\"studentdata\").value=s;\r\n";
        PgTxt += "   document.getElementById(\"editform\").submit();\r\n";
        PgTxt += "}\r\n";
        PgTxt += "</script>\r\n";
        return PgTxt;
    }
}
