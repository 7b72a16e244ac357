/*
 * Receives an uploaded book picture and returns a script for the parent page. With act=upfile and
 * type=bookpic, the first posted file replaces ../BookPics/<id>.jpg. ImgToMini is then called on
 * the saved file with 180 and 180, and the response points the parent document's bookimg element
 * at the new file.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Admin_UpFile : System.Web.UI.Page
{
    protected int id;
    string act = "";
    protected string type = "";
    protected string PgTxt = "";
    int dwid;
    int userid;

    protected void Page_Load(object sender, EventArgs e)
    {
        dwid = Convert.ToInt32(Session["dwid"]);
        userid = Convert.ToInt32(Session["userid"]);
        // Access needs a positive session userid.
        if (userid <= 0)
        {
            Response.Redirect("Login.aspx");
        }
        type = Convert.ToString(Request["type"]);
        // A missing id converts to 0, so the picture is saved as 0.jpg.
        id = Convert.ToInt32(Request["id"]);
        act = Convert.ToString(Request["act"]);
        if (act == "upfile")
        {
            switch (type)
            {
                case "bookpic":
                    {
                        PgTxt += SaveBookPic();
                        break;
                    }
            }
        }
    }
    #region 保存文件
    //保存图书照片
    private string SaveBookPic()
    {
        string strtxt = "";
        // An empty upload does nothing and returns an empty string.
        if (Request.Files[0].ContentLength > 0)
        {
            string newsamllpic = "../BookPics/";
            newsamllpic = newsamllpic + id + ".jpg";
            if (System.IO.File.Exists(Server.MapPath(newsamllpic)))
            {
                // The existing picture for this id is deleted before the new one is saved under
                // the same name.
                System.IO.File.Delete(Server.MapPath(newsamllpic));
            }
            Request.Files[0].SaveAs(Server.MapPath(newsamllpic));
            PublicFun.Options.ImgToMini(Server.MapPath(newsamllpic), 180, 180);
            // The aa parameter carries the NewRomStr value. When that value differs between
            // uploads, the URL changes, so the browser fetches the picture again instead of using
            // a cached copy.
            strtxt = "<script>parent.document.getElementById('bookimg').src='" + newsamllpic + "?aa=" + PublicFun.Options.NewRomStr("", 1, 6) + "';</script>\r\n";
        }
        return strtxt;
    }
    #endregion
}
