using Xunit;

// The home page, reader login and logout, admin login and frames.
public class HomeAndLoginTests
{
    [Fact]
    public void HomePageShowsSearchBoxClassesAndNewBooks()
    {
        int dwid = Db.School();
        // The title inserted here must come back in the home page's new-books list; the books row
        // that follows ties it to the school through infoid and dwid.
        int info = Db.Int("insert into bookinfo(barcode,bookname) values('9787000000011','首页新书') returning id");
        Db.Int("insert into books(dwid,infoid,tcode,thetime) values($1,$2,'H0001',now()) returning id", dwid, info);
        string page = new Site().Get("Default.aspx");
        Assert.Contains("action=\"BookList.aspx\"", page);
        Assert.Contains("BookList.aspx?bookclass=I", page);
        Assert.Contains("首页新书", page);
    }

    [Fact]
    public void ReaderLogsInReachesFramesAndLogsOut()
    {
        Db.NewStudent(Db.School(), "reader9", "pw9", "读者九");
        var s = new Site();
        Assert.Contains("<a href=\"Users/Default.aspx\">", s.Get("Default.aspx"));   // the reader centre from the home page
        // The login page is fetched before the post, so the post comes from a session that has
        // already opened the form.
        s.Get("Login.aspx");
        string login = s.PostCoded("Login.aspx?act=login", ("username", "reader9"), ("password", "pw9"));
        Assert.Contains("location='Users/Default.aspx'", login);
        Assert.DoesNotContain("parent.window.location='Default.aspx'", login);   // no later script sends him home instead
        // After login the reader centre must be a frameset with a frame named main, and its left
        // frame must show the reader's name.
        Assert.Contains("name=\"main\"", s.Get("Users/Default.aspx"));
        Assert.Contains("读者九", s.Get("Users/Left.aspx"));
        // back to the page he came from: a quote in its address stays inside the script's string
        Assert.Contains("parent.window.location='/BookList.aspx?bookname=O\\u0027Brien'", s.Get("Login.aspx?act=logout", "BookList.aspx?bookname=O'Brien"));
        // The same page address goes with the login request, and the login that follows must send
        // the reader back there with the quote again escaped.
        s.Get("Login.aspx", "BookList.aspx?bookname=O'Brien");
        Assert.Contains("location='/BookList.aspx?bookname=O\\u0027Brien'", s.PostCoded("Login.aspx?act=login", ("username", "reader9"), ("password", "pw9")));
        s.Get("Login.aspx?act=logout");
        // After logout the login form with its username field comes back instead of the reader
        // frames.
        Assert.Contains("name=\"username\"", s.Get("Login.aspx"));
    }

    [Fact]
    public void LoginChecksEmptyNamesWrongPasswordsAndCaptcha()
    {
        Db.NewStudent(Db.School(), "reader8", "pw8");
        var s = new Site();
        s.Get("Login.aspx");
        // Blank fields and a wrong password must give two different messages.
        Assert.Contains("用户名或者密码不可以为空！", s.PostCoded("Login.aspx?act=login", ("username", ""), ("password", "")));
        Assert.Contains("用户名或者密码错误，请重试！", s.PostCoded("Login.aspx?act=login", ("username", "reader8"), ("password", "bad")));
        // a code serves one post only
        Assert.Contains("验证码错误！", s.Post("Login.aspx?act=login", ("username", "reader8"), ("password", "pw8"), ("yzcode", s.LastCode)));
        // A fresh session tries the admin login with logintype 1 and gets the same wrong-password
        // message that readers get.
        var admin = new Site();
        Assert.Contains("用户名或者密码错误，请重试！", admin.PostCoded("Admin/Login.aspx?act=login", ("logintype", "1"), ("username", "admin"), ("password", "bad")));
        // once a session has asked for a captcha picture, a wrong code is refused
        var gif = s.GetBytes("GifCode.aspx?aa=2");
        // The first three bytes are the GIF signature, so the answer is an image and not an HTML
        // page.
        Assert.Equal("GIF", System.Text.Encoding.ASCII.GetString(gif, 0, 3));
        Assert.Contains("验证码错误！", s.Post("Login.aspx?act=login", ("username", "reader8"), ("password", "pw8"), ("yzcode", "x")));
        Assert.Contains("验证码错误！", s.Post("Admin/Login.aspx?act=login", ("logintype", "1"), ("username", "admin"), ("password", "admin"), ("yzcode", "x")));
        // a session that never asked for a picture has no code to match
        Assert.Contains("验证码错误！", new Site().Post("Login.aspx?act=login", ("username", "reader8"), ("password", "pw8"), ("yzcode", "")));
        // The admin login refuses the empty code just as the reader login does.
        Assert.Contains("验证码错误！", new Site().Post("Admin/Login.aspx?act=login", ("logintype", "1"), ("username", "admin"), ("password", "admin"), ("yzcode", "")));
    }

    [Fact]
    public void AdminLogsInToTheFramesOfHisSchoolAndLogsOut()
    {
        int dwid = Db.School();
        var s = Site.Admin();
        // The admin account's dwid must equal the school id, and the frame pages below are checked
        // under that account.
        Assert.Equal(dwid, Db.Int("select dwid from adminuser where username='admin'"));
        Assert.Contains("name=\"main\"", s.Get("Admin/Default.aspx"));
        Assert.Contains("admin", s.Get("Admin/Top.aspx"));
        Assert.Contains("BookOutIn.aspx", s.Get("Admin/Left.aspx"));
        s.Get("Admin/Main.aspx");   // inside the free tier: no redirect to ActiveMe
        // The check reads the address of the last request, so a redirect away from Main.aspx
        // changes the path and fails the assertion.
        Assert.EndsWith("Admin/Main.aspx", s.Last.RequestMessage.RequestUri.AbsolutePath);
        s.Get("Admin/Login.aspx?act=logout&type=1");
        // Logging out with type=1 must bring back the admin login form, recognised by its
        // logintype field.
        Assert.Contains("name='logintype'", s.Get("Admin/Login.aspx"));
    }

    [Fact]
    public void ReaderLogsInThroughTheAdminLogin()
    {
        Db.NewStudent(Db.School(), "reader7", "pw7");
        var s = new Site();
        s.Get("Admin/Login.aspx");
        // With logintype 0 the admin login takes a reader account, and the answer must point to
        // the reader centre one folder up instead of the site home.
        string login = s.PostCoded("Admin/Login.aspx?act=login", ("logintype", "0"), ("username", "reader7"), ("password", "pw7"));
        Assert.Contains("../Users/Default.aspx", login);
        Assert.DoesNotContain("parent.window.location='../Default.aspx'", login);
        // to and from a page whose address holds a quote
        Assert.Contains("parent.window.location='/BookList.aspx?bookname=O\\u0027Brien'", s.Get("Admin/Login.aspx?act=logout", "BookList.aspx?bookname=O'Brien"));
        s.Get("Admin/Login.aspx", "BookList.aspx?bookname=O'Brien");
        Assert.Contains("location='/BookList.aspx?bookname=O\\u0027Brien'", s.PostCoded("Admin/Login.aspx?act=login", ("logintype", "0"), ("username", "reader7"), ("password", "pw7")));
    }
}
