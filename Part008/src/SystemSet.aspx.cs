/*
 * Edits four library settings through a posted form: maximum books and loan days, for teachers and
 * for students. Page_Load saves first when act=save, then reads the four values back with
 * DataBase.ReadInfo and renders the form filled with them. Because the read follows any save, the
 * form always shows the stored values.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using PublicFun;

public partial class SystemSet : System.Web.UI.Page
{
    private int uPower;
    protected string PgTxt = "";
    /// <summary>
    /// On a save these fields are filled twice: first by TryParse in saveinfo, then again from
    /// ReadInfo in Page_Load, so rejected input is never echoed back into the form.
    /// </summary>
    private int maxbook_tea;
    private int maxbook_stu;
    private int maxday_tea;
    private int maxday_stu;
    protected void Page_Load(object sender, EventArgs e)
    {
        
        //判断权限
        uPower = Convert.ToInt32(Session["userpower"]);
        if (uPower <= 0)
        {
            // The single-argument Redirect ends the response, so a session without a positive
            // power level cannot reach the save.
            Response.Redirect("Login.aspx");
        }
        /***********************************/
        if (Convert.ToString(Request["act"]) == "save")
        {
            // Saving runs before the read below, so a successful save is visible in the same
            // response, and its alert script is output ahead of the form.
            PgTxt += saveinfo();
        }
        // Convert.ToInt32 throws FormatException if a stored value read here is not numeric text.
        maxbook_stu = Convert.ToInt32(DataBase.ReadInfo("maxbook_stu", "5"));
        maxbook_tea =Convert.ToInt32( DataBase.ReadInfo("maxbook_tea", "10"));
        maxday_tea =Convert.ToInt32( DataBase.ReadInfo("maxday_tea", "90"));
        maxday_stu =Convert.ToInt32( DataBase.ReadInfo("maxday_stu", "60"));
        PgTxt += showinputbox();
    }
    /// <summary>
    /// 保存信息
    /// </summary>
    /// <returns></returns>
    private string saveinfo()
    {
        string strhint = "";

        // || short-circuits, so parsing stops at the first field that fails, and nothing is
        // written unless all four parse; a partial save cannot happen. Zero and negative numbers
        // do parse and are saved.
        if (!int.TryParse(Request["maxbook_stu"], out maxbook_stu) || !int.TryParse(Request["maxbook_tea"], out maxbook_tea)
            || !int.TryParse(Request["maxday_stu"], out maxday_stu) || !int.TryParse(Request["maxday_tea"], out maxday_tea))
        {
            return "<script>alert(\"输入数据格式有误，请检查后提交\");</script>\r\n";//数字项空着或不是数字：提示，不保存
        }
        DataBase.WriteInfo("maxbook_stu", maxbook_stu.ToString());
        DataBase.WriteInfo("maxbook_tea", maxbook_tea.ToString());
        DataBase.WriteInfo("maxday_stu", maxday_stu.ToString());
        DataBase.WriteInfo("maxday_tea", maxday_tea.ToString());
        /*****************************************/
        //给出系统处理信息日志	
        DataBase.SystemLog(Convert.ToInt32(Session["userid"]), 14, 0, 0, "修改系统设置。");

        /********操作完毕，给出提示*********/
        strhint += "保存完毕！";

        if (strhint != "")
        {
            strhint = "<script>alert(\"" + strhint + "\");</script>\r\n";
        }
        return strhint;
    }
    /// <summary>
    /// 输入框
    /// </summary>
    /// <returns></returns>
    private string showinputbox()
    {
        string txt = "";

      
        // The form posts back to this page with act=save; the input names match the keys read from
        // the request in saveinfo.
        txt += "<div><form method=\"post\" action=\"?act=save\"><table>";
 
        /*************************/
        txt += "<tr><td align=\"right\">教师最大借书量（本）：</td><td><input type=\"text\" name=\"maxbook_tea\" value=\"" + maxbook_tea + "\"></td></tr>\r\n";
        txt += "<tr><td align=\"right\">教师最大还书期限（天）：</td><td><input type=\"text\" name=\"maxday_tea\" value=\"" + maxday_tea + "\"></td></tr>\r\n";
        txt += "<tr><td align=\"right\">学生最大借书量（本）：</td><td><input type=\"text\" name=\"maxbook_stu\" value=\"" + maxbook_stu + "\"></td></tr>\r\n";
        txt += "<tr><td align=\"right\">学生最大还书期限（天）：</td><td><input type=\"text\" name=\"maxday_stu\" value=\"" + maxday_stu + "\"></td></tr>\r\n";
   
        txt += "<tr><td align=\"right\"></td><td><input type=\"submit\" name=\"inputOK\" value=\"保存设置\"></td></tr>\r\n";
        txt += "</table></form></div>\r\n";
        return txt;
    }
}
