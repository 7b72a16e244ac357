/*
 * Handles a posted lookup when tj is non-empty. It finds the yk_dw row matching diqu and dwname,
 * reads the password of that unit's "admin" user from adminuser, emails it to the unit's stored
 * address, and returns a status message for PgTxt. SendSMTPEMail sends through the server and port
 * read from appSettings.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Net.Mail;

public partial class Admin_fpassword : System.Web.UI.Page
{
    protected string PgTxt = "";
    protected void Page_Load(object sender, EventArgs e)
    {
        // When tj is absent or empty, no lookup runs and PgTxt stays empty.
        if (PublicFun.Options.CheckInput(Request["tj"]) != "")
            PgTxt += rpassword();
    }

    string rpassword()
    {
        string s1 = "";
        string diqu = PublicFun.Options.CheckInput(Request["diqu"]);
        string dwname = PublicFun.Options.CheckInput(Request["dwname"]);
        if (diqu != "" && dwname != "")
        {
            s1 = "select * from yk_dw where diqu='" + diqu + "' and dwname='" + dwname + "'";
            DataSet ds = PublicFun.DataBase.DoSqlCommandData(s1);
            if (ds.Tables[0].Rows.Count > 0)
            {
                // Convert.ToInt16 throws OverflowException if the unit id is above 32767.
                int dwid = System.Convert.ToInt16(ds.Tables[0].Rows[0]["id"]);
                s1 = "select * from adminuser where dwid=" + dwid + " and username='admin'";
                DataSet ds1 = PublicFun.DataBase.DoSqlCommandData(s1);	

                string para_from = "library-mailer@mail.example";
                // The recipient is the trimmed email column of the yk_dw row, not of the admin
                // user.
                string para_to = System.Convert.ToString(ds.Tables[0].Rows[0]["email"]).Trim();
                string para_subject = "图书管理系统管理员密码";
                string para_content = "尊敬的客户:你的系统密码是:" + System.Convert.ToString(ds1.Tables[0].Rows[0]["password"]) + ",为确保安全,请重新登录后及时更改。<br>发送时间：" + System.DateTime.Now;
                MailMessage msg = new MailMessage(para_from, para_to, para_subject, para_content);
                msg.BodyEncoding = System.Text.Encoding.UTF8;
                msg.IsBodyHtml = true;
                SendSMTPEMail(System.Configuration.ConfigurationManager.AppSettings["smtpserver"], "library-mailer@mail.example", "YOUR_SMTP_PASSWORD", msg);
                // The address is masked to its first 3 and last 6 characters; a 12-character value
                // "abcdefghijkl" becomes "abc***ghijkl". Values shorter than 6 characters make
                // Substring throw ArgumentOutOfRangeException.
                s1 = "密码已发送到" + para_to.Substring(0, 3) + "***" + para_to.Substring(para_to.Length - 6) + "的邮箱,<br>可能被误认垃圾邮件，请到相应位置找!";
            }
            else
            {
                s1 = "提供信息不正确,请重试!";
            }

        }
        else
        {
            s1 = "失败,名称不能为空!";
        }
        return s1;
    }


    public void SendSMTPEMail(string strSmtpServer, string strFrom, string strFromPass, MailMessage message)
    {
        try
        { 
        // The port comes from the smtpport appSetting; if the setting is missing, Convert.ToInt32
        // gives 0.
        SmtpClient Client = new SmtpClient(strSmtpServer, System.Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["smtpport"]));
        Client.Credentials = new System.Net.NetworkCredential(strFrom, strFromPass);
        Client.DeliveryMethod = SmtpDeliveryMethod.Network; 
        Client.Send(message);
        }
        catch (Exception e)
        {
            // Rethrows as a plain Exception carrying only the message, so the original exception
            // type and stack trace are lost to callers.
            throw new Exception(e.Message);
        } 
    } 


}
