/*
 * Tests the public catalogue pages (book search, book details, reservations, comments, news,
 * e-resources and help) by driving the site over HTTP and checking rows directly in the database.
 * The static Cat helper makes the test data: the shared reader "c3reader", titles with a chosen
 * set of copies, and uploaded e-resources. Every name, barcode and copy code carries the suffix
 * Cat.U, so a run matches only its own rows. Cat.ReaderId clears the reader's reservations each
 * time it is called, so each reservation test starts with none.
 */
using Xunit;

// Test data of the catalogue and reader tests: one reader (the free tier allows ten a school) and
// titles with copies, unique to this run.
static class Cat
{
    /// <summary>
    /// Milliseconds since the tick epoch, keeping the last eight digits. For example, ticks
    /// 1234567890123456 / 10000 = 123456789012, and % 100000000 gives "56789012". The value repeats
    /// only after 100000000 ms, about 27.8 hours, so rows from an earlier run rarely collide.
    /// </summary>
    public static readonly string U = (DateTime.Now.Ticks / 10000 % 100000000).ToString();
    /// <summary>
    /// Per-run title counter. It is raised before each title is used, so the first title gets 1.
    /// </summary>
    static int n;

    /// <summary>
    /// Finds the reader or creates it in the first school. It then resets the password and deletes
    /// all of its reservations, so later counts and limits in bookwant start from zero.
    /// </summary>
    public static int ReaderId()
    {
        var id = Db.Scalar("select id from bbt_students where username='c3reader'");
        // A null scalar means the username is absent, so the student is created; otherwise the
        // stored id is used.
        int rid = id == null ? Db.NewStudent(Db.School(), "c3reader", "pw3", "读者丙") : Convert.ToInt32(id);
        Db.Scalar("update bbt_students set password='pw3' where id=$1", rid);
        Db.Scalar("delete from bookwant where readerid=$1", rid);
        return rid;
    }

    /// <summary>
    /// Makes sure the reader exists with the known password before logging in with it.
    /// </summary>
    public static Site Reader() { ReaderId(); return Site.Reader("c3reader", "pw3"); }

    // a title of the first school with one copy per state given (5 on shelf, 1 lent to reader)
    public static int Book(string name, int reader, params int[] states)
    {
        int dwid = Db.School();
        // The prefix ++n is evaluated first, so the barcode and the later n.ToString("D3") share
        // one value. The first call gives barcode "978"+U+"1", editor "作者"+U+"001" and class
        // "Z9"+U+"001". The summary is "简介" followed by the stored name.
        int info = Db.Int("insert into bookinfo(barcode,bookname,editor,bookclass,bookcontent) values($1,$2,$3,$4,'简介'||$2) returning id",
            "978" + U + ++n, name + U, "作者" + U + n.ToString("D3"), "Z9" + U + n.ToString("D3"));
        // Copy index inside the title. The first copy's code ends in "-0", which the detail test
        // looks for.
        int i = 0;
        // The reader column is filled only for state 1 (lent); copies in any other state get
        // reader 0.
        foreach (int s in states)
            Db.Int("insert into books(dwid,infoid,tcode,state,reader,thetime) values($1,$2,$3,$4,$5,now()) returning id",
                dwid, info, "C" + U + info + "-" + i++, s, s == 1 ? reader : 0);
        return info;
    }

    // a reader uploads an e-resource with a cover and one attachment; returns its id
    public static int Upload(Site reader, string title, string file, string text)
    {
        // Multipart post with a GIF cover (file0) and one attachment (file1). The attachment text
        // is UTF-8 so the download test can compare it byte for byte.
        string page = reader.PostFiles("Users/eSourceUp.aspx?act=save&id=0", new[] { ("title", title), ("content", "简介"), ("sClass", "G4") },
            ("file0", "cover.gif", System.Text.Encoding.ASCII.GetBytes("GIF89a")), ("file1", file, System.Text.Encoding.UTF8.GetBytes(text)));
        Assert.Contains("保存完毕!", page);
        // The id is looked up by title, so each title passed in must be unique; callers add Cat.U
        // for this.
        return Db.Int("select id from esource where title=$1", title);
    }
}

// The public catalogue.
public class CatalogueTests
{
    [Fact]
    public void SearchFindsBooksByNameWriterIsbnAndClass()
    {
        // Eleven copies on the shelf of one title: the list must count them as stock (库存:11) yet
        // page by title.
        int info = Cat.Book("Charlotte's 检索书", 0, Enumerable.Repeat(5, 11).ToArray());
        var s = new Site();
        string name = "Charlotte's 检索书" + Cat.U;
        // Search by name through a form post; the other searches below use query strings.
        Assert.Contains(name, s.Post("BookList.aspx", ("searchtype", "bookname"), ("thekey", name)));
        var editor = (string)Db.Scalar("select editor from bookinfo where id=$1", info);
        Assert.Contains(name, s.Get("BookList.aspx?searchtype=bookwriter&thekey=" + Uri.EscapeDataString(editor)));
        var isbn = Db.Scalar("select barcode from bookinfo where id=$1", info);
        // The class search must also find the title, and the page must show stock, a link to the
        // detail page and the class tree.
        string byIsbn = s.Get("BookList.aspx?page=x&bookisbn=" + isbn);   // a page box holding no number: the first page
        Assert.Contains(name, byIsbn);
        // With eleven copies but one title, the last-page link points to page 1. If paging counted
        // copies, this link would differ.
        Assert.Contains("?page=1&bookclass=&bookname=&bookisbn=" + isbn + "&bookwriter=\">尾页", byIsbn);   // pages of titles, not copies
        string page = s.Get("BookList.aspx?bookclass=" + Db.Scalar("select bookclass from bookinfo where id=$1", info));
        Assert.Contains(name, page);
        Assert.Contains("BookInfo.aspx?infoid=" + info, page);
        Assert.Contains("库存:11", page);
        Assert.Contains("BookList.aspx?bookclass=Z", page);   // the class tree
        // A name that matches nothing must not list this title.
        Assert.DoesNotContain(name, s.Post("BookList.aspx?act=search", ("bookname", "没有这本书" + Cat.U)));
    }

    [Fact]
    public void BookDetailShowsSummaryHoldingsAndComments()
    {
        // One copy on the shelf (-0) and one lent to the reader (-1), so the holdings tab shows
        // both stock and lent.
        int info = Cat.Book("详情书", Cat.ReaderId(), 5, 1);
        var anon = new Site();
        // stype 0 is the summary tab, which shows the bookcontent stored by Cat.Book.
        Assert.Contains("简介详情书" + Cat.U, anon.Get("BookInfo.aspx?infoid=" + info + "&stype=0"));
        // a copy of the same title at another school is not in this school's holdings
        int other = Db.NewSchool("他校" + Cat.U);
        Db.Scalar("insert into books(dwid,infoid,tcode,thetime) values($1,$2,$3,now())", other, info, "O" + Cat.U + info);
        string holdings = anon.Get("BookInfo.aspx?infoid=" + info + "&stype=1");
        Assert.Contains("C" + Cat.U + info + "-0", holdings);
        Assert.Contains("库存", holdings);
        Assert.Contains("借出", holdings);
        Assert.DoesNotContain("O" + Cat.U + info, holdings);
        // The comment form (the content field) appears only to a logged-in reader, not to a
        // visitor.
        Assert.DoesNotContain("name='content'", anon.Get("BookInfo.aspx?infoid=" + info + "&stype=2"));
        Assert.Contains("name='content'", Cat.Reader().Get("BookInfo.aspx?infoid=" + info + "&stype=2"));
        // infoid 0 matches no title, so the page shows its not-found message.
        Assert.Contains("没有找到这本书。", anon.Get("BookInfo.aspx?infoid=0"));
    }

    [Fact]
    public void ReaderReservesABookOnceAndOnlyWithACopyOnTheShelf()
    {
        int rid = Cat.ReaderId();
        // free has a copy on the shelf; every copy of lent is lent out.
        int free = Cat.Book("预约书", rid, 5), lent = Cat.Book("借完书", rid, 1);
        var s = Site.Reader("c3reader", "pw3");
        // No alert means the reservation went through. Since ReaderId cleared bookwant, exactly
        // one row must follow.
        Assert.DoesNotContain("alert(", s.Get("BookInfo.aspx?act=appoint&infoid=" + free));
        Assert.Equal(1, Db.Int("select count(*) from bookwant where readerid=$1 and bookinfo=$2", rid, free));
        // A second request for the same title is refused rather than adding a duplicate row.
        Assert.Contains("您已经预约了这一本书。", s.Get("BookInfo.aspx?act=appoint&infoid=" + free));
        // BookList reserves in the reader's school as well
        Assert.Contains("您已经预约了这一本书。", s.Get("BookList.aspx?act=appoint&bookinfo=" + free));
        Assert.Contains("本校此书已经全部借出。", s.Get("BookList.aspx?act=appoint&bookinfo=" + lent));
        // A visitor with no login is asked to log in and no reservation is made.
        Assert.Contains("请先登录系统。", new Site().Get("BookInfo.aspx?act=appoint&infoid=" + free));
    }

    [Fact]
    public void ReaderReservesNoMoreThanHisSchoolAllows()
    {
        int rid = Cat.ReaderId(), dwid = Db.School();
        // Two separate titles, so the second request meets the limit rather than the duplicate
        // check.
        int a = Cat.Book("限额书", rid, 5), b = Cat.Book("限额书", rid, 5);
        // Sets this school's reservation limit to one. The finally block removes it so other tests
        // keep the default.
        Db.Scalar("insert into systeminfo(dwid,thekey,thevalue) values($1,'MAXBOOK_STU','1')", dwid);
        try
        {
            var s = Site.Reader("c3reader", "pw3");
            Assert.DoesNotContain("alert(", s.Get("BookInfo.aspx?act=appoint&infoid=" + a));
            // The refusal message shows the limit in use, here (1).
            Assert.Contains("已经超过最大预约图书量(1)", s.Get("BookInfo.aspx?act=appoint&infoid=" + b));
        }
        finally { Db.Scalar("delete from systeminfo where dwid=$1 and thekey='MAXBOOK_STU'", dwid); }
    }

    [Fact]
    public void ReaderCommentsOnABookAndAnEResource()
    {
        int info = Cat.Book("评论书", 0, 5);
        var s = Cat.Reader();
        // Content that is only whitespace counts as empty and is refused.
        Assert.Contains("必须要有文字描述！", s.Post("BookInfo.aspx?act=addpinglun&stype=2&infoid=" + info, ("defen", "4"), ("content", " ")));
        string page = s.Post("BookInfo.aspx?act=addpinglun&stype=2&infoid=" + info, ("defen", "4"), ("content", "好书" + Cat.U));
        Assert.Contains("好书" + Cat.U, page);
        // The score (defen) is shown with the comment as "4分".
        Assert.Contains("4分", page);
        Assert.Contains("请先以读者身份登录！", new Site().Post("BookInfo.aspx?act=addpinglun&stype=2&infoid=" + info, ("defen", "3"), ("content", "x")));

        // An approved e-resource (passed=1) put in directly, so the comment is tested apart from
        // uploading.
        int sid = Db.Int("insert into esource(title,content,upuserid,upuserxz,passed) values($1,'简介',0,1,1) returning id", "评论资源" + Cat.U);
        Assert.Contains("有用" + Cat.U, s.Post("eSourceInfo.aspx?act=addpinglun&stype=2&id=" + sid, ("defen", "5"), ("content", "有用" + Cat.U)));
        // Comments on e-resources are stored in pinglun with btype 2.
        Assert.Equal(2, Db.Int("select btype from pinglun where bid=$1 and content=$2", sid, "有用" + Cat.U));
    }

    [Fact]
    public void NewsAreListedAndShown()
    {
        int id = Db.Int("insert into news(title,dwid,ncontent) values($1,$2,'<p>周一开馆</p>') returning id", "通知" + Cat.U, Db.School());
        // A page value that is not a number falls back to the first page of the list.
        var s = new Site();   // a visitor: the single school, no cookie sdwid
        Assert.Contains("newscontent.aspx?id=" + id + "'", s.Get("NewsList.aspx?page=x"));
        string page = s.Get("newscontent.aspx?id=" + id);
        Assert.Contains("<h2>通知" + Cat.U + "</h2>", page);
        Assert.Contains("<p>周一开馆</p>", page);
        // The news title must also be the page title, with any whitespace allowed after <title>.
        Assert.Matches("<title>\\s*通知" + Cat.U, page);
    }

    [Fact]
    public void EResourcesAreListedShownAndDownloadedWhenApproved()
    {
        var reader = Cat.Reader();
        // The title holds an apostrophe and the file name a space; the search and the download
        // header must cope with both.
        int sid = Cat.Upload(reader, "公开'资源" + Cat.U, "notes 1.txt", "课件内容");
        var anon = new Site();
        // An uploaded resource stays hidden from the list and detail page until it is approved.
        Assert.Contains("没有找到或者还没有审核通过！", anon.Get("eSourceInfo.aspx?id=" + sid));
        Assert.DoesNotContain("公开'资源" + Cat.U, anon.Get("eSourceList.aspx"));
        // Approval is set straight in the table, standing in for an admin's review.
        Db.Scalar("update esource set passed=1 where id=$1", sid);
        string list = anon.Get("eSourceList.aspx?sName=" + Uri.EscapeDataString("公开'资源" + Cat.U));
        Assert.Contains("eSourceInfo.aspx?id=" + sid, list);
        // The cover is served under a path built from the resource id with a .gif extension.
        Assert.Contains("Upfile/eSource/pics/pic" + sid + ".gif", list);
        Assert.DoesNotContain("公开'资源" + Cat.U, anon.Get("eSourceList.aspx?sName=none" + Cat.U));
        // a page box holding no number shows the first page; a word such as "select" is searched as typed
        int sel = Db.Int("insert into esource(title,upuserid,upuserxz,passed) values($1,0,0,1) returning id", "selected works " + Cat.U);
        Assert.Contains("eSourceInfo.aspx?id=" + sel, anon.Get("eSourceList.aspx?page=x&sName=" + Uri.EscapeDataString("selected works " + Cat.U)));
        // A visitor is refused the download both from the detail tab and from the direct download
        // URL.
        Assert.Contains("请在<a href='Login.aspx'>登录</a>后下载。", anon.Get("eSourceInfo.aspx?id=" + sid + "&stype=1"));
        Assert.Contains("请在<a href='Login.aspx'>登录</a>后下载。", anon.Get("eSourceDown.aspx?sid=" + sid + "&fid=0"));

        Assert.Contains("eSourceDown.aspx?sid=" + sid + "&fid=0", reader.Get("eSourceInfo.aspx?id=" + sid + "&stype=1"));
        Assert.Equal("课件内容", System.Text.Encoding.UTF8.GetString(reader.GetBytes("eSourceDown.aspx?sid=" + sid + "&fid=0")));
        // FileNameStar is the RFC 5987 encoded file name, so the original name, space included,
        // comes back unchanged.
        Assert.Equal("notes 1.txt", reader.Last.Content.Headers.ContentDisposition.FileNameStar);
        // One successful download raises the click count from 0 to 1.
        Assert.Equal(1, Db.Int("select clicked from esource where id=$1", sid));
        // fid 5 names no attachment; the upload stored only fid 0.
        Assert.Contains("没有找到", reader.Get("eSourceDown.aspx?sid=" + sid + "&fid=5"));
    }

    [Fact]
    public void HelpPagesOpen()
    {
        var s = new Site();
        Assert.Contains("BookList.aspx", s.Get("help.aspx"));
        Assert.Contains("../help.aspx", s.Get("help/index.html"));
        Assert.Contains("<embed src=\"intro.swf\"", s.Get("help/ShowFlash.aspx?swf=intro.swf"));
    }
}
