/*
 * Shows one news item chosen by the id query value. shownews copies the title, time, unit name and
 * content from the newsinfo row into protected fields. Page_Load then builds the browser title
 * from the item title, its unit name and GetDwname(0).
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class newscontent : System.Web.UI.Page
{
    private int id;
    protected void Page_Load(object sender, EventArgs e)
    {
        id = Convert.ToInt32(Request["id"]);
        PathStr = "您现的位置：<a href='Default.aspx'>首页</a> >> <a href='NewsList.aspx'>通知新闻</a>";
        shownews();
        this.Page.Title = NewsTitle + " " + NewsDwName + " " + PublicFun.DataBase.GetDwname(0);
    }

    private string shownews()
    {
        string ret = "";
        //查数据库
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select * from newsinfo where id=" + id);

        // With no matching row every field stays empty, so the browser title holds only the
        // GetDwname(0) part.
        if (ds.Tables[0].Rows.Count > 0)
        {
            DataRow dr = ds.Tables[0].Rows[0];

            NewsTitle = PublicFun.Options.GetTxt(dr["title"]);
            NewsUpTime = PublicFun.Options.GetTxt(dr["theTime"]);
            NewsDwName = PublicFun.Options.GetTxt(dr["dwname"]);

            NewsContent = PublicFun.Options.GetTxt(dr["ncontent"]);
        }

        return ret;
    }


    protected string PgTxt = "";
    protected string PathStr = "";
    protected string NewsTitle = "";
    protected string NewsUpTime = "";
    protected string NewsDwName = "";
    protected string NewsContent = "";
}
