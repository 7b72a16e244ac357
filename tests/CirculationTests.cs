/*
 * Tests for the circulation pages, run over HTTP against a live site and database. The Circ
 * helpers build each test's data directly in the tables. That data is a school with a logged-in
 * admin, readers with cards, shelf copies and per-school settings. The tests then drive the pages
 * through Site and check two things: the returned page or script text, and the rows the pages
 * leave behind in books, bookwant and systeminfo. Every card number, copy code and admin name goes
 * through the U suffix, so the text a test posts matches what the helpers stored.
 */
using Xunit;

// Lending and returning, the offline batch, records and Excel, the overdue list, the quick scan.
// Each test works in a school of its own, so its readers and books stay inside the free licence tier.
public static class Circ
{
    // unique per run: card numbers, copy codes and admin names are looked up without a school filter
    public static readonly string U = DateTime.Now.Ticks.ToString("x")[^7..];

    // a new school with its own admin, logged in; the site's own school is made first
    public static (Site, int) School(string admin)
    {
        Db.School();
        // The school and its admin login are both built from admin + U, so repeated runs do not
        // collide on the name.
        int dwid = Db.NewSchool(admin + U);
        // The password 'pw' written here is the one Site.Admin logs in with on the next line.
        Db.Scalar("insert into adminuser(dwid,username,password,userpower,room) values($1,$2,'pw',5,1)", dwid, admin + U);
        // The school id is returned beside the session so the test can seed readers, copies and
        // settings in that school.
        return (Site.Admin(admin + U, "pw"), dwid);
    }

    // a student with a reader card; returns the reader id
    public static int Reader(int dwid, string card)
    {
        int id = Db.NewStudent(dwid, card + U, "pw", "读者" + card);
        // The card stored is card + U, which is the same text the tests later post as readcode.
        Db.Scalar("insert into readercard(userid,userxz,jieshucard) values($1,0,$2)", id, card + U);
        return id;
    }

    // a copy on the shelf; returns the copy id
    public static int Copy(int dwid, string tcode, int info = 0)
    {
        // With no info given, a title row is made from tcode + U. For "E1" the name is '书E1' + U,
        // the text the overdue test searches for.
        if (info == 0) info = Db.Int("insert into bookinfo(barcode,bookname,press) values('978700000'||$1,'书'||$1,'出版社') returning id", tcode + U);
        return Db.Int("insert into books(dwid,infoid,tcode,thetime) values($1,$2,$3,now()) returning id", dwid, info, tcode + U);
    }

    /// <summary>
    /// Settings are per-school rows in systeminfo. Deleting them makes the pages fall back to their
    /// defaults, as the overdue test does.
    /// </summary>
    public static void Set(int dwid, string key, string value) =>
        Db.Scalar("insert into systeminfo(dwid,thekey,thevalue) values($1,$2,$3)", dwid, key, value);

    /// <summary>
    /// An empty code is sent as is, without U. The first call in the first test uses it to ask the
    /// worker for a reader's standing reservations.
    /// </summary>
    public static string Work(Site s, int reader, string tcode) =>
        s.Get("Admin/BooksServicesBook.aspx?readerid=" + reader + "&tCode=" + (tcode == "" ? "" : tcode + U));
}

public class CirculationTests
{
    static string U => Circ.U;

    [Fact]
    public void AdminFindsReaderLendsTheReservedBookAndTakesItBack()
    {
        var (s, dwid) = Circ.School("circa");
        int r = Circ.Reader(dwid, "CA1");
        int book = Circ.Copy(dwid, "A1");
        int info = Db.Int("select infoid from books where id=$1", book);
        Db.Scalar("insert into bookwant(bookinfo,readerxz,readerid,thetime,dwid) values($1,0,$2,now(),$3)", info, r, dwid);
        Db.Scalar("update bookinfo set bookname='书<i>斜\\杠' where id=$1", info);   // a name with markup and a backslash stays text

        string page = s.Post("Admin/BookOutIn.aspx?act=find", ("readcode", "CA1" + U));
        Assert.Contains("读者CA1", page);
        // The found page shows the title HTML-encoded, with the backslash left single.
        Assert.Contains("<td>书&lt;i&gt;斜\\杠</td>", page);
        Assert.Contains("id='tCode0'", page);
        Assert.Contains("BooksServicesBook.aspx?readerid=" + r, page);
        // the first call of the worker lists the reservation
        string first = Circ.Work(s, r, "");
        Assert.Contains("○预约书还有1本未借", first);
        // The worker's reply is script text, so here the backslash appears doubled.
        Assert.Contains("|书&lt;i&gt;斜\\\\杠|", first);

        string lent = Circ.Work(s, r, "A1");
        Assert.Contains("parent.showresult3('A1" + U + "|", lent);
        Assert.Contains("借书成功", lent);
        Assert.Contains("●正常借", lent);
        Assert.DoesNotContain("<i>", lent);
        // A loan sets state 1 and uses up the reader's reservation for that title.
        Assert.Equal(1, Db.Int("select state from books where id=$1", book));
        Assert.Equal(0, Db.Int("select count(*) from bookwant where readerid=$1", r));

        Assert.Contains("还书成功", Circ.Work(s, r, "A1"));
        Assert.Equal(5, Db.Int("select state from books where id=$1", book));
        // A return puts the copy back to state 5 and clears its reader.
        Assert.Equal(0, Db.Int("select reader from books where id=$1", book));
    }

    [Fact]
    public void LendingRefusesUnknownCardsAndCodesTheLimitAndTheWrongReturner()
    {
        var (s, dwid) = Circ.School("circb");
        int r1 = Circ.Reader(dwid, "CB1"), r2 = Circ.Reader(dwid, "CB2");
        int b1 = Circ.Copy(dwid, "B1");
        Circ.Copy(dwid, "B2");
        // A limit of one book per student makes the second loan, B2, the one refused.
        Circ.Set(dwid, "MAXBOOK_STU", "1");

        Assert.Contains("action=\"?act=find\"", s.Get("Admin/BookOutIn.aspx"));   // the card form
        Assert.Contains("无效的借书人!", s.Post("Admin/BookOutIn.aspx?act=find", ("readcode", "NOCARD" + U)));
        Assert.Contains("无此书！或已注销、挂失！", Circ.Work(s, r1, "NOCOPY"));
        Assert.Contains("借书成功", Circ.Work(s, r1, "B1"));
        Assert.Contains("超出最大借书数", Circ.Work(s, r1, "B2"));
        Assert.Contains("还书人\\u003c/a\\u003e不对！", Circ.Work(s, r2, "B1"));   // the link, escaped in the script string
        Assert.Equal(r1, Db.Int("select reader from books where id=$1", b1));
        // no reader chosen: nothing is lent
        Assert.Contains("无效的借书人!", Circ.Work(s, 0, "B2"));
        // The refused loans leave B2 on the shelf.
        Assert.Equal(5, Db.Int("select state from books where tcode=$1", "B2" + U));
        // another school's copy by its id is not this school's to lend
        int other = Circ.Copy(Db.NewSchool("circbo" + U), "B3");
        // This asks by copy id rather than code, so the school check on the id is what keeps the
        // other school's copy unlent.
        s.Get("Admin/BooksServicesBook.aspx?readerid=" + r2 + "&bookid=" + other);
        Assert.Equal(5, Db.Int("select state from books where id=$1", other));
    }

    [Fact]
    public void OfflineBatchLendsAndReturnsAndReportsBadRows()
    {
        var (s, dwid) = Circ.School("circc");
        int r = Circ.Reader(dwid, "CC1");
        Circ.Reader(dwid, "CC2");
        int c1 = Circ.Copy(dwid, "C1"), c2 = Circ.Copy(dwid, "C2"), c3 = Circ.Copy(dwid, "C3");
        // C2 and C3 start out lent to CC1. The batch can then return C2, and CC2 trying to return
        // C3 is refused.
        Db.Scalar("update books set state=1,reader=$1 where id=$2 or id=$3", r, c2, c3);
        // another school's copies under the same codes, one of them written off
        int other = Db.NewSchool("circco" + U);
        int o1 = Circ.Copy(other, "C1"), o2 = Circ.Copy(other, "C2");
        Db.Scalar("update books set state=8 where id=$1", o2);
        string Row(string card, string code, string op) => card + "\t" + code + "\t" + op + "\t\r\n";
        // The page numbers rows one past their place in the posted text. The third row, NOCARD, is
        // reported as 第4行. The fourth row lends C1 again and fails. Only rows one and two succeed.
        string page = s.Post("Admin/BookOutInLX.aspx?act=saveup", ("studentdata",
            Row("CC1" + U, "C1" + U, "借") + Row("CC1" + U, "C2" + U, "还") + Row("NOCARD" + U, "C2" + U, "借")
            + Row("CC1" + U, "C1" + U, "借") + Row("CC1" + U, "NOCOPY" + U, "借") + Row("CC1" + U, "", "借") + Row("CC2" + U, "C3" + U, "还")));
        Assert.Contains("第4行错误,无此借书证！", page);
        Assert.Contains("第5行,操作错误！", page);
        Assert.Contains("第6行错误,无此图书！", page);
        Assert.Contains("第7行错误，不能为空！", page);
        Assert.Contains("还书人不对！", page);   // a refused row is a failed one
        Assert.Contains("成功上传离线借还记录2条。失败5条", page);
        Assert.Equal(r, Db.Int("select reader from books where id=$1 and state=1", c1));
        Assert.Equal(5, Db.Int("select state from books where id=$1", c2));
        Assert.Equal(r, Db.Int("select reader from books where id=$1 and state=1", c3));
        // The other school's copies share the codes but stay untouched. o1 keeps reader 0, and the
        // written-off o2 keeps state 8.
        Assert.Equal(5, Db.Int("select state from books where id=$1 and reader=0", o1));
        Assert.Equal(8, Db.Int("select state from books where id=$1", o2));

        // the upload box of the lending page (act=Up) sends its rows where they are saved
        int c4 = Circ.Copy(dwid, "C4");
        // The upload form's action is read from the page and resolved against that page's URL
        // before posting.
        string action = System.Text.RegularExpressions.Regex.Match(s.Get("Admin/BookOutIn.aspx?act=Up"), "id=\"editform\" action=\"([^\"]*)\"").Groups[1].Value;
        s.Post(new Uri(new Uri(Site.Base + "Admin/BookOutIn.aspx?act=Up"), action).ToString(), ("studentdata", Row("CC1" + U, "C4" + U, "借")));
        Assert.Equal(r, Db.Int("select reader from books where id=$1 and state=1", c4));
    }

    [Fact]
    public void RecordsOfAReaderAndABookAndTheirExcelDownload()
    {
        var (s, dwid) = Circ.School("circd");
        int r = Circ.Reader(dwid, "CD1"), r2 = Circ.Reader(dwid, "CD2");
        int book = Circ.Copy(dwid, "D1");
        Circ.Copy(dwid, "D2");
        // D1 is lent and then returned by CD1, and D2 is lent to CD2. That gives the reader page
        // both messages and gives the export a copy it must leave out.
        Circ.Work(s, r, "D1");
        Circ.Work(s, r, "D1");
        Circ.Work(s, r2, "D2");

        string byReader = s.Get("Admin/BookOptionRecord.aspx?readerid=" + r);
        Assert.Contains("读者CD1", byReader);
        Assert.Contains("借书成功", byReader);
        Assert.Contains("还书成功", byReader);
        Assert.Contains("D1" + U, s.Get("Admin/BookOptionRecord.aspx?bookid=" + book));

        // the export button of the reader's page exports that reader's records
        string form = System.Text.RegularExpressions.Regex.Match(byReader, "name=\"monform\" method=\"post\" action=\"([^\"]*)\"").Groups[1].Value;
        // The captured action is a query string, so it is appended to the page path to keep the
        // reader filter on the export.
        string xls = s.Post("Admin/BookOptionRecord.aspx" + form, ("show", "导出电子表格"));
        // s.Last holds the response of the latest request.
        Assert.Equal("application/ms-excel", s.Last.Content.Headers.ContentType.MediaType);
        Assert.Contains("bookInOut.xls", s.Last.Content.Headers.ContentDisposition.ToString());
        Assert.Contains("D1" + U, xls);
        Assert.DoesNotContain("D2" + U, xls);
    }

    [Fact]
    public void OverdueListUsesTheSchoolsLoanDays()
    {
        var (s, dwid) = Circ.School("circe");
        int r = Circ.Reader(dwid, "CE1");
        Circ.Set(dwid, "MAXDAY_STU", "30");
        int e1 = Circ.Copy(dwid, "E1");
        Db.Scalar("update books set state=1,reader=$1,thetime=now()-interval '40 days' where id=$2", r, e1);
        // The three log rows would give E1 three matches if the list joined on its log. The Split
        // check below expects it once.
        Db.Scalar("insert into booklog(thetime,bookid,action) select now(),$1,a from unnest(array[1,2,1]) a", e1);
        // E2 is five days into a 30-day loan, so it must not be listed.
        Db.Scalar("update books set state=1,reader=$1,thetime=now()-interval '5 days' where id=$2", r, Circ.Copy(dwid, "E2"));
        int e4 = Circ.Copy(dwid, "E4");
        Db.Scalar("update books set state=1,reader=$1,thetime=now()-interval '40 days' where id=$2", r, e4);
        Db.Scalar("update bookinfo set bookname='书<i>E4' where id=(select infoid from books where id=$1)", e4);
        // a reader deleted while holding a book leaves the list standing
        int gone = Circ.Reader(dwid, "CE2");
        Db.Scalar("update books set state=1,reader=$1,thetime=now()-interval '40 days' where id=$2", gone, Circ.Copy(dwid, "E3"));
        // The reader is deleted through the users page while still holding E3. The list must still
        // render.
        s.Get("Users/JieShuZheng.aspx?act=del&id=" + gone);
        Assert.Equal(0, Db.Int("select count(*) from jieshuzheng where userid=$1", gone));
        string page = s.Get("Admin/redbook.aspx");
        // 40 days lent minus the school's 30 gives the 10 shown in red.
        Assert.Contains("<td>书E1" + U + "</td><td>学生借书</td><td style=\"color:#FF0000\">10</td>", page);
        Assert.DoesNotContain("书E2" + U, page);
        Assert.Contains("<td>书&lt;i&gt;E4</td>", page);
        // Two pieces from Split means exactly one occurrence.
        Assert.Equal(2, page.Split("书E1" + U).Length);   // listed once, whatever its log holds
        // without the school's setting a student's loan runs 60 days
        Db.Scalar("delete from systeminfo where dwid=$1", dwid);
        Db.Scalar("update books set thetime=now()-interval '75 days' where id=$1", e1);
        // 75 days minus the 60-day default gives 15.
        Assert.Contains("<td>书E1" + U + "</td><td>学生借书</td><td style=\"color:#FF0000\">15</td>", s.Get("Admin/redbook.aspx"));
    }

    [Fact]
    public void QuickScanListsTheScannedCopiesWithTheirShelf()
    {
        var (s, dwid) = Circ.School("circf");
        int store = Db.Int("insert into storeroom(dwid,gui,room) values($1,'F柜',1) returning id", dwid);
        Db.Scalar("update books set store=$1,ceng=2 where id=$2", store, Circ.Copy(dwid, "F1"));
        Circ.Copy(dwid, "F2");

        string first = s.Post("Admin/onebookinfo.aspx?act=find&xuhao1=0", ("schcode", "F1" + U));
        // The page shows the cabinet name, then 柜, the level number and 层.
        Assert.Contains("name=\"gui\" value=\"F柜柜2层\"", first);
        // Each found copy advances the hidden counter, and the next scan posts it back to keep the
        // growing list.
        Assert.Contains("<input type=\"hidden\" value=\"1\" name=\"xuhao1\">", first);
        string second = s.Post("Admin/onebookinfo.aspx?act=find&xuhao1=1", ("schcode", "F2" + U));
        Assert.Contains("<td>1</td><td>F柜柜2层</td><td>F1" + U + "</td>", second);
        // A copy with no storeroom shows an empty cabinet and level 0.
        Assert.Contains("<td>2</td><td>柜0层</td><td>F2" + U + "</td>", second);
        Assert.Contains("查无此书!", s.Post("Admin/onebookinfo.aspx?act=find&xuhao1=2", ("schcode", "NOCOPY" + U)));
        // a title with < and &, on a cabinet with an apostrophe, shows as written
        int shelf = Db.Int("insert into storeroom(dwid,gui,room) values($1,'F''s',1) returning id", dwid);
        int info = Db.Int("insert into bookinfo(barcode,bookname,press) values($1,'A<B & C','出版社') returning id", "978700000F3" + U);
        Db.Scalar("update books set store=$1,ceng=1 where id=$2", shelf, Circ.Copy(dwid, "F3", info));
        string third = s.Post("Admin/onebookinfo.aspx?act=find&xuhao1=2", ("schcode", "F3" + U));
        Assert.Contains("name=\"bookname\" value=\"A&lt;B &amp; C\"", third);
        Assert.Contains("<td>3</td><td>F&#39;s柜1层</td><td>F3" + U + "</td><td>978700000F3" + U + "</td><td>A&lt;B &amp; C</td>", third);
    }
}
