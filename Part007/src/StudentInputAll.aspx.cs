/*
 * Imports students in bulk into the unit held in the session. InputBox emits an editable frame and
 * a script that checks a pasted table's header row. The script serializes the table's data rows as
 * tab-separated lines into a hidden field and submits the form with act=save. SaveData then splits
 * those lines and hands each row to AddStudent. AddStudent finds the class, creates or reuses the
 * student record and updates its fields, and SaveData counts the rows it accepted.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text.RegularExpressions;


public partial class Users_StudentInputAll : System.Web.UI.Page
{
    protected string PgTxt = "";
    private int dwid;
    protected void Page_Load(object sender, EventArgs e)
    {
      
          dwid=Convert.ToInt32(Session["dwid"]);
          // Without a positive unit in the session nothing can be imported, so the user is sent to
          // UserInfo.aspx.
          if(dwid<=0)
          {
             Response.Redirect("UserInfo.aspx");
          }
          if(Convert.ToString(Request["act"])=="save")
          {
             PgTxt=PgTxt+SaveData();
             // Returning keeps the input box out of the response after a save, leaving only the
             // result message.
             return;
          }
          PgTxt=PgTxt+InputBox();
    }
    private string SaveData() //批量导入学生的代码
    {
       string s="";

       int num=0;
       // ToString on a missing studentdata field throws NullReferenceException.
       string dataString=Request["studentdata"].ToString();
       string[] sArray=Regex.Split(dataString,"\r\n");
         for(int i=0;i<sArray.Length;i++) 
       {
        if(sArray[i].Trim()!="")
        {
                 // The script ends every cell with a tab, so a seven-column row splits into eight
                 // parts with an empty last one; parts 0 to 6 are read in header order, and fewer
                 // than seven parts throws IndexOutOfRangeException.
                 string[] sArray2=sArray[i].Split('\t');
                 // Rows with a blank name are skipped and not counted.
                 if(sArray2[1].Trim()!="")
                 {
                    if(AddStudent(sArray2[0],sArray2[1],sArray2[2],sArray2[3],sArray2[4],sArray2[5],sArray2[6]))
                    {
                      num++;
                    }
                 }
        }
       }
       s=s+"成功添加（或者修改）"+num+"条。";

      return s;
    }
    private bool AddStudent(string xjh,string xm,string sfz,string bj,string xb,string mz,string csrq)
    {
         DateTime dt=DateTime.Now;
         string username=sfz;
         string pwd;
         DataSet ds;
         int banid=0;
         // An ID number of ten characters or fewer is not used as the login; Options.NewRomStr
         // supplies one instead.
         if(username.Length<=10)
         {
           username=PublicFun.Options.NewRomStr("stu",1,10);   
         
         }
         // The initial password is the last six characters of the login, e.g. the final six digits
         // of an 18-character ID number.
         pwd=username.Substring(username.Length-6,6);

          // The class column must equal the grade and class names joined together, within this
          // unit; if no class matches, the row is rejected and not counted.
          ds=PublicFun.DataBase.DoSqlCommandData("select id from v_ban where nianji+ban='"+bj.Replace("'","''")+"' and dwid="+ dwid);
         if(ds.Tables[0].Rows.Count>0)
         {
           banid=Convert.ToInt32(ds.Tables[0].Rows[0]["id"]);
         }
         if(banid<=0)
         {
            return false;
         }
         xjh=PublicFun.Options.CheckInput(xjh);
         xm=PublicFun.Options.CheckInput(xm);
         sfz=PublicFun.Options.CheckInput(sfz);
         bj=PublicFun.Options.CheckInput(bj);
         xb=PublicFun.Options.CheckInput(xb);
         mz=PublicFun.Options.CheckInput(mz);
         csrq=PublicFun.Options.CheckInput(csrq);

         // Any sex value other than the male character is stored as female.
         if(xb!="男") xb="女";

         // Birth dates are tried as yyyyMMdd, then yyyyMM (200805 gives 1 May 2008), then as a
         // general parse; if all fail, the current time is stored.
         if(!DateTime.TryParseExact(csrq,new string[]{"yyyyMMdd","yyyyMM"},null,System.Globalization.DateTimeStyles.None,out dt)&&!DateTime.TryParse(csrq,out dt))dt=DateTime.Now;

         string sqlin;

         int userid=0;

         sqlin="";
         //防止重复，如果重复就是更新

         ds=PublicFun.DataBase.DoSqlCommandData("select id,username,password from bbt_Students where banid="+banid+" and usertruename='"+
                xm+"' and sfz='"+sfz+"'",true);
         // A match on class, name and ID number reuses that student's id, login and password, so
         // re-importing a roster leaves existing credentials unchanged.
         if(ds.Tables[0].Rows.Count>0)
         {
           userid=Convert.ToInt32(ds.Tables[0].Rows[0]["id"]);
           username=Convert.ToString(ds.Tables[0].Rows[0]["username"]);
           pwd=Convert.ToString(ds.Tables[0].Rows[0]["password"]);
         }

         if(userid==0)  //不存在这个用户，就进行添加
         {
             sqlin="insert into bbt_students(username,usertruename,password,banid,sfz) values('"+username.Replace("'","''")+"','"+xm+"','"+pwd.Replace("'","''")+"',"+banid+
                    ",'"+sfz+"')";
             PublicFun.DataBase.DoSqlCommand(sqlin,true);

             // The new row's id is read back with the same class, name and ID number keys used for
             // the duplicate check.
             userid=Convert.ToInt32(PublicFun.DataBase.DoSqlCommandFirst("select id from bbt_students where banid="+banid+" and usertruename='"+
               xm+"' and sfz='"+sfz+"'",true));
         }

        // The update runs for new and existing students alike, writing every imported field; the
        // birthday is written in DateTime's default string form.
        sqlin="update bbt_students set ";
        sqlin=sqlin+"xjcode='"+xjh+"',";
        sqlin=sqlin+"username='"+username.Replace("'","''")+"',";
        sqlin=sqlin+"usertruename='"+xm+"',";
        sqlin=sqlin+"password='"+pwd.Replace("'","''")+"',";
        sqlin=sqlin+"birthday='"+dt+"',";
        sqlin=sqlin+"sfz='"+sfz+"',";
        sqlin=sqlin+"sex='"+xb+"',";
        sqlin=sqlin+"nation='"+mz+"' ";

        sqlin=sqlin+"where id="+userid;

        PublicFun.DataBase.DoSqlCommand(sqlin,true);

         
       // Any row whose class was found counts as added or updated.
       return true;
    }
    private string InputBox()
    {
       string s="";
       s=s+"<div><iframe name=\"editbox\"  width=\"503\" height=\"150\"></iframe></div>\r\n";
       s=s+"<div><form method=\"post\" id=\"editform\" action=\"?act=save\">\r\n";
       s=s+"<input type=\"button\" name=\"submitOK\" value=\"提交\" onclick=\"inputOK()\" />\r\n";
       s=s+"<input type=\"hidden\" name=\"studentdata\" id=\"studentdata\" value=\"\" />\r\n";
       s=s+"<a href=\"studentinfo.xls\">下载样表</a> 从学籍库中导出学生花名册，复制粘贴在上面输入框中，提交就可以了。\r\n";
       s=s+"</form></div>\r\n";
       s=s+"<script>\r\n";
       // The frame's document is switched to design mode so the user can paste into it; inputOK
       // later reads the first table element found there.
       s=s+"var doc=document.frames[\"editbox\"].document;\r\n";
       s=s+"doc.open();  \r\n";
       s=s+"doc.write('<body><div></div></body>');  \r\n";
       s=s+"doc.designMode = \"on\";  \r\n";
       s=s+"doc.close();  \r\n";
       s=s+"function inputOK()\r\n";
       s=s+"{\r\n";
       s=s+"   var tb=doc.getElementsByTagName(\"table\")[0];\r\n";
       s=s+"   var i,j;\r\n";
       s=s+"   var s=\"\";\r\n";
       s=s+"   var isok=true;\r\n";
       s=s+"   if(tb==null)isok=false;\r\n";
       s=s+"   if(isok)\r\n";
       s=s+"   {\r\n";
       // The header row must hold these seven titles in this order, which is the parameter order
       // of AddStudent.
       s=s+"     if(tb.rows[0].cells[0].innerText!=\"学籍号\")isok=false;\r\n";
       s=s+"     if(tb.rows[0].cells[1].innerText!=\"姓名\")isok=false;\r\n";
       s=s+"     if(tb.rows[0].cells[2].innerText!=\"身份证件号\")isok=false;\r\n";
       s=s+"     if(tb.rows[0].cells[3].innerText!=\"班级名称\")isok=false;\r\n";
       s=s+"     if(tb.rows[0].cells[4].innerText!=\"性别\")isok=false;\r\n";
       s=s+"     if(tb.rows[0].cells[5].innerText!=\"民族\")isok=false;\r\n";
       s=s+"     if(tb.rows[0].cells[6].innerText!=\"出生年月\")isok=false;\r\n";
       s=s+"   }  \r\n";
       s=s+"   if(isok==false)\r\n";
       s=s+"   {\r\n";
       s=s+"      alert(\"输入数据格式有误，请检查后提交\");\r\n";
       s=s+"      return;\r\n";
       s=s+"   }\r\n";
       // A table with only the header row has no students, so submission is refused.
       s=s+"   if(tb.rows.length<=1)\r\n";
       s=s+"   {\r\n";
       s=s+"      alert(\"至少要有一名学生，才可以导入！\");\r\n";
       s=s+"      return;\r\n";
       s=s+"   }\r\n";
       s=s+"   for(i=1;i<tb.rows.length;i++)\r\n";
       s=s+"   {\r\n";
       s=s+"      for(j=0;j<tb.rows[i].cells.length;j++)\r\n";
       s=s+"      {\r\n";
       // Every cell, including any beyond the seventh, is followed by a tab and each row by CRLF,
       // the separators SaveData splits on.
       s=s+"         s=s+tb.rows[i].cells[j].innerText+\"\\t\";\r\n";
       s=s+"      }\r\n";
       s=s+"      s=s+\"\\r\\n\";\r\n";
       s=s+"   }\r\n";
       s=s+"   document.getElementById(\"studentdata\").value=s;\r\n";
       s=s+"   document.getElementById(\"editform\").submit();\r\n";
       s=s+"}\r\n";
       s=s+"</script>\r\n";

        return s;
    }
}
