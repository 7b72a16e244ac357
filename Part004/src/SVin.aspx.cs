/*
 * Runs a page for entering audio-visual items, assembling all of its HTML in PgTxt from session
 * values, request values and the mvjb and mvunit tables. Page_Load checks the session, runs at
 * most one write action chosen by act, and then renders three parts: the isrc search form, the
 * mvjb edit form when isrc is set, and the mvunit rows and add form when id is nonzero. The fields
 * id and isrc are shared by every step: SaveBook can replace id and ShowEdit can replace isrc.
 * Because of this, actions must run before rendering so that the forms show the saved record.
 * Client scripts emitted by the page post back with act, id, isrc and row-number parameters that
 * Page_Load reads again.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Profile;
using System.Net;
using System.IO;


public partial class Admin_SVin : System.Web.UI.Page
{
    /// <summary>
    /// Accumulates the page's HTML; each rendering method returns a fragment that Page_Load appends
    /// in display order.
    /// </summary>
    protected string PgTxt = "";
    private string act = "";
    /// <summary>
    /// id is the current mvjb row (0 means none), and dwid and userid come from the session. Every
    /// mvunit query and update is filtered by dwid.
    /// </summary>
    private int uPower, id, dwid, userid;
    /// <summary>
    /// Barcode with hyphens removed; an empty value suppresses the edit form and the mvjb lookup.
    /// </summary>
    private string isrc = "";
    /// <summary>
    /// Hides the base members with typed accessors over the current context.
    /// </summary>
    protected new DefaultProfile Profile
    {
        get { return (DefaultProfile)Context.Profile; }
    }

    protected new HttpApplication ApplicationInstance
    {
        get { return Context.ApplicationInstance; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        PgTxt += "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='SVin.aspx'>音像资料入库</a></div>\r\n";

        // Convert.ToInt32 of a missing session value gives 0, so an absent or expired session
        // fails the check below.
        uPower = Convert.ToInt32(Session["userpower"]);
        dwid = Convert.ToInt32(Session["dwid"]);
        userid = Convert.ToInt32(Session["userid"]);
        if (uPower <= 0)
        {
            // Response.Redirect with one argument ends the response, so nothing below runs for an
            // unauthorised user.
            Response.Redirect("Login.aspx");
        }
        act = Convert.ToString(Request["act"]);
        isrc = PublicFun.Options.CheckInput(Convert.ToString(Request["isrc"]));
        // Hyphens are stripped so that "AB-123" and "AB123" find the same mvjb rows.
        isrc = isrc.Replace("-", "").Trim();

        // A missing id parses to 0, which later means no record is selected.
        id = Convert.ToInt32(Request["id"]);
        if (act == "save")
        {
            // sid carries the id the edit form was showing. SaveBook may set id to a new or
            // different row before the forms render.
            PgTxt += SaveBook(Convert.ToInt32(Request["sid"]));
        }
        if (act == "schadd")
        {
            AddSchBook();
        }
        if (act == "schsave")
        {
            SaveSchBook();
        }
        if (act == "moinfoid")
        {
            // smvname is the option picked in CheckId's dropdown, so the chosen mvjb row overrides
            // id.
            id = Convert.ToInt32(Request["smvname"]);
        }
        // Rendering starts only after the action branches so the forms reflect any save just made.
        PgTxt += Scanisrc();
        if (isrc != "")
        {
            // id may still be 0 here, which renders a blank form for a new mvjb record.
            PgTxt += ShowEdit(id);
        }
        if (id != 0)
        {
            PgTxt += ShowSchoolEdit(id);
        }
    }

    /// <summary>
    /// Lists every mvjb row sharing the current isrc as a dropdown whose change reposts with
    /// act=moinfoid. When the request was a search (act=find), it also auto-submits so the first or
    /// matching row loads without a click. With no match it shows a message asking for basic
    /// information to be saved first.
    /// </summary>
    private string CheckId()
    {
        string sTemp = "";
        String sql = "";

        sql = "select  id,mvname from mvjb where isrc='" + isrc + "'";
        DataSet ds = PublicFun.DataBase.DoSqlCommandData(sql);
        if (ds.Tables[0].Rows.Count > 0)
        {
            sTemp += "<td><form name=\"formmvname\" method=\"post\" action=\"?act=moinfoid&isrc=" + isrc + "\" >音像名称：</td>";
            sTemp += "<td><select name=\"smvname\" size=\"1\" onchange=\"changename()\">";
            for (int ii = 0; ii < ds.Tables[0].Rows.Count; ii++)
            {
                DataRow row = ds.Tables[0].Rows[ii];
                // Marks the row already loaded as selected. If none matches, the browser selects
                // the first option, and that is what the auto-submit sends.
                if (id == Convert.ToInt32(row["id"]))
                {
                    sTemp += "<option value=\"" + row["id"] + "\" selected=\"selected\">" + row["mvname"] + "</option>";
                }
                else
                {
                    sTemp += "<option value=\"" + row["id"] + "\">" + row["mvname"] + "</option>";
                }
            }
            sTemp += "</select></td>";
            if (act == "find")
            {
                sTemp += "<script>document.formmvname.submit();</script>";
            }
            sTemp += "<script>function changename(){document.formmvname.submit();}</script>";
            sTemp += "</form>";
            // More than one row means the same isrc has several names, and the user must choose
            // one.
            if (ds.Tables[0].Rows.Count > 1)
            {
                sTemp += "<td width='30'></td><td class=\"redmsg\">ISRC对应多个名称 ，请单击书名进行选择！</td>";
            }
        }
        else
        {
            sTemp += "<td width='30'></td><td class=\"redmsg\">系统无此音像资料！请输入基本信息保存后再添加单位相应信息！</td>";
        }
        return sTemp;
    }

    /// <summary>
    ///  输入查询代码
    /// </summary>
    private string Scanisrc()
    {
        // Builds the search form, which posts act=find. The lookup result from CheckId is added to
        // the same table row.
        string sTemp = "";
        sTemp += "<table><tr><td><form name=\"formfind\" method=\"post\" action=\"?act=find\">";
        sTemp += "ISRC条形码(*)：</td><td><input type=\"text\" name=\"isrc\" size=\"30\" value=\"" + isrc + "\"></td><td><input type=\"submit\" value=\"查找\" name=\"find\"></td></form>";
        if (isrc != "")
        {
            sTemp += CheckId();
        }
        sTemp += "</tr></table>";
        return sTemp;
    }

    /// <summary>
    /// 保存书名信息
    /// </summary>
    private string SaveBook(int infoid)
    {
        // Saves the mvjb record, matching by name and isrc together. If both match and infoid is
        // positive, it updates row infoid. If no row has this name and isrc, it inserts one and
        // reads its id back. Example: row 12 is renamed from A to B with sid=12; no row has name
        // B, so a new row is inserted, id becomes its id, and row 12 keeps name A. This is why
        // ShowEdit warns that renaming adds a new record.
        string sTemp = "";
        string mvname = PublicFun.Options.CheckInput(Request["mvname"]).Trim();
        string isbn = PublicFun.Options.CheckInput(Request["isbn"]).Trim();
        double price = Convert.ToDouble(Request["price"]);
        string press = PublicFun.Options.CheckInput(Request["press"]).Trim();
        string editor = PublicFun.Options.CheckInput(Request["editor"]).Trim();
        string pressdate = PublicFun.Options.CheckInput(Request["pressdate"]).Trim();
        string mvcontent = PublicFun.Options.CheckInput(Request["mvcontent"]).Trim();

        string mySql = "";
        DataSet ds;
        mySql = "select id from mvjb where mvname='" + mvname + "' and isrc='" + isrc + "'";
        ds = PublicFun.DataBase.DoSqlCommandData(mySql);
        if (ds.Tables[0].Rows.Count > 0)
        {
            if (infoid > 0)
            {
                mySql = "update mvjb set isrc='" + isrc + "',mvname='" + mvname + "',price=" + price + ",press='" + press;
                mySql = mySql + "',pressdate='" + pressdate + "',editor='" + editor + "',";
                mySql = mySql + "mvcontent='" + mvcontent + "',isbn='" + isbn + "'";
                mySql = mySql + " where id=" + infoid;
                PublicFun.DataBase.DoSqlCommand(mySql);
                Response.Write("<script>alert(\"保存成功！!\")</script>");
            }
            // When the match exists but infoid is 0, id is set to 0, so the blank form is shown
            // again.
            id = infoid;
        }
        else
        {
            mySql = "insert mvjb(isrc,mvname,price,press,editor,pressdate,mvcontent,isbn) values('" + isrc + "','" + mvname + "'," + price + ",'" + press + "','" + editor + "','" + pressdate + "','" + mvcontent + "','" + isbn + "')";
            PublicFun.DataBase.DoSqlCommand(mySql);
            Response.Write("<script>alert(\"新增成功！!\")</script>");
            mySql = "select top 1 id from mvjb where isrc='" + isrc + "' and mvname='" + mvname + "'";
            // Reads the newly inserted row back by the same isrc and name so that the mvunit
            // section can attach copies to it.
            id = Convert.ToInt32(PublicFun.DataBase.DoSqlCommandFirst(mySql));
        }
        return sTemp;
    }

    /// <summary>
    /// 保存学校书名信息
    /// </summary>
    private string SaveSchBook()
    {
        // Applies one change to one mvunit row, chosen by mvunitid. The dwid filter in each update
        // means rows of another dwid are never changed. Any other modi value does nothing, and the
        // returned string is empty and ignored by Page_Load.
        string sTemp = "";
        String sql, sql1;
        sql = "";
        sql1 = "";
        String modi = PublicFun.Options.CheckInput(Request["modi"]);
        int MvUnitId = Convert.ToInt32(Request["mvunitid"]);
        switch (modi)
        {
            case "del":
                // Cancelling sets State to 8, which ShowSchoolEdit shows as cancelled and uses to
                // disable the cancel button. The log records code 8.
                sql1 = "update mvunit set State=8 ,theTime='" + DateTime.Now + "' where id=" + MvUnitId + " and dwid=" + dwid;
                PublicFun.DataBase.DoSqlCommand(sql1);
                PublicFun.DataBase.BookLog(userid, MvUnitId, 8, 0, "注销此书");
                Response.Write("<script>alert(\"注销成功！\")</script>");
                break;
            case "ondel":
                // Restoring sets State back to 5, the stock state, but logs code 7.
                sql1 = "update mvunit set State=5 ,theTime='" + DateTime.Now + "' where id=" + MvUnitId + " and dwid=" + dwid;
                PublicFun.DataBase.DoSqlCommand(sql1);
                PublicFun.DataBase.BookLog(userid, MvUnitId, 7, 0, "撤销注销");
                Response.Write("<script>alert(\"恢复正常！\")</script>");
                break;
            case "true":
                // ti is the row number passed by modi2, so the fields tCode{ti} and mvshelf{ti}
                // from form1 supply the new values.
                sql1 = "update mvunit set tCode='" + PublicFun.Options.CheckInput(Request["tCode" + Request["ti"]]) + "',";
                sql1 += "mvshelf='" + PublicFun.Options.CheckInput(Request["mvshelf" + Request["ti"]]) + "',theTime='" + DateTime.Now + "'";
                sql1 += " where id=" + MvUnitId + " and dwid=" + dwid;
                PublicFun.DataBase.DoSqlCommand(sql1);
                Response.Write("<script>alert(\"保存成功！!\")</script>");
                break;
            default:
                break;

        }


        return sTemp;

    }

    /// <summary>
    /// 从网站下载图片
    /// </summary>
    private string downLoadPic(string picUrl, int bookid)
    {
        string sTemp = "";
        if (picUrl == "")
        {
            return sTemp;
        }
        if (bookid <= 0)
        {
            return sTemp;
        }
        string savePath = MapPath("../BookPics/");
        savePath += bookid + ".jpg";
        WebClient client = new WebClient();
        client.Headers.Add("User-Agent", "Chrome");
        client.DownloadFile(picUrl, savePath);
        client.Dispose();

        if (File.Exists(savePath))
        {
            FileInfo file = new FileInfo(savePath);
            if (file.Length == 5886)
            {
                file.Delete();
            }
        }

        return sTemp;
    }

    /// <summary>
    /// 增加学校书名信息
    /// </summary>
    private string AddSchBook()
    {
        // Adds copies of the current mvjb record to mvunit. numberbook1 gives how many rows were
        // posted, and xulie gives the number of the first new row. Example: 3 existing rows make
        // xulie 4; entering 2 copies gives numberbook1=2 and number=3, so tCode4 and tCode5 are
        // checked and inserted.
        string sTemp = "";
        string sql = "";
        string str = "";
        string tcode;
        string mvshelf;
        int i, number;
        number = Convert.ToInt16(Request["numberbook1"]) + 1;
        i = Convert.ToInt16(Request["xulie"]);
        // Checks all new codes before inserting any. The lookup has no dwid filter, so a code held
        // under any dwid blocks the add, and a single duplicate aborts the whole batch.
        for (int m = 1; m < number; m++)
        {
            sql = "select top 1 id from mvunit where tCode='" + PublicFun.Options.CheckInput(Request["tCode" + (i + m - 1)]) + "'";
            str = PublicFun.DataBase.DoSqlCommandFirst(sql);
            // A non-empty result means a row with this code already exists.
            if (str != "")
            {

                Response.Write("<script>alert(\"系统中已存在学校收藏号" + (i + m - 1) + "，请重新输入！\")</script>");
                return sTemp;
            }
        }
        for (int n = 1; n < number; n++)
        {
            tcode = PublicFun.Options.CheckInput(Request["tCode" + i]);
            mvshelf = PublicFun.Options.CheckInput(Request["mvshelf" + i]);
            // New copies start unborrowed (Reader 0) and in State 5, and they are linked to the
            // mvjb row through id from the query string.
            sql = "insert mvunit(dwid,mvid,tCode,Reader,State,mvshelf,theTime) values(" + dwid + "," + id + ",'" + tcode + "',0,5,'" + mvshelf + "','" + DateTime.Now + "')";
            PublicFun.DataBase.DoSqlCommand(sql);
            // Looks the inserted row up again by dwid and tCode to get the id that the log entry
            // needs.
            sql = "select id,dwid,tCode from mvunit where dwid=" + dwid + " and tCode='" + tcode + "'";
            str = PublicFun.DataBase.DoSqlCommandFirst(sql);
            PublicFun.DataBase.BookLog(userid, Convert.ToInt32(str), 0, 3, "新增单位音像");
            // i advances so each pass reads the next numbered pair of fields.
            i++;
        }
        Response.Write("<script>alert(\"已添加成功！!\")</script>");
        // Returns the last looked-up id; Page_Load ignores the value.
        return str;
    }
    /// <summary>
    /// 显示书名编辑窗口
    /// </summary>
    private string ShowEdit(int id)
    {
        // The parameter id shadows the field. When it is positive, the form is filled from that
        // mvjb row; otherwise it is left blank for a new entry.
        string sTemp = "";
        string mvname = "";
        string press, pressdate, editor = press = pressdate = editor = "";
        string isbn, mvcontent = isbn = mvcontent = "";
        string myPicUrl = "";
        double price = 0;
        DataSet ds;
        DataRow row;
        if (id > 0)
        {
            ds = PublicFun.DataBase.DoSqlCommandData("select * from mvjb where id=" + id);
            if (ds.Tables[0].Rows.Count > 0)
            {
                row = ds.Tables[0].Rows[0];
                // Replaces the field isrc with the stored value, so the links built later in
                // ShowSchoolEdit carry the record's own isrc.
                isrc = Convert.ToString(row["isrc"]).Trim();
                isbn = Convert.ToString(row["isbn"]).Trim();
                mvname = Convert.ToString(row["mvname"]);
                press = Convert.ToString(row["press"]);
                pressdate = Convert.ToString(row["pressdate"]);
                editor = Convert.ToString(row["editor"]);
                price = Convert.ToDouble(row["price"]);
                mvcontent = Convert.ToString(row["mvcontent"]);
            }
        }
        sTemp += "<div>\r\n";
        sTemp += "图书基本信息";
        if (id == 0)
        {
            sTemp += "  (新增图书信息)";
        }
        if (id > 0)
        {
            sTemp += "  (修改图书信息)";
        }
        sTemp += "<form name=\"form0\" method=\"post\" >\r\n";
        sTemp += "<div id=\"bookselect\" style=\"position: absolute;top:85px;left:10px; width: 320px;background-color:#FF0;border:solid 1px #666;font-size:12px;padding:6px;display:none;\"></div>\r\n";
        sTemp += "<table>\r\n";
        // The isrc box is read-only, so a save always posts the isrc that was searched or loaded.
        sTemp += "<tr><td>ISRC码(*)：</td><td><input type=\"text\" name=\"isrc\" size=\"23\" value=\"" + isrc + "\" readonly=\"readonly\"><input type=\"button\" value=\"自动获取\" onclick=\"getbookinfo(0,0);\"></td>";
        sTemp += "<td>ISBN：</td><td><input type=\"text\" name=\"isbn\" size=\"13\" value=\"" + isbn + "\"></td></tr>";
        sTemp += "<tr><td>音像名称(*)：</td><td class=\"redmsg\"><input type=\"text\" name=\"mvname\" value=\"" + mvname + "\" size=\"30\">";
        if (id > 0)
        {
            sTemp += "修改音像名，将添加新音像资料，请谨慎操作！ <input type=\"button\" value=\" MARC操作\"></td>";
        }

        sTemp += "<td>出版社(*)：</td><td><input type=\"text\" name=\"press\" size=\"20\" value=\"" + press + "\"></td></tr>";
        sTemp += "<tr><td>出版日期(*)：</td><td><input type=\"text\" name=\"pressdate\" value=\"" + pressdate + "\" ></td>";
        sTemp += "<td>单价(*)：</td><td><input type=\"text\" name=\"price\" value=\"" + price + "\" ></td></tr>";
        sTemp += "<tr><td>主编：</td><td><input type=\"text\" name=\"editor\" value=\"" + editor + "\" ></td>";
        sTemp += "<td>简介：</td><td><textarea rows=\"12\" name=\"mvcontent\" cols=\"40\">" + mvcontent + "</textarea></td></tr>";
        sTemp += "<tr><td><input type=\"hidden\" value=\"" + myPicUrl + "\" name=\"picurl\" id=\"picurl\"/></td><td></td><td><input type=\"button\" value=\"修改保存\" name=\"modi\" onclick=\"modi1()\"></td></tr>";
        // The validation script is written directly to the response rather than into PgTxt. It
        // posts form0 to act=save with sid set to this id only when every required field passes.
        Response.Write("<script language=\"javascript\">");
        Response.Write("function modi1()");
        Response.Write("{");
        Response.Write("if (trim(document.form0.isrc.value)==\"\")");
        Response.Write("{");
        Response.Write("alert(\"没有输入ISRC码！请重输！\");");
        Response.Write("document.form0.isrc.focus();");
        Response.Write("return false;");
        Response.Write("}");
        Response.Write("if (trim(document.form0.isrc.value).length<10)");
        Response.Write("{");
        Response.Write("alert(\"ISRC长度不能小于10！请重输！\");");
        Response.Write("document.form0.isrc.focus();");
        Response.Write("return false;");
        Response.Write("}");
        Response.Write("if (trim(document.form0.mvname.value)==\"\")");
        Response.Write("{");
        Response.Write("alert(\"缺少名称信息！请重输！\");");
        Response.Write("document.form0.mvname.focus();");
        Response.Write("return false;");
        Response.Write("}");
        Response.Write("if (trim(document.form0.press.value)==\"\")");
        Response.Write("{");
        Response.Write("alert(\"缺少出版社信息！请重输！\");");
        Response.Write("document.form0.press.focus();");
        Response.Write("return false;");
        Response.Write("}");
        Response.Write("if (trim(document.form0.pressdate.value)==\"\")");
        Response.Write("{");
        Response.Write("alert(\"缺少出版日期！请重输入！\");");
        Response.Write("document.form0.editor.focus();");
        Response.Write("return false;");
        Response.Write("}");
        // Rejects a price of exactly 0, an empty price or a non-numeric price, matching what
        // SaveBook can convert.
        Response.Write("if (trim(document.form0.price.value)==\"0\"||trim(document.form0.price.value)==\"\"||isNaN(document.form0.price.value))");
        Response.Write("{");
        Response.Write("alert(\"输入单价非法！请重输入！\");");
        Response.Write("document.form0.price.focus();");
        Response.Write("return false;");
        Response.Write("}");
        Response.Write("document.form0.action=\"?act=save&sid=" + id + "\";");
        Response.Write("document.form0.submit();");
        Response.Write("}");
        Response.Write("</script>");
        sTemp += "</table>\r\n";
        sTemp += "</form>\r\n";
        sTemp += "</div>\r\n";
        sTemp += "<div style=\"display:none\"><iframe id=\"bookiframe\" src=\"about:blank\"></iframe></div>";
        sTemp += "<hr>";
        return sTemp;
    }

    /// <summary>
    /// Shows each mvunit copy of mvjb row id for the session's dwid in its own table row, with
    /// edit, cancel and restore buttons. It then adds a form for new copies whose numbering
    /// continues after the existing rows.
    /// </summary>
    private string ShowSchoolEdit(int id)
    {
        string sTemp = "";
        int MvUnitId = 0;
        string tCode = "";
        string MvShelf = "";
        int Reader = 0;
        int State = 0;
        int number = 1;

        if (id > 0)
        {
            sTemp += "学校音像收藏信息";
            DataSet ds1;
            DataRow row1;
            ds1 = PublicFun.DataBase.DoSqlCommandData("select * from mvunit where mvid=" + id + " and dwid=" + dwid + "order by id");
            if (ds1.Tables[0].Rows.Count > 0)
            {
                sTemp += "<form name=\"form1\" method=\"post\">\r\n";
                // After the loop, number is one more than the row count, or stays 1 when there are
                // no rows. This becomes the number of the first new row and the xulie posted by
                // form2.
                for (number = 1; number <= ds1.Tables[0].Rows.Count; number++)
                {
                    row1 = ds1.Tables[0].Rows[number - 1];
                    MvUnitId = Convert.ToInt32(row1["id"]);
                    tCode = Convert.ToString(row1["tCode"]);
                    MvShelf = Convert.ToString(row1["mvshelf"]);
                    Reader = Convert.ToInt32(row1["Reader"]);
                    State = Convert.ToInt16(row1["State"]);
                    string TReader = "";
                    if (Reader == 0)
                    {
                        TReader = "未借";
                    }
                    else
                    {
                        TReader = "已借";
                    }
                    string TState = "";
                    // Maps State codes to labels: 5 stock, 1 lent out, 4 reported lost, 8
                    // cancelled. Any other code shows an empty label.
                    switch (State)
                    {
                        case 5:
                            TState = "库存";
                            break;
                        case 1:
                            TState = "借出";
                            break;
                        case 4:
                            TState = "挂失";
                            break;
                        case 8:
                            TState = "注销";
                            break;
                    }
                    sTemp += "<table>\r\n";
                    sTemp += "<tr><td>学校收藏号" + number + "</td><td><input type=\"text\" name=\"tCode" + number + "\" size=\"15\" value=\"" + tCode + "\"></td>";
                    sTemp += "<td>专柜号" + number + "</td><td><input type=\"text\" name=\"mvshelf" + number + "\" size=\"15\" value=\"" + MvShelf + "\"></td>";
                    sTemp += "<td>是否借出：</td><td><input type=\"text\" name=\"Reader\" value=\"" + TReader + "\" size=\"4\" readonly=\"readonly\"></td>";
                    sTemp += "<td>状态：</td><td><input type=\"text\" name=\"State\" size=\"4\" value=\"" + TState + "\" readonly=\"readonly\"></td>";
                    sTemp += "<td><input type=\"submit\" value=\"修改\" name=\"modsch" + number + "\"onclick=\"modi2(" + MvUnitId + "," + number + ")\"></td>";
                    sTemp += "<td><input type=\"submit\" value=\"注销\" name=\"delsch" + number + "\"onclick=\"modi3(" + MvUnitId + ")\"";
                    if (TState == "注销")
                    {
                        sTemp += "disabled=\"disabled\"";
                    }
                    sTemp += "></td><td><input type=\"submit\" value=\"撤销注销\" name=\"ondelsch" + number + "\"onclick=\"modi4(" + MvUnitId + ")\"";
                    if (TState == "正常")
                    {
                        sTemp += "disabled=\"disabled\"";
                    }
                    sTemp += "></td></tr>";
                }
                sTemp += "</table>\r\n";
                sTemp += "</form>\r\n";
                sTemp += "<script language=\"javascript\">";
                sTemp += "function modi2(mvunitid,i)";
                sTemp += "{";
                // ti and mvunitid tell SaveSchBook which row and which numbered fields to use.
                // isrc and id are passed so that the same record reloads after the save.
                sTemp += "document.form1.action=\"?act=schsave&modi=true&isrc=" + isrc + "&id=" + id + "&ti=\"+i+\"&mvunitid=\"+mvunitid;";
                sTemp += "document.form1.submit();";
                sTemp += "}";
                sTemp += "function modi3(mvunitid)";
                sTemp += "{";
                sTemp += "document.form1.action=\"?act=schsave&isrc=" + isrc + "&id=" + id + "&modi=del&mvunitid=\"+mvunitid;";
                sTemp += "document.form1.submit();";
                sTemp += "}";
                sTemp += "function modi4(mvunitid)";
                sTemp += "{";
                sTemp += "document.form1.action=\"?act=schsave&isrc=" + isrc + "&id=" + id + "&modi=ondel&mvunitid=\"+mvunitid;";
                sTemp += "document.form1.submit();";
                sTemp += "}";
                sTemp += "</script>";


            }
            // 添加
            sTemp += "<form name=\"form2\" method=\"post\" action=\"?act=schadd&xulie=" + number + "&id=" + id + "&isrc=" + isrc + "\" onsubmit=\"return checktCode()\" >";
            sTemp += "<table id=\"tCodeList\">";

            sTemp += "<tr><td></td><td></td><td><input type=\"submit\" value=\"增加\"/></td><td></td></tr>";
            // Changing the count calls AddElement with the first new row number to add the extra
            // input rows.
            sTemp += "<tr><td>数量：</td><td><input  type=\"text\"name=\"numberbook\"  value=\"1\" size=\"2\" onchange=\"AddElement(" + number + ")\" class=\"99\" maxlength=\"2\"/></td>";
            // The hidden copy carries the count because AddElement disables the visible box, and a
            // disabled field is not posted.
            sTemp += "<td><input type=\"hidden\" name=\"numberbook1\" value=\"1\"></td><td></td></tr>";
            sTemp += "<tr><td>学校收藏号" + number + "：</td><td><input type=\"text\" name=\"tCode" + number + "\"  value=\"\" size=\"15\"  /></td>";
            sTemp += "<td>柜号" + number + "：</td><td><input  type=\"text\"name=\"mvshelf" + number + "\"  value=\"\" size=\"15\" /></td></tr>";
            sTemp += "</table> ";
            sTemp += " </form>";
            sTemp += "<script type=\"text/javascript\"> ";
            // Adds count minus one rows numbered from i+1, up to 10 at a time. Example: i=4 and a
            // count of 3 add tCode5/mvshelf5 and tCode6/mvshelf6, and numberbook1 becomes 3.
            sTemp += "function  AddElement(i)";
            sTemp += "{";
            sTemp += "var number1,j=2;";
            sTemp += "i++;";
            sTemp += "number1=parseInt(document.form2.numberbook.value);";
            sTemp += "if (number1>10)";
            sTemp += "{";
            sTemp += "alert(\"一次最多添加10本！\");";
            sTemp += "document.form2.numberbook.focus();";
            sTemp += "return false;";
            sTemp += "}";
            sTemp += "number1=number1+1;";
            sTemp += "for (j;j<number1;j++)";
            sTemp += "{";
            sTemp += "var newTr = document.getElementById(\"tCodeList\").insertRow(); ";
            sTemp += "var newTd0 = newTr.insertCell();";
            sTemp += "var newTd1 = newTr.insertCell();";
            sTemp += "var newTd2 = newTr.insertCell();";
            sTemp += "var newTd3 = newTr.insertCell();";
            sTemp += "var Tem0=document.getElementById(\"tm2\");";
            sTemp += "newTd0.innerHTML=\"学校藏书号\"+i;";
            sTemp += "newTd1.innerHTML=\"<input type='text' name='tCode\"+i+\"'size='15'  onclick='Addtcode(\"+i+\")' value='单击自动添加' />\";";
            sTemp += "newTd2.innerHTML=\"柜号\"+i;";
            sTemp += "newTd3.innerHTML=\"<input type='text' name='mvshelf\"+i+\"'size='15' onclick='Addguihao(\"+i+\")' value='单击自动添加'/>\";";
            sTemp += "i++;";
            sTemp += "}";
            sTemp += "document.form2.numberbook1.value=document.form2.numberbook.value;";
            sTemp += "document.form2.numberbook.disabled=\"disabled\";";
            sTemp += "}";
            // Fills a code from the previous row, adding 1 to its last two characters when they
            // are numeric and padding to two digits. For example, "A1009" becomes "A1010".
            // Otherwise the previous value is copied unchanged.
            sTemp += "function  Addtcode(i)";
            sTemp += "{";
            sTemp += "x=document.getElementsByName(\"tCode\"+i)[0];";
            sTemp += "y=document.getElementsByName(\"tCode\"+(i-1))[0];";
            sTemp += "var n1=y.value.substr(y.value.length-2);";
            sTemp += "if (!isNaN(n1)){ n1++; if (String(n1).length==1){n1='0'+n1;} n1=y.value.substr(0,y.value.length-2)+n1;}else{n1=y.value;}";
            sTemp += "x.value=n1;";
            sTemp += "}";
            sTemp += "function  Addguihao(i)";
            sTemp += "{";
            sTemp += "x=document.getElementsByName(\"mvshelf\"+i)[0];";
            sTemp += "y=document.getElementsByName(\"mvshelf\"+(i-1))[0];";
            sTemp += "x.value=y.value;";
            sTemp += "}";
            // The first new code must be non-empty. The loop below emits a check for each of the
            // 45 pairs of up to ten rows; each check is guarded by whether field j exists. An
            // empty later field only takes focus, while equal codes in two rows raise an alert.
            sTemp += " function checktCode()";
            sTemp += "{";
            sTemp += "if (trim(document.form2.tCode" + number + ".value)==\"\")";
            sTemp += "{";
            sTemp += "alert(\"学校藏书号" + number + "无内容,请重新输入！\");";
            sTemp += "document.form2.tCode" + number + ".focus();";
            sTemp += " return false;";
            sTemp += " }";
            for (int i = number; i < number + 10; i++)
            {
                for (int j = i + 1; j < number + 10; j++)
                {
                    sTemp += "if (document.form2.tCode" + j + " && trim(document.form2.tCode" + j + ".value)==\"\")";
                    sTemp += "{";
                    sTemp += "document.form2.tCode" + j + ".focus();";
                    sTemp += " return false;";
                    sTemp += " }";
                    sTemp += "if (document.form2.tCode" + j + " && trim(document.form2.tCode" + i + ".value)==trim(document.form2.tCode" + j + ".value))";
                    sTemp += "{";
                    sTemp += "alert(\"学校收藏号" + i + "与学校收藏号" + j + "重复！,请重新输入！\");";
                    sTemp += "document.form2.tCode" + i + ".focus();";
                    sTemp += " return false;";
                    sTemp += " }";
                }
            }
            sTemp += "}";
            sTemp += "</script>";
        }
        // Selects the text of form0's isrc box when the page loads.
        sTemp += "<script>document.form0.isrc.select();</script>";
        return sTemp;
    }
}
