/*
 * Drives the reader's own pages through Site sessions logged in as c3reader or through
 * Cat.Reader(), and sets up or checks rows directly through Db. Each test stores its data, fetches
 * or posts a page, then asserts on the returned HTML and often on the stored rows too. Several
 * tests log in with c3reader and pw3, so that login has to work when each of them starts. Site.cs
 * disables test parallelisation, so these logins and row changes never overlap.
 */
using Xunit;

// The reader's own pages (test data from Cat in CatalogueTests.cs).
public class ReaderTests
{
    [Fact]
    public void ReservationsAreListedAndCancelled()
    {
        int rid = Cat.ReaderId();
        int info = Cat.Book("我的预约书", rid, 5);
        var s = Site.Reader("c3reader", "pw3");
        // An answer without an alert( script is taken as an accepted reservation; the two list
        // pages below confirm it.
        Assert.DoesNotContain("alert(", s.Get("BookList.aspx?act=appoint&bookinfo=" + info));
        Assert.Contains("我的预约书" + Cat.U, s.Get("AppointBooks.aspx"));
        string yy = s.Get("Users/yybook.aspx");
        Assert.Contains("我的预约书" + Cat.U, yy);
        Assert.Contains("还有1本未借", yy);
        Assert.DoesNotContain("我的预约书" + Cat.U, s.Get("AppointBooks.aspx?act=del&bookinfo=" + info));
        // This counts every reservation of this reader, not only this book, so a reservation left
        // over from another test would fail it too.
        Assert.Equal(0, Db.Int("select count(*) from bookwant where readerid=$1", rid));
        Assert.Contains("暂无预约信息！", s.Get("Users/yybook.aspx"));
    }

    [Fact]
    public void CurrentLoansAreShownAndNeedALogin()
    {
        int rid = Cat.ReaderId();
        int info = Cat.Book("在借书", rid, 1);
        string page = Cat.Reader().Get("Users/mybook.aspx");
        Assert.Contains("在借书" + Cat.U, page);
        Assert.Contains("C" + Cat.U + info + "-0", page);
        Assert.Contains("name=\"schcode\"", page);
        var anon = new Site();
        anon.Get("Users/mybook.aspx");
        // An anonymous Site has no session cookie, and HttpClient follows redirects by default, so
        // Last holds the final request, which is the login page.
        Assert.Equal("/Login.aspx", anon.Last.RequestMessage.RequestUri.AbsolutePath);
    }

    [Fact]
    public void LoanHistoryListsTheReadersLog()
    {
        int rid = Cat.ReaderId();
        int info = Cat.Book("历史书", 0, 5);
        int book = Db.Int("select id from books where infoid=$1", info);
        // The log row is written straight into booklog, so this test checks only that the history
        // page reads the log. It does not check how a return writes the log.
        Db.Int("insert into booklog(thetime,userid,bookid,action,reader,readerxz,thecontent) values(now(),$1,$2,2,0,0,$3) returning id", rid, book, "还书" + Cat.U);
        string page = Cat.Reader().Get("Users/historybook.aspx");
        Assert.Contains("历史书" + Cat.U, page);
        Assert.Contains("还书" + Cat.U, page);
    }

    [Fact]
    public void OwnLogShowsTheLogin()
    {
        // Cat.Reader() has just logged in, and that login is the entry expected here.
        Assert.Contains("读者丙进入系统。", Cat.Reader().Get("Users/Logs.aspx"));
    }

    [Fact]
    public void OwnCommentsAreListedLinkedAndDeleted()
    {
        int rid = Cat.ReaderId();
        int info = Cat.Book("我评论的书", 0, 5);
        var s = Site.Reader("c3reader", "pw3");
        s.Post("BookInfo.aspx?act=addpinglun&stype=2&infoid=" + info, ("defen", "2"), ("content", "一般" + Cat.U));
        // ExecuteScalar returns the first row's id, so this assumes one comment by this reader on
        // this book.
        int id = Db.Int("select id from pinglun where readerid=$1 and bid=$2", rid, info);
        string page = s.Get("Users/PinLun.aspx");
        Assert.Contains("一般" + Cat.U, page);
        Assert.Contains("../BookInfo.aspx?infoid=" + info + "&stype=2", page);
        Assert.Contains("一般" + Cat.U, s.Get("BookInfo.aspx?infoid=" + info + "&stype=2"));
        // another reader's comment stays
        int other = Db.Int("insert into pinglun(bid,btype,defen,content,pldate,readerid) values($1,0,1,'别人的',now(),$2) returning id", info, rid + 100000);
        s.Get("Users/PinLun.aspx?act=del&id=" + other + "&page=1");
        // The delete answers with the refreshed list, so the list comes from the same request.
        Assert.DoesNotContain("一般" + Cat.U, s.Get("Users/PinLun.aspx?act=del&id=" + id + "&page=1"));
        Assert.Equal(0, Db.Int("select count(*) from pinglun where id=$1", id));
        Assert.Equal(1, Db.Int("select count(*) from pinglun where id=$1", other));
    }

    [Fact]
    public void ReaderEditsHisProfileAndPassword()
    {
        int rid = Cat.ReaderId();
        // These values are set first so the saves below can show that they are kept.
        Db.Scalar("update bbt_students set xjcode='XJ3', nation='汉' where id=$1", rid);
        var s = Site.Reader("c3reader", "pw3");
        Assert.Contains("location='StudentInfo.aspx'", s.Get("Users/SetPassword.aspx"));
        string form = s.Get("Users/StudentInfo.aspx");
        Assert.Contains("value='c3reader'", form);
        (string, string)[] Fields(string pw, string pw2) => new[] { ("username", "c3reader"), ("password", pw), ("password2", pw2), ("sex", "女"),
            ("birthday", "2012-3-4"), ("sfz", ""), ("qq", "12345"), ("phone", ""), ("address", "北京"), ("xjCode", "XJ3"), ("nation", "汉"), ("id", rid.ToString()) };
        // Fields builds the whole form each time, so only the two password values differ between
        // these posts.
        Assert.Contains("两次密码输入不一致", s.Post("Users/StudentInfo.aspx?act=savestu", Fields("a1", "b2")));
        Assert.Contains("保存成功！", s.Post("Users/StudentInfo.aspx?act=savestu", Fields("new3", "new3")));
        // The columns are joined with '|' so that one query checks all five saved values.
        Assert.Equal("new3|12345|北京|XJ3|汉", Db.Scalar("select password||'|'||qq||'|'||address||'|'||xjcode||'|'||nation from bbt_students where id=$1", rid));
        // A fresh Site logs in through the captcha; the redirect to Users/Default.aspx shows that
        // the new password works.
        Assert.Contains("location='Users/Default.aspx'", new Site().PostCoded("Login.aspx?act=login", ("username", "c3reader"), ("password", "new3")));
        // the form keeps what it does not show: a save of the rendered fields leaves the student code
        Db.Scalar("update bbt_students set address='St John''s Rd' where id=$1", rid);
        // Every single-quoted input is posted back as rendered. HtmlDecode turns entities back
        // into text, so the apostrophe in the address returns unchanged.
        var fields = System.Text.RegularExpressions.Regex.Matches(s.Get("Users/StudentInfo.aspx"), "name='(\\w+)' value='([^']*)'")
            .Select(m => (m.Groups[1].Value, System.Net.WebUtility.HtmlDecode(m.Groups[2].Value))).Append(("sex", "女")).ToArray();
        Assert.Contains("保存成功！", s.Post("Users/StudentInfo.aspx?act=savestu", fields));
        Assert.Equal("XJ3", Db.Scalar("select xjcode from bbt_students where id=$1", rid));
        Assert.Equal("St John's Rd", Db.Scalar("select address from bbt_students where id=$1", rid));   // an apostrophe is kept
        // Whatever password fields the form renders, saving it must leave new3 in place.
        Assert.Equal("new3", Db.Scalar("select password from bbt_students where id=$1", rid));
        Cat.ReaderId();
    }

    [Fact]
    public void ReaderUploadsAnEResourceAndListsIt()
    {
        var s = Cat.Reader();
        Assert.Contains("action=\"?act=save&id=0\"", s.Get("Users/eSourceUp.aspx"));
        Assert.Contains("标题不可以为空!", s.PostFiles("Users/eSourceUp.aspx?act=save&id=0", new[] { ("title", ""), ("content", "x") }));
        int sid = Cat.Upload(s, "我的资源" + Cat.U, "handout.txt", "讲义");
        // The cover path is built from the resource id: id 57 gives
        // ../Upfile/eSource/pics/pic57.gif.
        Assert.Equal("../Upfile/eSource/pics/pic" + sid + ".gif", Db.Scalar("select picurl from esource where id=$1", sid));
        string list = s.Get("Users/eSourceList.aspx?stype=1");
        Assert.Contains("我的资源" + Cat.U, list);
        Assert.Contains("未审", list);
        Assert.Contains("../eSourceDown.aspx?sid=" + sid + "&fid=0", list);
        Assert.Equal("讲义", System.Text.Encoding.UTF8.GetString(s.GetBytes("eSourceDown.aspx?sid=" + sid + "&fid=0")));
        // saving it again without new files keeps the cover and the attachment
        Assert.Contains("保存完毕!", s.PostFiles("Users/eSourceUp.aspx?act=save&id=" + sid, new[] { ("title", "改过" + Cat.U), ("content", "y"), ("sClass", "G4") },
            ("file0", "empty.gif", new byte[0])));
        Assert.Contains("handout.txt|", Convert.ToString(Db.Scalar("select files from esource where id=$1", sid)));
        // The row is found by its new title, which proves the title changed while picurl kept the
        // cover.
        Assert.Contains("pic" + sid, Convert.ToString(Db.Scalar("select picurl from esource where title=$1", "改过" + Cat.U)));
        // another reader's save under this id leaves its cover alone; his attachment's name is shown as text
        Db.NewStudent(Db.School(), "c3other" + Cat.U, "pw4");
        var other = Site.Reader("c3other" + Cat.U, "pw4");
        Assert.Contains("保存完毕!", other.PostFiles("Users/eSourceUp.aspx?act=save&id=" + sid, new[] { ("title", "别人的" + Cat.U), ("content", "z"), ("sClass", "G4") },
            ("file0", "other.gif", System.Text.Encoding.ASCII.GetBytes("GIF89a other")), ("file1", "a<b>&c.txt", System.Text.Encoding.UTF8.GetBytes("x"))));
        // The cover must still be exactly the six bytes GIF89a and not the other reader's GIF89a
        // other.
        Assert.Equal("GIF89a", System.Text.Encoding.ASCII.GetString(s.GetBytes("Upfile/eSource/pics/pic" + sid + ".gif")));
        Assert.Contains(">a&lt;b&gt;&amp;c.txt</a>", other.Get("Users/eSourceList.aspx?stype=1"));
        // the free licence tier allows the school ten readers, and the other tests make ten
        Db.Scalar("delete from bbt_students where username=$1", "c3other" + Cat.U);
    }

    [Fact]
    public void ReaderFramesOpenEveryMenuPage()
    {
        var s = Cat.Reader();
        Assert.Contains("name=\"main\"", s.Get("Users/Default.aspx"));
        s.Get("Users/Top.aspx");
        s.Get("Users/Main.aspx");
        string left = s.Get("Users/Left.aspx");
        Assert.Contains("读者丙", left);
        var links = System.Text.RegularExpressions.Regex.Matches(left, "href=\"([^\"]+)\" target=\"main\"").Select(m => m.Groups[1].Value).ToList();
        foreach (var page in new[] { "mybook", "yybook", "historybook", "Logs", "PinLun", "StudentInfo", "SetPassword", "eSourceUp", "eSourceList" })
            Assert.Contains(links, l => l.StartsWith(page + ".aspx"));
        // Each menu link is fetched, and Site.Text fails the test on any non-200 answer or Server
        // Error page.
        foreach (var l in links) s.Get("Users/" + l);
    }
}
