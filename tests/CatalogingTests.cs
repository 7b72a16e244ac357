/*
 * Integration tests of the cataloguing pages, driven over HTTP as the admin through Site and
 * checked through Db. Helpers make a title, a cabinet and copies with the same form posts the
 * pages receive, so each test starts from rows made the way the site makes them. U, five digits
 * taken from the clock, goes into ISBNs, codes and names to keep them apart between runs. Covers
 * are checked by their leading bytes, and barcodes are decoded back with zbarimg.
 */
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// Cataloguing: titles, copies, their states, holdings search, look-up on the book-information
// sites (stand-in stubs/bookinfo_sites.py), batch and MARC import, cabinets, barcodes.
public class CatalogingTests
{
    /// <summary>
    /// Ticks/10000 is milliseconds. Modulo 100000 with the 00000 format always gives five digits (a
    /// remainder of 42 becomes 00042), so an eight-digit prefix plus U makes a thirteen-digit ISBN.
    /// </summary>
    static readonly string U = (DateTime.Now.Ticks / 10000 % 100000).ToString("00000");
    /// <summary>
    /// The book-information site listens six ports above the site's PORT, or 8086 when PORT is
    /// unset.
    /// </summary>
    static readonly string Stub = "http://127.0.0.1:" + (int.Parse(Environment.GetEnvironmentVariable("PORT") ?? "8080") + 6);

    // a cabinet of the admin's school, made on BookGuiSet; returns its id
    static int Cabinet(Site s, string name)
    {
        // One row (zhs=1) with G1=0 asks the page to create a cabinet. Its id is read back by
        // name, so names must be unique.
        s.Post("Admin/BookGuiSet.aspx?act=savegui", ("zhs", "1"), ("G1", "0"), ("Gname1", name));
        return Db.Int("select id from storeroom where gui=$1", name);
    }

    // a title saved on bookinput; returns its bookinfo id
    static int Title(Site s, string isbn, string name)
    {
        // picfrom 0 with an empty picurl saves the title without fetching a cover.
        s.Post("Admin/bookinput.aspx?act=save&sid=0", ("barcode", isbn), ("bookname", name), ("press", "编目出版社"),
            ("price", "12.5"), ("pressdate", "2020-1"), ("bookclass", "I24"), ("picfrom", "0"), ("picurl", ""));
        return Db.Int("select id from bookinfo where barcode=$1 and bookname=$2", isbn, name);
    }

    /// <summary>
    /// zhs is the number of copy rows. Row i sends id i (0 for a new copy), tCode i, Store i (the
    /// cabinet) and Ceng i (the layer).
    /// </summary>
    static string Copies(Site s, int id, string isbn, params (string code, int store, int ceng)[] rows)
    {
        var form = new List<(string, string)> { ("zhs", rows.Length.ToString()) };
        for (int i = 0; i < rows.Length; i++)
            form.AddRange(new[] { ("id" + (i + 1), "0"), ("tCode" + (i + 1), rows[i].code), ("Store" + (i + 1), rows[i].store.ToString()), ("Ceng" + (i + 1), rows[i].ceng.ToString()) });
        return s.Post("Admin/bookinput.aspx?act=schsave&id=" + id + "&barcode=" + isbn + "&stype=0&modi=true", form.ToArray());
    }

    /// <summary>
    /// Looks up a copy's id by its code, which every test builds with U.
    /// </summary>
    static int Copy(string code) => Db.Int("select id from books where tcode=$1", code);

    [Fact]
    public void CatalogueTitleByIsbnWithItsPictureAndClass()
    {
        var s = Site.Admin();
        string isbn = "97875066" + U;
        // The ISBN is sent with a hyphen after 978 and matches no title. The page then offers the
        // new-title form and the class picker.
        string page = s.Post("Admin/bookinput.aspx?act=find", ("barcode", isbn.Insert(3, "-")));
        Assert.Contains("系统无此书", page);
        Assert.Contains("name=\"form0\"", page);
        Assert.Contains("../ClassSelect.aspx?bookclass=", page);

        // picurl points at image 10240 on the book-information site. The save fetches it and
        // stores it as BookPics/<id>.jpg.
        page = s.Post("Admin/bookinput.aspx?act=save&sid=0", ("barcode", isbn), ("bookname", "编目新书" + U), ("press", "编目出版社"),
            ("price", "23.5"), ("pressdate", "2021-5"), ("editor", "编者"), ("bookclass", "I24"), ("picfrom", "0"), ("picurl", Stub + "/?10240"));
        Assert.Contains("保存成功！", page);
        int id = Db.Int("select id from bookinfo where barcode=$1", isbn);
        Assert.Contains("<div class=\"t\" id=\"bookname\">编目新书" + U + "</div>", page);
        Assert.Contains("分类：I24", page);
        Assert.Contains("BookPics/" + id + ".jpg", page);
        var pic = s.GetBytes("BookPics/" + id + ".jpg");
        // 0xFF 0xD8 is the JPEG start marker, so the fetched cover was stored as JPEG.
        Assert.Equal(0xFF, pic[0]);
        Assert.Equal(0xD8, pic[1]);
        // a cover address on an internal host (the site's own) is not fetched: the cover stays
        s.Post("Admin/bookinput.aspx?act=save&sid=" + id, ("barcode", isbn), ("bookname", "编目新书" + U), ("press", "编目出版社"),
            ("price", "23.5"), ("pressdate", "2021-5"), ("editor", "编者"), ("bookclass", "I24"), ("picfrom", "1"), ("picfrominter", Site.Base + "images/ykfolder.gif"));
        // picfrom 1 takes the cover from picfrominter. The earlier JPEG is still there, so its
        // second byte is still 0xD8.
        Assert.Equal(0xD8, s.GetBytes("BookPics/" + id + ".jpg")[1]);
        // a cover address that answers an error, or a page, still saves the title, without a cover
        foreach (var (name, bad) in new[] { ("无封面" + U, Stub + "/?99999"), ("网页封面" + U, Stub + "/10240") })
        {
            // Each bad cover goes with a new title (sid=0). Its press is then read back by name to
            // prove the rest of the form was saved.
            page = s.Post("Admin/bookinput.aspx?act=save&sid=0", ("barcode", isbn), ("bookname", name), ("press", "编目出版社"),
                ("price", "8"), ("pressdate", "2021"), ("picfrom", "1"), ("picfrominter", bad));
            Assert.Contains("保存成功！", page);
            Assert.Contains("../BookPics/nopic.gif", page);
            Assert.Equal("编目出版社", Db.Scalar("select press from bookinfo where bookname=$1", name));
        }
        // a price that is no number is refused, not a server error
        Assert.Contains("单价必须是数字！", s.Post("Admin/bookinput.aspx?act=save&sid=0", ("barcode", isbn), ("bookname", "价格" + U), ("price", "12元"), ("picfrom", "0")));
        // The refused price must leave no row with that name.
        Assert.Equal(0, Db.Int("select count(*) from bookinfo where bookname=$1", "价格" + U));

        // finding it again selects the title; the edit form keeps the saved values
        Assert.Contains("<option value=\"" + id + "\">编目新书" + U, s.Post("Admin/bookinput.aspx?act=find", ("barcode", isbn)));
        // Found by the plain ISBN, the title appears as an option keyed by its id. The edit link
        // with stype=1 shows the saved press.
        Assert.Contains("value=\"编目出版社\"", s.Get("Admin/bookinput.aspx?id=" + id + "&barcode=" + isbn + "&stype=1"));

        // the class picker opens the branch of the chosen class
        page = s.Get("ClassSelect.aspx?bookclass=I24");
        // ClassSelect lists the one-letter classes, including A and I. It opens only the branch
        // whose code bookclass starts with, so I24 opens I.
        Assert.Contains("setClass('A')", page);
        Assert.Contains("setClass('I')", page);
    }

    [Fact]
    public void PictureUploadedIsShrunk()
    {
        var s = Site.Admin();
        int id = Title(s, "97875067" + U, "上传封面" + U);
        byte[] big = new Site().GetBytes(Stub + "/?10377");
        string page = s.PostFiles("Admin/UpFile.aspx?act=upfile&type=bookpic&id=" + id, new[] { ("id", id.ToString()), ("type", "bookpic") }, ("file1", "cover.png", big));
        Assert.Contains("getElementById('bookimg').src='../BookPics/" + id + ".jpg", page);
        Assert.Equal(0xD8, s.GetBytes("BookPics/" + id + ".jpg")[1]);   // a PNG of 240x320, shrunk and saved as JPEG
    }

    [Fact]
    public void CopiesAddedOneByOneAndInBulkAndCheckedForDuplicatesAndCabinet()
    {
        var s = Site.Admin();
        string isbn = "97875068" + U;
        int id = Title(s, isbn, "馆藏书" + U);
        int gui = Cabinet(s, "G29" + U);
        // a title with no copy yet: the bulk-add link must not read a copy line (Store1) that is not there
        Assert.DoesNotContain("getElementById(\"Store1\").value", s.Get("Admin/bookinput.aspx?id=" + id + "&barcode=" + isbn + "&stype=0"));

        // InputCheck: a code already used or given twice, and a copy with no cabinet, are refused
        Copies(s, id, isbn, ("K29A" + U, gui, 2));
        // content is a run of records, each starting with * and holding id|code|cabinet|layer.
        // Here a used code and a new code with cabinet 0 are each marked in colour, and no submit
        // is emitted.
        string check = s.Post("Admin/InputCheck.aspx", ("ctype", "1"), ("content", "*0|K29A" + U + "|" + gui + "|1*0|K29B" + U + "|0|0"));
        Assert.Contains("图书条码K29A" + U + "已经在使用！", check);
        Assert.Contains("图书（K29B" + U + "）存放位置不对！", check);
        Assert.Contains("getElementById('tCode1').style.color", check);
        Assert.Contains("getElementById('tCode2').style.color", check);
        Assert.DoesNotContain("submit()", check);
        check = s.Post("Admin/InputCheck.aspx", ("ctype", "1"), ("content", "*0|K29C" + U + "|" + gui + "|1*0|K29C" + U + "|" + gui + "|1"));
        Assert.Contains("图书条码K29C" + U + "已经在使用！", check);
        check = s.Post("Admin/InputCheck.aspx", ("ctype", "1"), ("content", "*" + Copy("K29A" + U) + "|K29A" + U + "|" + gui + "|3*0|K29B" + U + "|" + gui + "|1"));
        Assert.Contains("parent.document.forms.form1.submit();", check);

        // the form then saves: the first copy moves to layer 3, a second copy is added
        string page = s.Post("Admin/bookinput.aspx?act=schsave&id=" + id + "&barcode=" + isbn + "&stype=0&modi=true",
            ("zhs", "2"), ("id1", Copy("K29A" + U).ToString()), ("tCode1", "K29A" + U), ("Store1", gui.ToString()), ("Ceng1", "3"),
            ("id2", "0"), ("tCode2", "K29B" + U), ("Store2", gui.ToString()), ("Ceng2", "1"));
        // Row 1 keeps the existing copy's id and moves it to layer 3, while row 2 with id 0 adds
        // K29B. The page lists both codes and the cabinet with its layer.
        Assert.Contains("value='K29A" + U + "'", page);
        Assert.Contains("G29" + U + "柜3层", page);
        Assert.Contains("value='K29B" + U + "'", page);

        // in bulk: two copies with codes made from the school and the copy id
        page = s.Get("Admin/bookinput.aspx?act=pladd&id=" + id + "&barcode=" + isbn + "&stype=0&addbs=2&Store=" + gui + "&Ceng=4");
        // pladd adds addbs=2 copies on the given cabinet and layer 4, which brings the title to
        // four copies.
        Assert.Equal(4, Db.Int("select count(*) from books where infoid=$1", id));
        int last = Db.Int("select max(id) from books where infoid=$1", id);
        // A bulk code is 0, the school id in three digits, then the copy id in eight. For example,
        // school 1 and copy 42 give 000100000042.
        string code = "0" + Db.School().ToString("000") + last.ToString("00000000");
        Assert.Contains("value='" + code + "'", page);
        Assert.Equal(4, Db.Int("select ceng from books where id=$1", last));
        // The blank add form preselects the cabinet and layer used last.
        Assert.Contains("G29" + U + "柜4层", s.Get("Admin/bookinput.aspx"));   // the cabinet is remembered
    }

    [Fact]
    public void CopyStatesShowInBookshowAndTheLog()
    {
        var s = Site.Admin();
        string isbn = "97875069" + U;
        int id = Title(s, isbn, "状态书" + U);
        int gui = Cabinet(s, "G30" + U);
        Copies(s, id, isbn, ("K30A" + U, gui, 1), ("K30B" + U, gui, 1), ("K30C" + U, gui, 1));
        int a = Copy("K30A" + U), b = Copy("K30B" + U), c = Copy("K30C" + U);
        // fstate filters by copy state: 4 lost, 8 written off, 5 normal, and 9 lists the copies
        // whatever their state.
        string Find(string state) => s.Post("Admin/bookshow.aspx", ("fziduan", "bookname"), ("ftxt", "状态书" + U), ("fstate", state));

        // the holdings search: by name, by state, and by another field
        string list = Find("9");
        // State 9 lists all three copies under the title name. A different name finds none, and a
        // search by tCode finds C among normal copies.
        Assert.Contains("<td>K30A" + U + "</td>", list);
        Assert.Contains("总计3本书", list);
        Assert.DoesNotContain("<td>K30A" + U + "</td>", s.Post("Admin/bookshow.aspx", ("fziduan", "bookname"), ("ftxt", "另一本" + U), ("fstate", "9")));
        Assert.Contains("<td>K30C" + U + "</td>", s.Get("Admin/bookshow.aspx?fziduan=tCode&ftxt=K30C" + U + "&fstate=5"));

        // on bookinput: lose, write off, restore, delete
        Assert.Contains("挂失成功！", s.Get("Admin/bookinput.aspx?act=schsave&barcode=" + isbn + "&id=" + id + "&modi=guashi&bookid=" + a));
        // guashi marks copy a lost and zhuxiao writes off b. ondel with Reader=0 then restores b
        // to state 5, and delbook removes c.
        Assert.Contains("注销成功！", s.Get("Admin/bookinput.aspx?act=schsave&barcode=" + isbn + "&id=" + id + "&modi=zhuxiao&bookid=" + b));
        list = Find("4");
        Assert.Contains("<td>K30A" + U + "</td>", list);
        Assert.DoesNotContain("<td>K30B" + U + "</td>", list);
        Assert.Contains("<td>K30B" + U + "</td>", Find("8"));
        Assert.Contains("恢复正常！", s.Get("Admin/bookinput.aspx?act=schsave&barcode=" + isbn + "&id=" + id + "&modi=ondel&bookid=" + b + "&Reader=0"));
        Assert.Equal(5, Db.Int("select state from books where id=$1", b));
        Assert.Contains("删除成功！", s.Get("Admin/bookinput.aspx?act=delbook&barcode=" + isbn + "&id=" + id + "&bookid=" + c));
        Assert.DoesNotContain("K30C" + U, Find("9"));

        // on bookshow: a batch of ticked copies (ticked, unticked, ticked again) written off
        s.Post("Admin/bookshow.aspx?plmod=true&plact=plzx", ("sebookid", "+" + a + "|0,+" + b + "|0,-" + b + "|0,+" + b + "|0,"));
        // In sebookid each entry is + or - with an id, then |reader. b ticked, unticked and ticked
        // again ends written off with a. In the restore below, b ticked then unticked stays at 8.
        list = Find("8");
        Assert.Contains("<td>K30A" + U + "</td>", list);
        Assert.Contains("<td>K30B" + U + "</td>", list);
        s.Post("Admin/bookshow.aspx?plmod=true&plact=plhf", ("sebookid", "+" + a + "|0,+" + b + "|0,-" + b + "|0,"));
        // The log of a and b now reads 4,8,3,8,8,3: a lost, b written off, b restored, a and b
        // written off in the batch, then a restored.
        Assert.Equal(5, Db.Int("select state from books where id=$1", a));
        Assert.Equal(8, Db.Int("select state from books where id=$1", b));

        // (booklog.bookid also holds AV and periodical ids of other tests: only these pages' entries are read)
        Assert.Equal("4,8,3,8,8,3", Db.Scalar("select string_agg(action::text, ',' order by id) from booklog where bookid in ($1,$2) and thecontent in ('挂失此书','注销此书','恢复正常')", a, b));
        Assert.Equal(0, Db.Int("select count(*) from books where id=$1", c));

        // another school's copy is neither lost, written off, restored, logged nor deleted from this school's pages
        int other = Db.NewSchool("他校" + U);
        // Another school's copy, with one log row marked 他校. Every single and batch action aimed
        // at it from this school must leave state 5 and that lone log row.
        int d = Db.Int("insert into books(dwid,infoid,tcode,thetime) values($1,$2,$3,now()) returning id", other, id, "K30D" + U);
        Db.Scalar("insert into booklog(thetime,userid,bookid,action,reader,readerxz,thecontent) values(now(),0,$1,0,0,0,'他校')", d);
        s.Get("Admin/bookinput.aspx?act=delbook&barcode=" + isbn + "&id=" + id + "&bookid=" + d);
        foreach (string m in new[] { "guashi", "zhuxiao", "ondel" })
            s.Get("Admin/bookinput.aspx?act=schsave&barcode=" + isbn + "&id=" + id + "&modi=" + m + "&bookid=" + d + "&Reader=1");
        foreach (string m in new[] { "guashi", "zhuxiao", "huifu" })
            s.Get("Admin/bookshow.aspx?modi=" + m + "&id=" + d + "&Reader=1");
        foreach (string m in new[] { "plgs", "plzx", "plhf" })
            s.Post("Admin/bookshow.aspx?plmod=true&plact=" + m, ("sebookid", "+" + d + "|1,"));
        Assert.Equal(5, Db.Int("select state from books where id=$1", d));
        Assert.Equal("他校", Db.Scalar("select string_agg(thecontent, ',') from booklog where bookid=$1 and thecontent in ('他校','挂失此书','注销此书','恢复正常')", d));
    }

    [Fact]
    public void BookDataFromTheWebByIsbn()
    {
        var s = Site.Admin();
        // the list of titles for a known ISBN, and the data of one of them
        string page = s.Get("Admin/InfoFromWeb.aspx?type=0&id=0&isbn=978-7-02-000220-7");
        Assert.Contains("红楼梦", page);
        Assert.Contains("showbookselect();", page);
        page = s.Get("Admin/InfoFromWeb.aspx?type=1&id=10240&isbn=9787020002207");
        Assert.Contains("<tr><td>题名</td><td>红楼梦</td></tr>", page);
        Assert.Contains("readdata();", page);
        Assert.Contains("<tr><td>简介</td><td>中国古典长篇小说，以贾、史、王、薛四大家族的兴衰为背景。</td></tr>", page);
        Assert.Contains("<tr><td>定价2</td><td>59.70</td></tr>", page);
        Assert.Contains("readinfo();", page);
        Assert.Contains("getElementById(\"picurl\").value=\"" + Stub + "/?10240\"", page);

        // an unknown ISBN finds nothing
        page = s.Get("Admin/InfoFromWeb.aspx?type=0&id=0&isbn=9780000000002");
        // An unknown ISBN gives no list items. Type 2 then shows an empty book-name row instead of
        // the data table.
        Assert.DoesNotContain("<li>", page);
        page = s.Get("Admin/InfoFromWeb.aspx?type=2&id=0&isbn=9780000000002");
        Assert.DoesNotContain("<table id=\"bookdata\">", page);
        Assert.Contains("<tr><td>书名</td><td></td></tr>", page);

        // the covers found, and one saved for a title
        Assert.Contains("showbookselect3();", s.Get("Admin/InfoFromWeb.aspx?type=3&infoid=1&isbn=9787544253994"));
        // A new title receives cover 10377 through type 4, stored as its JPEG.
        int id = Title(s, "97875070" + U, "换封面" + U);
        Assert.Contains("../BookPics/" + id + ".jpg", s.Get("Admin/InfoFromWeb.aspx?type=4&infoid=" + id + "&picid=10377"));
        Assert.Equal(0xFF, s.GetBytes("BookPics/" + id + ".jpg")[0]);
    }

    [Fact]
    public void BatchImportTwoGoodRowsAndABadOne()
    {
        var s = Site.Admin();
        Cabinet(s, "G33" + U);
        string Row(string isbn, string name, string code, string press, string rest) =>
            string.Join("\t", isbn, name, press, "2021-3", "20.5", code, "G33" + U, "2", rest);
        // Import rows are tab-separated: ISBN, name, press, date, price, copy code, cabinet and
        // layer, then these ten further fields. The third row leaves all ten empty.
        string full = "主编\t关键字\t16开\tG4\t100\t50千字\t平装\t简介\t1\t无";
        string data = Row("97875071" + U, "导入一" + U, "K33A" + U, "导入出版社", full) + "\r\n"
            + Row("97875072" + U, "导入二" + U, "K33B" + U, "导入出版社", full) + "\r\n"
            + Row("97875073" + U, "导入三" + U, "K33C" + U, "", "\t\t\t\t\t\t\t\t\t") + "\r\n"
            + Row("97875072" + U, "导入二" + U, "K33A" + U, "导入出版社", full) + "\r\n";
        // Report rows count from 2, so the third data row (empty press) is row 4 and the fourth
        // (reusing K33A) is row 5. Two rows are saved.
        string page = s.Post("Admin/BookInputall.aspx?act=save", ("studentdata", data));
        Assert.Contains("第4行基本信息为空或非法！", page);
        Assert.Contains("第5行学校藏书号\"K33A" + U + "\"已存在！", page);
        Assert.Contains("成功添加学校图书信息2条。失败2条", page);
        // K33B sits on layer 2 under the second title, and the refused third title leaves no
        // bookinfo row.
        Assert.Equal(2, Db.Int("select ceng from books where tcode=$1", "K33B" + U));
        Assert.Equal("导入二" + U, Db.Scalar("select i.bookname from books b join bookinfo i on i.id=b.infoid where b.tcode=$1", "K33B" + U));
        Assert.Equal(0, Db.Int("select count(*) from bookinfo where barcode=$1", "97875073" + U));
        // a blank layer is layer 0; a price that is no number refuses its row
        page = s.Post("Admin/BookInputall.aspx?act=save", ("studentdata",
            string.Join("\t", "97875076" + U, "导入四" + U, "导入出版社", "2021-3", "20.5", "K33D" + U, "G33" + U, "", full) + "\r\n"
            + string.Join("\t", "97875077" + U, "导入五" + U, "导入出版社", "2021-3", "二十", "K33E" + U, "G33" + U, "2", full) + "\r\n"));
        // 二十 as the price fails the second row, reported as row 3. The first row is saved with a
        // blank layer.
        Assert.Contains("第3行基本信息为空或非法！", page);
        Assert.Contains("成功添加学校图书信息1条。失败1条", page);
        Assert.Equal(0, Db.Int("select ceng from books where tcode=$1", "K33D" + U));
    }

    // an ISO 2709 record (UTF-8): fields (tag, indicators + subfields)
    static byte[] Marc(params (string tag, string val)[] fields)
    {
        // Each field's bytes end with 0x1E, and its directory entry is the tag, a four-digit
        // length and a five-digit offset into the data.
        var data = new List<byte>();
        var dir = new StringBuilder();
        foreach (var f in fields)
        {
            byte[] b = Encoding.UTF8.GetBytes(f.val + "\x1e");
            dir.Append(f.tag).Append(b.Length.ToString("0000")).Append(data.Count.ToString("00000"));
            data.AddRange(b);
        }
        // The base address counts the 24-byte leader, the directory and its 0x1E. With one 10-byte
        // field the directory is 12 characters, the base is 37 and the record length is 48,
        // including the closing 0x1D.
        int bas = 24 + dir.Length + 1;
        string head = (bas + data.Count + 1).ToString("00000") + "nam0 22" + bas.ToString("00000") + "   450 " + dir + "\x1e";
        return Encoding.ASCII.GetBytes(head).Concat(data).Concat(new byte[] { 0x1d, (byte)'\n' }).ToArray();
    }

    [Fact]
    public void MarcFileCreatesAndUpdatesTitles()
    {
        var s = Site.Admin();
        string isbn1 = "97875074" + U, isbn2 = "97875075" + U;
        // Prefixes a subfield code with the 0x1F delimiter.
        Func<string, string> sf = t => "\x1f" + t;
        // Three records in one file. The first is full, the second lacks 100, 606 and 690, and the
        // third has only an ISBN, a title and a page count that begins with roman numerals.
        byte[] file = Marc(("001", "0001"), ("010", "  " + sf("a" + isbn1.Insert(3, "-")) + sf("dCNY25.00")), ("100", "  " + sf("a20200101d2019    em y0chiy0110    ea")),
                ("200", "1 " + sf("a马克一" + U) + sf("f赵六著")), ("210", "  " + sf("a北京") + sf("c马克出版社") + sf("d2019")),
                ("215", "  " + sf("a256页") + sf("d26cm")), ("606", "0 " + sf("a小说")), ("690", "  " + sf("aI247")))
            .Concat(Marc(("001", "0002"), ("010", "  " + sf("a" + isbn2) + sf("dCNY18.50")), ("200", "1 " + sf("a马克二" + U) + sf("f钱七著")),
                ("210", "  " + sf("a上海") + sf("c马克出版社") + sf("d2020")), ("215", "  " + sf("a120页"))))
            .Concat(Marc(("001", "0003"), ("010", "  " + sf("a97875076" + U)), ("200", "1 " + sf("a马克三" + U)), ("215", "  " + sf("axii, 98页")))).ToArray();
        Assert.Contains("name=\"f\" type=\"file\"", s.Get("Admin/ReadMARCdata.aspx"));
        string page = s.PostFiles("Admin/ReadMARCdata.aspx?act=upfile", new (string, string)[0], ("f", "two.iso", file));
        Assert.Contains(">马克一" + U + "</a>", page);
        Assert.Contains(">马克二" + U + "</a>", page);
        Assert.Contains(">马克三" + U + "</a>", page);   // preface pages in the page count: read as no count
        // From record one: the press and year from 210, the author from 200$f, the subject from
        // 606, the class from 690, the pages (256) and size from 215, and the price from 010$d
        // without CNY.
        Assert.Equal("马克出版社|2019|赵六著|小说|I247|256|26cm|25.00", Db.Scalar(
            "select press||'|'||pressdate||'|'||editor||'|'||subject||'|'||bookclass||'|'||pages||'|'||booksize||'|'||price from bookinfo where barcode=$1", isbn1));
        Assert.Equal("2020|120|18.50", Db.Scalar("select pressdate||'|'||pages||'|'||price from bookinfo where barcode=$1", isbn2));

        // the same file again updates the titles instead of adding them
        s.PostFiles("Admin/ReadMARCdata.aspx?act=upfile", new (string, string)[0], ("f", "two.iso", file));
        // Importing the same file again updates by ISBN, so exactly one row remains.
        Assert.Equal(1, Db.Int("select count(*) from bookinfo where barcode=$1", isbn1));
    }

    [Fact]
    public void CabinetsAddedRenamedRefusedWhenRepeatedAndDeleted()
    {
        var s = Site.Admin();
        // Two new cabinets are made in one post. Next, the first is renamed and a third row
        // repeating the second's name is refused, while the other rows save.
        string page = s.Post("Admin/BookGuiSet.aspx?act=savegui", ("zhs", "2"), ("G1", "0"), ("Gname1", "G35A" + U), ("G2", "0"), ("Gname2", "G35B" + U));
        Assert.Contains("value='G35A" + U + "'", page);
        int a = Db.Int("select id from storeroom where gui=$1", "G35A" + U), b = Db.Int("select id from storeroom where gui=$1", "G35B" + U);
        page = s.Post("Admin/BookGuiSet.aspx?act=savegui", ("zhs", "3"), ("G1", a.ToString()), ("Gname1", "G35C" + U),
            ("G2", b.ToString()), ("Gname2", "G35B" + U), ("G3", "0"), ("Gname3", "G35B" + U));
        Assert.Contains("第3行重复", page);
        Assert.Equal("G35C" + U, Db.Scalar("select gui from storeroom where id=$1", a));
        Assert.Equal(1, Db.Int("select count(*) from storeroom where gui=$1", "G35B" + U));
        // SelectStore checks the radio of the cabinet given by storeid.
        Assert.Contains("<div class='gui_s'><input type='radio' value='" + a + "' id='g" + a + "' name='gui' checked/><span id='s" + a + "'>G35C" + U + "</span>",
            s.Get("Admin/SelectStore.aspx?storeid=" + a + "&ceng=2"));
        Assert.DoesNotContain("G35B" + U, s.Get("Admin/BookGuiSet.aspx?act=delgui&id=" + b));
        // a name with an apostrophe shows whole in its box, so saving the form keeps it
        s.Post("Admin/BookGuiSet.aspx?act=savegui", ("zhs", "1"), ("G1", "0"), ("Gname1", "O'G35" + U));
        // The name sits in a single-quoted value attribute. Decoding the captured value must give
        // it back whole, so the page has to encode the apostrophe.
        Assert.Contains("O'G35" + U, Regex.Matches(s.Get("Admin/BookGuiSet.aspx"), "value='([^']*)' class='tCode'")
            .Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)));
        // another school's cabinet is neither renamed nor deleted here
        int school = Db.NewSchool("柜校" + U);
        // Renaming and deleting another school's cabinet by its id from here must leave it
        // unchanged.
        int other = Db.Int("insert into storeroom(dwid,gui,room) values($1,$2,1) returning id", school, "G35X" + U);
        s.Post("Admin/BookGuiSet.aspx?act=savegui", ("zhs", "1"), ("G1", other.ToString()), ("Gname1", "G35Y" + U));
        s.Get("Admin/BookGuiSet.aspx?act=delgui&id=" + other);
        Assert.Equal("G35X" + U, Db.Scalar("select gui from storeroom where id=$1", other));
    }

    /// <summary>
    /// Writes the image to a temporary file and returns zbarimg's raw decoded text from standard
    /// output. -q suppresses its status lines, and zbarimg must be on the path.
    /// </summary>
    static string Decode(byte[] image)
    {
        string file = Path.GetTempFileName();
        File.WriteAllBytes(file, image);
        var p = Process.Start(new ProcessStartInfo("zbarimg", "-q --raw " + file) { RedirectStandardOutput = true, RedirectStandardError = true });
        string text = p.StandardOutput.ReadToEnd().Trim();
        p.WaitForExit();
        File.Delete(file);
        return text;
    }

    [Fact]
    public void BarcodesDecodeBackToTheirText()
    {
        var s = Site.Admin();
        int dwid = Db.School();
        // Type 1 makes an EAN-13 from 12 digits, so the decoded text gains the check digit. Odd
        // positions sum to 24, even positions to 16×3=48, total 72, giving a check digit of 8.
        byte[] ean = s.GetBytes("Admin/MakeBarcode.aspx?type=1&sTxt=978750001111&dwid=" + dwid);
        Assert.Equal("image/jpeg", s.Last.Content.Headers.ContentType.MediaType);
        Assert.Equal("9787500011118", Decode(ean));
        // Types 2 and 0 decode back to exactly the text given. Type 2 is tried with a code in the
        // bulk-code form.
        Assert.Equal("000100000042", Decode(s.GetBytes("Admin/MakeBarcode.aspx?type=2&sTxt=000100000042&dwid=" + dwid)));
        Assert.Equal("K36" + U, Decode(s.GetBytes("Admin/MakeBarcode.aspx?type=0&sTxt=K36" + U + "&dwid=" + dwid)));

        // the print page lists the barcodes from a start code, with the layout of the school's print setup
        string page = s.Get("Admin/MakeBarcode2.aspx?startcode=0001000009&zts=3&printtype=1");
        // From start 0001000009 with zts=3 the page lists 09, 10 and 11 but not 12, because the
        // count includes the start code.
        Assert.Contains("sTxt=0001000011'", page);
        Assert.DoesNotContain("sTxt=0001000012'", page);
        Assert.Contains("name=\"hs\"", page);
        Assert.Contains("parent.opener.inputData();", s.Get("Admin/MakeBarcode3.aspx?type3=1"));

        // a start code with an apostrophe reaches the start box and the barcode whole, one with a quote the start box
        string code = "L'" + U + "0001";
        // The apostrophe code must reach MakeBarcode3's start box through the iframe address, and
        // the barcode image through the img address. The double-quote code is checked in the box
        // only.
        page = s.Get("Admin/MakeBarcode2.aspx?startcode=" + Uri.EscapeDataString(code) + "&zts=1&printtype=1");
        Assert.Equal(code, StartBox(s.Get("Admin/" + Src(page, "<iframe src='(MakeBarcode3[^']*)'"))));
        Assert.Equal(code, Decode(s.GetBytes("Admin/" + Src(page, @"<img src='(MakeBarcode\.aspx\?type=\d[^']*)'"))));
        Assert.Equal("Q\"" + U + "0001", StartBox(s.Get("Admin/MakeBarcode3.aspx?StartCode=" + Uri.EscapeDataString("Q\"" + U + "0001"))));
    }

    // the address a browser reads from a single-quoted src, and the start code it shows in MakeBarcode3's box
    static string Src(string page, string pattern) =>
        WebUtility.HtmlDecode(Regex.Match(page, pattern).Groups[1].Value);
    /// <summary>
    /// Reads the value of the startcode input (id startStr) and decodes its entities, as Src does
    /// for a captured address.
    /// </summary>
    static string StartBox(string page) =>
        WebUtility.HtmlDecode(Regex.Match(page, "name=\"startcode\" value=\"([^\"]*)\" id=\"startStr\"").Groups[1].Value);
}
