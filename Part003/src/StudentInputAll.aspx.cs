/*
 * Imports readers in bulk into one department that belongs to the session's dwid. Without act=save
 * the page renders a form with an editable iframe for a pasted spreadsheet table. Its script
 * checks the header, flattens the data rows into the hidden studentdata field and posts back with
 * act=save. SaveData then splits those lines and calls AddStudent once per row. Page_Load checks
 * ban against dwid before either path runs, so both use the checked value.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text.RegularExpressions;

public partial class Users_StudentInputAll : System.Web.UI.Page
{
    protected string PgTxt="";
    private int dwid;
    /// <summary>
    /// Department id from the request; Page_Load sets it to 0 when it does not belong to dwid.
    /// </summary>
    private int ban;
    protected void Page_Load(object sender, EventArgs e)
    {
        // Convert.ToInt32 on a null session value gives 0, so a missing dwid also redirects.
        dwid=Convert.ToInt32(Session["dwid"]);
        if (dwid <= 0)
        {
             Response.Redirect("../Login.aspx");
        }
        ban=Convert.ToInt32(Request["ban"]);
        if(ban>0)
        {
            // Counts yk_ban rows that have this id and this dwid. Zero means the department is not
            // one of dwid's, so ban drops to 0 and SaveData refuses the import.
            int itemp=Convert.ToInt32(PublicFun.DataBase.DoSqlCommandFirst("select count(*) from yk_ban where id="+ban+"and dwid="+dwid));
            if(itemp<=0)ban=0;
        }
        if(Convert.ToString(Request["act"])=="save")
        {
            PgTxt=PgTxt+SaveData();
        }else{
            PgTxt=PgTxt+InputBox();
        }
        PgTxt=@"<div class=""upath"">您的位置： <a href='Main.aspx'>首页</a> >> <a href='Students.aspx'>读者管理</a> >> <a href='StudentInputAll.aspx'>批量导入</a></div>
"+PgTxt;
    }
    
    /// <summary>
    /// Returns a status message for PgTxt. Lines are split on CRLF and cells on tabs, as inputOK
    /// builds them. Each nonblank line needs at least seven cells. The script ends every cell with
    /// a tab, so a seven-cell row splits into eight parts, the last one empty.
    /// </summary>
    private string SaveData()
    {
        if(ban<=0)
        {
            return "请先选择一个班。";
        }
        string tempstr="";
        int tempnum=0;
        string dataString=Request["studentdata"].ToString();
        char[] sp2={'\t'};
        string[] sArray=Regex.Split(dataString,"\r\n");
        
        for(int i=0;i<sArray.Length;i++)
        {
            if(sArray[i].Trim()!="")
            {
                string[] sArray2=sArray[i].Split(sp2);
                // Rows with an empty second cell are skipped and not counted.
                if(sArray2[1].Trim()!="")
                {
                    // The fourth cell is ignored: every row goes into the department picked in the
                    // select (ban), and cells 0, 1, 2, 4, 5 and 6 feed the int overload.
                    if(AddStudent(sArray2[0],sArray2[1],sArray2[2],ban,sArray2[4],sArray2[5],sArray2[6]))
                    {
                        tempnum++;
                    }
                }
            }
        }

        // The count covers inserted and updated rows alike, because AddStudent reports both as
        // success.
        tempstr=tempstr+"成功添加（或者修改）"+tempnum+"条。";
        return tempstr;
    }
    
    /// <summary>
    /// Finds the v_ban row of dwid whose nianji and ban joined equal bj, then imports into that
    /// department. A null bj is treated as empty, and no match returns false without touching
    /// bbt_students.
    /// </summary>
    private bool AddStudent(string xjh,string xm,string sfz,string bj,string xb,string mz,string csrq)
    {
        DataSet ds;
        int banid=0;
        ds=PublicFun.DataBase.DoSqlCommandData("select id from v_ban where nianji+ban='"+(bj??"").Replace("'","''")+"' and dwid="+dwid);
        if (ds.Tables[0].Rows.Count>0)
        {
            banid=Convert.ToInt32(ds.Tables[0].Rows[0]["id"]);
        }
        if(banid<=0)return false;
        return AddStudent(xjh,xm,sfz,banid,xb,mz,csrq);
    }
    
    /// <summary>
    /// Creates or updates one reader in department banid and returns true. The row is matched by
    /// banid, name and sfz. A new row is inserted and its id read back, and then one update writes
    /// every column, so a re-imported row overwrites the earlier values.
    /// </summary>
    private bool AddStudent(string xjh,string xm,string sfz,int banid,string xb,string mz,string csrq)
    {
        DateTime birthday=DateTime.Now;
        // An sfz longer than ten characters becomes the username; a shorter one gets a generated
        // name from NewRomStr.
        string username=sfz;
        if(username.Length<=10)
        {
            username=PublicFun.Options.NewRomStr("stu",1,10);
        }
        // The password is the username's last six characters, so an 18-character sfz yields
        // characters 13 to 18. It is taken before CheckInput runs on sfz.
        string pw=username.Substring(username.Length-6,6);
        xjh=PublicFun.Options.CheckInput(xjh);
        xm=PublicFun.Options.CheckInput(xm);
        sfz=PublicFun.Options.CheckInput(sfz);
        xb=PublicFun.Options.CheckInput(xb);
        mz=PublicFun.Options.CheckInput(mz);
        csrq=PublicFun.Options.CheckInput(csrq);
        username=username.Replace("'","''");
        pw=pw.Replace("'","''");
        // Any value other than 男 is stored as 女.
        if(xb!="男")xb="女";
        //出生年月可以是20120101、201201或2012-1-1，认不出的用默认日期
        if(!DateTime.TryParseExact(csrq,new string[]{"yyyyMMdd","yyyyMM"},null,System.Globalization.DateTimeStyles.None,out birthday)&&!DateTime.TryParse(csrq,out birthday))birthday=DateTime.Now;
        DataSet ds;
        string sqlc="";
        int tempid=0;
        ds=PublicFun.DataBase.DoSqlCommandData("select id from bbt_students where banid="+banid+" and usertruename='"+xm+"' and sfz='"+sfz+"'",true);
        if(ds.Tables[0].Rows.Count>0)
        {
            tempid=Convert.ToInt32(ds.Tables[0].Rows[0]["id"]);
        }
        if(tempid==0)
        {
            sqlc="insert into bbt_students(username,usertruename,password,banid,sfz) values('"+username+@"','"+xm+@"','"+pw+@"',"+banid+@",'"+sfz+"')";
            PublicFun.DataBase.DoSqlCommand(sqlc,true);
            tempid=Convert.ToInt32(PublicFun.DataBase.DoSqlCommandFirst("select id from bbt_students where banid="+banid+" and usertruename='"+xm+"' and sfz='"+sfz+"'",true));
        }
        sqlc="update bbt_students set ";
        sqlc=sqlc+"xjcode='"+xjh+"',";
        sqlc=sqlc+"username='"+username+"',";
        sqlc=sqlc+"usertruename='"+xm+"',";
        sqlc=sqlc+"password='"+pw+"',";
        sqlc=sqlc+"birthday='"+birthday+"',";
        sqlc=sqlc+"sfz='"+sfz+"',";
        sqlc=sqlc+"sex='"+xb+"',";
        sqlc=sqlc+"nation='"+mz+"' ";
        sqlc=sqlc+"where id="+tempid+"";
        PublicFun.DataBase.DoSqlCommand(sqlc,true);
        return true;
    }
    
    /// <summary>
    /// Renders the import form: the department select, the editable iframe, the hidden studentdata
    /// field and the inputOK script that fills that field and submits the form.
    /// </summary>
    private string InputBox()//定义输入数据的框框
    {
        string resultstring="";
        resultstring=resultstring+"<div><form method=\"post\" id=\"editform\" action=\"?act=save\">\r\n";
        resultstring=resultstring+"<div>请选择这些读者所在的部门："+banSelect()+"</div>\r\n";
        resultstring=resultstring+"<div><iframe name=\"editbox\"  width=\"503\" height=\"150\"></iframe></div>\r\n";
        resultstring=resultstring+"<input type=\"button\" name=\"submitOK\" value=\"提交\" onclick=\"inputOK()\" />\r\n";
        resultstring=resultstring+"<input type=\"hidden\" name=\"studentdata\" id=\"studentdata\" value=\"\" />\r\n";
        resultstring=resultstring+"<a href=\"studentinfo.xls\">下载样表</a> 对于中小学，可以从学籍库中导出学生花名册，复制粘贴在上面输入框中，提交就可以了。\r\n";
        resultstring=resultstring+"</form></div>\r\n";
        resultstring=resultstring+"<script>\r\n";
        // The iframe document is rewritten and switched to design mode, so a table pasted from a
        // spreadsheet lands in it as HTML.
        resultstring=resultstring+"var doc=document.frames[\"editbox\"].document;\r\n";
        resultstring=resultstring+"doc.open();  \r\n";
        resultstring=resultstring+"doc.write('<body><div></div></body>');  \r\n";
        resultstring=resultstring+"doc.designMode = \"on\";  \r\n";
        resultstring=resultstring+"doc.close();  \r\n";
        resultstring=resultstring+"function inputOK()\r\n";
        resultstring=resultstring+"{\r\n";
        // inputOK takes the first table in the iframe, requires the seven header cells in exactly
        // this order and needs at least one data row.
        resultstring=resultstring+"   var tb=doc.getElementsByTagName(\"table\")[0];\r\n";
        resultstring=resultstring+"   var i,j;\r\n";
        resultstring=resultstring+"   var s=\"\";\r\n";
        resultstring=resultstring+"   var isok=true;\r\n";
        resultstring=resultstring+"   if(tb==null)isok=false;\r\n";
        resultstring=resultstring+"   if(isok)\r\n";
        resultstring=resultstring+"   {\r\n";
        resultstring=resultstring+"     if(tb.rows[0].cells[0].innerText!=\"学籍号\")isok=false;\r\n";
        resultstring=resultstring+"     if(tb.rows[0].cells[1].innerText!=\"姓名\")isok=false;\r\n";
        resultstring=resultstring+"     if(tb.rows[0].cells[2].innerText!=\"身份证件号\")isok=false;\r\n";
        resultstring=resultstring+"     if(tb.rows[0].cells[3].innerText!=\"班级名称\")isok=false;\r\n";
        resultstring=resultstring+"     if(tb.rows[0].cells[4].innerText!=\"性别\")isok=false;\r\n";
        resultstring=resultstring+"     if(tb.rows[0].cells[5].innerText!=\"民族\")isok=false;\r\n";
        resultstring=resultstring+"     if(tb.rows[0].cells[6].innerText!=\"出生年月\")isok=false;\r\n";
        resultstring=resultstring+"   }  \r\n";
        resultstring=resultstring+"   if(isok==false)\r\n";
        resultstring=resultstring+"   {\r\n";
        resultstring=resultstring+"      alert(\"输入数据格式有误，请检查后提交\");\r\n";
        resultstring=resultstring+"      return;\r\n";
        resultstring=resultstring+"   }\r\n";
        resultstring=resultstring+"   if(tb.rows.length<=1)\r\n";
        resultstring=resultstring+"   {\r\n";
        resultstring=resultstring+"      alert(\"至少要有一名学生，才可以导入！\");\r\n";
        resultstring=resultstring+"      return;\r\n";
        resultstring=resultstring+"   }\r\n";
        // Data rows start at index 1. Each cell gets a trailing tab and each row a CRLF, which is
        // the format SaveData splits.
        resultstring=resultstring+"   for(i=1;i<tb.rows.length;i++)\r\n";
        resultstring=resultstring+"   {\r\n";
        resultstring=resultstring+"      for(j=0;j<tb.rows[i].cells.length;j++)\r\n";
        resultstring=resultstring+"      {\r\n";
        resultstring=resultstring+"         s=s+tb.rows[i].cells[j].innerText+\"\\t\";\r\n";
        resultstring=resultstring+"      }\r\n";
        resultstring=resultstring+"      s=s+\"\\r\\n\";\r\n";
        resultstring=resultstring+"   }\r\n";
        resultstring=resultstring+"   document.getElementById(\"studentdata\").value=s;\r\n";
        resultstring=resultstring+"   document.getElementById(\"editform\").submit();\r\n";
        resultstring=resultstring+"}\r\n";
        resultstring=resultstring+"</script>\r\n";
        return resultstring;
    }
    
    /// <summary>
    /// Builds the ban select from dwid's yk_ban rows, labelled by lj plus ban, trimmed and
    /// HTML-encoded. The row equal to ban is preselected; when ban is 0 the browser shows the first
    /// option.
    /// </summary>
    private string banSelect()
    {
        string resultstring="";
        resultstring=resultstring+@"<select name='ban'>
";
        DataSet ds=PublicFun.DataBase.DoSqlCommandData("select * from yk_ban where dwid="+dwid+" order by nj,ban");
        foreach (DataRow dr in ds.Tables[0].Rows) 
        {
            if (ban==Convert.ToInt32(dr["id"]))
            {
                resultstring = resultstring + "<option value='" + dr["id"] + "' selected>" + HttpUtility.HtmlEncode(dr["lj"].ToString().Trim() + dr["ban"].ToString().Trim()) + "</option>\r\n";
            }
            else
            {
                resultstring = resultstring + "<option value='" + dr["id"] + "'>" + HttpUtility.HtmlEncode(dr["lj"].ToString().Trim() + dr["ban"].ToString().Trim()) + "</option>\r\n";
            }
        }
        resultstring=resultstring+"</select>\r\n";
        return resultstring;
    }
}
