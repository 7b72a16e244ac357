/*
 * Shows and saves one news item, always scoped to unit id dwid, which is set to 0. Page_Load
 * checks the session power and reads id and act. When act is save, it runs SaveNews before
 * ShowEdit, then prepends a breadcrumb to PgTxt. SaveNews can replace id, so ShowEdit then renders
 * the record just saved, and its form posts back to that same id.
 */
using System;
using System.Data;
using System.Web.UI.HtmlControls;

public partial class NewsEdit : System.Web.UI.Page
{
    private int dwid;
    private int uPower;
    private int id;
    protected void Page_Load(object sender, EventArgs e)
    {
        uPower = Convert.ToInt32(Session["s_userpower"]);
        // A power of 5 or below is sent to the login page; any value from 6 up may edit.
        if (uPower <= 5)
        {
            Response.Redirect("../Admin/Login.aspx");
        }
        dwid = 0;
        id = Convert.ToInt32(Request["id"]);
        act = Convert.ToString(Request["act"]);
        if (act == "save")
        {
            PgTxt += SaveNews();
        }
        PgTxt += ShowEdit();
        // The breadcrumb is prepended last, so it sits above both the save alert script and the
        // form.
        PgTxt = "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='NewsList.aspx'>新闻通知管理</a> >> <a href='NewsEdit.aspx?id=" + id + "'>编辑新闻通知</a></div>\r\n" + PgTxt;
    }

    private string SaveNews()
    {
        string fTitle = PublicFun.Options.CheckInput(Request["title"]);
        string fContent = PublicFun.Options.CheckInput(Request["content"]);

        // For a new item, a row is first inserted with a random placeholder title. Its id is then
        // looked up by that title, so the update below can fill in the real fields.
        if (id <= 0)
        {
            string newid = PublicFun.Options.NewRomStr("",1,20);
            PublicFun.DataBase.DoSqlCommand("insert news(title,dwid) values('" + newid + "'," + dwid + ")");
            id = Convert.ToInt32(PublicFun.DataBase.DoSqlCommandFirst("select id from news where dwid=" + dwid + " and title='" + newid + "'"));
        }

        if (id > 0)
        {
            // Each save also stamps the current time and the session user id, and resets xingzhi
            // to 0.
            PublicFun.DataBase.DoSqlCommand("update news set title='"+fTitle+"',ncontent='"+fContent+"',thetime='"+DateTime.Now.ToString()+"',xingzhi=0,userid="+Session["s_userid"]+" where dwid="+dwid+" and id="+id);
        }

        return "<script>alert('保存完毕！');</script>\r\n";
    }

    private string ShowEdit()
    {
        string fStr = "";

        string title = "";
        string content = "";
        if (id > 0)
        {
            DataSet ds = PublicFun.DataBase.DoSqlCommandData("select * from news where dwid=" + dwid + " and id=" + id);
            if (ds.Tables[0].Rows.Count > 0)
            {
                title = PublicFun.Options.GetTxt(ds.Tables[0].Rows[0]["title"]);
                content = PublicFun.Options.GetTxt(ds.Tables[0].Rows[0]["ncontent"]);
            }else{
                // An id that matches no row becomes 0, so the form posts as a new item.
                id = 0;
            }
        }

        fStr += "<div>\r\n";
        fStr += "<form method=\"post\" action=\"?act=save&id=" + id + "\" id='editform' onsubmit='return inputOK();'>\r\n";
        // The body travels in a hidden textarea named content. The form's onsubmit calls inputOK
        // before posting.
        fStr += "<textarea style=\"display:none;\" id=\"EditTxt\" name='content'>"+content+"</textarea>\r\n";
        fStr += "<div>标题：<input type='text' name='title' value='" + title + "' style='width:700px;' id='title'/></div>\r\n";
        fStr += "<iframe src='../Editor/Editor.htm' style='width:820px;height:370px;' frameborder=0 id='editframe'></iframe>\r\n";
        fStr += "<div><input type='submit' name='editOK' value='保存'/></div>\r\n";
        fStr += "</form>\r\n";
        fStr += "</div>\r\n";

        return fStr;
    }
    protected string PgTxt = "";
    private string act = "";
}
