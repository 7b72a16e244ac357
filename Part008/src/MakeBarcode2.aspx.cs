/*
 * Renders a barcode-label page: a settings form prefilled from the unit's PrintSetup, an iframe to
 * MakeBarcode3.aspx, and a run of barcode images. Page_Load reads the request, picks the
 * PrintSetup kind from printtype, applies defaults, then calls showinputbox and showTxm. showTxm
 * splits the start code into a text prefix and a trailing number and emits zts images from
 * MakeBarcode.aspx, incrementing the number while keeping its zero-padded width.
 */
using System;
using System.Data.Odbc;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class MakeBarcode2 : System.Web.UI.Page
{
    string StartCode = "";
    int zts = 1;

    protected string PgTxt = "";
    private int uPower;
    private int type;
    private int type2;
    private int type3;
    protected string dwidstring = "";


    private int PrintType;

    private PublicFun.PrintSetup pTM;

    protected void Page_Load(object sender, EventArgs e)
    {
        uPower = Convert.ToInt32(Session["userpower"]);
        if (uPower <= 0)
        {
            Response.Redirect("Login.aspx");
        }
        StartCode = Convert.ToString(Request["startcode"]);
        zts = Convert.ToInt32(Request["zts"]);
        type = Convert.ToInt32(Request["type"]);
        type2 = Convert.ToInt32(Request["type2"]);
        type3 = Convert.ToInt32(Request["type3"]);
        PrintType = Convert.ToInt32(Request["printtype"]);
        // printtype 1 loads the TiaoMa settings for the session unit; any other value, including a
        // missing one, loads BiaoQian.
        if (PrintType == 1)
        {
            pTM = new PublicFun.PrintSetup(PublicFun.PrintSetup.PrintType.TiaoMa, Convert.ToInt32(Session["dwid"]));
        }
        else
        {
            pTM = new PublicFun.PrintSetup(PublicFun.PrintSetup.PrintType.BiaoQian, Convert.ToInt32(Session["dwid"]));
        }

        if (StartCode == null) { StartCode = ""; }
        // type is overwritten after the request is read, so the image URLs and the selected option
        // in the type list always use 2.
        type = 2;

        // Keeps the last three digits of the unit id, left-padded with zeros: dwid 7 gives
        // "000007" and then "007"; dwid 1234 gives "234".
        dwidstring = "00000" + Session["dwid"];
        dwidstring = dwidstring.Substring(dwidstring.Length - 3);

        // A missing zts converts to 0 and becomes 1; a negative count is kept and yields no
        // images.
        if (zts == 0)
        {
            zts = 1;
        }

        if (StartCode == "")
        {
            StartCode = "1";
        }

        PgTxt += showinputbox();

        if (StartCode != "")
        {
            PgTxt += showTxm();
        }
    }

    private string showTxm()
    {
        string reString = "";
        long j = 0;
        string ystr = "";
        int numLen = 0;

        string txt = StartCode;
        if (txt == "") return reString;

        int i;
        // Parses ever longer suffixes from the right until one fails; j then holds the value of
        // the longest numeric suffix and i the index of the character that stopped it, or -1 if
        // the whole code parsed. For "BK0099", "9" through "0099" parse to 99 and "K0099" fails at
        // i = 1.
        for (i = txt.Length - 1; i >= 0; i--)
        {
            try
            {
                j = Int64.Parse(txt.Substring(i));
            }
            catch
            {
                break;
            }
        }
        // A code with no numeric suffix, such as "ABC", or with a suffix of zero leaves j at 0 and
        // produces no images.
        if (j == 0) return reString;

        if (i >= 0)
        {
            ystr = txt.Substring(0, i + 1);
        }

        // numLen is the suffix width, and a format of numLen zeros pads each number to it:
        // "BK0099" yields "BK0099", "BK0100" and so on; a number that outgrows the width is not
        // cut, so "BK99" is followed by "BK100".
        numLen = txt.Length - ystr.Length;

        string zeros = "0000000000000000000000000000000000000000000000";

        reString += "<div>\r\n";
        for (int k = 0; k < zts; k++)
        {
            string barcode = ystr + j.ToString(zeros.Substring(0, numLen));
            reString += "<img src='MakeBarcode.aspx?type=" + type + "&dwid=" + Session["dwid"] + "&sTxt=" + HttpUtility.UrlEncode(barcode) + "'/>\r\n";
            j++;
        }
        reString += "</div>\r\n";

        return reString;
    }




    private string showinputbox()
    {
        string reString = "";
        reString += "<iframe src='MakeBarcode3.aspx?type3=" + type3 + "&type2=" + type2 + "&zts=" + zts + "&StartCode=" + HttpUtility.UrlEncode(StartCode) + "' style='width:500px;height:200px;' frameborder='0' id='sframe' style='border:solid 1px #666;'></iframe>\r\n<br/>\r\n";
        reString += "<table>\r\n";
        // Row and column counts, font size and checkbox states come from the stored settings,
        // where a flag of 1 pre-checks its box.
        reString += "<tr><td class='ltd'>每页标签：</td><td>行数<input class='txt' type=\"text\" name=\"hs\" value=\"" + pTM.hs + "\" id=\"hs\" style=\"width:30px;\">&nbsp;";
        reString += "列数<input class='txt' type=\"text\" name=\"ls\" value=\"" + pTM.ls + "\" id=\"ls\" style=\"width:30px;\">";
        reString += "字号<input class='txt' type=\"text\" name=\"fontsize\" value=\"" + pTM.FontSize + "\" id=\"fontsize\" style=\"width:30px;\">";

        reString += "</td><td></td></tr>\r\n";
        reString += "<tr><td class='ltd'>打印内容：</td><td>";
        reString += "<input type=\"checkbox\" name=\"ptCode\" value=\"ON\"  id=\"ptcode\" " + (pTM.pTiaoMa == 1 ? "checked" : "") + ">条码&nbsp;";
        reString += "<input type=\"checkbox\" name=\"pbookname\" value=\"ON\"  id=\"pbookname\" " + (pTM.pBookName == 1 ? "checked" : "") + ">书名&nbsp;";
        reString += "<input type=\"checkbox\" name=\"pbookwz\" value=\"ON\"  id=\"pbookwz\" " + (pTM.pBookWZ == 1 ? "checked" : "") + ">存放位置&nbsp;";
        reString += "<input type=\"checkbox\" name=\"pfangxian\" value=\"ON\"  id=\"printfx\" " + (pTM.pFangXiang == 1 ? "checked" : "") + ">纵向";
        reString += "</td><td></td></tr>\r\n";

        reString += "<tr><td class='ltd'>条码类型：</td><td><select name=\"type\" id=\"type\">";
        reString += "<option value=\"0\" " + (type == 0 ? "selected" : "") + ">Code 39编码</option>";
        reString += "<option value=\"1\" " + (type == 1 ? "selected" : "") + ">ENA 13编码</option>";
        reString += "<option value=\"2\" " + (type == 2 ? "selected" : "") + ">Code 128编码</option>";
        reString += "</select>\r\n";
        reString += "\r\n";
        reString += "<br/></td><td></td></tr>\r\n";


        reString += "<tr><td></td><td><input type=\"button\" name=\"inputOK\" value=\"生成word文档\" onclick=\"outtodoc();\"></td><td></td></tr>\r\n";


        reString += "</table>\r\n";
        reString += "<br/><div><a href='http://www.wps.cn/' target='_blank'>点此下载WPS免费版</a></div>\r\n";

        // The notes appear only when type3 is zero or negative, which includes a missing type3.
        if (type3 <= 0)
        {
            reString += "<br/><br/><div style='font-size:12px;color:#999;'>注：Code39支持大写字母和数字，推荐使用，ENA13一般商品的条形码就是这个，只支持12位数字，Code128支持大小写字母和数字。<br/>";
            reString += "<br/>导出成word文档时，需要三个条件：一是本机需要安装有MS office（最好是所有功能全部都安装了），二是将本站设置为受信任站点，三是把受信任站点的安全性设置为最低。";
            reString += "</div>\r\n";
        }

        return reString;
    }

}
