/*
 * Shows and saves the licence details of the logged-in user's unit. The form is filled from the
 * yk_dw row whose id is the session's dwid, and posting it back with act=savecode writes new
 * values into that row when the activation check passes. Each request first redirects sessions
 * whose power is not positive. It then runs the optional autoget or savecode action, and only
 * after that reads the row and renders the form, so whatever an action changed shows up in the
 * same response. Main.aspx sends users here when PublicFun.Options.checkActive() fails.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Admin_ActiveMe : System.Web.UI.Page
{
    protected string PgTxt = "";
    int uPower;
    int dwid;
    int MaxBooks = 200;
    int MaxReaders = 10;

    string sn = "";
    string activeCode="";
    string jqCode = "";
    string dwname = "试用单位";
    string dq = "中国";
    string act = "";
    protected void Page_Load(object sender, EventArgs e)
    {
       
        act= Convert.ToString(Request["act"]);
        sn = PublicFun.Options.CheckInput(Request["sn"]);
        // The value from GetDiskVolume("c") is shown on the form as the local machine number and
        // is also the first argument to MakeJHCode when a posted activation code is checked.
        jqCode = PublicFun.Options.GetDiskVolume("c");
        uPower = Convert.ToInt32(Session["userpower"]);
        dwid = Convert.ToInt32(Session["dwid"]);
        if (uPower <= 0)
        {
            // Response.Redirect with only a URL ends the response, so nothing below runs for a
            // session without power.
            Response.Redirect("Login.aspx");
        }
        if (act == "autoget"){
            // This runs before the yk_dw read below, so the form reflects the row as it stands
            // after this call.
            PublicFun.Options.GetDwinfo(sn, jqCode);
           
        }
        if (act == "savecode")
        {
            PgTxt += savecode();
        }

        // The row is read after any save so the form shows the stored values. If no row matches
        // dwid, the field defaults (200 books, 10 readers, trial unit name, region) remain and sn
        // keeps the request value.
        DataSet ds =PublicFun.DataBase.DoSqlCommandData("select * from yk_dw where id="+dwid);
        if(ds.Tables[0].Rows.Count>0){
             // Appending "" turns a DBNull column into an empty string before Trim is called.
             sn = Convert.ToString(ds.Tables[0].Rows[0]["sn"] + "").Trim();
             activeCode = Convert.ToString(ds.Tables[0].Rows[0]["activeCode"] + "").Trim();
            MaxBooks =  Convert.ToInt32(ds.Tables[0].Rows[0]["maxbooks"] );
             MaxReaders = Convert.ToInt32(ds.Tables[0].Rows[0]["maxreaders"]);
             dwname = Convert.ToString(ds.Tables[0].Rows[0]["dwname"] );
             dq = Convert.ToString(ds.Tables[0].Rows[0]["diqu"]);
        }
        
        PgTxt += showinputBox();
        // The breadcrumb is prepended last, so it comes before any alert script that savecode
        // added.
        PgTxt = "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='ActiveMe.aspx'>获取授权</a></div>\r\n" + PgTxt;
    }
    private string savecode() {
        string zds = "";
        // The serial is stored without dashes; showinputBox displays it through formatSN.
        string newsn = PublicFun.Options.CheckInput(Request["sn"]).Replace("-", "").Trim();
        string newActiveCode = PublicFun.Options.CheckInput(Request["activecode"]).Trim().ToUpper();
        string newdwname = PublicFun.Options.CheckInput(Request["dwname"]).Trim();
        string newdq = PublicFun.Options.CheckInput(Request["dq"]).Trim();
        // Convert.ToInt32 gives 0 for a missing field and throws on non-numeric text.
        int newmaxbooks = Convert.ToInt32(Request["maxbooks"]);
        int newmaxreaders = Convert.ToInt32(Request["maxreaders"]);
        //激活码正确，或最大读者数小于等于10且最大图书数小于等于100时保存，否则输出错误
        if ((PublicFun.Options.MakeJHCode(jqCode, newsn, newmaxbooks, newmaxreaders).ToUpper().Replace("-", "") == newActiveCode.Replace("-", "")) || (newmaxreaders <= 10 && newmaxbooks <= 100)) {
            // Text values have single quotes doubled, the serial has them removed, and the limits
            // go in as integers. The where clause ties the update to the session's unit.
            string sql = "update yk_dw set dwname='"+newdwname.Replace("'","''")+"',diqu='"+newdq.Replace("'","''") +"',sn='" + newsn.Replace("'", "") + "',activecode='" + newActiveCode.Replace("'", "''") + "',maxbooks="+ newmaxbooks +",maxreaders="+ newmaxreaders +" where id="+dwid;
            PublicFun.DataBase.DoSqlCommand(sql);
            zds += "<script>alert(\"验证成功，已保存，请放心使用！\")</script>\r\n";
        }
        else{
            zds += "<script>alert(\"验证失败，新检查后重试！\")</script>\r\n";
        }

        return zds;
    }
    private string showinputBox() {
        string zds = "";
        zds += "<div style='text-align:left;'>\r\n";
        zds += "<br/>\r\n";
        // The form posts back to this page with act=savecode, and its input names match the
        // Request keys that savecode reads.
        zds += "<div style='margin-top:20px;margin-left:20px;width:650px'><form action=\"?act=savecode\" method=\"post\">\r\n";
        zds += "本机号：" + jqCode + "<br/><br/>\r\n";
        zds += "序列号：<input  name=\"sn\" id=\"sn\" type=\"text\" style=\"width:200px;\" value=\"" + HttpUtility.HtmlEncode(PublicFun.Options.formatSN( sn))+ "\" /><br/><br/>";
        // The verify link reloads the page by GET with act=autoget and the serial currently typed
        // in the box.
        zds += "&nbsp;&nbsp;&nbsp;<a href='http://www.library-vendor.example/Book/Login.aspx' target='_blank'>获取序列号</a>&nbsp;&nbsp;<a href='#'  onclick=\"location='?act=autoget&sn='+document.getElementById('sn').value;\">验证序列号</a>" + "(验证后，可自动填写以下内容)<br/><br/>\r\n";
        zds += "单位名：<input  name=\"dwname\" type=\"text\" style=\"width:200px;\" value=\"" + HttpUtility.HtmlEncode(dwname) + "\" /><br/><br/>\r\n";
        zds += "地区：<input  name=\"dq\" type=\"text\" style=\"width:200px;\" value=\"" + HttpUtility.HtmlEncode(dq) + "\" /><br/><br/>\r\n";
        zds += "最大图书册数：<input  name=\"maxbooks\" type=\"text\" style=\"width:200px;\" value=\"" + MaxBooks + "\" /><br/><br/>\r\n";
        zds += "最大读者数：<input  name=\"maxreaders\" type=\"text\" style=\"width:200px;\" value=\"" + MaxReaders + "\" /><br/><br/>\r\n";
        zds += "激活码：<input  name=\"activecode\" type=\"text\" style=\"width:200px;\" value=\"" + HttpUtility.HtmlEncode(activeCode) + "\" /><br/><br/>\r\n";
        zds += "&nbsp;&nbsp;&nbsp;&nbsp;<input type=\"submit\" value=\"验证激活码并保存\" />\r\n";
        zds += "</form></div>\r\n";
        zds += "</div>\r\n";

        return zds;
    }
}
