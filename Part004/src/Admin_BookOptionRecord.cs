/*
 * Shows an admin the 50 newest borrow and return log entries (action 1 or 2) for the user's unit,
 * optionally narrowed to one reader, one book copy or one title, and can send the same page back
 * as a spreadsheet download. Page_Load checks the session, reads the filter ids from the query
 * string and builds a breadcrumb trail into PgTxt. ShowNowBook then reads those same fields to
 * build the query and the table. When act is "excel", OutExel renders the finished page to the
 * response, so it must run after ShowNowBook has filled PgTxt.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Text;
using System.IO;

public partial class Admin_BookOptionRecord :System.Web.UI.Page
{
        /// <summary>
        /// Collects the breadcrumb, export button and record table HTML in the order Page_Load
        /// builds them.
        /// </summary>
        protected string PgTxt = "";

        protected string DefaultWZ = "未入柜";
        protected int DefaultStore = 0;
        protected int DefaultCeng = 0;

        /// <summary>
        /// Comes from the query string; the value "excel" switches the response to a spreadsheet
        /// download.
        /// </summary>
        private String act = "";

        /// <summary>
        /// Falls back to 1 only for a negative session value; a missing session value converts to 0
        /// and is kept.
        /// </summary>
        private int room = 1;
        private int uPower;
        private int dwid;
        private int userid;

        private int readerid;
        private string readerName = "";

        private int bookid=0;
        private int infoid=0;
        private string bookname = "";
        private string tCode = "";
        private string sb = "";
        private string userinfo = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            // Convert.ToInt32 turns a missing session value into 0, so a session without a login
            // fails the power check below.
            uPower = Convert.ToInt32(Session["userpower"]);
            dwid = Convert.ToInt32(Session["dwid"]);
            userid = Convert.ToInt32(Session["userid"]);

            if (uPower <= 0)
            {
                // Response.Redirect with one argument ends the response, so nothing below runs for
                // users who are not logged in.
                Response.Redirect("Login.aspx");
            }
            room = Convert.ToInt32(Session["room"]);
            if (room < 0)
            {
                room = 1;
            }

            act = PublicFun.Options.CheckInput(Request["act"]);
            // An absent query parameter converts to 0, which means that filter is not applied.
            readerid = Convert.ToInt32(Request["readerid"]);
            bookid = Convert.ToInt32(Request["bookid"]);
            infoid = Convert.ToInt32(Request["infoid"]);
            PgTxt += "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='?infoid=0'>借还记录</a>";
            string sqlBook = "";
            // A reader filter takes precedence in the breadcrumb, and the book ids are then not
            // looked up. ShowNowBook still applies them to the query.
            if (readerid > 0)
            {
                readerName = PublicFun.DataBase.DoSqlCommandFirst("select rtrim(bj)+rtrim(usertruename) as xm from jieshuzheng where userid =" + readerid);
                PgTxt += " >> <a href='?readerid=" + readerid + "'>" + readerName + "</a>";
            }
            else
            {
                // A copy id wins over a title id. Both queries return name, code and title id in
                // columns 0, 1 and 2, so the reads below work for either. The title query returns
                // an empty code, so no copy crumb is added.
                if (bookid > 0)//判断书名
                {
                    sqlBook = "select bookname,tCode,infoid from schoolbook where dwid=" + dwid +
                        " and id=" + bookid;
                }
                else if (infoid > 0)
                {
                    sqlBook = "select bookname,'',id from bookinfo where id=" + infoid;
                }
                if (sqlBook != "")
                {
                    DataSet Ds = PublicFun.DataBase.DoSqlCommandData(sqlBook);
                    if (Ds.Tables[0].Rows.Count > 0)
                    {
                        bookname = PublicFun.Options.GetTxt(Ds.Tables[0].Rows[0][0]);
                        // Replaces infoid with the copy's title id, so the title crumb links to
                        // the title this copy belongs to.
                        infoid = Convert.ToInt32(Ds.Tables[0].Rows[0][2]);
                        tCode = PublicFun.Options.GetTxt(Ds.Tables[0].Rows[0][1]);
                    }
                }

                if (bookname != "")
                {
                    PgTxt += " >> <a href='?infoid=" + infoid + "'>" + bookname + "</a>";
                }
                if (tCode != "")
                {
                    PgTxt += " >> <a href='?bookid=" + bookid + "'>" + tCode + "</a>";
                }
            }

            PgTxt += "</div>\r\n";

            // Builds the table before any export, so the rendered spreadsheet contains these rows.
            PgTxt += ShowNowBook();
            if (act == "excel")
            {
                OutExel("bookInOut");
            }
        }
        private string ShowNowBook()
        {
            string StuListTxt = "";
            int maxday = Convert.ToInt32(PublicFun.DataBase.ReadInfo("maxday_stu", "60"));
            DateTime datenow = DateTime.Now;
            string sql = "";
            // Copy and title filters are exclusive, and the reader filter is ANDed on. For
            // example, readerid=5 and bookid=12 give " and bookid=12 and userid=5".
            if (bookid > 0)
            {
                sql += " and bookid=" + bookid + "";
            }
            else if (infoid > 0)
            {
                sql += " and infoid=" + infoid + "";
            }
            if (readerid > 0)
            {
                sql += " and userid="+readerid+"";
            }
            sql = "select top 50 * from booklogview where dwid=" + dwid + " and (action=2 or action=1) "
                +sql+" order by theTime desc";
            
            // Posts back with the same three filters plus act=excel, so the export holds the same
            // rows that are shown on screen.
            StuListTxt +="<form name=\"monform\" method=\"post\" action=\"?act=excel&readerid=" + readerid + "&bookid=" + bookid + "&infoid=" + infoid + "\">";
            StuListTxt +=" <input type=\"submit\" name=\"show\" value=\"导出电子表格\">";
            StuListTxt +=" </form>";

             DataSet Ds = PublicFun.DataBase.DoSqlCommandData(sql);
             // With no matching rows, only the export button is returned.
             if (Ds.Tables[0].Rows.Count > 0)
             {
                 StuListTxt += "<table id=\"maintable\" title=\"bookInOut\">";
                 StuListTxt += "<tr><td>时间</td><td>藏书号</td><td>书名</td><td>出版社</td><td>年级</td><td>班</td><td>姓名</td><td>操作</td></tr>";
                 for (int i = 0; i < Ds.Tables[0].Rows.Count; i++)
                 {
                     DataRow dr = Ds.Tables[0].Rows[i];
                     StuListTxt += "<tr";
                     StuListTxt += "><td>" + dr["theTime"] + "</td>";
                     StuListTxt += "<td><a href='?bookid=" + dr["bookid"] + "'>" + dr["tCode"].ToString().Trim() + "</a></td>";
                     StuListTxt += "<td><a href='?infoid=" + dr["infoid"] + "'>" + dr["bookname"].ToString().Trim() + "</a></td>";
                     StuListTxt += "<td>" + dr["press"] + "</td>";
                     StuListTxt += "<td>" + dr["lj"] + "</td>";
                     StuListTxt += "<td>" + dr["ban"] + "</td>";
                     StuListTxt += "<td><a href='?readerid=" + dr["userid"] + "'>" + dr["userTruename"].ToString().Trim() + "</a></td>";
                     StuListTxt += "<td>" + dr["theContent"] + "</td></tr>\r\n";
                 }
                 StuListTxt += "</table><hr><br>";
             }
             return StuListTxt;
        }

        /// <summary>
        /// Clears the response and sends the whole rendered page as an attachment with an Excel
        /// content type; the file name is URL-encoded so it survives the header. Response.End stops
        /// the normal page render, so the output is not written twice.
        /// </summary>
        void OutExel(String title)
        {
            Response.Clear();
            Response.Buffer = true;
            Response.Charset = "utf-8";
            Response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(title + ".xls", System.Text.Encoding.UTF8));
            Response.ContentEncoding = System.Text.Encoding.GetEncoding("utf-8");
            Response.ContentType = "application/ms-excel";
            this.Page.EnableViewState = false;
            System.IO.StringWriter tw = new System.IO.StringWriter();
            System.Web.UI.HtmlTextWriter hw = new System.Web.UI.HtmlTextWriter(tw);
           
            Page.RenderControl(hw);
            string strValue = tw.ToString();
            Response.Write(strValue);
            Response.End();
        }
}
