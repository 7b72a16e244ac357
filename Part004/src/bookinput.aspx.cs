/*
 * Takes in library books for one unit. Each request reads the user, unit and default shelf from
 * session, then runs the action named by "act": save a catalogue record, bulk-add copies, save
 * copy rows, switch record, or delete a copy. Afterwards it renders the ISBN scan form and, when a
 * barcode is known, either the catalogue editor or the copy table. All HTML is appended to PgTxt
 * in call order. Shared fields (id, bookid, barcode, dwid) carry the current record, copy and unit
 * from Page_Load into the helpers, so every action runs before any rendering and the page shows
 * the result.
 */
using System;
using System.Data;
public partial class BookInput : System.Web.UI.Page
{
    /// <summary>
    /// Holds all generated HTML. Page_Load and the helpers append to it, so the order of appends is
    /// the order on the page.
    /// </summary>
    protected string PgTxt = "";
    
    /// <summary>
    /// Location label. It keeps this literal when no default store is in session; otherwise the end
    /// of Page_Load replaces it with the storeroom cabinet plus the default layer.
    /// </summary>
    protected string DefaultWZ="未入柜";//默认库房位置
    /// <summary>
    /// Power level read from session. A missing value converts to 0, and zero or below sends the
    /// user to the login page.
    /// </summary>
    int uPower = 0;
    private string act = "";
    private string barcode = "";
    
    /// <summary>
    /// A missing session value converts to 0 and stays 0, because only negative values are reset to
    /// 1 below.
    /// </summary>
    private int room = 1;
    /// <summary>
    /// bookinfo record id for the current request. It starts from the query and may be replaced by
    /// the sbookname post (moinfoid) or by SaveBook.
    /// </summary>
    private int id = 0;
    /// <summary>
    /// Copy row id in books from the query. It is used by DelSchBook; SaveSchBook reads its own
    /// local copy.
    /// </summary>
    private int bookid = 0;
    /// <summary>
    /// Unit id from session. Every books query and write is restricted to it.
    /// </summary>
    private int dwid;
    private int userid=0;

    /// <summary>
    /// Chooses the editor. Zero or below shows the copy table, positive shows the catalogue editor,
    /// and it is forced to 1 when no record id is known.
    /// </summary>
    private int stype = 0;
    /// <summary>
    /// Last storeroom and layer used. plAdd and SaveSchBook write them to session, and they are
    /// read back at the end of Page_Load.
    /// </summary>
    protected int DefaultStore=0;
    protected int DefaultCeng;


     

    protected void Page_Load(object sender, EventArgs e)
    {

        // 在此处放置用户代码以初始化页面
        if (!PublicFun.Options.checkActive()) { Response.Redirect("ActiveMe.aspx"); }
        // Breadcrumb comes first, so every later append appears below it.
        PgTxt += "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='bookinput.aspx'>图书入库</a></div>\r\n";

        // Session values convert to 0 when absent, so an unauthenticated request fails the power
        // check that follows.
        uPower = Convert.ToInt32(Session["userpower"]);
        dwid = Convert.ToInt32(Session["dwid"]);
        userid = Convert.ToInt32(Session["userid"]);
        if (uPower <= 0) {
            Response.Redirect("Login.aspx");
        }

        //个人设置默认库房及层数
      
        room = Convert.ToInt32(Session["room"]);
        //没有设置使用默认书库 为1
        if (room < 0) { room = 1; }
        // Missing query or form values convert to 0. Request[...] searches the query string before
        // the posted form.
        stype = Convert.ToInt32(Request["stype"]);
        id = Convert.ToInt32(Request["id"]);
        bookid = Convert.ToInt32(Request["bookid"]);
        act = Convert.ToString(Request["act"]);
        barcode =PublicFun.Options.CheckInput(Convert.ToString(Request["barcode"]));
        // Hyphens and spaces are dropped so scanned and typed ISBNs match. For example,
        // "978-7-111-12345-6" becomes "9787111123456".
        barcode = barcode.Replace("-", "").Trim();
        //保存基本信息
        if (act == "save")
        {
            // The sid argument is replaced inside SaveBook by a lookup on name and barcode, and
            // SaveBook sets id to the saved record.
            PgTxt += SaveBook(Convert.ToInt32(Request["sid"]));
        }
        //批量增加
        if (act == "pladd")
        {
            // Adds copies to the record in id, so this needs id from the query.
            PgTxt += plAdd();
        }
        //学校藏书修改
        if (act == "schsave")
        {
            PgTxt += SaveSchBook();
        }
        //修改文献的索引ID
        if (act == "moinfoid")
        {
            // The title dropdown built by CheckId posts the chosen record id as sbookname; the
            // rendering below then shows that record.
            id = Convert.ToInt32(Request["sbookname"]);
        }
        //删除藏书
        if(act=="delbook"){
            PgTxt += DelSchBook();
        }
        //显示扫描界面
        PgTxt += ScanBarcode();
        //新增
        if(id<=0){
            // With no record id there is nothing to list copies for, so the catalogue editor is
            // shown to create one.
            stype = 1;
        }
        // Editors appear only after an ISBN has been entered or carried in the query.
        if (barcode != "")
        {
            // The two links repeat id, bookid and barcode and change only stype, which switches
            // between the two editors.
            PgTxt += "<br/><div class='moption'><a href='?id=" + id + "&bookid=" + bookid + "&barcode=" + barcode + "&stype=1'>修改图书信息</a>  <a href='?id=" + id + "&bookid=" + bookid + "&barcode=" + barcode + "&stype=0'>编辑馆藏图书</a>  <a href='../BookInfo.aspx?infoid="+id+"' target='_blank'>前台图书界面</a></div>\r\n<hr/>\r\n";
            if (stype <= 0)
            {
                PgTxt += ShowSchoolEdit(id);
            }
            else
            {
                //编辑基本信息
                PgTxt += ShowEdit(id); 
            }
        }
        // Read after the actions above, so a bulk add or copy save in this request already shows
        // its new default.
        DefaultCeng = Convert.ToInt32(Session["DefaultCeng"]);
        DefaultStore = Convert.ToInt32(Session["DefaultStore"]);
        // No default store in session means no storeroom lookup; the label stays unshelved.
        if(DefaultStore==0){
            DefaultWZ="未入柜";
            return;
        }
        //默认库房及层数
        DefaultWZ="" + PublicFun.DataBase.DoSqlCommandFirst("select gui from storeroom where dwid=" + dwid + " and id=" + DefaultStore + "")+"柜" + DefaultCeng + "层";
        
    }
    /// <summary>
    /// 批量提交
    /// </summary>
    /// <returns></returns>
    private string plAdd()
    {
        // Creates addbs copies of record id. Each copy is inserted with a temporary code, read
        // back by its id, then given a final code built from unit and id. A count of zero or less
        // adds nothing but still stores Store and Ceng as defaults.
        string  showmsg = "";
        int addbs = Convert.ToInt32(Request["addbs"]);
        int ceng = Convert.ToInt32(Request["Ceng"]);
        int store = Convert.ToInt32(Request["Store"]);
        // One timestamp is shared by every copy of the batch, and it is also part of the read-back
        // lookup.
        DateTime thetime=System.DateTime.Now;
        for (int n=0;n<addbs;n++){

            // Temporary code; the unit, timestamp and this code together identify the row just
            // inserted.
            string nbarcode = PublicFun.Options.NewRomStr("", 1, 15);//条形码
            // New copies start with reader 0 and state 5.
            string stringSql = "insert into books(dwid,infoid,tcode,reader,state,thetime,store,ceng) values(" + dwid + "," + id + ",'" + nbarcode + "',0,5,'" + thetime + "'," + store + "," + ceng + ")";
            
            PublicFun.DataBase.DoSqlCommand(stringSql);
            long bookid2=Convert.ToInt32(  PublicFun.DataBase.DoSqlCommandFirst("select id from books where dwid=" + dwid + " and thetime='" + thetime + "' and tcode='" + nbarcode + "'"));
            //重新生成条形码
             string sdwid = "000" + dwid;
            // Final code is "0" + last 3 digits of the unit + last 8 digits of the copy id. For
            // example, dwid 7 and id 1234 give "0" + "007" + "00001234" = "000700001234". A unit
            // over 999 keeps only its last three digits.
            string sid = "00000000" + bookid2;
            sdwid = sdwid.Substring(sdwid.Length - 3);
            sid = sid.Substring(sid.Length - 8);
            nbarcode = "0"+sdwid+sid;
            PublicFun.DataBase.DoSqlCommand("update books set tcode='"+nbarcode+"' where id="+bookid2+"");
            
        }
        //写入默认层位置
        Session["DefaultCeng"] = ceng;
        // Remembered in session, so the next page load and the next bulk add offer the same shelf.
        Session["DefaultStore"] = store;
        return showmsg;
        
        
    }
    /// <summary>
    /// 多书匹配多馆藏检测
    /// </summary>
    /// <returns></returns>
    private string CheckId()
    {
        // Builds table cells listing every catalogue record with the current barcode as a
        // dropdown, with the record equal to id preselected. Changing the choice posts it as
        // act=moinfoid.
        string showmsg = "";
        string strSql="";
        
        //检测barcode
        strSql = "select  id,bookname from bookinfo where barcode='" + barcode + "'";
        DataSet ds=PublicFun.DataBase.DoSqlCommandData(strSql);
        // No matching record gives only a notice to enter the catalogue data first.
        if (ds.Tables[0].Rows.Count > 0)
        {
            showmsg += "<td><form name=\"formbookname\" method=\"post\" action=\"?act=moinfoid&barcode="+barcode+"\" >" +
                "书名：</td>";
            showmsg += "<td><select name=\"sbookname\" size=\"1\" onchange=\"changename()\">";
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {

                DataRow dataRow = ds.Tables[0].Rows[i];
                // When id is 0, as after a plain find, no option is preselected, so the browser
                // submits the first one.
                if (id == Convert.ToInt32(dataRow["id"]))
                {
                    showmsg += "<option value=\"" + dataRow["id"] + "\" selected=\"selected\">" + dataRow["bookname"] + "</option>";
                }
                else
                {
                    showmsg += "<option value=\"" + dataRow["id"] + "\">" + dataRow["bookname"] + "</option>";
                }
            }

            showmsg += "</select></td>";
            // After a find, the form submits itself at once. This turns the scanned ISBN into a
            // record id without a click.
            if (act == "find")
            {
                showmsg += "<script>document.formbookname.submit();</script>";
            }
            showmsg += "<script>function changename(){document.formbookname.submit();}</script>";
            showmsg += "</form>";
            // Several records can share one ISBN, and then the user is told to pick a title.
            if(ds.Tables[0].Rows.Count>1){
                showmsg+="<td width='30'></td><td class=\"redmsg\">ＩＳＢＮ对应多本书，请单击书名进行选择！</td>";
            }
        }
        else
        {
            showmsg += "<td width='30'></td><td class=\"redmsg\">系统无此书！请输入基本信息保存后再添加学校图书信息！</td>";
            
        }
        return showmsg;
    }
    #region 扫描条码
    /// <summary>
    /// 扫描条码
    /// </summary>
    /// <returns></returns>
    private string ScanBarcode()
    {
        // Scan form that posts the barcode as act=find. Record matching runs only when a barcode
        // is present.
        string showmsg = "";
        showmsg += "<table><tr><td><form name=\"formfind\" method=\"post\" action=\"?act=find\">";
        showmsg += "ISBN条形码(*)：</td><td><input type=\"text\" name=\"barcode\" size=\"13\" value=\"" + barcode + "\" id=\"barcodebox\"></td><td><input type=\"submit\" value=\"查找\" name=\"find\"></td></form>";
        if (barcode != "")
        {
            showmsg += CheckId();
        }
        showmsg += "</tr></table>";
        // Empty barcode means first arrival: show the import links and focus the input so a
        // scanner's keystrokes land in it.
        if(barcode==""){
             showmsg+="<br/><br/>";
             showmsg+="<div><a href='BookInputall.aspx'><img src='../images/ykfolder.gif' border='0'/>批量导入</a>　<a href='ReadMARCdata.aspx'><img src='../images/ykfolder.gif' border='0'/>从MARC文件导入</a></div>\r\n<br/>\r\n";

            showmsg+="<script>document.getElementById(\"barcodebox\").focus();</script>\r\n";
        }
        return showmsg;
    }
    #endregion
    #region 显示明细
    /// <summary>
    /// 显示信息明细
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    private string ShowEdit(int id)
    {
        // Renders the catalogue form. Fields stay empty for a new record and are filled from
        // bookinfo when id matches a row.
        string showmsg = "";
        string bookname = "";
        string pressdate = "";
        string press = "";
        string editor = "";
        string revision = "";
        string other = "";
        double price =0 ;
        string subject = "";
        string bookclass = "";
        string bookcontent = "";
        string booksize = "";
        string pages = "";
        string wordcount = "";
        string packaging = "";
        string juance = "";
        if (id > 0)
        {
            DataSet ds = PublicFun.DataBase.DoSqlCommandData("select * from bookinfo where id=" + id + "");
            if (ds.Tables[0].Rows.Count > 0)
            {
                DataRow dr = ds.Tables[0].Rows[0];
                // Overwrites the shared barcode with the stored value, so the form shows the
                // record's own ISBN.
                barcode = PublicFun.Options.GetTxt(dr["barcode"]).Trim();
                bookname = PublicFun.Options.GetTxt(dr["bookname"]);
                press = PublicFun.Options.GetTxt(dr["press"]);
                pressdate = PublicFun.Options.GetTxt(dr["pressdate"]);
                editor = PublicFun.Options.GetTxt(dr["editor"]);
                revision = PublicFun.Options.GetTxt(dr["revision"]);
                other = PublicFun.Options.GetTxt(dr["other"]);
                // Prefixing "0" turns an empty or null price into "0". For example, "25.5" becomes
                // "025.5", which parses as 25.5.
                price = Convert.ToDouble("0"+dr["price"]);
                subject = PublicFun.Options.GetTxt(dr["subject"]);
                bookclass = PublicFun.Options.GetTxt(dr["bookclass"]);
                bookcontent = PublicFun.Options.GetTxt(dr["bookcontent"]);
                booksize = PublicFun.Options.GetTxt(dr["booksize"]);
                packaging = PublicFun.Options.GetTxt(dr["packaging"]);
                pages = PublicFun.Options.GetTxt(dr["pages"]);
                wordcount = PublicFun.Options.GetTxt(dr["wordcount"]);
                juance = PublicFun.Options.GetTxt(dr["juance"]);
            }
            
        }
        showmsg += "<div>\r\n";
        showmsg += "<div id=\"sPath\"></div><br/>";
        if (id == 0)
        {
            showmsg += "您正在：新增图书信息";
        }
        if (id > 0)
        {
            showmsg += "您正在：修改图书信息";
        }
        showmsg += "<form name=\"form0\" method=\"post\" >\r\n";
        showmsg += "<div id=\"bookselect\" style=\"position: absolute;top:85px;left:10px; width: 320px;background-color:#FF0;border:solid 1px #666;" +
            "font-size:12px;padding:6px;display:none;\"></div>\r\n";
        showmsg += "<table><tr><td>\r\n";
        showmsg += "<table>\r\n";
        showmsg+="<tr><td class='tdl'>ISBN(*)：</td><td colspan=\"3\"><input type=\"text\" name=\"barcode\" size=\"13\" value=\"" + barcode + "\"><input type=\"button\" value=\"自动获取\" onclick=\"getbookinfo(0,0);\"></td></tr>";
        // Saving with a changed title creates a new record, because SaveBook looks records up by
        // title and ISBN.
        if (id > 0)
        {
            showmsg += "<tr><td class='tdl'>注意：</td><td colspan=\"3\"><span style='color:#F00;'>修改书名，将添加新书，请谨慎操作！</span></td></tr>";
        }
        showmsg+="<tr><td class='tdl'>书名(*)：</td><td colspan=\"3\"><input type=\"text\" name=\"bookname\" value=\"" + bookname + "\" class='i' style='width:400px;font-size:14px;'>";
        showmsg += "</td></tr><tr><td class='tdl'>出版社(*)：</td><td><input type=\"text\" name=\"press\" size=\"20\" value=\"" + press + "\" class='i'></td>";
        showmsg += "<td class='tdl'>出版日期(*)：</td><td><input type=\"text\" name=\"pressdate\" value=\"" + pressdate + "\"  class='i'></td></tr>";
        showmsg += "<tr><td class='tdl'>单价(*)：</td><td><input type=\"text\" name=\"price\" value=\"" + price + "\" class='i'></td>";
        showmsg += "<td class='tdl'>主编：</td><td><input type=\"text\" name=\"editor\" value=\"" + editor + "\" class='i'></td></tr>";
        showmsg += "<tr><td class='tdl'>关键字：</td><td><input type=\"text\" name=\"subject\" value=\"" + subject + "\"  class='i'></td>";
        showmsg += "<td class='tdl'>开本：</td><td><input type=\"text\" name=\"booksize\" value=\"" + booksize + "\" class='i' ></td></tr>";
        showmsg += "<tr><td class='tdl'>分类号：</td><td><input type=\"text\" name=\"bookclass\" value=\"" + bookclass + "\"  class='i' id=\"sClass\"></td>";
        showmsg += "<td class='tdl'>页数：</td><td><input type=\"text\" name=\"pages\" value=\"" + pages + "\"  class='i'></td></tr>";
        showmsg += "<tr><td class='tdl'>字数：</td><td><input type=\"text\" name=\"wordcount\" value=\"" + wordcount + "\"  class='i'></td>";
        showmsg += "<td class='tdl'>包装：</td><td><input type=\"text\" name=\"packaging\" value=\"" + packaging + "\"  class='i'></td></tr>";
        showmsg += "<tr><td class='tdl'>版次：</td><td><input type=\"text\" name=\"revision\" value=\"" + revision + "\" class='i' ></td>";
        showmsg += "<td class='tdl'>其它：</td><td><input type=\"text\" name=\"other\" value=\"" + other + "\"  class='i'></td></tr>";
        showmsg += "<tr><td class='tdl'>卷册号：</td><td><input type=\"text\" name=\"juance\" value=\"" + juance + "\"  class='i'></td>";
        showmsg += "<td class='tdl'></td><td>";
        showmsg += "</td></tr>";
        showmsg += "<tr style='height:35px;'><td class='tdl'>图片来源：</td><td>";
        // The radio values map to SaveBook's branches: 0 uses the hidden picurl, 1 uses
        // picfrominter, 2 downloads nothing here, and 3 deletes the stored picture.
        showmsg += "<input type='radio' name='picfrom' id='picfrom0' value='0' checked onclick='selectpic(0,"+id+");'>自动";
        showmsg += "<input type='radio' name='picfrom' id='picfrom1' value='1' onclick='selectpic(1,"+id+");'>互联网";
        showmsg += "<input type='radio' name='picfrom' id='picfrom2' value='2' onclick='selectpic(2,"+id+");'>本地";
        showmsg += "<input type='radio' name='picfrom' id='picfrom3' value='3' onclick='selectpic(3,"+id+");'>禁用";
        showmsg += "</td><td colspan=\"2\"><span id='picspan'></span>\r\n";
        showmsg += "</td></tr>\r\n";
        showmsg += "<tr><td class='tdl'>简介：</td><td colspan=\"3\"><textarea name=\"bookcontent\" style='width:260px;height:170px;'>" + bookcontent + "</textarea><img src=\"" + PublicFun.Options.GetBookPic(id, "../BookPics/") + "\" height=\"180\" width=\"130\" id='bookimg'/></td></tr>";
        showmsg+="<tr><td><input type=\"hidden\" value=\"\" name=\"picurl\" id=\"picurl\"/></td><td></td><td><input type=\"button\" value=\"修改保存\" name=\"modi\" onclick=\"modi1("+id+")\"></td></tr>";
        showmsg += "</table>\r\n";
        showmsg += "</td><td>\r\n";
        // Class picker iframe, opened on the current class number.
        showmsg += "<iframe src=\"../ClassSelect.aspx?bookclass=" + bookclass + "\" style=\"width:220px; height:430px;border:1px solid #999;\" frameborder='0'></iframe>\r\n";
        showmsg += "</td></tr></table>\r\n";
        showmsg += "</form>\r\n";
        showmsg += "</div>\r\n";
        showmsg += "<div style=\"display:none\"><iframe id=\"bookiframe\" src=\"about:blank\"></iframe></div>";
        return showmsg;
    }
    #endregion
    #region 保存基本信息
    /// <summary>
    /// 保存基本信息
    /// </summary>
    /// <param name="infoid"></param>
    /// <returns></returns>
    private string SaveBook(int infoid)
    {
        // Saves the catalogue form. A record with the same title and ISBN is reused, otherwise a
        // stub row is inserted. The picture is then handled, and every field is written over that
        // row.
        string showmsg = "";
        
        string bookname = PublicFun.Options.CheckInput(Request["bookname"]).Trim();
        double price;
        // A price that does not parse stops the save before any database change and returns only
        // an alert.
        if (!double.TryParse(Request["price"], out price)) { return "<script>alert(\"单价必须是数字！\")</script>"; }
        string press = PublicFun.Options.CheckInput(Request["press"]).Trim();
        string editor = PublicFun.Options.CheckInput(Request["editor"]).Trim();
        string revision = PublicFun.Options.CheckInput(Request["revision"]).Trim();
        string pressdate = PublicFun.Options.CheckInput(Request["pressdate"]).Trim();
        string other = PublicFun.Options.CheckInput(Request["other"]).Trim();
        string subject = PublicFun.Options.CheckInput(Request["subject"]).Trim();
        string bookclass = PublicFun.Options.CheckInput(Request["bookclass"]).Trim();
        string bookcontent = PublicFun.Options.CheckInput(Request["bookcontent"]).Trim();
        string booksize = PublicFun.Options.CheckInput(Request["booksize"]).Trim();
        string packaging = PublicFun.Options.CheckInput(Request["packaging"]).Trim();
        string pages = PublicFun.Options.CheckInput(Request["pages"]).Trim();
        string wordcount = PublicFun.Options.CheckInput(Request["wordcount"]).Trim();
        string juance = PublicFun.Options.CheckInput(Request["juance"]).Trim();
        int picfrom = Convert.ToInt32(Request["picfrom"]);

        string strSql = "";
        // The lookup key is exact title plus barcode; this is why a renamed title produces a new
        // record.
        strSql = "select top 1 id from bookinfo where bookname='" + bookname + "' and barcode='" + barcode + "'";
        // The "0" prefix turns no result into 0. For example, "" becomes "0" and "57" becomes
        // "057", which is 57.
        infoid=Convert.ToInt32("0"+ PublicFun.DataBase.DoSqlCommandFirst(strSql));
        if (infoid <= 0)
        {
            // The stub holds only title and barcode; the full update below fills the rest using
            // the re-queried id.
            PublicFun.DataBase.DoSqlCommand("insert into bookinfo(bookname,barcode) values('" + bookname + "','" + barcode + "')");
            infoid = Convert.ToInt32("0" + PublicFun.DataBase.DoSqlCommandFirst(strSql));
        }
        // Points the shared id at the saved record, so the editor rendered later in Page_Load
        // shows it.
        id =  infoid;
        PublicFun.DataBase.DoSqlCommandData(strSql);
        //保存图片 
        string picurl="";
        if(picfrom==0){picurl=PublicFun.Options.CheckInput(Request["picurl"]);}//自动下载
        if(picfrom==1){picurl=Convert.ToString(Request["picfrominter"]+"").Trim();}//互联网
        // Download happens for source 0 or 1 when a URL was supplied; a failed download does not
        // stop the save.
        if(picurl!=""){   downLoadPic(picurl, infoid);}
        if(picfrom==3){//禁用
            // Disabling the picture removes BookPics/{id}.jpg when it exists.
            string fileName = MapPath("../BookPics/" + id + ".jpg");
            if (System.IO.File.Exists(fileName))
            {
                System.IO.File.Delete(fileName);
            }
        }
       
        strSql = "update bookinfo set barcode='" + barcode + "',bookname='" + bookname + "',price=" + price + ",press='" + press + "',pressdate='" + pressdate + "',editor='" + editor + "',revision='" + revision + "',other='" + other + "',";
        strSql += "subject='" + subject + "',bookclass='" + bookclass + "',bookcontent='" + bookcontent + "',booksize='" + booksize + "',packaging='" + packaging + "',";
        strSql += "wordcount='" + wordcount + "',pages='" + pages + "',juance='" + juance + "' where id=" + infoid + "";
        PublicFun.DataBase.DoSqlCommand(strSql);

        // Success alert goes straight to the response; the returned string is empty.
        Response.Write("<script>alert(\"保存成功！\")</script>");
        
        return showmsg;
    }
    #endregion
    #region 保存学校馆藏
    /// <summary>
    /// 保存学校馆藏
    /// </summary>
    /// <returns></returns>
    private string SaveSchBook()
    {
        // Handles copy actions chosen by modi. zhuxiao, guashi and ondel change one copy's state;
        // true saves all rows of the copy table. Any other value does nothing.
        string showmsg = "";
        string strSql="";
        string modi = PublicFun.Options.CheckInput(Request["modi"]);
        // Local bookid from the request hides the field of the same name.
        int bookid = Convert.ToInt32(Request["bookid"]);//school.bookid
        int Reader = Convert.ToInt16(Request["Reader"]);
        switch (modi)
        {
            case "zhuxiao":
                // State 8 is shown as cancelled. The log entry is written only when a row in this
                // unit changed, but the alert is always sent.
                strSql = "update books set State=8 ,theTime='" + DateTime.Now + "' where id=" + bookid + " and dwid=" + dwid;
                if (PublicFun.DataBase.DoSqlCommand(strSql) > 0)
                    PublicFun.DataBase.BookLog(userid, bookid, 8, 0, "注销此书");
                Response.Write("<script>alert(\"注销成功！\")</script>");
                break;
            case "guashi":
                // State 4 is shown as lost, logged the same way as a cancellation.
                strSql = "update books set State=4 ,theTime='" + DateTime.Now + "' where id=" + bookid + " and dwid=" + dwid;
                if (PublicFun.DataBase.DoSqlCommand(strSql) > 0)
                    PublicFun.DataBase.BookLog(userid, bookid, 4, 0, "挂失此书");
                Response.Write("<script>alert(\"挂失成功！\")</script>");
                break;
            case "ondel":
                // Restore picks the state from the borrower flag. For example, Reader 0 restores
                // to 5 (in stock) and any other value restores to 1 (lent).
                if(Reader==0){Reader=5;}else{Reader=1;}
                strSql = "update books set State="+Reader+" ,theTime='" + DateTime.Now + "' where id=" + bookid + " and dwid=" + dwid;
                if (PublicFun.DataBase.DoSqlCommand(strSql) > 0)
                    PublicFun.DataBase.BookLog(userid, bookid, 3, 0, "恢复正常");
                Response.Write("<script>alert(\"恢复正常！\")</script>");
                break;
            case "true":
                // Row count posted by the copy table. The fields id1..idN, tCode1..N, Store1..N
                // and Ceng1..N carry the same numbers ShowSchoolEdit gave them.
                int zhs = Convert.ToInt32(Request["zhs"]);//学校藏书号

                for (int i = 1; i <= zhs; i++)
                {
                    int rowid = Convert.ToInt32(Request["id"+i]);
                    string tCode = PublicFun.Options.CheckInput(Request["tCode" + i]);
                    int Store = Convert.ToInt32(Request["Store" + i]);
                    int Ceng = Convert.ToInt32(Request["Ceng" + i]);
                    // Rows with an empty code are skipped. A row with an id updates that copy
                    // within this unit; a row without one inserts a new copy with state 5.
                    if(tCode!=""){if(rowid>0){
                        strSql = "update books set infoid=" + id + ",tcode='" + tCode + "',store="+Store+",ceng="+Ceng+" where id="+rowid+" and dwid="+dwid ;
                    }
                    else{
                        strSql = "insert into books(dwid,infoid,tcode,reader,state,thetime,store,ceng) values(" + dwid + "," + id + ",'" + tCode + "',0,5,'" + System.DateTime.Now.ToString() + "',"+Store+","+Ceng+")";
                    }
                        PublicFun.DataBase.DoSqlCommand(strSql);
                    }
                    //写入默认层位置
                    Session["DefaultCeng"] = Ceng;
                    // Written on every row, including skipped ones, so the last row's shelf
                    // becomes the default.
                    Session["DefaultStore"] = Store;
                }
                showmsg += "<script>alert(\"保存成功！!\")</script>";
                break;
            default: break;
        }
        return showmsg;
    }
    #endregion
    #region 删除学校藏书
    /// <summary>
    /// 删除学校藏书
    /// </summary>
    /// <returns></returns>
    private string DelSchBook()
    {
        // Removes one copy and its log entries. The subquery limits the log deletion to copies of
        // this unit, and the copy delete uses the same unit filter.
        string showmsg = "";
        string strSql = "";
        showmsg += "<script>alert(\"" + bookid + "\")</script>";
        strSql = "delete from bookLog where bookid=" + bookid + " and bookid in (select id from books where dwid=" + dwid + ")";
        PublicFun.DataBase.DoSqlCommand(strSql);
        strSql = "delete from books where id=" + bookid + " and dwid=" + dwid;
        PublicFun.DataBase.DoSqlCommand(strSql);
        showmsg += "<script>alert(\"删除成功！\")</script>";
        return showmsg;


    }
    #endregion

    /// <summary>
    /// 下载图片
    /// </summary>
    /// <returns></returns>
    private string downLoadPic(string picUrl,int bookid){
        // Stores a cover picture as BookPics/{bookid}.jpg and always returns an empty string.
        // Nothing is fetched for an empty URL, a non-positive id, a non-absolute or non-http(s)
        // URL, or a host PicHostAllowed rejects.
        string picmsg="";
        if(picUrl==""){return picmsg;}
        if(bookid<=0){return picmsg;}
        Uri picUri;
        if (!Uri.TryCreate(picUrl, UriKind.Absolute, out picUri) || (picUri.Scheme != Uri.UriSchemeHttp && picUri.Scheme != Uri.UriSchemeHttps) || !PicHostAllowed(picUri))
        {
            return picmsg;
        }

        string fileName = MapPath("../BookPics/");
        fileName = fileName + bookid + ".jpg";//存放的路径和名字  

        System.Net.WebClient wc = new System.Net.WebClient();//构建WebClient对象
        wc.Headers.Add("User-Agent", "Chrome");

        // Any download failure is ignored, so the calling save goes on without a new picture.
        try { wc.DownloadFile(picUri, fileName); }
        catch (Exception) { }//地址出错或无法访问：不取图片，照样保存
        wc.Dispose();
        //小图处理
        if(System.IO.File.Exists(fileName)){
            // A file of exactly the tested length is deleted. Any other file is shrunk to fit
            // 180×180, and a file that cannot be processed as an image is deleted.
            System.IO.FileInfo fi = new System.IO.FileInfo(fileName);
            //错误就删除
            if (fi.Length == 5886)
            {
                fi.Delete();
            }
            else
            {
                try { PublicFun.Options.ImgToMini(fileName, 180, 180); }
                catch (Exception) { fi.Delete(); }//不是图片也删除
            }
        }
        return picmsg;
      }
    /// <summary>
    /// 图片地址的主机：图书信息网站（welanimage）的，或互联网上的（不是本机、局域网等内网地址）
    /// </summary>
    private static bool PicHostAllowed(Uri picUri)
    {
        // A URL whose scheme, host and port match the welanimage setting is accepted without a DNS
        // lookup. Any other host is resolved, and it fails if resolution throws or any address is
        // in a blocked range.
        if (picUri.GetLeftPart(UriPartial.Authority) == new Uri(System.Configuration.ConfigurationManager.AppSettings["welanimage"]).GetLeftPart(UriPartial.Authority)) { return true; }
        System.Net.IPAddress[] ips;
        try { ips = System.Net.Dns.GetHostAddresses(picUri.DnsSafeHost); }
        catch (Exception) { return false; }
        foreach (System.Net.IPAddress ip in ips)
        {
            byte[] b = (ip.IsIPv4MappedToIPv6 ? ip.MapToIPv4() : ip).GetAddressBytes();
            if (b.Length == 4 ? b[0] == 0 || b[0] == 10 || b[0] == 127 || (b[0] == 100 && b[1] >= 64 && b[1] < 128) || (b[0] == 169 && b[1] == 254) || (b[0] == 172 && b[1] >= 16 && b[1] < 32) || (b[0] == 192 && b[1] == 168)
                : System.Net.IPAddress.IsLoopback(ip) || ip.Equals(System.Net.IPAddress.IPv6Any) || ip.IsIPv6LinkLocal || ip.IsIPv6SiteLocal || (b[0] & 0xFE) == 0xFC)
            { return false; }
        }
        // Reached when no resolved address is blocked, which includes an empty address list.
        return true;
    }


    /// <summary>
    /// 增加信息
    /// </summary>
    /// <param name="barcode"></param>
    /// <returns></returns>
    private string AddBook(string barcode)
    {
        // Inserts a placeholder record for the barcode with placeholder title, press and price 0.
        // It reads the row's id back, stores it in the shared id and returns it as text.
        string strSql = "";
        string showmsg = "";
        strSql = "insert bookinfo(barcode,bookname,price,press) values('" + barcode + "','无名',0,'无名')";
        PublicFun.DataBase.DoSqlCommand(strSql);
        strSql = "select top 1 id from bookinfo where barcode='" + barcode + "' and bookname='无名' and price=0";
        showmsg = PublicFun.DataBase.DoSqlCommandFirst(strSql);
        id = Convert.ToInt32(showmsg);
        return showmsg;
    }
    /// <summary>
    /// 保存学校馆藏添加
    /// </summary>
    /// <returns></returns>
    private string AddSchBook()
    {
        string showmsg = "";
        string strSql = "";
        string ok = "";
        string nbarcode = "";
        // Copy count plus one is the loop bound. For example, numberbook1 = 3 gives nbnum 4 and
        // three passes.
        int nbnum = Convert.ToInt16(Request["numberbook1"]) + 1;
        // Index of the first tCode field to read; the save loop advances it once per copy.
        int schbook = Convert.ToInt16(Request["xulie"]);
        //检测是否有藏书号存在
        for (int n = 1; n < nbnum; n++)
        {

            strSql = "select top 1 id from books where tCode='" + PublicFun.Options.CheckInput(Request["tCode" + schbook]) + "'";
            ok = PublicFun.DataBase.DoSqlCommandFirst(strSql);
            // Any existing copy with the code aborts before any insert is made.
            if (ok != "")
            {
                Response.Write("<script>alert(\"系统中已存在学校藏书号" + schbook + "，请重新输入！\")</script>");
                return showmsg;
            }

        }
        //开始保存
        for (int n = 1; n < nbnum; n++)
        {
            nbarcode = PublicFun.Options.CheckInput(Request["tCode" + schbook]);
            // Each copy is inserted with reader 0 and state 5 for the current record.
            strSql = "insert books(dwid,infoid,tCode,Reader,State,theTime) values(" + dwid + "," + id + ",'" + nbarcode + "',0,5,'" + System.DateTime.Now + "')";
            PublicFun.DataBase.DoSqlCommand(strSql);
            strSql = "select id,dwid,tCode from books where dwid=" + dwid + " and tCode='" + nbarcode + "'";
            // The looked-up value is converted to the copy id for the log entry.
            showmsg = PublicFun.DataBase.DoSqlCommandFirst(strSql);
            PublicFun.DataBase.BookLog(userid,Convert.ToInt32(showmsg),0,3,"新增图书");
            schbook++;
        }

        Response.Write("<script>alert(\"已添加成功！!\")</script>");
        

        return showmsg;

    }
    /// <summary>
    /// 显示明细
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    private string ShowSchoolEdit(int id)
    {
        // Shows the record summary and the editable copy table, all inside one form that posts
        // act=schsave with modi=true. Nothing is rendered when id is 0 or less.
        string showmsg = "";
        string strSql="";
        int bookid=0;
        string tCode="";
        int reader=0;
        int state=0;
        int i=1;
        int zhs = 0;
        if(id>0){
          DataSet ds = PublicFun.DataBase.DoSqlCommandData("select * from bookinfo where id="+id+"");
          if(ds.Tables[0].Rows.Count>0){
             DataRow dr =ds.Tables[0].Rows[0];
            showmsg+="<div class=\"h\">\r\n";
            // Clicking the cover calls regetpic with the record id and ISBN.
            showmsg+="  <div class=\"pic\"><img src=\""+PublicFun.Options.GetBookPic(Convert.ToInt32(dr["id"]), "../BookPics/")+"\" onclick=\"regetpic("+id+",'"+dr["barcode"].ToString().Trim()+"');\" id='bookimg'/></div>\r\n";

            showmsg += "  <div class=\"con\">\r\n";
              showmsg+="    <div class=\"t\" id=\"bookname\">"+dr["bookname"].ToString().Trim()+"</div>\r\n<br/>\r\n";
              showmsg+="    <div class=\"c\">主题词："+dr["subject"].ToString().Trim()+"</div>\r\n";
              showmsg+="    <div class=\"c\">ISBN："+dr["barcode"].ToString().Trim()+"</div>\r\n";
              showmsg+="    <div class=\"c\">出版社："+dr["press"].ToString().Trim()+"</div>\r\n";
              showmsg+="    <div class=\"c\">出版日期："+dr["pressdate"].ToString().Trim()+"</div>\r\n";
              showmsg+="    <div class=\"c\">分类："+dr["bookclass"].ToString().Trim()+"</div>\r\n";
              showmsg+="    <div class=\"c\">作者："+dr["editor"].ToString().Trim()+"</div>\r\n";
              showmsg+="    <div class=\"c\">开本："+dr["booksize"].ToString().Trim()+"</div>\r\n";
              showmsg+="    <div class=\"c\">单价："+dr["price"].ToString().Trim()+"</div>\r\n";
              showmsg+="    <div class=\"c\">页数："+dr["pages"].ToString().Trim()+"</div>\r\n";
              showmsg+="    <div class=\"c\">字数："+dr["wordcount"].ToString().Trim()+"</div>\r\n";
              showmsg+="    <div class=\"c\">封装："+dr["packaging"].ToString().Trim()+"</div>\r\n";
            showmsg+="  </div>\r\n";
            showmsg+="  <div style=\"clear:both;\"></div>\r\n";
            showmsg+="  </div>\r\n";
           
          showmsg += "<div id='picselect' style='display:none;'></div>\r\n";
          showmsg += "<div style=\"display:none\"><iframe id=\"piciframe\" src=\"about:blank\"></iframe></div>";
          }
            else{showmsg+="<div>暂无此书信息</div>\r\n";}
            // modi=true travels in the action URL, and SaveSchBook reads it from the query string.
            showmsg += "<div>\r\n<form name=\"form1\" method=\"post\" action='?act=schsave&id="+id+"&barcode="+barcode+"&stype=0&modi=true'>\r\n";
             showmsg+=" 批量增加：";
            showmsg+="<select name='plAdd' id='plAdd'>\r\n";
            // Bulk-add choices run from 1 to 50 copies.
            for(i=1;i<51;i++){
                showmsg+="<option value='"+i+"'>"+i+"本</option>\r\n";
            }
            // Builds the pladd URL in the browser from the chosen count. Shelf comes from the
            // first row's Store1/Ceng1, or from DefaultStore/DefaultCeng when the table has no
            // rows.
            showmsg+="</select>  <a href='#' onclick='location=\"?act=pladd&id="+id+"&barcode="+barcode+"&stype=0&addbs=\"+document.getElementById(\"plAdd\").value+\"&Store=\"+(document.getElementById(\"Store1\")||{value:DefaultStore}).value+\"&Ceng=\"+(document.getElementById(\"Ceng1\")||{value:DefaultCeng}).value;'>确定增加</a>";
             showmsg+=" <a href='#' onclick='printTXM(0);'>打印条形码</a>";
             showmsg+=" <a href='#' onclick='printTXM(1);'>打印标签</a>";
             showmsg+="<br/>\r\n";
             showmsg+="<table id=\"maintable\" width=\"600\">\r\n<tr>\r\n";
            showmsg+="<td>学校藏书号</td>\r\n";
            showmsg+="<td>存放位置[<a href='#' onclick='selectStorAll();'>重置</a>]</td>\r\n";
            showmsg+="<td>借阅</td>\r\n";
            showmsg+="<td>状态</td>\r\n";
            showmsg+="<td>操作</td>\r\n";
            showmsg+="</tr>\r\n";
            // Copies are listed for this record and unit in id order, so numbering is stable
            // between render and save.
            strSql="select * from schoolbook where infoid="+id+" and dwid="+dwid+"order by id";
            ds=PublicFun.DataBase.DoSqlCommandData(strSql);
            if(ds.Tables[0].Rows.Count>0){
                for(i=1;i<=ds.Tables[0].Rows.Count;i++){
                    DataRow dr =ds.Tables[0].Rows[i-1];
                    bookid=Convert.ToInt32(dr["id"]);
                    tCode=PublicFun.Options.GetTxt(dr["tCode"]);
                    reader=Convert.ToInt16(dr["Reader"]);
                    state=Convert.ToInt16(dr["State"]);
                    string readers="";
                    string states="";
                    switch(reader){
                        case 0:readers="未借";break;
                        default:readers="已借";break;
                    }
                    switch(state){
                        case 1:states="借出";break;
                        case 4:states="挂失";break;
                        case 8:states="注销";break;
                        default:states="库存";break;
                    }
                    // zhs numbers the rows from 1. The same number names each row's inputs and is
                    // posted in the hidden zhs count below.
                    zhs++;
                    showmsg+="<tr>\r\n";
                    showmsg+="<td><input type='hidden' name='id"+zhs+"' id='id"+zhs+"' value='"+bookid+"'/><input type='text' name='tCode"+zhs+"' id='tCode"+zhs+"'  value='"+tCode+"' class='tCode' onkeypress=\"doKey(event,"+zhs+")\"/></td>\r\n";
                    // Shelf values are kept in hidden inputs, and the visible cabinet and layer
                    // text opens a picker.
                    showmsg+="<td><input type='hidden' name='Store"+zhs+"' value='"+dr["Store"]+"' id='Store"+zhs+"'/><input type='hidden' name='Ceng"+zhs+"' value='"+dr["Ceng"]+"' id='Ceng"+zhs+"'/><span id='storeTxt"+zhs+"' class='storeTxt' onclick='selectStor("+zhs+");'>"+dr["gui"]+"柜"+dr["ceng"]+"层</span></td>\r\n";
                    showmsg+="<td>"+readers+"</td>\r\n";
                    showmsg+="<td>"+states+"</td>\r\n";
                    showmsg+="<td>";
                    // Actions depend on state. Lost (4) offers cancel and restore, cancelled (8)
                    // offers lost and restore, and any other state offers cancel and lost. Restore
                    // passes Reader so SaveSchBook can choose the restored state.
                    switch(state){
                        case 4:showmsg+="<a href='?act=schsave&barcode="+barcode+"&id="+id+"&modi=zhuxiao&bookid="+bookid+"'>注销</a>&nbsp;&nbsp;";
                         showmsg+="<a href='?act=schsave&barcode="+barcode+"&id="+id+"&modi=ondel&bookid="+bookid+"&Reader="+reader+"'>恢复</a>&nbsp;&nbsp;";
                            break;
                        case 8:showmsg+="<a href='?act=schsave&barcode="+barcode+"&id="+id+"&modi=guashi&bookid="+bookid+"'>挂失</a>&nbsp;&nbsp;";
                         showmsg+="<a href='?act=schsave&barcode="+barcode+"&id="+id+"&modi=ondel&bookid="+bookid+"&Reader="+reader+"'>恢复</a>&nbsp;&nbsp;";
                            break;
                        default:
                            showmsg+="<a href='?act=schsave&barcode="+barcode+"&id="+id+"&modi=zhuxiao&bookid="+bookid+"'>注销</a>&nbsp;&nbsp;";
                            showmsg+="<a href='?act=schsave&barcode="+barcode+"&id="+id+"&modi=guashi&bookid="+bookid+"'>挂失</a>&nbsp;&nbsp;";
                            break;
                    }

                    // Delete goes through act=delbook, which uses the query's bookid, after a
                    // TrueDel confirmation.
                    showmsg+="<a href='?act=delbook&barcode="+barcode+"&id="+id+"&bookid="+bookid+"'onclick=\"return TrueDel()\">删除</a> ";

          
                    showmsg+="</td>\r\n";
                    showmsg+="</tr>\r\n";
                  }
            
            }
            showmsg+="</table>\r\n";
            // Count of rendered rows. SaveSchBook loops up to this value, so rows added with
            // addline must update it to be saved.
            showmsg += "<input type='hidden' name='zhs' id='zhs' value='" + zhs + "'>\r\n";
            showmsg+="<br/><a href='#' onclick='addline();'><img src='../images/yknew.gif' border='0'/>添加</a><a href='#' onclick='return modi2();'><img src='../images/yksave.gif' border='0'/>保存</a>";
         


            showmsg += "\r\n";
            showmsg+="</form>\r\n</div>\r\n";
            // Hidden iframe loading InputCheck.aspx.
            showmsg+="<div><iframe id=\"ckeckiframe\" src=\"InputCheck.aspx\" style='display:none;'></iframe></div>\r\n";//藏书号检测

        }
        return showmsg;
    }
}
