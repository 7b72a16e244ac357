using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Data.OleDb;

public partial class Admin_tip_tip : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string test = PublicFun.Options.CheckInput(Request["KeyWord"]);
        // Empty input writes nothing.
        if (test!="")
        {
            string strarr = Convert.ToString(PublicFun.DataBase.dwnamelist());      //名称
          string[] arr = strarr.Split('|');
            string strarr1 = "";

            for (int i = 0; i < arr.Length; i++)
            {
                // Case-sensitive, culture-sensitive substring match. Empty entries never match
                // because test is non-empty. Example: list "ab|cab|x" with "ab" gives "ab|cab|".
                if (arr[i].IndexOf(test) != -1)
                {
                    // Every match keeps a trailing bar.
                    strarr1 += arr[i] + "|";
                }
            }
          Response.Write(strarr1);
          Response.Charset = "utf-8";
        }
    }
}
