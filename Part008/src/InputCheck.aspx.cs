/*
 * Checks a batch of book barcode records posted from a parent frame and returns script that acts
 * on that parent page. Page_Load requires a positive session power level, then uses ctype to pick
 * a mode for CheckBookCode. CheckBookCode flags barcodes repeated in the batch, barcodes already
 * held by another book of the same unit, and records with a zero shelf position. Mode 1 then
 * submits the parent's form1 or alerts the errors, while mode 100 only recolors failing entries.
 */
using System;
using System.Data.SqlClient;
using PublicFun;

public partial class Admin_InputCheck : System.Web.UI.Page
{
    private int uPower;
    private int dwid;
    private int userid;
    private int ctype;

    protected string PgTxt = "";
    private string content="";
    private int room =1;

    protected void Page_Load(object sender, EventArgs e)
    {
        uPower = Convert.ToInt32(Session["userpower"]);
        dwid = Convert.ToInt32(Session["dwid"]);
        userid = Convert.ToInt32(Session["userid"]);
        if (uPower <= 0)
        {
            Response.Redirect("Login.aspx");
        }

        room = Convert.ToInt32(Session["room"]);
        if (room < 0)
        {
            room = 1;
        }

        // A missing or other ctype converts to 0 or matches no case, so no check script is
        // produced.
        ctype = Convert.ToInt32(Request["ctype"]);
        content = Options.CheckInput(Request["content"]);


        switch (ctype)
        {

            case 1:
                PgTxt += CheckBookCode(true);
                break;
            case 100:
                PgTxt += CheckBookCode(false);
                break;
        }

        PgTxt += "<form name=\"form0\" method=\"post\" action='InputCheck.aspx'><input type='hidden' name='content' id='content' value=''><input type='hidden' name='ctype' id='ctype' value=''></form>\r\n";
    }

    /// <summary>
    /// Doubles single quotes so a value can sit inside a quoted SQL literal; a null value becomes
    /// an empty string.
    /// </summary>
    private static string SqlText(object value)
    {
        return Convert.ToString(value).Replace("'", "''");
    }

    //检测图书条码
    // 成功时提交
    // 失败时 红显条码
    private string CheckBookCode(bool tj)
    {
        // Records are separated by '*' and fields by '|': field 0 is the row id, field 1 the
        // barcode, and fields 2 and 3 the shelf position.
        string strtemp = "";
        string erresult = "";
        // Empty entries from the added '**' are skipped but still use an index, so element id
        // tCode{i} follows each record's position in the string, e.g. 'a*b' gives tCode0 and
        // tCode1.
        content = content + "**";
        string[] strlist =content.Split('*');
        for (int i = 0; i < strlist.Length; i++)
        {
            if (strlist[i].Trim() != "")
            {

                // Padding with '|' makes indexes 1 to 3 exist even when a record has fewer fields.
                strlist[i] = strlist[i] + "|||||||||||||";
                string[] strarr = strlist[i].Split('|');

                if (strarr[1].Trim() != "")
                {
                    //重复条码检索
                    for (int j = i + 1; j < strlist.Length; j++)
                    {
                        if (strlist[j].Trim() != "")
                        {
                            // Only later records are compared, so the earlier of two equal
                            // barcodes is marked, once for each later copy.
                            string[] strarr2 = (strlist[j] + "|||").Split('|');
                            if (strarr2[1].Trim() == strarr[1].Trim())
                            {
                                strtemp += "parent.document.getElementById('tCode" + Convert.ToString(i) + "').style.color='#F00';\r\n";
                                erresult += "图书条码" + strarr[1] + "已经在使用！\\r\\n";
                            }

                        }


                    }

                    // The '0' prefix turns an empty id into 0, so a new record is checked against
                    // every book of the unit, while id 12 skips book 12's own row.
                    int iid = Convert.ToInt32("0" + strarr[0].Trim());
                    string tCode = Options.CheckInput(strarr[1]);
                    //应用检索
                    if (Convert.ToInt32(DataBase.DoSqlCommandFirst("select count(*) from books where dwid=" + dwid + " and tcode='" + SqlText(tCode) + "' and id<>" + iid)) > 0)
                    {
                        strtemp += "parent.document.getElementById('tCode" + Convert.ToString(i) + "').style.color='#F00';\r\n";
                        erresult += "图书条码" + strarr[1] + "已经在使用！\\r\\n";
                    }

                    

                    //书架检测
                    if ( Convert.ToInt32("0" + strarr[2]) == 0 || Convert.ToInt32("0" + strarr[3]) == 0)
                    {
                        // A record fails when either position number is zero or empty: '3' and '2'
                        // pass, '' and '2' fail.
                        strtemp += "parent.document.getElementById('tCode" + Convert.ToString(i) + "').style.color='#F00';\r\n";
                        erresult += "图书（" + strarr[1] + "）存放位置不对！\\r\\n";
                    }

                }
            }
        }


        // The '\\r\\n' text becomes line breaks inside the JavaScript alert string. With tj false,
        // no submit or alert is added, so only recoloring remains.
        if (erresult == "")
        {
            if (tj)
            {
                strtemp += "parent.document.forms.form1.submit();\r\n";
            }
        }
        else
        {
            if (tj)
            {
                strtemp += "alert('" + erresult + "保存失败！请修改以上错误后重新保存。');\r\n";
            }
        }

        if (strtemp != "")
        {
            strtemp = "<script>\r\n" + strtemp + "</script>\r\n";
        }
        return strtemp;
    }


}
