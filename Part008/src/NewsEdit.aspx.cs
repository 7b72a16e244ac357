/*
 * Creates or edits one news row, limited to the dwid stored in the session. Page_Load checks
 * userpower, runs SaveNews when act is "save", then always renders the form through ShowEdit and
 * puts a breadcrumb in front of it. SaveNews can replace the id field with a newly created row's
 * id, and ShowEdit and the breadcrumb run afterwards, so the reloaded form and its post-back
 * target refer to that row.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class NewsEdit : System.Web.UI.Page
{
    protected string PgTxt = "";
    string act = "";
    int dwid;
    int uPower;
    int id;
   
    protected void Page_Load(object sender, EventArgs e)
    {
        uPower = System.Convert.ToInt32(Session["userpower"]);
        // A missing userpower converts to 0 and redirects. Response.Redirect(string) ends the
        // response, so nothing below runs for that request.
        if (uPower <= 0)
        {
            Response.Redirect("Login.aspx"); 
        }
        dwid = System.Convert.ToInt32(Session["dwid"]);
        id = System.Convert.ToInt32(Request["id"]);
        act = System.Convert.ToString(Request["act"]);
        switch (act)
        {
            case "save":
                PgTxt += SaveNews();
                break;
        }
        PgTxt += ShowEdit();
        PgTxt = "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='NewsList.aspx'>新闻通知管理</a> >> <a href='NewsEdit.aspx?id=" + id + "'>编辑新闻通知</a></div>\r\n" + PgTxt;
    }
    private string SaveNews()
    {
        string title = PublicFun.Options.CheckInput(Request["title"]);
        string content = PublicFun.Options.CheckInput(Request["content"]);
        // A new item (id 0 or missing) is saved in two steps. First a row is inserted under a
        // placeholder title from NewRomStr. It is then looked up again by that title and dwid to
        // learn its id, and the update below writes the real title and content.
        if (id <= 0)
        {
            string tm = PublicFun.Options.NewRomStr("", 1, 20);
            string sql = "insert news(title,dwid) values('" + tm + "'," + dwid + ")";
            PublicFun.DataBase.DoSqlCommand(sql);
            id = System.Convert.ToInt32(PublicFun.DataBase.DoSqlCommandFirst("select id from news where dwid=" + dwid + " and title='" + tm + "'"));
        }
        // This covers both new and existing items. If the lookup returned no row, id stays 0,
        // nothing is updated, and the same alert is still returned.
        if(id>0)
        {
            // Each save sets xingzhi to 0, records the session userid, and stamps thetime with
            // DateTime.Now.ToString(), whose text format follows the server's culture.
            string sql = "update news set title='" + title + "'," +
                "ncontent='" + content + "'," +
                "thetime='" + System.DateTime.Now.ToString() + "',xingzhi=0" + "," +
                "userid="+Session["userid"]+
                " where dwid=" + dwid + " and id=" + id;
            PublicFun.DataBase.DoSqlCommand(sql);
        }
        return "<script>alert('保存完毕！');</script>\r\n";

    }
    private string ShowEdit()
    {
        string Txt = "";
        string title = "";
        string content = "";
        if (id > 0)
        {
            DataSet ds = PublicFun.DataBase.DoSqlCommandData("select * from news where dwid=" + dwid + " and id=" + id);
            if (ds.Tables[0].Rows.Count > 0)
            {
                title = PublicFun.Options.GetTxt(ds.Tables[0].Rows[0]["title"]);
                content = PublicFun.Options.GetTxt(ds.Tables[0].Rows[0]["ncontent"]);
            }
            else
            {
                // An id that matches no row for this dwid is reset to 0. The form then posts as a
                // new item, and the breadcrumb, built after this call, links without that id.
                id = 0;
            }
        }
        Txt+="<div>\r\n";
        Txt += "<form method=\"post\" action=\"?act=save&id=" + id + "\" id='editform' onsubmit='return inputOK();'>\r\n";
        Txt += "<textarea style=\"display:none;\" id=\"EditTxt\" name='content'>"+content+"</textarea>\r\n";
        Txt += "<div>标题：<input type='text' name='title' value='"+title+"' style='width:700px;' id='title'/></div>\r\n";
        Txt += "<iframe src='../Editor/Editor.htm' style='width:820px;height:370px;' frameborder=0 id='editframe'></iframe>\r\n";
        Txt += "<div><input type='submit' name='editOK' value='保存'/></div>\r\n";
        Txt += "</form>\r\n";
        Txt += "</div>\r\n";       
        return Txt;
    }
}
