/*
 * Checks the activation page and the free-tier limits through one admin session per test, and
 * reads the school's licence columns back from yk_dw with Dw. One test saves the free tier and
 * then tries a code that does not match. Another asks for a code by serial number. The last adds
 * readers and books past the limit and expects the admin pages to redirect to ActiveMe.
 */
using Xunit;

// Admin/ActiveMe and the licence check Options.checkActive. No test makes an activation code.
public class LicenceTests
{
    static string U => Circ.U;

    /// <summary>
    /// Joins name, serial, code and both limits with '|', so an empty sn and activecode show as
    /// bars next to each other, e.g. name|||100|10.
    /// </summary>
    static string Dw(int dwid) =>
        (string)Db.Scalar("select dwname||'|'||sn||'|'||activecode||'|'||maxbooks||'|'||maxreaders from yk_dw where id=$1", dwid);

    [Fact]
    public void ActiveMeSavesTheFreeTierAndRefusesAWrongCode()
    {
        var (s, dwid) = Circ.School("lica");
        Assert.Matches("本机号：[0-9a-f]{8}<br/>", s.Get("Admin/ActiveMe.aspx"));

        Assert.Contains("验证成功", s.Post("Admin/ActiveMe.aspx?act=savecode", ("sn", ""), ("dwname", "免费校" + U),
            ("dq", "某地"), ("maxbooks", "100"), ("maxreaders", "10"), ("activecode", "")));
        Assert.Equal("免费校" + U + "|||100|10", Dw(dwid));

        Assert.Contains("验证失败", s.Post("Admin/ActiveMe.aspx?act=savecode", ("sn", "SN-1234"), ("dwname", "大校" + U),
            ("dq", "某地"), ("maxbooks", "5000"), ("maxreaders", "10"), ("activecode", "ABCD-EFGH-1234")));
        // After the refused code the row still holds the free-tier values, the name included.
        Assert.Equal("免费校" + U + "|||100|10", Dw(dwid));
    }

    [Fact]
    public void TheLicenceServerStandInRefuses()
    {
        var (s, dwid) = Circ.School("licb");
        string before = Dw(dwid);
        Assert.Contains("验证激活码并保存", s.Get("Admin/ActiveMe.aspx?act=autoget&sn=SN-5678"));
        // The request is refused, so every licence column must stay as it was.
        Assert.Equal(before, Dw(dwid));
    }

    [Fact]
    public void MoreReadersOrBooksThanTheFreeTierSendTheAdminToActiveMe()
    {
        var (s, dwid) = Circ.School("licc");
        // Ten readers keep the school inside the limit; the eleventh, added below, takes it past
        // the limit.
        for (int i = 0; i < 10; i++) Circ.Reader(dwid, "LC" + i);
        s.Get("Admin/BookOutIn.aspx");
        Assert.EndsWith("Admin/BookOutIn.aspx", s.Last.RequestMessage.RequestUri.AbsolutePath);
        Circ.Reader(dwid, "LC10");
        Assert.Contains("本机号", s.Get("Admin/BookOutIn.aspx"));
        Assert.EndsWith("Admin/ActiveMe.aspx", s.Last.RequestMessage.RequestUri.AbsolutePath);

        var (b, bdw) = Circ.School("licd");
        int info = Db.Int("insert into bookinfo(bookname) values('许可书') returning id");
        // generate_series makes 101 copies, each with its own tcode built from U and the series
        // number, one more than the 100 books saved as the free tier above.
        Db.Scalar("insert into books(dwid,infoid,tcode) select $1,$2,'LD'||$3||g from generate_series(1,101) g", bdw, info, U);
        b.Get("Admin/BookOutIn.aspx");
        Assert.EndsWith("Admin/ActiveMe.aspx", b.Last.RequestMessage.RequestUri.AbsolutePath);
    }
}
