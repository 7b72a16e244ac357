/*
 * Shows reading-room visit records for the session's dwid as a paged table under a search form.
 * Page_Load reads the order and filter values, then appends FindBook's form and ShowBook's table
 * to PgTxt. ShowBook also fills findstr so that pager links keep the filter. The other methods
 * change rows in books and bookinfo and redirect to bookshow.aspx, reusing the orderby, dqpage and
 * findstr fields to rebuild that list's URL. PlMod and PlMod1 share zbookid as an accumulator.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Net.Mail;

public partial class Admin_Yuefind : System.Web.UI.Page
{
    protected string PgTxt = "";
    int dwid;
    int userid;
    /// <summary>
    /// Collects the ids kept by PlMod1, each followed by a comma. PlMod drops the final comma
    /// before splitting.
    /// </summary>
    string zbookid = "";
    int id;
    int infoid;
    int dqpage;
    string orderby = "";
    string sqlstr = "";
    string fziduan = "";
    string ftxt = "";
    string findstr = "";
    int fstate = 9;
    string FindtCode = "";
    string EdittCode = "";
    protected void Page_Load(object sender, EventArgs e)
    {
        PgTxt += "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='Yuefind.aspx'>阅览室状态查询</a></div>\r\n";
        dwid = System.Convert.ToInt32(Session["dwid"]);
        // A missing dwid converts to 0 and redirects to Login.aspx before any query runs.
        if (dwid <= 0)
        {
            Response.Redirect("Login.aspx");
        }
        userid = System.Convert.ToInt32(Session["userid"]);
        orderby = PublicFun.Options.CheckInput(Request["order"]);
        fziduan = PublicFun.Options.CheckInput(Request["fziduan"]);
        ftxt = PublicFun.Options.CheckInput(Request["ftxt"]);
        PgTxt += FindBook();
        PgTxt += ShowBook();
    }

    private string ShowBook()
    {
        string Txt = "";
        int i;
        int j;
        int ShowNum = 20;
        int PageNum = 1;
        // fziduan is placed into the SQL text only when it equals one of these five column names.
        // Otherwise there is no filter and findstr stays empty. findstr carries the raw ftxt,
        // URL-encoded, so page links repeat the same search.
        if (fziduan != "" && ftxt != "" && System.Array.IndexOf(new string[] { "intheTime", "outtheTime", "userTruename", "lj", "ban" }, fziduan) >= 0)
        {
            sqlstr = " and " + fziduan + " like'%" + ftxt + "%'";
            findstr = "&fziduan=" + fziduan + "&ftxt=" + HttpUtility.UrlEncode(Request["ftxt"]);
        }
        // orderby only feeds the pager links; the select below has no ORDER BY.
        if (orderby == "")
        {
            orderby = "id";
        }
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select * from yuelanview where dwid=" + dwid + sqlstr);
        if (ds.Tables[0].Rows.Count > 0)
        {
            // This is ceiling division. For 45 rows, 45 / 20 = 2, and since 2 * 20 = 40 < 45 the
            // result becomes 3 pages.
            PageNum = ds.Tables[0].Rows.Count / ShowNum;
            if (PageNum * ShowNum < ds.Tables[0].Rows.Count)
            {
                PageNum++;
            }
            dqpage = System.Convert.ToInt32(Request["dqpage"]);
            // dqpage has a lower bound of 1 but no upper bound, so a page past the last one shows
            // only the header row.
            if (dqpage <= 0) { dqpage = 1; }

            string[] tbname = { "年级", "班", "姓名", "进入时间", "离开时间", "阅读时间" };
            Txt += "<table width=\"1000\" id=\"maintable\"><tr>";
            for (i = 0; i < 6; i++)
            {
                Txt += "<td>" + tbname[i] + "</td>";
            }
            Txt += "</tr>";
            // Only the rows for the current page are shown. For dqpage 3, j runs from 40 up to 59,
            // and with 45 rows it stops after row 44.
            for (j = (dqpage - 1) * ShowNum; j < ds.Tables[0].Rows.Count && j < dqpage * ShowNum; j++)
            {
                DataRow dr = ds.Tables[0].Rows[j];
                Txt += "<tr height=\"40\"><td>" + dr["lj"] + "</td><td>" + dr["ban"] + "</td><td>" + dr["userTruename"] + "</td><td>" + dr["intheTime"] + "</td><td>" + dr["outtheTime"] + "</td><td>" + dr["ztheTime"] +  "</td></tr>";
            }
            Txt+="</table><table><tr>";
            for (i = 1; i <= PageNum; i++)
            {
                Txt += ("<td><a href=\"?dqpage=" + i + "&order=" + orderby + findstr + "\">" + i + "</a> </td> ");
                // A new table row starts after every 20 page links.
                if (i % 20 == 0)
                {
                    Txt += "</tr><tr>";
                }
            }
        }
        Txt += "</Table>";
        // With no rows, the branch above is skipped, so the summary reports 0 rows, 1 page and
        // page 0, because dqpage was never read.
        Txt = Txt + "总计" + ds.Tables[0].Rows.Count + "本书，每页" + ShowNum + "本，共" + PageNum + "页，当前第" + dqpage + "页";
        return Txt;
    }
    string FindBook()
    {
        string Txt = "";
        // fn and fl are parallel arrays: index i pairs a column name with its label, and the loop
        // bound of 5 matches their length.
        string[] fn = { "intheTime", "outtheTime", "userTruename", "lj", "ban"};
        string[] fl = {     "进入时间",   "离开时间",   "读者",      "年级", "班"};

        Txt += "<form name=\"find1\" method=\"post\" action=\"Yuefind.aspx\" >\r\n";
        Txt += "<table>\r\n";
        // The raw request value is echoed (HTML-encoded), not the CheckInput result held in ftxt.
        Txt += "<tr><td>查找条件：</td><td><input id=\"ftxt\" name=\"ftxt\" type=\"txt\" value=\"" + HttpUtility.HtmlEncode(Request["ftxt"]) + "\"></td></tr>";
        Txt += "<tr><td>查找项目：</td><td><select id=\"fziduan\" name=\"fziduan\" >";
        for (int i = 0; i < 5; i++)
        {
            // The option whose value matches the current fziduan is marked selected, so the chosen
            // field stays selected after the post.
            if (fziduan == fn[i])
            {
                Txt+="<option value=\"" + fn[i] + "\" selected>" + fl[i] + "</option>";
            }
            else
            {
                Txt += "<option value=\"" + fn[i] + "\">" + fl[i] + "</option>";
            }
        }
        Txt += "</select></td></tr>";
        Txt += "<tr><td></td><td><input type=\"submit\" name=\"findrecord\" value=\"查找\"></td></tr>";
        Txt += "</table>\r\n";
        Txt += "</form>\r\n";
        return Txt;
    }
    string ModBook()
    {
        // modi picks the new State: guashi sets 4, zhuxiao sets 8, huifu sets 5. The log codes
        // passed are 4, 8 and 2. Each case redirects back to bookshow.aspx with the list state. An
        // unknown modi changes nothing and is returned unchanged.
        string modi = PublicFun.Options.CheckInput(Request["modi"]);
        int id = System.Convert.ToInt32(Request["id"]);
        string s1 = "";
        switch (modi)
        {
            case "guashi":
                s1 = ("update books set State=4 ,theTime='" + System.DateTime.Now + "' where id=" + id);
                PublicFun.DataBase.DoSqlCommand(s1);
                PublicFun.DataBase.BookLog(userid, id, 4, 0, "挂失此书");
                Response.Redirect("bookshow.aspx?order=" + orderby + "&dqpage=" + dqpage + findstr);
                break;
            case "zhuxiao":
                s1 = ("update books set State=8 ,theTime='" + System.DateTime.Now + "' where id=" + id);
                PublicFun.DataBase.DoSqlCommand(s1);
                PublicFun.DataBase.BookLog(userid, id, 8, 0, "注销此书");
                Response.Redirect("bookshow.aspx?order=" + orderby + "&dqpage=" + dqpage + findstr);
                break;
            case "huifu":
                s1 = ("update books set State=5 ,theTime='" + System.DateTime.Now + "' where id=" + id);
                PublicFun.DataBase.DoSqlCommand(s1);
                PublicFun.DataBase.BookLog(userid, id, 2, 0, "恢复正常");
                Response.Redirect("bookshow.aspx?order=" + orderby + "&dqpage=" + dqpage + findstr);
                break;
        }
        return modi;
    }
    /// <summary>
    /// Uses the same State and log mapping under the keys plgs, plzx and plhf, but does not
    /// redirect, so PlMod can call it once per id.
    /// </summary>
    void ModBook(int id, string modi)
    {
        string s1 = "";
        switch (modi)
        {
            case "plgs":
                s1 = "update books set State=4 ,theTime='" + System.DateTime.Now + "' where id=" + id;
                PublicFun.DataBase.DoSqlCommand(s1);
                PublicFun.DataBase.BookLog(userid, id, 4, 0, "挂失此书");
                break;
            case "plzx":
                s1 = "update books set State=8 ,theTime='" + System.DateTime.Now + "' where id=" + id;
                PublicFun.DataBase.DoSqlCommand(s1);
                PublicFun.DataBase.BookLog(userid, id, 8, 0, "注销此书");
                break;
            case "plhf":
                s1 = "update books set State=5 ,theTime='" + System.DateTime.Now + "' where id=" + id;
                PublicFun.DataBase.DoSqlCommand(s1);
                PublicFun.DataBase.BookLog(userid, id, 2, 0, "恢复正常");
                break;
        }
    }
    string EditBook()
    {
        string bookshelf = PublicFun.Options.CheckInput(Request["bookshelf"]);
        string bookname = PublicFun.Options.CheckInput(Request["bookname"]);
        string press = PublicFun.Options.CheckInput(Request["press"]);
        string pressdate = PublicFun.Options.CheckInput(Request["pressdate"]);
        double price = System.Convert.ToDouble(Request["price"]);
        string editor = PublicFun.Options.CheckInput(Request["editor"]);
        string revision = PublicFun.Options.CheckInput(Request["revision"]);
        string other = PublicFun.Options.CheckInput(Request["other"]);
        string subject = PublicFun.Options.CheckInput(Request["subject"]);
        string booksize = PublicFun.Options.CheckInput(Request["booksize"]);
        string bookclass = PublicFun.Options.CheckInput(Request["bookclass"]);
        string pages = PublicFun.Options.CheckInput(Request["pages"]);
        string wordcount = PublicFun.Options.CheckInput(Request["wordcount"]);
        string packaging = PublicFun.Options.CheckInput(Request["packaging"]);
        string bookcontent = PublicFun.Options.CheckInput(Request["bookcontent"]);
        string juance = PublicFun.Options.CheckInput(Request["juance"]);
        // infoid addresses the bookinfo row and bookid addresses the books row. The picture, if a
        // URL is given, is fetched before either update.
        infoid = System.Convert.ToInt32(Request["infoid"]);
        string picUrl = PublicFun.Options.CheckInput(Request["picurl"]);
        if (picUrl != "")
        {
            downLoadPic(picUrl, infoid);
        }
        id = System.Convert.ToInt32(Request["bookid"]);
        dqpage = System.Convert.ToInt32(Request["dqpage"]);
        string s1 = "update bookinfo set bookname='" + bookname + "',price=" + price + ",press='" + press + "',pressdate='" + pressdate + "',editor='" + editor + "',revision='" + revision + "',other='" + other + "',subject='" + subject + "',booksize='" + booksize + "',bookclass='" + bookclass + "',pages='" + pages + "',wordcount='" + wordcount + "',packaging='" + packaging + "',bookcontent='" + bookcontent + "',juance='" + juance + "' where id=" + infoid;
        PublicFun.DataBase.DoSqlCommand(s1);
        s1 = ("update books set bookshelf='" + bookshelf + "' where id=" + id);
        PublicFun.DataBase.DoSqlCommand(s1);
        Response.Redirect("bookshow.aspx?order=" + orderby + "&dqpage=" + dqpage + findstr);
        return bookname;

    }
    /// <summary>
    /// Saves the image as BookPics/{bookid}.jpg, overwriting any existing file. Empty or
    /// nonpositive input returns early, and the method returns an empty string in every case.
    /// </summary>
    string downLoadPic(string picUrl,int bookid)
    {
        string sr="";
        if (picUrl == "") { return sr; }
        if (bookid <= 0)
        {
            return sr;
        }
        string filename = this.MapPath("../BookPics/");
        filename = filename + bookid + ".jpg";
        System.Net.WebClient myWebClient = new System.Net.WebClient();
        myWebClient.Headers.Add("User-Agent", "Chrome");
        myWebClient.DownloadFile(picUrl, filename);
        myWebClient.Dispose();
        if (System.IO.File.Exists(filename))
        {
            System.IO.FileInfo fi = new System.IO.FileInfo(filename);
            // A downloaded file exactly 5886 bytes long is deleted rather than kept.
            if (fi.Length == 5886)
            {
                fi.Delete();
            }
        }
        return sr;
    }

    void PlMod()
    {
        //批量操作
        //返回选中图书的id,如:+1,+3,12,7
        string s1 = "";
        string sebookid = PublicFun.Options.CheckInput(Request["sebookid"]);
        // Each PlMod1 pass takes the first entry, keeps or drops its number, and returns the
        // remaining entries with a trailing comma. Take "+1,+3,-1,+5,": pass 1 cancels 1, and
        // passes 2 and 3 keep 3 and 5, leaving zbookid as "+3,+5,". The loop ends when Split
        // returns one element, which happens once the remainder is empty.
        s1 = PlMod1(sebookid);
        string[] arr1 = s1.Split(',');
        while (arr1.Length > 1)
        {
            s1 = PlMod1(s1);
            arr1 = s1.Split(',');
        }

        string plact = PublicFun.Options.CheckInput(Request["plact"]);
        zbookid = zbookid.Substring(0, zbookid.Length - 1);
        string[] arrBookid = zbookid.Split(',');
        switch (plact)
        {
            case "plzx":
                for (int i = 0; i < arrBookid.Length; i++)
                {
                    // Substring(1) strips the sign, so "+3" becomes 3. Convert.ToInt16 throws
                    // OverflowException for ids above 32767.
                    ModBook(System.Convert.ToInt16(arrBookid[i].Substring(1)), "plzx");
                }
                break;
            case "plgs":
                for (int j = 0; j < arrBookid.Length; j++)
                {
                    ModBook(System.Convert.ToInt16(arrBookid[j].Substring(1)), "plgs");
                }
                break;
            case "plhf":
                for (int k = 0; k < arrBookid.Length; k++)
                {
                    ModBook(System.Convert.ToInt16(arrBookid[k].Substring(1)), "plhf");
                }
                break;
        }
        Response.Redirect("bookshow.aspx?order=" + orderby + "&dqpage=" + dqpage + findstr);

    }
    string PlMod1(string ss)
    {
        string s1 = "";
        // zc starts at 1 to count the first entry as a plus, whatever its actual sign.
        int zc = 1;
        int fz = 0;
        // Removes the trailing comma, so the input must end with one.
        ss = ss.Substring(0, ss.Length - 1);
        string[] arr1 = ss.Split(',');

        for (int i = 1; i < arr1.Length; i++)
        {
            // Entries with a different number are carried into the returned remainder. Entries
            // with the same number are consumed and counted by their sign.
            if (arr1[0].Substring(1) != arr1[i].Substring(1))
            {
                s1 = s1 + arr1[i] + ",";
            }
            else if (arr1[i].Substring(0, 1) == "+")
            {
                zc++;
            }
            else
            {
                fz++;
            }
        }
        // The id is kept only when plus and minus counts differ. For example, "+1" with one "-1"
        // gives zc 1 and fz 1, so it is dropped.
        if (zc != fz)
        {
            zbookid = zbookid + arr1[0] + ",";
        }
        return s1;
    }

}
