/*
 * Tests the data-centre edition, where many schools share one site and a system admin (dwid 0)
 * manages them. Register creates a school through the public registration form and returns its
 * yk_dw id. SysAdmin makes sure a power-9 system account exists and returns a session logged in
 * with no school chosen. Each test registers its own schools, then checks the result through page
 * text, redirect targets and database rows. The statistics test reads counts before adding data,
 * so its expectations are relative to data already in the database.
 */
using Xunit;

// The data-centre edition (start.sh datacenter): school choice, registration, school-name tips,
// system admin login, schools, admin users, statistics, system news, comments.
[Trait("Edition", "DataCenter")]
public class DataCenterTests
{
    // a school registered through Admin/Zhuche.aspx; returns its id
    static int Register(string dwname, string password = "pw123456")
    {
        var s = new Site();
        // The school admin's password comes from the form; the school and an "admin" user are
        // created by this one post.
        Assert.Contains("申请成功", s.PostCoded("Admin/Zhuche.aspx?act=logOK", ("diqu", "浙江省杭州市"), ("dwname", dwname),
            ("phone", "0571-1"), ("mphone", ""), ("password", password), ("repassword", password)));
        return Db.Int("select id from yk_dw where dwname=$1", dwname);
    }

    // the system admin (dwid 0, userpower 9, made with SQL as the README says), logged in with no school
    static Site SysAdmin()
    {
        // Insert-if-absent, so calling SysAdmin from several tests keeps one sysadmin row with
        // dwid 0.
        Db.Scalar("insert into adminuser(dwid,username,password,userpower,usertruename) select 0,'sysadmin','sys123456',9,'系统管理员'"
            + " where not exists (select 1 from adminuser where username='sysadmin' and dwid=0)");
        var s = new Site();
        s.Get("Admin/Login.aspx");
        // An empty ShowText means no school. A successful login then sends the browser to the
        // data-centre frames.
        Assert.Contains("../jwManage/Default.aspx", s.PostCoded("Admin/Login.aspx?act=login", ("logintype", "1"), ("ShowText", ""),
            ("username", "sysadmin"), ("password", "sys123456")));
        return s;
    }

    [Fact]
    public void VisitorPicksASchoolAndItsReaderLogsIn()
    {
        int dwid = Register("选校中学");
        Db.NewStudent(dwid, "dcreader1", "pw1");
        var s = new Site();
        // Each registered school is offered in the school picker through an act=setdw link
        // carrying its id.
        Assert.Contains("?act=setdw&id=" + dwid + "\">选校中学", s.Get("SchoolSelect.aspx"));
        // Before a school is chosen, a reader login is refused, even with correct credentials.
        Assert.Contains("请选择一个学校!", s.PostCoded("Login.aspx?act=login", ("username", "dcreader1"), ("password", "pw1")));
        // Picking the school puts it in the session; the picker then shows it as chosen, and the
        // same login succeeds.
        s.Get("SchoolSelect.aspx?act=setdw&id=" + dwid);
        Assert.Contains(">选校中学</a>", s.Get("SchoolSelect.aspx"));
        Assert.Contains("location='Users/Default.aspx'", s.PostCoded("Login.aspx?act=login", ("username", "dcreader1"), ("password", "pw1")));
    }

    [Fact]
    public void SchoolRegistersAndItsAdminLogsIn()
    {
        Assert.Contains("ddlProvince", new Site().Get("Admin/Zhuche.aspx"));
        int dwid = Register("注册中学", "zc123456");
        // The school admin made by registration gets power 5.
        Assert.Equal(5, Db.Int("select userpower from adminuser where dwid=$1 and username='admin'", dwid));
        var s = new Site();
        s.Get("Admin/Login.aspx");
        // ShowText uses the tip format "[id]" + region + school name. The password is the one
        // given at registration, so "admin" is refused.
        Assert.Contains("用户名或者密码错误，请重试！", s.PostCoded("Admin/Login.aspx?act=login", ("logintype", "1"),
            ("ShowText", "[" + dwid + "]浙江省杭州市注册中学"), ("username", "admin"), ("password", "admin")));
        Assert.Contains("location='Default.aspx'", s.PostCoded("Admin/Login.aspx?act=login", ("logintype", "1"),
            ("ShowText", "[" + dwid + "]浙江省杭州市注册中学"), ("username", "admin"), ("password", "zc123456")));
        Assert.Contains("学校：注册中学", s.Get("Admin/Top.aspx"));
    }

    [Fact]
    public void RegistrationRefusesMissingFieldsAndAnExistingSchool()
    {
        Register("重复中学");
        var s = new Site();
        (string, string)[] form(string diqu, string dwname, string phone) =>
            new[] { ("diqu", diqu), ("dwname", dwname), ("phone", phone), ("mphone", ""), ("password", "x123456") };
        Assert.Contains("地区或者学校名称不可以为空!", s.PostCoded("Admin/Zhuche.aspx?act=logOK", form("浙江省杭州市", "", "1")));
        Assert.Contains("至少需要一个联系电话!", s.PostCoded("Admin/Zhuche.aspx?act=logOK", form("浙江省杭州市", "无电话中学", "")));
        Assert.Contains("该学校已经存在！", s.PostCoded("Admin/Zhuche.aspx?act=logOK", form("浙江省杭州市", "重复中学", "1")));
        // Plain Post, unlike PostCoded, adds only the yzcode field given here, empty, so the
        // verification code check fails.
        Assert.Contains("验证码错误！", new Site().Post("Admin/Zhuche.aspx?act=logOK", form("浙江省杭州市", "无电话中学", "1").Append(("yzcode", "")).ToArray()));
        // Only the one registered school exists: none of the refused posts created "无电话中学".
        Assert.Equal(1, Db.Int("select count(*) from yk_dw where dwname in ('重复中学','无电话中学')"));
    }

    [Fact]
    public void SchoolNameTipsListMatchingSchools()
    {
        int dwid = Register("提示实验中学");
        var s = new Site();
        Assert.Contains("ShowTip()", s.Get("Admin/Login.aspx"));
        string tip = s.Get("Admin/tip/tip.aspx?KeyWord=" + Uri.EscapeDataString("提示实验"));
        // The tip is "[id]" + region + name, with each match ended by "|". For example, id 42
        // gives "[42]浙江省杭州市提示实验中学|".
        Assert.Equal("[" + dwid + "]浙江省杭州市提示实验中学|", tip);
        // No match gives an empty body, not an error text.
        Assert.Equal("", s.Get("Admin/tip/tip.aspx?KeyWord=" + Uri.EscapeDataString("没有这所")));
    }

    [Fact]
    public void SystemAdminLogsInToTheDataCentreFrames()
    {
        var s = SysAdmin();
        Assert.Contains("name=\"main\"", s.Get("jwManage/Default.aspx"));
        Assert.Contains("sysadmin", s.Get("jwManage/Top.aspx"));
        Assert.Contains("../System/SchoolList.aspx", s.Get("jwManage/Left.aspx"));
        s.Get("jwManage/Main.aspx");
        // The request stayed on Main.aspx, meaning it was not redirected to the login.
        Assert.EndsWith("jwManage/Main.aspx", s.Last.RequestMessage.RequestUri.AbsolutePath);
        // A logout with no type also ends the system session. Later system pages then redirect to
        // the admin login.
        s.Get("Admin/Login.aspx?act=logout");   // 退出 of jwManage/Top and Left (no type) ends the system session
        s.Get("System/SchoolList.aspx");
        Assert.EndsWith("Admin/Login.aspx", s.Last.RequestMessage.RequestUri.AbsolutePath);
        var bad = new Site();
        Assert.Contains("用户名或者密码错误，请重试！", bad.PostCoded("Admin/Login.aspx?act=login", ("logintype", "1"), ("ShowText", ""),
            ("username", "sysadmin"), ("password", "wrong")));
        bad.Get("jwManage/Default.aspx");   // no system session: back to the login
        Assert.EndsWith("Admin/Login.aspx", bad.Last.RequestMessage.RequestUri.AbsolutePath);
    }

    /// <summary>
    /// Sets up one school that has a class (keep) and one that has none (gone). Only the second can
    /// be deleted.
    /// </summary>
    [Fact]
    public void SystemAdminDeletesRenamesAndEntersSchools()
    {
        var s = SysAdmin();
        int keep = Register("有班中学"), gone = Register("待删中学");
        Db.Scalar("insert into yk_ban(dwid,ban) values($1,'一班')", keep);
        Assert.Contains("<a href=\"?act=del&id=" + gone + "\" onclick=\"return confirm(", s.Get("System/SchoolList.aspx"));
        // A school with a class (yk_ban row) cannot be deleted until its classes are gone.
        Assert.Contains("请先删除这个学校的班!", s.Get("System/SchoolList.aspx?act=del&id=" + keep));
        string list = s.Get("System/SchoolList.aspx?act=del&id=" + gone);
        Assert.DoesNotContain("待删中学", list);
        // The list offers an enter link for each remaining school.
        Assert.Contains("../jwManage/SchoolEnter.aspx?dwid=" + keep, list);
        Assert.Contains("单位名称不可以为空!", s.Post("System/SchoolEdit.aspx?act=save&id=" + keep, ("dwname", "")));
        Assert.Contains("改名中学", s.Post("System/SchoolEdit.aspx?act=save&id=" + keep, ("dwname", "改名中学")));
        // Entering a school sends the top frame to the school admin pages. Admin/Top then shows
        // that school, with its new name.
        Assert.Contains("top.location = '../Admin/Default.aspx'", s.Get("jwManage/SchoolEnter.aspx?dwid=" + keep));
        Assert.Contains("学校：改名中学", s.Get("Admin/Top.aspx"));
    }

    [Fact]
    public void SystemAdminEditsSavesAndDeletesAdminUsers()
    {
        var s = SysAdmin();
        int dwid = Register("管理员中学");
        int admin = Db.Int("select id from adminuser where dwid=$1", dwid);
        Assert.Contains("管理员中学", s.Get("jwManage/AdminUser.aspx"));
        // id=0 on the edit link means a new admin user for that school.
        Assert.Contains("<a href='?act=edit&id=0&dwid=" + dwid + "'>", s.Get("jwManage/AdminUser.aspx?dwid=" + dwid));
        Assert.Contains("action=\"?act=save&id=" + admin + "&dwid=" + dwid + "\"", s.Get("jwManage/AdminUser.aspx?act=edit&id=" + admin + "&dwid=" + dwid));
        // Saving with id=0 creates the user; room, power and password are stored as posted.
        Assert.Contains("保存完毕！", s.Post("jwManage/AdminUser.aspx?act=save&id=0&dwid=" + dwid, ("usertruename", "助理甲"),
            ("username", "helper1"), ("newpassword1", "abc123456"), ("newpassword2", "abc123456"), ("room", "2"), ("userpower", "4")));
        int helper = Db.Int("select id from adminuser where username='helper1' and dwid=$1 and room=2 and password='abc123456'", dwid);
        // Renaming the school admin to a username already taken is refused.
        Assert.Contains("这个用户名已经有人使用！", s.Post("jwManage/AdminUser.aspx?act=save&id=" + admin + "&dwid=" + dwid, ("usertruename", "管理员"),
            ("username", "helper1"), ("newpassword1", ""), ("newpassword2", ""), ("room", "1"), ("userpower", "5")));
        // New passwords shorter than six characters are refused.
        Assert.Contains("密码长度至少要六位！", s.Post("jwManage/AdminUser.aspx?act=save&id=" + helper + "&dwid=" + dwid, ("usertruename", "助理甲"),
            ("username", "helper1"), ("newpassword1", "abc"), ("newpassword2", "abc"), ("room", "1"), ("userpower", "4")));
        Assert.DoesNotContain("helper1", s.Get("jwManage/AdminUser.aspx?act=del&id=" + helper));
        // The delete link removes the row itself, not just the list entry.
        Assert.Equal(0, Db.Int("select count(*) from adminuser where id=$1", helper));
        // a system admin of power 6 gives no one more than his own power, and leaves a higher admin's account alone
        int top = Db.Int("insert into adminuser(dwid,username,password,userpower,usertruename) values(0,'sys9','nine123456',9,'中心主任') returning id");
        int mate = Db.Int("insert into adminuser(dwid,username,password,userpower,usertruename) values(0,'sys6','six123456',6,'中心助理') returning id");
        // sysadmin is lowered to power 6 only while logging in and restored to 9 at once. The
        // assertions below show the session keeps the power it had at login.
        Db.Scalar("update adminuser set userpower=6 where username='sysadmin' and dwid=0");
        var low = SysAdmin();
        Db.Scalar("update adminuser set userpower=9 where username='sysadmin' and dwid=0");
        Assert.Contains("保存完毕！", low.Post("jwManage/AdminUser.aspx?act=save&id=" + mate + "&dwid=0", ("usertruename", "中心助理"),
            ("username", "sys6"), ("newpassword1", ""), ("newpassword2", ""), ("room", "1"), ("userpower", "9")));
        // Asking for power 9 still saves, but the stored power is held at the editor's own 6.
        Assert.Equal(6, Db.Int("select userpower from adminuser where id=$1", mate));
        Assert.Contains("不可以修改权限比自己高的管理员！", low.Post("jwManage/AdminUser.aspx?act=save&id=" + top + "&dwid=0", ("usertruename", "中心主任"),
            ("username", "sys9"), ("newpassword1", "abc123456"), ("newpassword2", "abc123456"), ("room", "1"), ("userpower", "6")));
        // The delete is ignored for a higher-power admin: the row remains with its password and
        // power 9.
        low.Get("jwManage/AdminUser.aspx?act=del&id=" + top);
        Assert.Equal(1, Db.Int("select count(*) from adminuser where id=$1 and password='nine123456' and userpower=9", top));
    }

    [Fact]
    public void StatisticsCountEverySchool()
    {
        var s = SysAdmin();
        // Totals across all schools, read before adding data, so the expected numbers are these
        // plus two.
        int before = Db.Int("select count(*) from books where state=1");
        int today = Db.Int("select count(*) from booklog where userid<>0 and action=1 and thetime>=current_date");
        int info = Db.Int("insert into bookinfo(bookname) values('统计用书') returning id");
        foreach (int dwid in new[] { Register("统计甲中学"), Register("统计乙中学") })
        {
            // One lent copy per new school plus a lend action (action 1) dated now. Both lent
            // totals and today's counts each rise by two.
            int book = Db.Int("insert into books(dwid,infoid,tcode,state,thetime) values($1,$2,'TJ'||$1,1,now()) returning id", dwid, info);
            Db.Scalar("insert into booklog(thetime,userid,bookid,action) values(now(),1,$1,1)", book);
        }
        Assert.Contains("借出图书:" + (before + 2) + "本", s.Post("jwManage/CountNow.aspx", ("tj", "统 计")));
        // Stime Today counts today's lend actions; "统 计" is the value of the submit field.
        Assert.Contains("今天借出图书:" + (today + 2) + "本", s.Post("jwManage/SchCount.aspx", ("tj", "统 计"), ("xm", "1"), ("Stime", "Today")));
        // A custom range with both dates empty reports 0 and shows the missing dates as "--".
        Assert.Contains("从--到--借出图书:0本", s.Post("jwManage/SchCount.aspx", ("tj", "统 计"), ("xm", "1"), ("Stime", "Zdy"), ("Zdytime1", ""), ("Zdytime2", "")));
        Assert.Contains("<td align=\"center\">今日</td><td align=\"center\"> " + (today + 2) + "</td>", s.Post("jwManage/SchCountZh.aspx", ("zhtj", "立即统计")));
        // Three rows with action 4 and two with action 8, for the monthly loss and write-off
        // columns.
        Db.Scalar("insert into booklog(thetime,userid,bookid,action) select now(),1,0,a from unnest(array[4,4,4,8,8]) a");   // losses, write-offs
        // Expected monthly counts are read after the insert. The check then holds whatever rows
        // already existed this month.
        string month = "select count(*) from booklog where userid<>0 and action=$1 and thetime>=date_trunc('month',now())";
        Assert.Contains("</td><td align=\"center\">" + Db.Int(month, 4) + "</td> <td align=\"center\">" + Db.Int(month, 8) + "</td>",
            s.Post("jwManage/SchCountMon.aspx?act=countmon"));   // 本月挂失, then 本月注销
        // countmon also stores a moncount row for dwid 0, whose sbookout equals all copies now
        // lent.
        Assert.Equal(before + 2, Db.Int("select sbookout from moncount where dwid=0 order by thetime desc limit 1"));
        Assert.Contains("所有学校月统计报表", s.Post("jwManage/SchCountMon.aspx?act=showmore"));
    }

    [Fact]
    public void SystemNewsShowsToEverySchool()
    {
        var s = SysAdmin();
        int dwid = Register("新闻中学");
        // id=0 creates the news item. A system admin's news is stored with dwid 0.
        Assert.Contains("保存完毕！", s.Post("jwManage/NewsEdit.aspx?act=save&id=0", ("title", "数据中心通知"), ("content", "<p>全体学校</p>")));
        int id = Db.Int("select id from news where title='数据中心通知' and dwid=0");
        Assert.Contains("数据中心通知", s.Get("jwManage/NewsList.aspx"));
        var visitor = new Site();
        // A visitor who picks an ordinary school still sees the dwid-0 news in that school's list.
        visitor.Get("SchoolSelect.aspx?act=setdw&id=" + dwid);
        Assert.Contains("数据中心通知", visitor.Get("NewsList.aspx"));
        Assert.DoesNotContain("数据中心通知", s.Get("jwManage/NewsList.aspx?act=del&id=" + id));
    }

    [Fact]
    public void SystemAdminDeletesComments()
    {
        var s = SysAdmin();
        // The comment is put in directly, so only listing and deleting are tested.
        int id = Db.Int("insert into pinglun(bid,btype,defen,content,pldate,readerid) values(1,0,5,'中心待删评论',now(),1) returning id");
        Assert.Contains("中心待删评论", s.Get("jwManage/PingLun.aspx"));
        Assert.DoesNotContain("中心待删评论", s.Get("jwManage/PingLun.aspx?act=del&id=" + id));
        Assert.Equal(0, Db.Int("select count(*) from pinglun where id=$1", id));
    }
}
