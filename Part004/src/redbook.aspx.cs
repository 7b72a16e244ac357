/*
 * Lists overdue loans for the session's unit and room as an HTML table in PgTxt. Page_Load checks
 * the login and room, then ShowRedBook walks every lent record and looks up its borrower. For each
 * loan it picks the teacher or student day limit and emits a row only when the loan runs past that
 * limit.
 */
using System;
using System.Data;

public partial class redbook : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    private int studentday = 3;
    protected string PgTxt = "";
    private int room = 1;
    int dwid;
    int uPower;
    int maxday;

    protected void Page_Load(object sender, EventArgs e)
    {
        PgTxt += "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='redbook.aspx'>图书催还</a></div>\r\n";
        uPower = Convert.ToInt32(Session["userpower"]);
        if (uPower <= 0)
        {
            Response.Redirect("Login.aspx");
            return;
        }
        // Room values below 1, including a missing session value, fall back to room 1.
        room = Convert.ToInt16(Session["room"]);
        if (room < 1)
        {
            room = 1;
        }
        
        dwid = Convert.ToInt32(Session["dwid"]);
        PgTxt += ShowRedBook();
    }
    string ShowRedBook()
    {
        DateTime ReadDate;
        DateTime MyT = DateTime.Now;
 
        int days;
        TimeSpan ST;
        ST=new TimeSpan();
        string sb = "";
        string Xingzhi = "";
        //显示借阅卡记录
        DataSet MyDS;
        MyDS = PublicFun.DataBase.DoSqlCommandData("select * from userbooks where State=1 and dwid=" + dwid + " and room=" + room);
        DataRow MyDR;

        DataSet UserDS;
        DataRow UserDR;
        if (MyDS.Tables[0].Rows.Count > 0)
        {
            // The header is written whenever any book is out, so the table can appear with no
            // overdue rows.
            sb += "<table  id=\"maintable\">";
            sb += "<tr><td>借书时间</td>";
            sb += "<td>已借天数</td>";
            sb += "<td>年级</td>";
            sb += "<td>班</td>";
            sb += "<td>姓名</td>";
            sb += "<td>书名</td>";
            sb += "<td>性质</td>";
            sb += "<td>超期天数</td></tr>";

            for (int i = 0; i < MyDS.Tables[0].Rows.Count; i++)
            {
                MyDR = MyDS.Tables[0].Rows[i];
                ReadDate = Convert.ToDateTime(MyDR["theTime"]);
                ST = MyT - ReadDate;
                // Convert.ToInt16 rounds the elapsed time to the nearest whole day.
                days = Convert.ToInt16(ST.TotalDays);//已借天数
                UserDS = PublicFun.DataBase.DoSqlCommandData("select * from JieShuZheng where userid=" + Convert.ToInt32(MyDR["Reader"]));
                if (UserDS.Tables[0].Rows.Count == 0) continue;//借书人已删除
                UserDR = UserDS.Tables[0].Rows[0];
                // A banid of 0 gets the teacher label and limit maxday_tea (default 90); any other
                // value uses maxday_stu (default 60).
                if (Convert.ToInt32(UserDR["banid"]) == 0)
                {
                    maxday = Convert.ToInt32(PublicFun.DataBase.ReadInfo("maxday_tea", "90"));
                    Xingzhi = "教师借书";
                }else{
                    maxday = Convert.ToInt32(PublicFun.DataBase.ReadInfo("maxday_stu", "60"));
                    Xingzhi = "学生借书";
                }
                if (days > maxday)
                {
                    sb += "<tr><td>" + MyDR["theTime"]+ "</td>";
                    sb += "<td>" + days + "</td>";
                    sb += "<td>" + MyDR["ljName"] + "</td>";
                    sb += "<td>" + MyDR["ban"] + "</td>";
                    sb += "<td>" + MyDR["userTruename"] + "</td>";
                    sb += "<td>" + System.Web.HttpUtility.HtmlEncode(Convert.ToString(MyDR["bookname"])) + "</td>";
                    sb += "<td>" + Xingzhi + "</td>";
                    // Overdue days are the excess over the limit: a teacher loan of 95 days gives
                    // 95 - 90 = 5.
                    sb += "<td style=\"color:#FF0000\">" + (days - maxday) + "</td></tr>";
                }
            }
            sb += "</table>";
        }
        return (sb);
    }
}
