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
        string keyWord = PublicFun.Options.CheckInput(Request["KeyWord"]);
        // Empty input writes nothing.
        if (keyWord!="")
        {
            string nameList = PublicFun.DataBase.dwnamelist();      //名称
          string[] arr = nameList.Split('|');
            string matches = "";

            for (int i = 0; i < arr.Length; i++)
            {
                // Case-sensitive, culture-sensitive substring match. Empty entries never match
                // because keyWord is non-empty. Example: list "ab|cab|x" with "ab" gives "ab|cab|".
                if (arr[i].IndexOf(keyWord) != -1)
                {
                    // Every match keeps a trailing bar.
                    matches += arr[i] + "|";
                }
            }
          Response.Write(matches);
          Response.Charset = "utf-8";
        }
    }
}
