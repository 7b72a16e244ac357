/*
 * Runs the admin pages for audio-video items, periodicals, the reading room and the accounts
 * ledgers against the school from Db.School(). New rows use codes ending in U, a suffix taken from
 * the clock. AvTitle and Periodical build the titles that the tests start from, and Card gives
 * each test its own reader card. Several tests add rows for another school directly in SQL, post
 * this school's edits or write-offs against them, and then check that those rows still hold their
 * inserted values.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

// Audio-video materials, periodicals, reading room and ledger (admin pages).
public class MaterialsTests
{
    /// <summary>
    /// The tick count without its first eight digits, fixed once for the whole class; e.g. ticks
    /// 638412345698765432 give 5698765432.
    /// </summary>
    static readonly string U = DateTime.Now.Ticks.ToString().Substring(8);

    // a student of the first school with a reader card; returns the card number
    static string Card(string name)
    {
        // The login name, the reader's name and the card number all carry U, and the card row is
        // inserted with userxz 0 for this student.
        int id = Db.NewStudent(Db.School(), "m" + name + U, "pw", name);
        Db.Int("insert into readercard(userid,userxz,jieshucard) values($1,0,$2) returning id", id, "MC" + name + U);
        return "MC" + name + U;
    }

    // an AV title catalogued by ISRC with copies; returns the title id
    static int AvTitle(Site s, string isrc, params string[] codes)
    {
        s.Post("Admin/SVin.aspx?act=save&sid=0", ("isrc", isrc), ("mvname", "音像" + isrc), ("isbn", ""), ("price", "12.5"),
            ("press", "音像社"), ("editor", ""), ("pressdate", "2020"), ("mvcontent", ""));
        int id = Db.Int("select id from mvjb where isrc=$1", isrc);
        var form = new List<(string, string)> { ("numberbook1", codes.Length.ToString()) };
        for (int i = 0; i < codes.Length; i++) { form.Add(("tCode" + (i + 1), codes[i])); form.Add(("mvshelf" + (i + 1), "G1")); }
        Assert.Contains("已添加成功", s.Post("Admin/SVin.aspx?act=schadd&xulie=1&id=" + id + "&isrc=" + isrc, form.ToArray()));
        return id;
    }

    [Fact]
    public void AvTitleGetsCopiesRefusesACodeInUseAndWritesOffAndRestoresACopy()
    {
        var s = Site.Admin();
        string isrc = "CNA01" + U + "/V";
        Assert.Contains("name=\"isrc\" size=\"30\" value=\"\"", s.Get("Admin/SVin.aspx"));   // an empty search, no item chosen
        Assert.Contains("系统无此音像资料", s.Post("Admin/SVin.aspx?act=find", ("isrc", isrc)));
        int id = AvTitle(s, isrc, "AV1" + U, "AV2" + U);
        string page = s.Get("Admin/SVin.aspx?isrc=" + isrc + "&id=" + id);
        Assert.Contains("value=\"AV2" + U + "\"", page);
        Assert.Contains("value=\"库存\"", page);
        // the add form's check starts at its first field (tCode3) and skips fields it lacks
        Assert.Contains("alert(\"学校藏书号3无内容", page);
        Assert.DoesNotContain("if (trim(document.form2.tCode4.value)", page);
        // With xulie=3 the single field is tCode3, and the code already used by the first copy is
        // refused with that field number in the message.
        Assert.Contains("系统中已存在学校收藏号3", s.Post("Admin/SVin.aspx?act=schadd&xulie=3&id=" + id + "&isrc=" + isrc,
            ("numberbook1", "1"), ("tCode3", "AV1" + U), ("mvshelf3", "G1")));
        int copy = Db.Int("select id from mvunit where tcode=$1", "AV2" + U);
        // modi=del writes the copy off and the page then marks it written off; modi=ondel brings
        // it back.
        Assert.Contains("value=\"注销\"", s.Post("Admin/SVin.aspx?act=schsave&modi=del&isrc=" + isrc + "&id=" + id + "&mvunitid=" + copy));
        Assert.Contains("恢复正常", s.Post("Admin/SVin.aspx?act=schsave&modi=ondel&isrc=" + isrc + "&id=" + id + "&mvunitid=" + copy));
        // The restored copy must be in state 5, the same state the other school's copies below are
        // created with.
        Assert.Equal(5, Db.Int("select state from mvunit where id=$1", copy));
        // ti=2 picks the tCode2/mvshelf2 pair, so the code stays the same and only the shelf
        // changes, to G7.
        s.Post("Admin/SVin.aspx?act=schsave&modi=true&isrc=" + isrc + "&id=" + id + "&ti=2&mvunitid=" + copy, ("tCode2", "AV2" + U), ("mvshelf2", "G7"));
        Assert.Equal("G7", Db.Scalar("select mvshelf from mvunit where id=$1", copy));
        // a copy lent to a reader whose id is beyond 32767 is listed
        Db.Scalar("update mvunit set state=1,reader=40000 where id=$1", copy);
        Assert.Contains("value=\"已借\"", s.Get("Admin/SVin.aspx?isrc=" + isrc + "&id=" + id));
        // another unit's copy is not this unit's to write off or edit
        int other = Db.NewSchool("mat" + U);
        int foreign = Db.Int("insert into mvunit(dwid,mvid,tcode,reader,state,mvshelf,thetime) values($1,$2,$3,0,5,'G9',now()) returning id", other, id, "AVO" + U);
        s.Post("Admin/SVin.aspx?act=schsave&modi=del&isrc=" + isrc + "&id=" + id + "&mvunitid=" + foreign);
        s.Post("Admin/SVin.aspx?act=schsave&modi=true&isrc=" + isrc + "&id=" + id + "&ti=1&mvunitid=" + foreign, ("tCode1", "AVN" + U), ("mvshelf1", "G2"));
        // State, shelf and code must all keep the values inserted above, so neither the write-off
        // nor the edit reached the other unit's row.
        Assert.Equal("5 G9 AVO" + U, Db.Scalar("select state||' '||mvshelf||' '||tcode from mvunit where id=$1", foreign));
    }

    [Fact]
    public void AvCopyIsLentAndReturnedButNotToAnUnknownCardNorWhenWrittenOff()
    {
        var s = Site.Admin();
        string card = Card("影"), code = "AVL" + U;
        int title = AvTitle(s, "CNB02" + U + "/V", code, code + "X");
        // the same code on another unit's copy and on a written-off copy of this unit
        int other = Db.NewSchool("mav" + U);
        // One statement inserts two more copies with the same code: state 5 under the other school
        // and state 8 under this school. Together with the copy from AvTitle, three rows now share
        // the code.
        Db.Scalar("insert into mvunit(dwid,mvid,tcode,reader,state,mvshelf,thetime) values($1,$3,$4,0,5,'G1',now()),($2,$3,$4,0,8,'G1',now())", other, Db.School(), title, code);
        int gone = Db.Int("select id from mvunit where tcode=$1 and state=8", code);
        Assert.Contains("借音像资料成功", s.Post("Admin/SVout.aspx?act=find", ("readcode", card), ("schcode", code)));
        // Exactly one of the three rows may be in state 1, the state used above for a lent copy,
        // so the loan touches neither the other school's copy nor the written-off one.
        Assert.Equal(1, Db.Int("select count(*) from mvunit where tcode=$1 and state=1", code));
        Assert.Contains("当前借音像", s.Get("Admin/SVout.aspx?act=find&readcode=" + card + "&sb=" + code));
        Assert.Contains("还音像资料成功", s.Post("Admin/SVout.aspx?act=find", ("readcode", card), ("schcode", code)));
        Assert.Equal(0, Db.Int("select reader from mvunit where tcode=$1 and state=5", code));
        // The written-off copy must still be in state 8 after the loan and the return.
        Assert.Equal(8, Db.Int("select state from mvunit where id=$1", gone));
        Assert.Contains("无效的借阅人", s.Post("Admin/SVout.aspx?act=find", ("readcode", "NO" + card), ("schcode", code)));
        // The second copy, code plus X, is written off in SQL so that the next loan of it must be
        // refused.
        Db.Int("update mvunit set state=8 where tcode=$1 returning id", code + "X");
        Assert.Contains("学校无此音像资料！或已注销！", s.Post("Admin/SVout.aspx?act=find", ("readcode", card), ("schcode", code + "X")));
    }

    [Fact]
    public void AvCopiesAreFoundEditedLostAndRestored()
    {
        var s = Site.Admin();
        string isrc = "CNC03" + U + "/V", code = "AVG" + U;
        int title = AvTitle(s, isrc, code);
        int copy = Db.Int("select id from mvunit where tcode=$1", code);
        // A search by ISRC must count exactly one copy.
        Assert.Contains("总计1本书", s.Post("Admin/SVgl.aspx", ("ftxt", isrc), ("fziduan", "isrc"), ("fstate", "9")));
        string edit = s.Get("Admin/SVgl.aspx?fziduan=isrc&ftxt=" + isrc + "&EdittCode=" + code);
        // The edit view for that code must carry the report-lost link for this copy's id.
        Assert.Contains("modi=guashi&id=" + copy, edit);
        Assert.DoesNotContain("getElementById(\"bookname\")", edit);   // checkedit reads only the form's fields (the name is text)
        // modi=guashi marks the copy lost, after which a search with fstate 4 lists it; modi=huifu
        // then returns it to state 5.
        s.Get("Admin/SVgl.aspx?modi=guashi&id=" + copy);
        Assert.Contains("挂失", s.Post("Admin/SVgl.aspx", ("ftxt", isrc), ("fziduan", "isrc"), ("fstate", "4")));
        s.Get("Admin/SVgl.aspx?modi=huifu&id=" + copy);
        Assert.Equal(5, Db.Int("select state from mvunit where id=$1", copy));
        // One editlist post changes the title's press and the copy's shelf together, with mvid and
        // mvunitid picking the two rows.
        s.Post("Admin/SVgl.aspx?editlist=true&order=id&dqpage=1", ("mvshelf", "G5"), ("press", "新社"), ("pressdate", "2021"), ("price", "20"),
            ("editor", "王"), ("textjie", "简介"), ("mvid", title.ToString()), ("mvunitid", copy.ToString()));
        Assert.Equal("新社", Db.Scalar("select press from mvjb where id=$1", title));
        Assert.Equal("G5", Db.Scalar("select mvshelf from mvunit where id=$1", copy));
        // A price holding text is refused, and the title keeps the press from the last accepted
        // edit.
        Assert.Contains("单价不合法", s.Post("Admin/SVgl.aspx?editlist=true&order=id&dqpage=1", ("mvshelf", "G6"), ("press", "又改"), ("pressdate", "2021"),
            ("price", "12元"), ("editor", "王"), ("textjie", "简介"), ("mvid", title.ToString()), ("mvunitid", copy.ToString())));
        Assert.Equal("新社", Db.Scalar("select press from mvjb where id=$1", title));
        Db.Scalar("update mvjb set price=null where id=$1", title);   // a title with no price is listed
        Assert.Contains("总计1本书", s.Post("Admin/SVgl.aspx", ("ftxt", isrc), ("fziduan", "isrc"), ("fstate", "9")));
        Db.Scalar("update mvjb set price=20 where id=$1", title);   // priced again: Zwout's ledger reads every price
        // another school's copy and title are neither reported lost nor edited
        int other = Db.Int("insert into mvjb(isrc,mvname,press) values($1,'别校音像','别社') returning id", "CNX03" + U);
        // The copy belongs to the unit id one above this school's.
        int otherCopy = Db.Int("insert into mvunit(dwid,mvid,tcode,state,mvshelf) values($1,$2,$3,5,'Z9') returning id", Db.School() + 1, other, "AVX" + U);
        s.Get("Admin/SVgl.aspx?modi=guashi&id=" + otherCopy);
        s.Post("Admin/SVgl.aspx?editlist=true&order=id&dqpage=1", ("mvshelf", "G5"), ("press", "新社"), ("pressdate", "2021"), ("price", "20"),
            ("editor", "王"), ("textjie", "简介"), ("mvid", other.ToString()), ("mvunitid", otherCopy.ToString()));
        // The copy must still be in state 5 on shelf Z9 and the title must keep its press, so
        // neither the lost report nor the edit took effect.
        Assert.Equal(5, Db.Int("select state from mvunit where id=$1 and mvshelf='Z9'", otherCopy));
        Assert.Equal("别社", Db.Scalar("select press from mvjb where id=$1", other));
    }

    // a periodical subscribed, returns its id
    static int Periodical(Site s, string issn, string zqishu = "12")
    {
        (string, string)[] form = { ("issn", issn), ("cn", "31-" + U), ("qikanname", "期刊" + issn), ("zhuban", ""), ("chubanren", ""),
            ("cyfcode", ""), ("oyfcode", ""), ("zdnian", "2016"), ("zqishu", zqishu), ("price", "6"), ("newzd", "新增征定") };
        Assert.Contains("新增成功", s.Post("Admin/qikanin.aspx", form));
        Assert.Contains("已经存在该期刊，请执行续定！", s.Post("Admin/qikanin.aspx", form));
        return Db.Int("select id from qikan where issn=$1 and dwid=$2", issn, Db.School());
    }

    [Fact]
    public void PeriodicalIsSubscribedEditedRenewedAndReceivesIssues()
    {
        var s = Site.Admin();
        string issn = "1007-" + U;
        // another school takes the same periodical: this school subscribes too, and cannot edit that school's record
        int school = Db.NewSchool("刊校" + U);
        // The other school's row exists first, and this school's subscription for the same ISSN
        // must still be accepted below.
        int other = Db.Int("insert into qikan(dwid,issn,qikanname,zqishu) values($1,$2,'别校期刊',12) returning id", school, issn);
        int id = Periodical(s, issn);
        // The edit names the other school's row in editid, and that row's name must stay the same.
        s.Post("Admin/qikanin.aspx?editlist=true", ("issn", issn), ("cn", "31-1"), ("qikanname", "改名 "), ("zhuban", ""), ("chubanren", ""),
            ("cyfcode", ""), ("oyfcode", ""), ("zqishu", "24"), ("price", "7"), ("editid", other.ToString()));
        Assert.Equal("别校期刊", Db.Scalar("select qikanname from qikan where id=$1", other));
        // the total of issues may be left blank, as the form offers it
        Assert.Equal(0, Db.Int("select zqishu from qikan where id=$1", Periodical(s, "1008-" + U, "")));
        // cz=in opens the issue-receiving form, whose action posts to qikanin=true.
        Assert.Contains("action=\"?qikanin=true\"", s.Get("Admin/qikanin.aspx?inid=" + id + "&cz=in"));
        s.Post("Admin/qikanin.aspx?qikanin=true", ("tCode", "QA" + U), ("qihao", "1"), ("inid", id.ToString()));
        s.Post("Admin/qikanin.aspx?qikanin=true", ("tCode", "QB" + U), ("qihao", "2"), ("inid", id.ToString()));
        // With 12 issues subscribed, two receipts must leave ydqishu at 2 and wdqishu at 10.
        Assert.Equal(10, Db.Int("select wdqishu from qikan where id=$1 and ydqishu=2", id));
        // An edit of this school's own row does take effect, and the new name shows on the list
        // page.
        s.Post("Admin/qikanin.aspx?editlist=true", ("issn", issn), ("cn", "31-1"), ("qikanname", "改名 "), ("zhuban", ""), ("chubanren", ""),
            ("cyfcode", ""), ("oyfcode", ""), ("zqishu", "24"), ("price", "7"), ("editid", id.ToString()));
        Assert.Contains("改名", s.Get("Admin/qikanin.aspx"));
        s.Post("Admin/qikanin.aspx?xuding=true", ("issn", issn), ("cn", "31-1"), ("qikanname", "改名 "), ("zhuban", ""), ("chubanren", ""),
            ("cyfcode", ""), ("oyfcode", ""), ("zdnian", "2017"), ("zqishu", "12"), ("price", "7"));
        // Renewal for 2017 must leave exactly one row for this ISSN with that year.
        Assert.Equal(1, Db.Int("select count(*) from qikan where issn=$1 and zdnian='2017'", issn));
    }

    [Fact]
    public void PeriodicalIssueIsLentAndReturned()
    {
        var s = Site.Admin();
        string card = Card("刊"), code = "QL" + U;
        int id = Periodical(s, "2008-" + U);
        s.Post("Admin/qikanin.aspx?qikanin=true", ("tCode", code), ("qihao", "3"), ("inid", id.ToString()));
        // Lending and returning use the same post, and the answer says which one happened.
        Assert.Contains("期刊借成功", s.Post("Admin/qikanout.aspx?act=find", ("readcode", card), ("schcode", code)));
        Assert.Contains("当前借期刊", s.Get("Admin/qikanout.aspx?act=find&readcode=" + card + "&sb=" + code));
        Assert.Contains("期刊还成功", s.Post("Admin/qikanout.aspx?act=find", ("readcode", card), ("schcode", code)));
        // After the return the issue is back in state 5 with reader 0.
        Assert.Equal(0, Db.Int("select reader from qklist where tcode=$1 and state=5", code));
        Assert.Contains("学校图书库无此期刊", s.Post("Admin/qikanout.aspx?act=find", ("readcode", card), ("schcode", "NO" + code)));
    }

    [Fact]
    public void ReaderChecksIntoTheReadingRoomAndOutWithTheMinutesAndIsFound()
    {
        var s = Site.Admin();
        string card = Card("阅");
        // The first post for a card checks the reader in, and the visit stays open with outthetime
        // 2000-01-01, the mark the next query looks for.
        Assert.Contains("阅", s.Post("Admin/Yueinout.aspx?act=find", ("readcode", card)));
        Assert.Equal(1, Db.Int("select count(*) from yuelanview where jieshucard=$1 and outthetime='2000-01-01'", card));
        // Moving the check-in time back 25 minutes makes the next post, a check-out, report 25
        // minutes.
        Db.Int("update yuelan set inthetime=inthetime - interval '25 minutes' where readerid=(select userid from readercard where jieshucard=$1) returning id", card);
        Assert.Contains("25分钟", s.Post("Admin/Yueinout.aspx?act=find", ("readcode", card)));
        Assert.Contains("无效的借阅人", s.Post("Admin/Yueinout.aspx?act=find", ("readcode", "NO" + card)));
        // a stay of 30 days is counted in minutes too
        s.Post("Admin/Yueinout.aspx?act=find", ("readcode", card));
        // Only the open visit, whose outthetime is still 2000-01-01, is moved back; 30 days are 30
        // × 24 × 60 = 43200 minutes.
        Db.Int("update yuelan set inthetime=inthetime - interval '30 days' where outthetime='2000-01-01' and readerid=(select userid from readercard where jieshucard=$1) returning id", card);
        Assert.Contains("43200分钟", s.Post("Admin/Yueinout.aspx?act=find", ("readcode", card)));
        // the visits are found by the reader's class
        Assert.Contains("25分钟", s.Post("Admin/Yuefind.aspx", ("ftxt", "m阅" + U + "班"), ("fziduan", "ban")));
        // more than 20 visits (the two above and 20 more): 20 on the first page, the rest on the second
        Db.Scalar("insert into yuelan(dwid,readerid,inthetime,outthetime,zthetime) select $1,userid,now(),now(),'0' from readercard, generate_series(1,20) where jieshucard=$2", Db.School(), card);
        // The class text holds non-ASCII characters and is put into the query string by hand, so
        // it is escaped first; the page number is appended per request.
        string found = "Admin/Yuefind.aspx?fziduan=ban&ftxt=" + Uri.EscapeDataString("m阅" + U + "班") + "&dqpage=";
        // Each result row starts with <tr height="40">, so splitting on it and subtracting one
        // counts the rows; 22 visits must give 20 and 2.
        Assert.Equal(new[] { 20, 2 }, new[] { 1, 2 }.Select(p => s.Get(found + p).Split("<tr height=\"40\">").Length - 1));
        // a reader whose name has an apostrophe is found by it
        Db.Scalar("insert into yuelan(dwid,readerid,inthetime,outthetime,zthetime) values($1,$2,now(),now(),'0')", Db.School(), Db.NewStudent(Db.School(), "mo" + U, "pw", "O'阅" + U));
        string page = s.Post("Admin/Yuefind.aspx", ("ftxt", "O'阅" + U), ("fziduan", "userTruename"));
        Assert.Contains("<td>O'阅" + U + "</td>", page);
        // its page link finds it again, and the search box keeps the text as typed
        Assert.Contains("<td>O'阅" + U + "</td>", s.Get("Admin/Yuefind.aspx" + WebUtility.HtmlDecode(Regex.Match(page, "href=\"(\\?dqpage=1[^\"]*)\"").Groups[1].Value)));
        // The search box value, once HTML-decoded, must equal the name with its apostrophe.
        Assert.Equal("O'阅" + U, WebUtility.HtmlDecode(Regex.Match(page, "name=\"ftxt\" type=\"txt\" value=\"([^\"]*)\"").Groups[1].Value));
    }

    [Fact]
    public void IncomeAndExpenseAreEnteredAndBalancedInTheLedgers()
    {
        var s = Site.Admin();
        Assert.Contains("收入" + U, s.Post("Admin/Zwin.aspx?act=in", ("seleclass", "其他"), ("zy", "收入" + U), ("price", "100.5"), ("radiobutton", "收入")));
        s.Post("Admin/Zwin.aspx?act=in", ("seleclass", "其他"), ("zy", "支出" + U), ("price", "30"), ("radiobutton", "支出"));
        string ledger = s.Post("Admin/Zwout.aspx?act=out", ("select", "rckz"));
        Assert.Contains("支出" + U, ledger);
        // The expected balance is income minus expense over all of this school's rckz rows, not
        // just the two posted here; with only these two it would be 100.5 − 30 = 70.5.
        decimal balance = Convert.ToDecimal(Db.Scalar("select sum(case when sz='收入' then price else -price end) from rckz where dwid=$1", Db.School()));
        // The first table of the ledger must end with a cell holding that balance, formatted with
        // at most two decimals.
        Assert.EndsWith(">" + balance.ToString("0.##") + "</td></tr></table>", ledger.Substring(0, ledger.IndexOf("</table>") + 8));
        // The periodical and audio-video ledgers are chosen with the same post through the select
        // field.
        Assert.Contains("期刊账簿", s.Post("Admin/Zwout.aspx?act=out", ("select", "qikan")));
        Assert.Contains("音像品账簿", s.Post("Admin/Zwout.aspx?act=out", ("select", "mvview")));
        Assert.Contains("eSourceList.aspx", s.Get("Admin/dianzigl.aspx"));
    }
}
