/*
 * Lets a logged-in user with positive user power upload a text file of MARC records and import
 * them into the bookinfo table. Without act=upfile the page only shows the upload form; with it,
 * readFile reads the upload one line per record and calls GetData for each line. GetData parses
 * the leader, the directory and the subfields into the matching slot of the bksInfo array, which
 * readFile has sized first. readFile then finds or inserts a bookinfo row by title and ISBN,
 * overwrites its columns, and renders the parsed values as a table. GetCharLength maps the
 * directory's byte offsets onto string positions, using the same Encoding.Default the reader
 * decodes with.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Admin_ReadMARCdata : System.Web.UI.Page
{
    /// <summary>
    /// HTML for the response; each path in Page_Load appends to it.
    /// </summary>
    protected string PgTxt = "";
    string act = "";
    /// <summary>
    /// One entry per uploaded line. It is allocated in readFile and filled by GetData through the
    /// index argument.
    /// </summary>
    private bookinfoStruct[] bksInfo;
    private int dwid;
    private int userid;//当前登录用户id值
    private int uPower;
    /// <summary>
    /// Fields stay null or 0 when a record lacks the matching tag or subfield; subject is built up
    /// by appending.
    /// </summary>
    private struct bookinfoStruct
    {
        public string isbn;
        public float price;
        public string date;
        public string title;
        public string writer;
        public string bookclass;
        public string publisher;
        public string subject;
        public string address;
        public string content;
        public int pages;
        public string size;
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        PgTxt += "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='bookinput.aspx'>图书入库</a> >> <a href='bookinput.aspx'>读取MARC文件</a></div>\r\n";
        // Convert.ToInt32 turns a missing session value into 0, so a visitor with no session fails
        // the check below.
        uPower = Convert.ToInt32(Session["userpower"]);
        dwid = Convert.ToInt32(Session["dwid"]);
        userid = Convert.ToInt32(Session["userid"]);
        if (uPower <= 0)
        {
            // Response.Redirect(string) ends the response by default, so the import code below
            // does not run for such a visitor.
            Response.Redirect("Login.aspx");
        }
        act = Convert.ToString(Request["act"]);
        // The upload form posts to ?act=upfile, so only a submitted form reaches the import.
        if (act == "upfile")
        {
            PgTxt += readFile();
            // Returning here leaves out the upload form, so the page shows only the import
            // results.
            return;
        }
        PgTxt += showInputBox();
    }
    private string showInputBox()
    {
        string str = "";
        // The multipart encoding is required, or Request.Files would arrive empty.
        str += "<form action=\"?act=upfile\" id=\"form1\" method=\"post\" enctype=\"multipart/form-data\">\r\n";
        str += "<input name=\"f\" type=\"file\" />\r\n";
        str += "<input name=\"s\" type=\"submit\" value=\"提交\"/>\r\n";
        str += "</form>\r\n";
        return str;
    }

    private string readFile()
    {
        string str = "";
        System.Collections.ArrayList al = new System.Collections.ArrayList();
        /*文件上传*/
        System.Web.HttpFileCollection hfc = System.Web.HttpContext.Current.Request.Files;
        // With no file, al stays empty, bksInfo gets length 0, and the page still prints the
        // success line over a header-only table.
        if (hfc.Count > 0)
        {

            // Only the first uploaded file is read. Encoding.Default must match the one
            // GetCharLength counts bytes with, or field offsets drift.
            System.IO.StreamReader sr = new System.IO.StreamReader(hfc[0].InputStream, System.Text.Encoding.Default);
            string buffer = "";
            while (buffer != null)
            {
                buffer = sr.ReadLine();
                if (buffer != null)
                {
                    al.Add(buffer);
                }
            }
        }

        //分解并保存数据
        bksInfo = new bookinfoStruct[al.Count];
        for (int i = 0; i < bksInfo.Length; i++)
        {
            // Each line must hold one complete record. A parse exception inside GetData stops the
            // whole import at that line.
            GetData(al[i].ToString(), i);
        }

        //显示并入库
        str += "<br/><br/>读出以下数据，已经入库成功！<br/><br/>\r\n";

        str += "<table id=\"maintable\" width=\"800\">\r\n";
        str += "<tr>\r\n";
        str += "<td>书名</td>";
        str += "<td>ISBN</td>";
        str += "<td>单价</td>";
        str += "<td>出版日期</td>";
        str += "<td>主题词</td>";
        str += "<td>作者</td>";
        str += "<td>分类</td>";
        str += "<td>出版社</td>";
        str += "<td>地址</td>";
        str += "<td>页数</td>";
        str += "<td>版面</td>";
        str += "</tr>\r\n";
        for (int i = 0; i < bksInfo.Length; i++)
        {
            string strSql = "";
            int id;

            // A book counts as already present when both its title and its ISBN match.
            strSql = "select top 1 id from bookinfo where bookname='" + bksInfo[i].title + "' and barcode='" + bksInfo[i].isbn + "'";
            // Prefixing "0" turns a null or empty result into 0 rather than an exception; a found
            // id of 37 becomes "037", which is 37.
            id = Convert.ToInt32("0" + PublicFun.DataBase.DoSqlCommandFirst(strSql));
            if (id <= 0)
            {
                PublicFun.DataBase.DoSqlCommand("insert into bookinfo(bookname,barcode) values('" + bksInfo[i].title + "','" + bksInfo[i].isbn + "')");
                // The same lookup is repeated after the insert to fetch the new row's id.
                id = Convert.ToInt32("0" + PublicFun.DataBase.DoSqlCommandFirst(strSql));
            }

            /*更新记录，主要是id之外的字段*/
            strSql = "update bookinfo set barcode='" + bksInfo[i].isbn + "',bookname='" + bksInfo[i].title + "',price=" + bksInfo[i].price + ",press='" + bksInfo[i].publisher + "',pressdate='" + bksInfo[i].date + "',editor='" + bksInfo[i].writer + "',revision='',other='',";
            strSql += "subject='" + bksInfo[i].subject + "',bookclass='" + bksInfo[i].bookclass + "',bookcontent='" + bksInfo[i].content + "',booksize='" + bksInfo[i].size + "',packaging='',";
            strSql += "wordcount='',pages='" + bksInfo[i].pages + "',juance='' where id=" + id;
            PublicFun.DataBase.DoSqlCommand(strSql);

            str += "<tr>\r\n";
            // The title links back to bookinput.aspx with the row id, so each imported book can be
            // opened for editing.
            str += "<td><a href='bookinput.aspx?id=" + id + "&bookid=0&barcode=" + bksInfo[i].isbn + "&stype=1'>" + bksInfo[i].title + "</a></td>";
            str += "<td><a href='bookinput.aspx?barcode=" + bksInfo[i].isbn + "'>" + bksInfo[i].isbn + "</a></td>";
            str += "<td>" + bksInfo[i].price + "</td>";
            str += "<td>" + bksInfo[i].date + "</td>";
            str += "<td>" + bksInfo[i].subject + "</td>";
            str += "<td>" + bksInfo[i].writer + "</td>";
            str += "<td>" + bksInfo[i].bookclass + "</td>";
            str += "<td>" + bksInfo[i].publisher + "</td>";
            str += "<td>" + bksInfo[i].address + "</td>";
            str += "<td>" + bksInfo[i].pages + "</td>";
            str += "<td>" + bksInfo[i].size + "</td>";
            str += "</tr>\r\n";
        }
        str += "</table><br/>\r\n";
        return str;
    }

    private void GetData(string MarcText, int index)
    {
        int RecordLen = Convert.ToInt32(MarcText.Substring(0, 5));
        // Characters 12 to 16 of the leader give the start of the data area; for "00361" data
        // begins at 361.
        int dataBegin = Convert.ToInt32(MarcText.Substring(12, 5));

        // The directory runs from 24 to dataBegin - 1 in 12-character entries plus one terminator;
        // (361 - 24) / 12 = 28 entries, and integer division drops the terminator.
        int fdCount = (dataBegin - 24) / 12;
        // The length leaves out the directory's final terminator character.
        string dirMarc = MarcText.Substring(24, dataBegin - 24 - 1);
        // The leader and directory are plain digits, so a character index equals a byte offset up
        // to dataBegin.
        string Marc = MarcText.Substring(dataBegin);
        string[] myFieldNames = new string[fdCount];
        string[] Marcs = new string[fdCount];

        for (int i = 0; i < fdCount; i++)
        {
            string mfn = dirMarc.Substring(i * 12, 3);
            int len = int.Parse(dirMarc.Substring(i * 12 + 3, 4));
            // Each entry holds a 3-character tag, a 4-digit length and a 5-digit start, all
            // counted in bytes from the data area.
            int Start = int.Parse(dirMarc.Substring(i * 12 + 7, 5));
            myFieldNames[i] = dirMarc.Substring(i * 12, 3);
            // Two bytes are skipped at the start of the field, and Start + len - 1 stops one byte
            // short of its end. GetCharLength turns both byte offsets into character positions, so
            // double-byte characters do not shift the cut.
            int iStartPosition = GetCharLength(Marc, Start + 2);
            int iLen = GetCharLength(Marc, Start + len - 1) - iStartPosition;
            Marcs[i] = Marc.Substring(iStartPosition, iLen);
        }
        for (int i = 0; i < fdCount; i++)
        {
            // Quotes are doubled once here because every value later goes into SQL string
            // literals.
            Marcs[i] = Marcs[i].Replace("'", "''");
            string[] result;
            switch (myFieldNames[i])
            {
                case "010":
                    // Subfields are separated by the 0x1F delimiter. The piece before the first
                    // delimiter is empty and is dropped by the length check.
                    result = Marcs[i].Split('\x1F');
                    for (int j = 0; j < result.Length; j++)
                    {
                        if (result[j].Length > 0)
                        {
                            // The first character is the subfield code and the rest is its value.
                            string temp = result[j].Substring(1).Trim().Replace('\x1E', ' ');
                            switch (result[j].Substring(0, 1))
                            {
                                //a:国际标准书号
                                case "a":
                                    // Hyphens are removed, so "7-111-12345-6" is stored as
                                    // "7111123456".
                                    bksInfo[index].isbn = temp.Replace("-", "");
                                    break;
                                //d:价格
                                case "d":
                                    // For example, "cny25.00(2册)" becomes "25.00(2册)", is cut at
                                    // '(' to "25.00", and parses as 25.0. A '(' at position 0 is
                                    // not cut.
                                    temp = temp.ToUpper().Replace("CNY", "");
                                    if (temp.IndexOf('(') > 0)
                                        temp = temp.Substring(0, temp.IndexOf('('));
                                    // Convert.ToSingle throws on text that is not a number in the
                                    // current culture, which aborts the import.
                                    bksInfo[index].price = Convert.ToSingle(temp);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    break;
                case "100":
                    result = Marcs[i].Split('\x1F');
                    for (int j = 0; j < result.Length; j++)
                    {
                        if (result[j].Length > 0)
                        {
                            string temp = result[j].Substring(1).Trim().Replace('\x1E', ' ');
                            switch (result[j].Substring(0, 1))
                            {
                                case "a":
                                    // Needs a value of at least 13 characters, or Substring
                                    // throws. A later 210 $d overwrites this value.
                                    bksInfo[index].date = temp.Substring(9, 4);//出版时间
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    break;
                case "200":
                    result = Marcs[i].Split('\x1F');
                    for (int j = 0; j < result.Length; j++)
                    {
                        if (result[j].Length > 0)
                        {
                            string temp = result[j].Substring(1).Trim().Replace('\x1E', ' ');
                            switch (result[j].Substring(0, 1))
                            {
                                case "a":
                                    bksInfo[index].title = temp;//书名
                                    break;
                                case "f":
                                    bksInfo[index].writer = temp;//责任者
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    break;
                case "210":
                    result = Marcs[i].Split('\x1F');
                    for (int j = 0; j < result.Length; j++)
                    {
                        if (result[j].Length > 0)
                        {
                            string temp = result[j].Substring(1).Trim().Replace('\x1E', ' ');
                            switch (result[j].Substring(0, 1))
                            {
                                case "a":
                                    bksInfo[index].address = temp;//出版地
                                    break;
                                case "c":
                                    bksInfo[index].publisher = temp;//出版社
                                    break;
                                case "d":
                                    // Fields are handled in directory order, so whichever of 100
                                    // and 210 comes last sets the date.
                                    bksInfo[index].date = temp;//年限
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    break;
                case "215":
                    result = Marcs[i].Split('\x1F');
                    for (int j = 0; j < result.Length; j++)
                    {
                        if (result[j].Length > 0)
                        {
                            string temp = result[j].Substring(1).Trim().Replace('\x1E', ' ');
                            switch (result[j].Substring(0, 1))
                            {
                                //页数
                                case "a":
                                    // For example, "1,024页" parses to 1024. When TryParse fails,
                                    // pages is set to 0.
                                    int.TryParse(temp.Replace(",", "").Replace("页", ""), out bksInfo[index].pages);
                                    break;
                                //大小规格
                                case "d":
                                    bksInfo[index].size = temp;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    break;
                case "330"://内容简介
                    result = Marcs[i].Split('\x1F');
                    for (int j = 0; j < result.Length; j++)
                    {
                        if (result[j].Length > 0)
                        {
                            string temp = result[j].Substring(1).Trim().Replace('\x1E', ' ');
                            switch (result[j].Substring(0, 1))
                            {
                                case "a":
                                    // If the field repeats $a, the last occurrence wins.
                                    bksInfo[index].content = temp;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    break;
                case "606":
                    result = Marcs[i].Split('\x1F');
                    for (int j = 0; j < result.Length; j++)
                    {
                        if (result[j].Length > 0)
                        {
                            string temp = result[j].Substring(1).Trim().Replace('\x1E', ' ');
                            switch (result[j].Substring(0, 1))
                            {
                                case "a":
                                    // Each $a is appended after a comma, so "数学" then "代数" give
                                    // ",数学,代数"; the leading comma is removed after the loop.
                                    bksInfo[index].subject += "," + temp;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    break;
                case "690":
                    result = Marcs[i].Split('\x1F');
                    for (int j = 0; j < result.Length; j++)
                    {
                        if (result[j].Length > 0)
                        {
                            string temp = result[j].Substring(1).Trim().Replace('\x1E', ' ');
                            switch (result[j].Substring(0, 1))
                            {
                                case "a":
                                    bksInfo[index].bookclass = temp;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }
        // The null check covers records that have no 606 field.
        if (bksInfo[index].subject != null && bksInfo[index].subject.StartsWith(","))
            bksInfo[index].subject = bksInfo[index].subject.Substring(1);
    }
    //获取字符长度
    private int GetCharLength(string MarcText, int _Len)
    {
        byte[] byte_len = System.Text.Encoding.Default.GetBytes(MarcText);
        int a = 0, i = 0;
        // Walks characters, adding each one's byte count under Encoding.Default, until _Len bytes
        // are reached. The result is the number of characters consumed, for example 3 for "ab中c"
        // with _Len 4 when 中 takes two bytes. The Length - 1 bound caps the result at the last
        // index.
        while (a < _Len && i < MarcText.Length - 1)
        {
            byte_len = System.Text.Encoding.Default.GetBytes(MarcText.Substring(i, 1));
            a = a + byte_len.Length;
            i = i + 1;
        }
        return i;
    }
}
