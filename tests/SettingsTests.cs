/*
 * Tests school-admin pages in a new school from Own.School: admin users, borrowing limits, print
 * layout and the system log. SaveAdmin posts the admin edit form. Form scrapes a settings page
 * into the fields a browser would post back, and Value reads one input from a page. Results are
 * checked on the pages and, for circulation, by lending a book stored through Db.
 */
using System.Text.RegularExpressions;
using Xunit;

// Admin users, settings and print layout, the system log.
// Each test works in a school of its own (Own in ReaderAdminTests.cs).
public class SettingsTests
{
    /// <summary>
    /// This suffix keeps user names and school names unique between runs that share one database.
    /// </summary>
    static string U => Own.U;

    /// <summary>
    /// Id 0 creates a new user, and room 2 shows in the list as 第2图书室.
    /// </summary>
    static string SaveAdmin(Site s, string id, string user, string name, string pw, string pw2) =>
        s.Post("Admin/AdminEdit.aspx?act=savepassword&id=" + id, ("usertruename", name), ("username", user),
            ("newpassword1", pw), ("newpassword2", pw2), ("room", "2"));

    // the text inputs and checkboxes of a settings form, as a browser posts them back
    static (string, string)[] Form(string page) =>
        Regex.Matches(page, @"name=""(\w+)"" value=""([^""]*)""").Select(m => (m.Groups[1].Value, m.Groups[2].Value))
        .Concat(Regex.Matches(page, @"name='(\w+)' value='ON' ?checked").Select(m => (m.Groups[1].Value, "ON")))
        .Where(f => f.Item1 != "inputOK").ToArray();

    /// <summary>
    /// A missing input gives "", because a failed Match has empty groups; only double-quoted
    /// attributes are read.
    /// </summary>
    static string Value(string page, string name) => Regex.Match(page, "name=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value;

    [Fact]
    public void SchoolAdminAddsEditsAndDeletesAnAdminUser()
    {
        var (s, _) = Own.School("sa");
        string user = "op" + U;
        Assert.Contains("action=\"?act=savepassword&id=0\"", s.Get("Admin/AdminEdit.aspx?act=addnew"));
        Assert.Contains("新用户的密码不可以为空！", SaveAdmin(s, "0", user, "操作员" + U, "", ""));
        Assert.Contains("两次输入的密码不一致", SaveAdmin(s, "0", user, "操作员" + U, "secret1", "secret2"));
        Assert.Contains("密码长度至少要六位！", SaveAdmin(s, "0", user, "操作员" + U, "abc", "abc"));
        // sa plus U is the school admin that Own.School made, so the user name clashes.
        Assert.Contains("这个用户名已经有人使用！", SaveAdmin(s, "0", "sa" + U, "操作员" + U, "secret1", "secret1"));
        Assert.Contains("保存完毕！", SaveAdmin(s, "0", user, "操作员" + U, "secret1", "secret1"));
        string list = s.Get("Admin/AdminUser.aspx");
        Assert.Contains("<td>" + user + "</td>", list);
        Assert.Contains("第2图书室", list);
        // (?:.|\n)*? spans line breaks and stops at the first edit link after this user's cell.
        string id = Regex.Match(list, "<td>" + user + @"</td>(?:.|\n)*?AdminEdit.aspx\?id=(\d+)").Groups[1].Value;
        // The user name is new but the true name is taken, so the true name alone is refused.
        Assert.Contains("这个名字已经有人使用！", SaveAdmin(s, "0", "op2" + U, "操作员" + U, "secret1", "secret1"));
        Assert.Contains("value=\"" + user + "\"", s.Get("Admin/AdminEdit.aspx?id=" + id));
        // the menu's 修改密码 opens his own record
        string mine = Regex.Match(s.Get("Admin/Left.aspx"), "href=\"([^\"]*)\" target=\"main\">修改密码").Groups[1].Value;
        Assert.Contains("name=\"username\" value=\"sa" + U + "\"", s.Get("Admin/" + mine));

        // the new user logs in; with power 4 he edits only himself
        var op = Site.Admin(user, "secret1");
        op.Get("Admin/AdminUser.aspx");
        // Last is the request after redirects, so a user with power 4 asking for the list lands on
        // his own edit page.
        Assert.EndsWith("AdminEdit.aspx", op.Last.RequestMessage.RequestUri.AbsolutePath);
        Assert.Contains("保存完毕！", SaveAdmin(op, "0", user, "", "secret9", "secret9"));
        Assert.Contains("location='Default.aspx'", new Site().PostCoded("Admin/Login.aspx?act=login", ("logintype", "1"), ("username", user), ("password", "secret9")));

        s.Get("Admin/AdminUser.aspx?act=del&id=" + id);
        Assert.DoesNotContain("<td>" + user + "</td>", s.Get("Admin/AdminUser.aspx"));
    }

    [Fact]
    public void BorrowingLimitsAndPrintLayoutAreSavedAndReadBack()
    {
        var (s, dwid) = Own.School("sb");
        Assert.Contains("保存完毕！", s.Post("Admin/SystemSet.aspx?act=save", ("maxbook_stu", "0"), ("maxbook_tea", "7"), ("maxday_stu", "21"), ("maxday_tea", "45")));
        string sys = s.Get("Admin/SystemSet.aspx");
        Assert.Equal(new[] { "0", "7", "21", "45" }, new[] { "maxbook_stu", "maxbook_tea", "maxday_stu", "maxday_tea" }.Select(k => Value(sys, k)));
        // a number left blank is refused with a message, and nothing is saved
        Assert.Contains("输入数据格式有误，请检查后提交", s.Post("Admin/SystemSet.aspx?act=save", ("maxbook_stu", "3"), ("maxbook_tea", ""), ("maxday_stu", "21"), ("maxday_tea", "45")));
        // The refused save must not have written 3, so the earlier 0 stays.
        Assert.Equal("0", Value(s.Get("Admin/SystemSet.aspx"), "maxbook_stu"));
        // circulation applies the student limit saved here
        int reader = Db.NewStudent(dwid, "sbr" + U, "pw");
        int info = Db.Int("insert into bookinfo(barcode,bookname) values($1,'限借书') returning id", "97870" + U);
        Db.Scalar("insert into books(dwid,infoid,tcode,thetime) values($1,$2,$3,now())", dwid, info, "SB" + U);
        string lend = "Admin/BooksServicesBook.aspx?readerid=" + reader + "&tCode=SB" + U;
        // The limit is 0 and the reader has no loans, so this first loan is refused; with the
        // limit at 1 it succeeds.
        Assert.Contains("超出最大借书数", s.Get(lend));
        s.Post("Admin/SystemSet.aspx?act=save", ("maxbook_stu", "1"), ("maxbook_tea", "7"), ("maxday_stu", "21"), ("maxday_tea", "45"));
        Assert.Contains("借书成功", s.Get(lend));

        // the print layouts of labels and barcodes, read back through PrintSetup
        var form = Form(s.Get("Admin/BaseSet.aspx")).Where(f => !f.Item1.StartsWith("tm") && !f.Item1.StartsWith("bq")).ToList();
        form.AddRange(new[] { ("tmHs", "12"), ("tmLs", "4"), ("tmFontSize", "11"), ("tmPtm", "ON"), ("bqHs", "6"), ("bqLs", "3"), ("bqFontSize", "9"), ("bqPfx", "ON") });
        Assert.Contains("保存完毕！", s.Post("Admin/BaseSet.aspx?act=save", form.ToArray()));
        string set = s.Get("Admin/BaseSet.aspx");
        Assert.Equal(new[] { "12", "4", "11", "6", "3", "9" }, new[] { "tmHs", "tmLs", "tmFontSize", "bqHs", "bqLs", "bqFontSize" }.Select(k => Value(set, k)));
        Assert.Contains("name='tmPtm' value='ON' checked", set);
        Assert.DoesNotContain("name='tmPbookName' value='ON'checked", set);
        // The page writes checked both with and without a space before it; Form's ` ?checked`
        // accepts both.
        Assert.Contains("name='bqPfx' value='ON'checked", set);
        // a number left blank is refused with a message, and nothing is saved
        var blank = Form(set).Select(f => f.Item1 == "tmHs" ? (f.Item1, "") : f.Item1 == "maxdays_tea" ? (f.Item1, "33") : f).ToArray();
        Assert.Contains("输入数据格式有误，请检查后提交", s.Post("Admin/BaseSet.aspx?act=save", blank));
        Assert.NotEqual("33", Value(s.Get("Admin/BaseSet.aspx"), "maxdays_tea"));
    }

    [Fact]
    public void LoginsAndSettingChangesAppearInTheSystemLog()
    {
        var (s, _) = Own.School("sc");
        Assert.Contains("sc" + U + "进入系统。", s.Get("Admin/systemlog.aspx"));
        // The unchanged form is posted back, so the save changes no value but still writes a log
        // line.
        s.Post("Admin/SystemSet.aspx?act=save", Form(s.Get("Admin/SystemSet.aspx")));
        string log = s.Get("Admin/systemlog.aspx");
        Assert.Matches(@"<td>127\.0\.0\.1</td><td>[^<]+</td><td>sc" + U + "</td><td>修改系统设置。</td>", log);
    }
}
