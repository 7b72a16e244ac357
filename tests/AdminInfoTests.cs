/*
 * Integration tests that drive the running site over HTTP through Site and check rows through Db.
 * They cover the statistics pages, school news, the approval, deletion and upload of e-resources,
 * and the mailed forgotten password. Each test makes its own rows with distinct names. Where other
 * tests write to the same school, it compares differences rather than absolute counts. Files the
 * site leaves under the repository's web/ and .run/ folders are found from Top.
 */
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// Statistics, school news, e-resource approval and upload, the forgotten password.
public class AdminInfoTests
{
    // the repository (web/ and .run/ are beside start.sh)
    static string Top()
    {
        // Walks up from the test binary's folder until a folder holds start.sh. If none does,
        // Parent eventually gives null and the next FullName throws.
        var d = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(d.FullName, "start.sh"))) d = d.Parent;
        return d.FullName;
    }

    /// <summary>
    /// Returns the first capture group of every match, in page order, parsed as int.
    /// </summary>
    static int[] Numbers(string html, string pattern) =>
        Regex.Matches(html, pattern).Select(m => int.Parse(m.Groups[1].Value)).ToArray();

    // the figures of every statistics page for the whole school, today and this month
    static int[] Figures(Site s)
    {
        // yyyy-MM-dd is the form the custom-range and day-report date fields take.
        string today = DateTime.Now.ToString("yyyy-MM-dd");
        var f = new List<int>();
        // The order of these page calls fixes the positions that the expected array in the test
        // relies on.
        f.AddRange(Numbers(s.Post("Admin/SchCount.aspx", ("fw", "dw"), ("xm", "1"), ("Stime", "Today"), ("tj", "统 计")), @"借出图书:(\d+)本"));
        f.AddRange(Numbers(s.Post("Admin/SchCount.aspx", ("fw", "room"), ("xm", "2"), ("Stime", "Zdy"), ("Zdytime1", today), ("Zdytime2", today), ("tj", "统 计")), @"还回图书:(\d+)本"));
        string zh = s.Post("Admin/SchCountZh.aspx", ("fw", "dw"), ("zhtj", "立即统计"));
        // Only the text from the 今日 heading on is searched, and only its first two cells are kept.
        f.AddRange(Numbers(zh.Substring(zh.IndexOf("今日")), @"<td align=""center""> (\d+)</td>").Take(2));
        f.AddRange(Numbers(s.Post("Admin/SchCountNow.aspx", ("fw", "dw"), ("tj", "统 计")), @"图书:(\d+)本"));
        f.AddRange(Numbers(s.Post("Admin/SchCountOne.aspx", ("date1", today), ("ok", "生成报表")), @"<td>(\d+)</td>"));
        string mon = s.Post("Admin/SchCountMon.aspx?act=countmon");
        // The monthly page is cut at month_table, so only cells from that table on are counted.
        f.AddRange(Numbers(mon.Substring(mon.IndexOf("month_table")), @"<td align=""center"">(\d+)</td>"));
        return f.ToArray();
    }

    [Fact]
    public void StatisticsCountTheLendsAndReturns()
    {
        // An anonymous session asking for the monthly statistics must end on the admin login page.
        Assert.EndsWith("Admin/Login.aspx", Redirected(new Site(), "Admin/SchCountMon.aspx"));
        int dwid = Db.School();
        var s = Site.Admin();
        // Other tests add loans to the same school, so figures are taken before and after the
        // inserts and only the differences are checked.
        int[] before = Figures(s);
        // three new copies lent and one of them returned, as the circulation page writes them
        int info = Db.Int("insert into bookinfo(barcode,bookname) values('9787000000451','统计用书') returning id");
        int reader = Db.NewStudent(dwid, "stat45", "pw45");
        // the AV and periodical pages log mvunit and qklist ids as bookid: new copies take ids no log names yet
        Db.Scalar("select setval('books_id_seq', greatest((select max(bookid) from booklog), (select last_value from books_id_seq)))");
        for (int i = 1; i <= 3; i++)
        {
            // Each copy is inserted as lent (state 1) to the new reader, with a lend entry (action
            // 1). The third is then put back (state 5, no reader) with a return entry (action 2)
            // one second later.
            int book = Db.Int("insert into books(dwid,infoid,tcode,state,reader,thetime) values($1,$2,$3,1,$4,now()) returning id", dwid, info, "T45-" + i, reader);
            Db.Int("insert into booklog(thetime,userid,bookid,action,reader,readerxz,thecontent) values(now(),$1,$2,1,1,0,'借书成功') returning id", reader, book);
            if (i == 3)
            {
                Db.Int("update books set state=5,reader=0 where id=$1 returning id", book);
                Db.Int("insert into booklog(thetime,userid,bookid,action,reader,readerxz,thecontent) values(now()+interval '1 second',$1,$2,2,1,0,'还书成功') returning id", reader, book);
            }
        }
        int[] after = Figures(s);
        // SchCount lent, returned; SchCountZh lent, returned; SchCountNow on shelf, lent, lost, written off, registered;
        // SchCountOne new, returned, lent, lost; SchCountMon lent, returned, new, lost, written off, restored, on shelf, lent, written off, lost, registered
        int[] expected = { 3, 1, 3, 1, 1, 2, 0, 0, 3, 0, 1, 3, 0, 3, 1, 0, 0, 0, 0, 1, 2, 0, 0, 3 };
        // Zip pairs after with before, so each entry is the change at that position.
        Assert.Equal(expected, after.Zip(before, (a, b) => a - b).ToArray());
        // the month's counts are kept and shown among the monthly reports
        string month = DateTime.Now.Year + "-" + DateTime.Now.Month;
        // after[13] is the month's loan count, and the page also stores it in moncount. The key is
        // built like month: the year, a dash, and the month with no leading zero.
        Assert.Equal(after[13], Db.Int("select bookout from moncount where dwid=$1 and countmon=$2", dwid, month));
        // The showmore view lists the stored month as a centred cell.
        Assert.Contains("<td align=\"center\">" + month + "</td>", s.Post("Admin/SchCountMon.aspx?act=showmore"));
        // a custom range left empty: SQL Server reads the date-less times as 1900-01-01
        Assert.Contains("从--到--借出图书:0本", s.Post("Admin/SchCount.aspx", ("fw", "dw"), ("xm", "1"), ("Stime", "Zdy"), ("Zdytime1", ""), ("Zdytime2", ""), ("tj", "统 计")));
        // a mistyped day: the day report of today
        Assert.Contains("value=\"" + DateTime.Now.ToString("yyyy-MM-dd") + "\"", s.Post("Admin/SchCountOne.aspx", ("date1", "2026-13-01"), ("ok", "生成报表")));
    }

    /// <summary>
    /// Returns the path the client ended on after following redirects, read from the request behind
    /// the last response.
    /// </summary>
    static string Redirected(Site s, string path)
    {
        s.Get(path);
        return s.Last.RequestMessage.RequestUri.AbsolutePath;
    }

    [Fact]
    public void NewsIsWrittenEditedListedAndDeleted()
    {
        int dwid = Db.School();
        var s = Site.Admin();
        // The news form holds the EditTxt field, and the editor page, fetched without logging in,
        // defines getHTML().
        Assert.Contains("id=\"EditTxt\"", s.Get("Admin/NewsEdit.aspx"));
        Assert.Contains("getHTML()", new Site().Get("Editor/Editor.htm"));
        // id=0 creates the item. The row is then found by its unique title and must belong to the
        // admin's school.
        Assert.Contains("保存完毕！", s.Post("Admin/NewsEdit.aspx?act=save&id=0", ("title", "校园新闻J47"), ("content", "<p>运动会<b>通知</b></p>")));
        int id = Db.Int("select id from news where title='校园新闻J47'");
        Assert.Equal(dwid, Db.Int("select dwid from news where id=$1", id));
        Assert.Contains("运动会<b>通知</b>", s.Get("Admin/NewsEdit.aspx?id=" + id));
        // Saving with the found id updates in place. The apostrophe in the new content must reach
        // ncontent unchanged.
        s.Post("Admin/NewsEdit.aspx?act=save&id=" + id, ("title", "校园新闻J47改"), ("content", "<p>改期 it's</p>"));
        Assert.Equal("<p>改期 it's</p>", Db.Scalar("select ncontent from news where id=$1", id));
        Assert.Contains("校园新闻J47改", s.Get("Admin/NewsList.aspx"));
        // the site shows it to the school's visitors (the login put the school into the cookie sdwid)
        Assert.Contains("newscontent.aspx?id=" + id + "'", s.Get("NewsList.aspx"));
        Assert.Contains("<p>改期 it's</p>", s.Get("newscontent.aspx?id=" + id));
        // After deletion the admin list no longer shows the title, and the public list no longer
        // links it.
        Assert.DoesNotContain("校园新闻J47改", s.Get("Admin/NewsList.aspx?act=del&id=" + id));
        Assert.DoesNotContain("newscontent.aspx?id=" + id + "'", s.Get("NewsList.aspx"));
    }

    static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

    [Fact]
    public void ReaderUploadIsApprovedRejectedAndDeleted()
    {
        int dwid = Db.School();
        // A reader's upload: upuserxz 0, the new student as upuserid, passed 0 and empty files, so
        // it waits for approval.
        int id = Db.Int("insert into esource(title,content,files,updwid,upuserid,upuserxz,sclass,passed) values('读者资源J48','读者上传的',''," +
            "$1,$2,0,'I',0) returning id", dwid, Db.NewStudent(dwid, "res48", "pw48"));
        var s = Site.Admin();
        // The admin list offers pass for the unapproved row. After passing, the link becomes
        // nopass, and the public list shows the title only while it is passed.
        Assert.Contains("?act=pass&id=" + id + "&", s.Get("Admin/eSourceList.aspx"));
        Assert.Contains("?act=nopass&id=" + id + "&", s.Get("Admin/eSourceList.aspx?act=pass&id=" + id));
        Assert.Contains("读者资源J48", new Site().Get("eSourceList.aspx"));
        s.Get("Admin/eSourceList.aspx?act=nopass&id=" + id);
        Assert.DoesNotContain("读者资源J48", new Site().Get("eSourceList.aspx"));
        // Deleting removes the info link from the admin list and the row from esource.
        Assert.DoesNotContain("eSourceInfo.aspx?id=" + id + "'", s.Get("Admin/eSourceList.aspx?act=del&id=" + id));
        Assert.Equal(0, Db.Int("select count(*) from esource where id=$1", id));
    }

    [Fact]
    public void AdminUploadIsApprovedAtOnceAndItsFilesGoWithIt()
    {
        int dwid = Db.School();
        var s = Site.Admin();
        (string, string)[] form = { ("title", ""), ("sClass", "G"), ("content", "管理员上传") };
        // Each file is a tuple of form field, file name and bytes, posted as multipart parts.
        var pic = ("pic", "cover.png", Png);
        var fj = ("file1", "notes-J48.txt", Encoding.UTF8.GetBytes("附件内容"));
        // The same files are first posted with an empty title, which is refused. form[0] then gets
        // a title and the post is repeated.
        Assert.Contains("标题不可以为空!", s.PostFiles("Admin/eSourceUp.aspx?act=save&id=0", form, pic, fj));
        form[0] = ("title", "管理员资源J48");
        Assert.Contains("保存完毕!", s.PostFiles("Admin/eSourceUp.aspx?act=save&id=0", form, pic, fj));
        int id = Db.Int("select id from esource where title='管理员资源J48'");
        // An admin's upload is stored at once with passed=1, upuserxz=1 and the admin's school as
        // updwid.
        Assert.Equal(dwid, Db.Int("select updwid from esource where id=$1 and passed=1 and upuserxz=1", id));
        string files = (string)Db.Scalar("select files from esource where id=$1", id);
        // picurl and the stored paths begin with "../Upfile/eSource/", 18 characters, so
        // Substring(18) leaves the part under web/Upfile/eSource.
        string picFile = Path.Combine(Top(), "web/Upfile/eSource", ((string)Db.Scalar("select picurl from esource where id=$1", id)).Substring(18));
        // Splitting on both | and , gives name, path, name, path and so on, so index 1 is the
        // first attachment's path.
        string fjFile = Path.Combine(Top(), "web/Upfile/eSource", files.Split('|', ',')[1].Substring(18));
        Assert.True(File.Exists(picFile) && File.Exists(fjFile));
        Assert.Contains("notes-J48.txt", s.Get("Admin/eSourceList.aspx"));
        // an attachment is removed from the edit page, the resource and its picture from the list
        Assert.Contains("?act=delfj&id=" + id + "&fid=0", s.Get("Admin/eSourceUp.aspx?id=" + id));
        // A resource with one attachment and an empty picurl, whose edit page must still offer the
        // attachment's delete link.
        int bare = Db.Int("insert into esource(title,files,picurl,updwid,upuserid,upuserxz,passed) values('无封面J48','a.txt|../Upfile/eSource/a.fj,','',$1,1,1,1) returning id", dwid);
        Assert.Contains("?act=delfj&id=" + bare + "&fid=0", s.Get("Admin/eSourceUp.aspx?id=" + bare));   // also without a cover
        // delfj with fid=0 deletes the first attachment's file and drops its entry from files.
        // Deleting the resource from the list then removes the cover file and the row.
        s.Get("Admin/eSourceUp.aspx?act=delfj&id=" + id + "&fid=0");
        Assert.False(File.Exists(fjFile));
        Assert.DoesNotContain("notes-J48", (string)Db.Scalar("select files from esource where id=$1", id));
        s.Get("Admin/eSourceList.aspx?act=del&id=" + id);
        Assert.False(File.Exists(picFile));
        Assert.Equal(0, Db.Int("select count(*) from esource where id=$1", id));
    }

    /// <summary>
    /// The Edition trait lets a run select or skip this test by edition.
    /// </summary>
    [Fact]
    [Trait("Edition", "DataCenter")]
    public void ForgottenPasswordIsMailedToTheSchool()
    {
        // A school with region, name and mail address, plus an admin of power 5 whose password the
        // page must send.
        int dwid = Db.Int("insert into yk_dw(diqu,dwname,email) values('找回区','找回密码中学J52','j52school@mail.example') returning id");
        Db.Int("insert into adminuser(dwid,username,password,userpower,usertruename) values($1,'admin','pw-J52-mailed',5,'管理员') returning id", dwid);
        var s = new Site();
        Assert.Contains("name=\"diqu\"", s.Get("Admin/fpassword.aspx"));
        // An empty name and a wrong region are refused. A matching pair reports the mail as sent,
        // with the address masked to its first three and last six characters.
        Assert.Contains("失败,名称不能为空!", s.Post("Admin/fpassword.aspx", ("diqu", "找回区"), ("dwname", ""), ("tj", "找回密码")));
        Assert.Contains("提供信息不正确,请重试!", s.Post("Admin/fpassword.aspx", ("diqu", "别的区"), ("dwname", "找回密码中学J52"), ("tj", "找回密码")));
        Assert.Contains("密码已发送到j52***xample的邮箱", s.Post("Admin/fpassword.aspx", ("diqu", "找回区"), ("dwname", "找回密码中学J52"), ("tj", "找回密码")));
        // a school name with an apostrophe is found too
        Db.Int("insert into adminuser(dwid,username,password,userpower,usertruename) values($1,'admin','pw-J52',5,'管理员') returning id",
            Db.Int("insert into yk_dw(diqu,dwname,email) values('找回区','St Mary''s J52','j52mary@mail.example') returning id"));
        // The stored name has its apostrophe doubled in the SQL literal, and the page must still
        // match it as typed.
        Assert.Contains("密码已发送到j52***xample的邮箱", s.Post("Admin/fpassword.aspx", ("diqu", "找回区"), ("dwname", "St Mary's J52"), ("tj", "找回密码")));
        // the mail server on this machine keeps each message in .run/mail/new
        var mails = Directory.GetFiles(Path.Combine(Top(), ".run/mail/new")).Select(File.ReadAllText)
            .Where(m => m.Contains("To: j52school@mail.example")).ToList();
        // Each message is a plain file. The body after the first blank line is base64-encoded
        // UTF-8, which is decoded here to find the first school's password.
        Assert.Contains(mails, m => Encoding.UTF8.GetString(Convert.FromBase64String(m.Substring(m.IndexOf("\n\n") + 2))).Contains("你的系统密码是:pw-J52-mailed"));
    }
}
