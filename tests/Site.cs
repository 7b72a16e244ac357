using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Text;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A browser's view of the running site: one cookie session, GET links, POST forms.
public class Site
{
    public static readonly string Base = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("PORT") ?? "8080") + "/";
    readonly HttpClient client;
    public HttpResponseMessage Last;
    public string LastCode;

    public Site()
    {
        client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(Base) };
    }

    public string Get(string path) => Text(client.GetAsync(path).Result);
    // a link followed from another page of the site (the Referer a browser sends)
    public string Get(string path, string from)
    {
        var m = new HttpRequestMessage(HttpMethod.Get, path);
        m.Headers.Referrer = new Uri(Base + from);
        return Text(client.SendAsync(m).Result);
    }
    public byte[] GetBytes(string path) { Last = client.GetAsync(path).Result; return Last.Content.ReadAsByteArrayAsync().Result; }

    public string Post(string path, params (string, string)[] form) =>
        Text(client.PostAsync(path, new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)))).Result);

    // a multipart form: fields, then files as (field name, file name, content)
    public string PostFiles(string path, (string, string)[] form, params (string, string, byte[])[] files)
    {
        var content = new MultipartFormDataContent();
        foreach (var f in form) content.Add(new StringContent(f.Item2, Encoding.UTF8), f.Item1);
        foreach (var f in files) content.Add(new ByteArrayContent(f.Item3), f.Item1, f.Item2);
        return Text(client.PostAsync(path, content).Result);
    }

    // the captcha as a user reads it: GifCode.aspx draws a new code, Debian's tesseract-ocr reads the picture
    public string Code()
    {
        var gif = GetBytes("GifCode.aspx?aa=2");
        var ocr = Process.Start(new ProcessStartInfo("tesseract", "stdin stdout --psm 7 -c tessedit_char_whitelist=0123456789")
            { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true });
        ocr.StandardInput.BaseStream.Write(gif);
        ocr.StandardInput.Close();
        string code = ocr.StandardOutput.ReadToEnd().Trim();
        ocr.WaitForExit();
        return code;
    }

    // posts a form that asks for the captcha (yzcode); a misread code is read again from a new picture
    public string PostCoded(string path, params (string, string)[] form)
    {
        for (int i = 0; ; i++)
        {
            LastCode = Code();
            string body = Post(path, form.Append(("yzcode", LastCode)).ToArray());
            if (!body.Contains("验证码错误！") || i == 4) return body;
        }
    }

    string Text(HttpResponseMessage r)
    {
        Last = r;
        string body = r.Content.ReadAsStringAsync().Result;
        Assert.True(r.StatusCode == HttpStatusCode.OK && !body.Contains("Server Error"), path(r) + " answered " + (int)r.StatusCode + ":\n" + body);
        return body;
    }
    static string path(HttpResponseMessage r) => r.RequestMessage?.RequestUri?.ToString();

    // the school admin of the single-school edition (admin/admin is made by the first login)
    public static Site Admin(string user = "admin", string password = "admin")
    {
        var s = new Site();
        s.Get("Admin/Login.aspx");
        s.PostCoded("Admin/Login.aspx?act=login", ("logintype", "1"), ("username", user), ("password", password));
        return s;
    }

    // a reader logged in at /Login.aspx (by user name or card)
    public static Site Reader(string user, string password)
    {
        var s = new Site();
        s.Get("Login.aspx");
        s.PostCoded("Login.aspx?act=login", ("username", user), ("password", password));
        return s;
    }
}

// The database behind the site, for setting up data and checking what a page stored.
public static class Db
{
    public static string ConnStr = "Host=127.0.0.1;Username=library;Password=library;Database=" + (Environment.GetEnvironmentVariable("LIBRARY_DB") ?? "library");

    public static object Scalar(string sql, params object[] args)
    {
        using var con = new NpgsqlConnection(ConnStr);
        con.Open();
        using var cmd = new NpgsqlCommand(sql, con);
        foreach (var a in args) cmd.Parameters.AddWithValue(a);
        var v = cmd.ExecuteScalar();
        return v is DBNull ? null : v;
    }

    public static int Int(string sql, params object[] args) => Convert.ToInt32(Scalar(sql, args));

    // the first school, made by the site itself on its first visit
    public static int School()
    {
        new Site().Get("Login.aspx");
        return Int("select min(id) from yk_dw");
    }

    // another school (a yk_dw row) of the given name; returns its id
    public static int NewSchool(string dwname) => Int("insert into yk_dw(diqu,dwname) values('测试区',$1) returning id", dwname);

    // a student of a new class of school dwid; returns the reader id
    public static int NewStudent(int dwid, string username, string password, string name = "学生")
    {
        int lj = Int("insert into yk_lj(ljxz,ljname,nian,dw) values('学生','初一',2026,$1) returning id", dwid);
        int ban = Int("insert into yk_ban(dwid,nj,lj,ban,rs) values($1,$2,'初一',$3,40) returning id", dwid, lj, username + "班");
        return Int("insert into bbt_students(username,usertruename,password,banid) values($1,$2,$3,$4) returning id", username, name, password, ban);
    }
}
