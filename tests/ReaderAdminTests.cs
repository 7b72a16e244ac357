using System.Text.RegularExpressions;
using Xunit;

// Readers and cards, a reader edited by the admin, batch import, departments and classes, grades.
// Each test works in a school of its own (its readers stay inside the free licence tier, its settings its own).
public static class Own
{
    public static readonly string U = (DateTime.Now.Ticks / 10000 % 1000000).ToString();

    // a new school with its own school admin, logged in; the site's first school is made first
    public static (Site, int) School(string admin)
    {
        Db.School();
        int dwid = Db.NewSchool("校" + admin + U);
        Db.Scalar("insert into dwinfo(dwid,nameshort) values($1,'校')", dwid);
        Db.Scalar("insert into adminuser(dwid,username,password,userpower,usertruename,room) values($1,$2,'pw',5,'校长',1)", dwid, admin + U);
        return (Site.Admin(admin + U, "pw"), dwid);
    }

    // a class (yk_ban) under a new grade of school dwid; returns its id
    public static int Class(int dwid, string name)
    {
        int lj = Db.Int("insert into yk_lj(ljxz,ljname,nian,dw) values('其它',$1,2026,$2) returning id", "级" + name + U, dwid);
        return Db.Int("insert into yk_ban(dwid,nj,lj,ban,rs) values($1,$2,$3,$4,30) returning id", dwid, lj, "级" + name + U, name);
    }
}

public class ReaderAdminTests
{
    static string U => Own.U;

    static string SaveReader(Site s, int ban, string name, string user, string pw, string pw2, string id = "0") =>
        s.Post("Users/StudentInfo.aspx?act=savestu", ("id", id), ("ban", ban.ToString()), ("truename", name), ("username", user),
            ("password", pw), ("password2", pw2), ("sex", "女"), ("birthday", "2012-5-6"), ("sfz", ""), ("qq", ""), ("phone", ""), ("address", ""));

    static string Find(Site s, string xm = "", string jsz = "", int banid = -1) =>
        s.Post("Users/JieShuZheng.aspx?act=find", ("jsz", jsz), ("xm", xm), ("banid", banid.ToString()));

    // the reader ids of a result list, from its delete links
    static List<string> Ids(string list) => Regex.Matches(list, @"\?act=del&id=(\d+)").Select(m => m.Groups[1].Value).ToList();

    [Fact]
    public void AdminAddsAndEditsAReaderWithHisCard()
    {
        var (s, dwid) = Own.School("ra");
        int ban = Own.Class(dwid, "读班");
        Assert.Contains("<select name='ban'>", s.Get("Users/StudentInfo.aspx?bid=" + ban));
        Assert.Contains("两次密码输入不一致", SaveReader(s, ban, "赵" + U, "zhao" + U, "pw1234", "pw9999"));
        Assert.Contains("真实姓名不可以空", SaveReader(s, ban, "", "zhao" + U, "pw1234", "pw1234"));
        Assert.Contains("保存成功！", SaveReader(s, ban, "赵" + U, "zhao" + U, "pw1234", "pw1234"));
        string list = Find(s, xm: "赵" + U);
        string id = Assert.Single(Ids(list));
        Assert.Matches(@">1\d{3}0*" + id + "<", list);   // the card the save gave him: 1 + school + id
        // an edit without a password keeps the old one
        Assert.Contains("zhao" + U, s.Get("Users/StudentInfo.aspx?id=" + id));
        Assert.Contains("保存成功！", SaveReader(s, ban, "赵改" + U, "zhao" + U, "", "", id));
        Assert.Equal("pw1234", Db.Scalar("select password from bbt_students where id=$1", int.Parse(id)));
        Assert.Contains("赵改" + U, Find(s, banid: ban));
    }

    [Fact]
    public void AdminFindsReadersChangesCardsResetsPasswordsAndDeletes()
    {
        var (s, dwid) = Own.School("rb");
        int ban = Own.Class(dwid, "证班");
        SaveReader(s, ban, "钱" + U, "qian" + U, "pw1234", "pw1234");
        SaveReader(s, ban, "孙" + U, "sun" + U, "pw1234", "pw1234");
        Assert.Contains("您必须设置一个查询条件！", Find(s));
        var ids = Ids(Find(s, banid: ban));
        Assert.Equal(2, ids.Count);
        string qian = Ids(Find(s, xm: "钱" + U)).Single(), sun = ids.Single(i => i != qian);

        // the card edit box, then a new card; the card finds him
        Assert.Contains("id=\"newjsz\"", s.Get($"Users/JieShuZheng.aspx?act=find&act2=edit&banid={ban}&userid={qian}&userxz=0"));
        string card = "QC" + U;
        s.Post($"Users/JieShuZheng.aspx?act=savejsz&xm=&jsz=&banid={ban}&userid={qian}&userxz=0", ("newjsz", card));
        Assert.Contains("钱" + U, Find(s, jsz: card));
        Assert.Contains("这个卡已经被别人用了！", s.Post($"Users/JieShuZheng.aspx?act=savejsz&xm=&jsz=&banid={ban}&userid={sun}&userxz=0", ("newjsz", card)));
        Assert.Contains("修改借书证：", s.Get("Admin/systemlog.aspx"));

        // the reset password is 123456: the open lock
        string list = s.Get($"Users/JieShuZheng.aspx?act=find&act2=resetpass&xm=&jsz=&banid={ban}&userid={qian}&userxz=0");
        Assert.Contains("ykunlock", list);

        foreach (var i in ids) s.Get("Users/JieShuZheng.aspx?act=del&id=" + i);
        Assert.Contains("共找到0人", Find(s, banid: ban));
    }

    [Fact]
    public void AdminImportsStudentsIntoAClass()
    {
        var (s, dwid) = Own.School("rc");
        int ban = Own.Class(dwid, "导班");
        Assert.Contains("value='" + ban + "'", s.Get("Users/StudentInputAll.aspx?ban=" + ban));
        // what the paste box's inputOK() posts: 学籍号, 姓名, 身份证件号, 班级名称, 性别, 民族, 出生年月, one row a line
        string pw = U.PadLeft(6, '0');
        string rows = $"X1\t周一{U}\t110101201201{pw}\t\t男\t汉\t20120101\t\r\n" +
                      $"X2\t周二{U}\t\t\t女\t回\t20120202\t\r\n" +
                      $"X3\t周三{U}\t\t\t男\t汉\t20120303\t\r\n";
        // and the row of the sample sheet 下载样表 links, as it stands
        rows += string.Concat(Regex.Matches(s.Get("Users/studentinfo.xls"), "<td>([^<]*)</td>").Skip(7).Select(m => m.Groups[1].Value + "\t")) + "\r\n";
        Assert.Contains("请先选择一个班。", s.Post("Users/StudentInputAll.aspx?act=save", ("ban", "0"), ("studentdata", rows)));
        Assert.Contains("成功添加（或者修改）4条。", s.Post("Users/StudentInputAll.aspx?act=save", ("ban", ban.ToString()), ("studentdata", rows)));
        string list = Find(s, banid: ban);
        Assert.Contains("共找到4人", list);
        Assert.Contains("周二" + U, list);
        // a long id card number is the user name, its last six digits the password
        Assert.Equal(pw, Db.Scalar("select password from bbt_students where username=$1", "110101201201" + pw));
        // a birth of year and month only, or with dashes, is read too; a name with < and & is listed as text
        Assert.Contains("成功添加（或者修改）2条。", s.Post("Users/StudentInputAll.aspx?act=save", ("ban", ban.ToString()),
            ("studentdata", $"X5\t周<五>&{U}\t\t\t男\t汉\t201205\t\r\nX6\t周六{U}\t\t\t女\t汉\t2012-06-07\t\r\n")));
        Assert.Equal("2012-05-01|2012-06-07", Db.Scalar("select string_agg(to_char(birthday,'YYYY-MM-DD'),'|' order by xjcode) from bbt_students where xjcode in ('X5','X6') and banid=$1", ban));
        Assert.Contains("<td>周&lt;五&gt;&amp;" + U + "</td>", Find(s, banid: ban));
    }

    [Fact]
    public void AdminMakesDepartmentsAndClassesAndKeepsGrades()
    {
        var (s, _) = Own.School("rd");
        string dept = "部门" + U;
        Assert.Contains("?act=savelj", s.Get("Users/Students.aspx?act=newlj"));
        string box = s.Post("Users/Students.aspx?act=savelj", ("ljname", dept));
        string nj = Regex.Match(box, "<option value=\"(\\d+)\"[^>]*>" + dept + "<").Groups[1].Value;
        Assert.NotEqual("", nj);
        Assert.Contains("子部门名不可以为空！", s.Post("Users/Students.aspx?act=bansave&ban=0", ("njid", nj), ("banname", "")));
        Assert.Contains("部门名不能为空！", s.Post("Users/Students.aspx?act=bansave&ban=0", ("njid", "999999"), ("banname", "1班")));
        string list = s.Post("Users/Students.aspx?act=bansave&ban=0", ("njid", nj), ("banname", "一班" + U));
        string ban = Regex.Match(list, dept + @"</a></td><td><a href=""JieShuZheng.aspx\?act=find&banid=(\d+)"">一班" + U).Groups[1].Value;
        Assert.NotEqual("", ban);
        // rename the class, then give its readers cards from a start number
        Assert.Contains("一班" + U, s.Get("Users/Students.aspx?act=editban&ban=" + ban));
        Assert.Contains("二班" + U, s.Post("Users/Students.aspx?act=bansave&ban=" + ban, ("njid", nj), ("banname", "二班" + U)));
        SaveReader(s, int.Parse(ban), "吴" + U, "wu" + U, "pw1234", "pw1234");
        Assert.Contains("startjsz", s.Get("Users/Students.aspx?act=resetJszBox&ban=" + ban));
        s.Post("Users/Students.aspx?act=resetjsz&ban=" + ban, ("startjsz", "W" + U + "001"));
        string found = Find(s, banid: int.Parse(ban));
        Assert.Contains(">W" + U + "001<", found);

        // the grade list; an edit keeps the grade's id; a grade with classes stays, an empty one goes
        Assert.Contains(dept, s.Get("Users/LjEdit.aspx"));
        Assert.Contains("action='?act=save&id=" + nj + "'", s.Get("Users/LjEdit.aspx?act=edit&id=" + nj));
        string year = DateTime.Now.Year.ToString();
        Assert.Contains("年级名称不可以为空!", s.Post("Users/LjEdit.aspx?act=save&id=" + nj, ("ljxz", "其它"), ("ljname", ""), ("nian", year)));
        // the same grade name at another school is no clash
        Db.Scalar("insert into yk_lj(ljxz,ljname,nian,dw) values('其它',$1,2026,$2)", "改" + dept, Db.NewSchool("他校" + dept));
        string edited = s.Post("Users/LjEdit.aspx?act=save&id=" + nj, ("ljxz", "其它"), ("ljname", "改" + dept), ("nian", year));
        Assert.Contains($"<td>其它</td><td>改{dept}</td><td>{year}</td><td><a href=\"?act=edit&id={nj}\"", edited);
        Assert.DoesNotContain("<td>" + dept + "</td>", edited);
        Assert.Contains("还有班在这个年级中,不可以删除该年级!", s.Get("Users/LjEdit.aspx?act=del&id=" + nj));
        s.Post("Users/Students.aspx?act=savelj", ("ljname", "空" + dept));
        string grades = s.Get("Users/LjEdit.aspx");
        string empty = Regex.Match(grades, "空" + dept + @"</td>.*?\?act=del&id=(\d+)").Groups[1].Value;
        s.Get("Users/LjEdit.aspx?act=del&id=" + empty);
        Assert.DoesNotContain("空" + dept, s.Get("Users/LjEdit.aspx"));
    }
}
