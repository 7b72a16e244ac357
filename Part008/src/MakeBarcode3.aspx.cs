/*
 * Reads five request values in Page_Load and uses type3 to pick one of two HTML fragments for
 * PgTxt. One is an empty two-column barcode table that also sets the script line held in Doin. The
 * other is a settings form prefilled from StartCode, type2 and zts. Both builders only concatenate
 * strings and store nothing.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Admin_MakeBarcode3 : System.Web.UI.Page
{
    protected string PgTxt = "";
    protected string Doin = "";
    protected int type;
    string StartCode = "";
    int zts;
    int type2;
    int type3;
    protected void Page_Load(object sender, EventArgs e)
    {
        // Convert.ToInt32 turns a missing parameter (null) into 0, so absent type, zts, type2 or
        // type3 become 0. A non-numeric value throws FormatException.
        type = System.Convert.ToInt32(Request["type"]);
        StartCode = System.Convert.ToString(Request["StartCode"]);
        zts = System.Convert.ToInt32(Request["zts"]);
        type2 = System.Convert.ToInt32(Request["type2"]);
        type3 = System.Convert.ToInt32(Request["type3"]);
        // Only type3 == 1 selects the table view. A missing value, 0 or any other number falls
        // through to the settings form.
        switch (type3)
        {
            case 1:
                PgTxt += ShowTable();
                break;
            default:
                PgTxt += ShowSelectBox();
                break;
        }
    }

    protected string ShowTable()
    {
        string Txt = "";
        Txt += "<table id='maintable' width='100%'>\r\n";
        Txt += "<tr><td>条码</td><td>文字</td></tr>\r\n";
        Txt += "</table>\r\n";
        // Doin is set only here, so it stays empty whenever ShowSelectBox runs instead.
        Doin = "parent.opener.inputData();\r\n";
        return Txt;

    }

    protected string ShowSelectBox()
    {
        string Txt = "";
      

        Txt += "<table>\r\n";
        Txt += "<tr><td class='ltd'>编码方式：</td><td><input type='radio' value='false' name='iszdy' id='iszdy0' checked/>系统默认 <input type='radio' value='true' name='iszdy' id='iszdy1'>自定义<br/><span class='sm'>如果要兼容学校之前的编码，请选择自定义。</span><br/><br/></td><td></td></tr>\r\n";

        // StartCode is HTML-encoded before it goes into the value attribute, so a quote in it
        // cannot close the attribute early.
        Txt += "<tr><td class='ltd'>开始数字：</td><td><input class='txt' type=\"text\" name=\"startcode\" value=\"" + HttpUtility.HtmlEncode(StartCode) + "\" id=\"startStr\"><br/><span class='sm'>如果编码是选择自定义，这里可以是字母和数字的组合，否则，这里只能填数字！</span><br/><br/></td><td></td></tr>\r\n";

        Txt += "<tr><td class='ltd'>打印内容：</td><td><select name=\"type2\" id=\"type2\">";
        // type2 == 1 preselects the second option. Any other value, including the default 0,
        // preselects the first.
        if (type2 == 1)
        {
            Txt+="<option value='0'>藏书号</option><option value='1' selected>阅读证号</option>";
        }
        else
        {
            Txt += "<option value='0' selected>藏书号</option><option value='1'>阅读证号</option>";
        }
        Txt += "</select></td><td></td></tr>\r\n";
        // zts is an int, so it is written without encoding; a missing value shows as 0.
        Txt += "<tr><td class='ltd'>页数：</td><td><input class='txt'type=\"text\" name=\"zts\" value=\"" + zts + "\" id=\"ts\"></td><td></td></tr>\r\n";
        Txt += "</table>\r\n";
        return Txt;

    }

}
