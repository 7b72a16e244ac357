/*
 * Lets a logged-in user edit one unit's settings: a short unit name, borrowing limits for teachers
 * and students, a room count, and the layout of two kinds of printed labels. Page_Load builds two
 * PrintSetup objects for the session's dwid and, on act=save, runs SaveData before ShowInputBox.
 * SaveData writes the dwinfo row with SQL and stores the print options through each PrintSetup's
 * saveDataBase. ShowInputBox then reads dwinfo back and emits a form whose field names are the
 * request keys SaveData reads, so a save is followed by a form showing the values just written.
 * All output is gathered as HTML in PgTxt.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Admin_BaseSet : System.Web.UI.Page
{
 
    /// <summary>
    /// HTML built up during Page_Load; the breadcrumb is prepended last, so it appears above any
    /// save alert and the form.
    /// </summary>
    protected string PgTxt = "";
    private string act = "";
    private int uPower;
    private int uid;
    private int dwid;
    private PublicFun.PrintSetup pTM; //条码打印设置
    private PublicFun.PrintSetup pBQ; //页签打印设置

    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing session value converts to 0, which fails the check below and sends the user to
        // the login page.
        uPower = Convert.ToInt32(Session["userpower"]);
        if (uPower <= 0)
            Response.Redirect("Login.aspx"); //返回登陆
        // Users with power below 5 are tied to their own session id, and higher powers may name a
        // user through the id parameter. Prefixing "0" turns an absent parameter into "0" (0) and
        // leaves digits unchanged: "12" becomes "012", which parses to 12.
        if (uPower < 5)
            uid = Convert.ToInt32(Session["userid"]);
        else
            uid = Convert.ToInt32("0" + Request["id"]);
        dwid = Convert.ToInt32(Session["dwid"]);
        act = Convert.ToString(Request["act"]);
        // Both print setups are created before any save, so SaveData can overwrite their fields
        // and ShowInputBox can render the same objects afterwards.
        pTM = new PublicFun.PrintSetup(PublicFun.PrintSetup.PrintType.TiaoMa, dwid);
        pBQ = new PublicFun.PrintSetup(PublicFun.PrintSetup.PrintType.BiaoQian,dwid);
        // Saving must run before ShowInputBox, which reloads dwinfo; reversing the two would show
        // the old values after a successful save.
        if (act == "save")
            PgTxt += SaveData();
        PgTxt += ShowInputBox();
        PgTxt = "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='BaseSet.aspx'>基础设置</a></div>\r\n" + PgTxt;
    }
    private string SaveData()
    {//保存数据库参数
        string StrTxt = "";
        string sql = "";
        string dwnameshort= PublicFun.Options.CheckInput(Request["nameshort"]);
        int n;//数字项空着或不是数字：提示，不保存
        // All eleven numeric fields are checked before anything is written, so one blank or
        // non-numeric entry aborts the whole save, including the short name and the checkbox
        // options.
        foreach (string k in new string[] { "maxdays_tea", "maxdays_stu", "maxbooks_tea", "maxbooks_stu", "tssgs", "tmHs", "tmLs", "tmFontSize", "bqHs", "bqLs", "bqFontSize" })
            if (!int.TryParse(Request[k], out n)) return "<script>alert('输入数据格式有误，请检查后提交')</script>\r\n";
        // These conversions cannot fail here, because each string already passed int.TryParse
        // above.
        int maxdays_tea = Convert.ToInt32(Request["maxdays_tea"]);
        int maxdays_stu = Convert.ToInt32(Request["maxdays_stu"]);
        int maxbooks_tea = Convert.ToInt32(Request["maxbooks_tea"]);
        int maxbooks_stu = Convert.ToInt32(Request["maxbooks_stu"]);
        int tssgs = Convert.ToInt32(Request["tssgs"]);
        //先检查是否添加记录
        if (Convert.ToInt32(PublicFun.DataBase.DoSqlCommandFirst("select count(*) from dwinfo where dwid=" + dwid)) <= 0)
        {//无此记录
            // A missing row is inserted with only the id and short name, so the update that always
            // follows has a row to change.
            PublicFun.DataBase.DoSqlCommand("insert into dwinfo(dwid,nameshort) values("+dwid+",'"+dwnameshort+"')");
        }
         sql = "update dwinfo set nameshort='"+dwnameshort+"',maxdays_tea=" + maxdays_tea + ",maxdays_stu=" + maxdays_stu + ",maxbooks_tea=" + maxbooks_tea + ",maxbooks_stu=" + maxbooks_stu + ",tssgs=" + tssgs + " where dwid=" + dwid;
        PublicFun.DataBase.DoSqlCommand(sql);
        //更新打印参数

        pTM.hs = Convert.ToInt32(Request["tmHs"]);
        pTM.ls = Convert.ToInt32(Request["tmLs"]);
        pTM.FontSize = Convert.ToInt32(Request["tmFontSize"]);
        // Checkboxes are posted only when ticked, with the value ON that ShowInputBox renders. An
        // unticked box leaves the key absent, which does not equal "ON", so 0 is stored.
        if (Convert.ToString(Request["tmPtm"]) == "ON")
            pTM.pTiaoMa = 1;
        else
            pTM.pTiaoMa = 0;
        if (Convert.ToString(Request["tmPwz"]) == "ON")
            pTM.pBookWZ = 1;
        else
            pTM.pBookWZ = 0;
        if (Convert.ToString(Request["tmPbookName"]) == "ON")
            pTM.pBookName = 1;
        else
            pTM.pBookName = 0;
        if (Convert.ToString(Request["tmPfx"]) == "ON")
            pTM.pFangXiang = 1;
        else
            pTM.pFangXiang = 0;

        pBQ.hs = Convert.ToInt32(Request["bqHs"]);
        pBQ.ls = Convert.ToInt32(Request["bqLs"]);
        pBQ.FontSize = Convert.ToInt32(Request["bqFontSize"]);
        if (Convert.ToString(Request["bqPtm"]) == "ON")
            pBQ.pTiaoMa = 1;
        else
            pBQ.pTiaoMa = 0;
        if (Convert.ToString(Request["bqPwz"]) == "ON")
            pBQ.pBookWZ = 1;
        else
            pBQ.pBookWZ = 0;
        if (Convert.ToString(Request["bqPbookName"]) == "ON")
            pBQ.pBookName = 1;
        else
            pBQ.pBookName = 0;
        if (Convert.ToString(Request["bqPfx"]) == "ON")
            pBQ.pFangXiang = 1;
        else
            pBQ.pFangXiang = 0;

        // The PrintSetup objects persist themselves, and the success alert is appended only after
        // both calls return.
        pTM.saveDataBase();
        pBQ.saveDataBase();
        StrTxt += "<script>alert('保存完毕！')</script>\r\n";
        return StrTxt;

    }
    private string ShowInputBox()
    {
        string s = "";
        // The session unit name fills the short-name box until dwinfo has a NameShort for this
        // unit.
        string dwname = Convert.ToString(""+Session["dwname"]).Trim();
        //学校基本参数
        int maxdays_tea = 90;
        int maxdays_stu = 60;
        int maxbooks_tea = 20;
        int maxbooks_stu = 10;
        int tssgs = 1;
        DataSet dsTxt = PublicFun.DataBase.DoSqlCommandData("select * from dwinfo where dwid=" + dwid);
        if (dsTxt.Tables[0].Rows.Count > 0)
        {//存在数据
            DataRow drTxt = dsTxt.Tables[0].Rows[0];
            dwname = PublicFun.Options.GetTxt(drTxt["NameShort"]);
            maxdays_tea = Convert.ToInt32(drTxt["MaxDays_Tea"]);
            maxdays_stu = Convert.ToInt32(drTxt["MaxDays_Stu"]);
            maxbooks_tea = Convert.ToInt32(drTxt["MaxBooks_Tea"]);
            maxbooks_stu = Convert.ToInt32(drTxt["MaxBooks_Stu"]);
            tssgs = Convert.ToInt32(drTxt["tssGs"]);
        }

        // Posting to ?act=save makes the next Page_Load call SaveData with the fields named in
        // this form.
        s += "<div><form method=\"post\" action=\"?act=save\"><table>";
        s += "<tr><td class='ltd'>单位简称：</td><td><input class='txt' type=\"text\" name=\"nameshort\" value=\"" + dwname + "\"><span class='suoming'>单位名简称将会显示在条码上</span></td></tr>\r\n";
        //打印设置
        s += "<tr><td class='ltd'>条码页面设置：</td><td style='color:#666;'>";
        s += "行数:<input class='txt' type=\"text\" name=\"tmHs\" value=\"" + pTM.hs + "\" style='width:25px;'>&nbsp;";
        s += "列数:<input class='txt' type=\"text\" name=\"tmLs\" value=\"" + pTM.ls + "\" style='width:25px;'>&nbsp;";
        s += "字号:<input class='txt' type=\"text\" name=\"tmFontSize\" value=\"" + pTM.FontSize + "\" style='width:25px;'>&nbsp;";
        // Each checkbox is pre-ticked when its stored flag is 1, the reverse of the ON-to-1
        // mapping in SaveData.
        s = s + "内容包含：<input type='checkbox' name='tmPtm' value='ON' "+(pTM.pTiaoMa==1 ?"checked":"")+"/>条码&nbsp;";
        s = s + "<input type='checkbox' name='tmPwz' value='ON'" +( pTM.pBookWZ==1?"checked":"") + "/>存放位置或部门&nbsp;";
        s = s + "<input type='checkbox' name='tmPbookName' value='ON'" +(pTM.pBookName==1?"checked":"")+ "/>书名或姓名&nbsp;";
        s = s + "<input type='checkbox' name='tmPfx' value='ON'" + (pTM.pFangXiang==1?"checked":"") + "/>纵向</td></tr>\r\n";
        //页签打印设置
        s += "<tr><td class='ltd'>标签页面设置：</td><td style='color:#666;'>";
        s += "行数:<input class='txt' type=\"text\" name=\"bqHs\" value=\"" + pBQ.hs + "\" style='width:25px;'>&nbsp;";
        s += "列数:<input class='txt' type=\"text\" name=\"bqLs\" value=\"" + pBQ.ls + "\" style='width:25px;'>&nbsp;";
        s += "字号:<input class='txt' type=\"text\" name=\"bqFontSize\" value=\"" + pBQ.FontSize + "\" style='width:25px;'>&nbsp;";
        s = s + "内容包含：<input type='checkbox' name='bqPtm' value='ON' " + (pBQ.pTiaoMa == 1 ? "checked" : "") + "/>条码&nbsp;";
        s = s + "<input type='checkbox' name='bqPwz' value='ON'" + (pBQ.pBookWZ == 1 ? "checked" : "") + "/>存放位置或部门&nbsp;";
        s = s + "<input type='checkbox' name='bqPbookName' value='ON'" + (pBQ.pBookName == 1 ? "checked" : "") + "/>书名或姓名&nbsp;";
        s = s + "<input type='checkbox' name='bqPfx' value='ON'" + (pBQ.pFangXiang == 1 ? "checked" : "") + "/>纵向</td></tr>\r\n";

        s += "<tr><td class='ltd'>教师图书最大借阅天数：</td><td><input class='txt' type=\"text\" name=\"maxdays_tea\" value=\"" + maxdays_tea + "\"></td></tr>\r\n";
        s += "<tr><td class='ltd'>学生图书最大借阅天数：</td><td><input class='txt' type=\"text\" name=\"maxdays_stu\" value=\"" + maxdays_stu + "\"></td></tr>\r\n";
        s += "<tr><td class='ltd'>教师图书最大借阅本数：</td><td><input class='txt' type=\"text\" name=\"maxbooks_tea\" value=\"" + maxbooks_tea + "\"></td></tr>\r\n";
        s += "<tr><td class='ltd'>学生图书最大借阅本数：</td><td><input class='txt' type=\"text\" name=\"maxbooks_stu\" value=\"" + maxbooks_stu + "\"></td></tr>\r\n";
        s += "<tr><td class='ltd'>图书室个数：</td><td><input class='txt' type=\"text\" name=\"tssgs\" value=\"" + tssgs + "\"></td></tr>\r\n";

        s += "<tr><td></td><td><input type=\"submit\" name=\"inputOK\" value=\"保存修改\"></td></tr>\r\n";
        s += "</table></form></div>\r\n";
        s += "<div>注意：字号一般取9到15之间</div>\r\n";
        return s;
    }
}
