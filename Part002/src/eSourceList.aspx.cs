/*
 * Renders the public list of approved electronic resources. Page_Load reads the school from
 * cookies and the name/class filters from the request, then fills PgTxt with a search form and one
 * page of results, and ClassText with a class tree. ShowList builds the WHERE clause, counts
 * matches to get the page count, fetches the page joined with yk_dw and looks up each row's
 * uploader name. getCLassTxt resets the breadcrumb PathStr, then getClassTxt recurses down the
 * codes that prefix sClass and extends PathStr as it goes.
 */
using System;
using System.Configuration.Provider;
using System.Web;
using System.Web.Security;
using System.Web.Profile;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;

public partial class BookList : System.Web.UI.Page
{
    protected string PgTxt = "";
    protected string ClassText = "";
    protected string PathStr = "";
    string sdwname = "";
    string sName = "";
    string sClass = "";
    string act = "";

    int dwid,sdwid;
    protected void Page_Load(object sender, EventArgs e)
    {
        sdwid = Convert.ToInt32(PublicFun.DataBase.ReadCookie2("sdwid"));
        sdwname = Convert.ToString(PublicFun.DataBase.ReadCookie2("sdwname"));
        if (sdwid == 0)
        {
            sdwname = PublicFun.Options.DwName(0);
        }
        dwid = Convert.ToInt32(Session["dwid"]);
        act = PublicFun.Options.GetTxt(Request["act"]);
        sName = PublicFun.Options.CheckInput(Request["sName"]);
        sClass = PublicFun.Options.CheckInput(Request["sClass"]);
        string searchtype = PublicFun.Options.CheckInput(Request["searchtype"]);
        string thekey = PublicFun.Options.CheckInput(Request["thekey"]);

        // A searchtype/thekey pair overrides the form fields. "sClass" sends thekey to the class
        // filter, and any other non-empty value sends it to the name filter.
        if (searchtype != "")
        {
            switch (searchtype)
            {
                case "sClass": sClass = thekey; break;
                default: sName = thekey; break;

            }
        }
        // The filters are final before the form and list are built. getCLassTxt runs last and
        // resets PathStr before the tree appends to it.
        PgTxt += ShowInputBox();
        PgTxt += ShowList();

        //目录展示

        ClassText = getCLassTxt();
    }

    //显示查询框
    private string ShowInputBox()
    {
        string txt = "";
        txt += "<div class=\"sbox0\">\r\n";
        txt += "<div><form method=\"post\" action=\"?act=search\">\r\n";
        // Filter values are attribute-encoded so that quotes typed into a search don't break the
        // value attribute.
        txt += "<div style=\"width:100%;padding:15px;float:left;\">资源名称：<input type=\"text\" name=\"sName\" value=\"" + HttpUtility.HtmlAttributeEncode(sName) + "\" style=\"width:100px;\">\r\n";
        txt += "资源分类：<input type=\"text\" name=\"sClass\" value=\"" + HttpUtility.HtmlAttributeEncode(sClass) + "\" style=\"width:100px;\">\r\n";
        txt += "";
        txt += "\r\n";
        txt += "<input type=\"submit\" name=\"logOK\" value=\"查找\" style=\"width:45px;\"></div>\r\n";
        txt += "</form></div>\r\n";

        txt += "</div>\r\n";
        return txt;
    }
    //显示列表
    private string ShowList()
    {
        int thePageSize = 10;//图书列表的一页显示的行数
        int maxpage = 0;
        string sqlstr;
        string linkstr;
        int curpage = 0;

        // EscapeUriString leaves apostrophes as they are, so they become %27 here. linkstr is
        // later placed inside a single-quoted script string in the page-jump box.
        linkstr = "&sClass=" + Uri.EscapeUriString(sClass).Replace("'", "%27") + "&sName=" + Uri.EscapeUriString(sName).Replace("'", "%27");
        // A missing or non-numeric page leaves curpage at 0, and any value below 1 becomes page 1.
        int.TryParse(Request["page"], out curpage);
        if (curpage <= 0) { curpage = 1; }

        string myListStr = "";
        // sqlstr always starts with the passed=1 test, so the leading " and" is always stripped
        // and a where added. For example, sName "x" gives " where passed=1 and eSource.title like
        // '%x%'".
        sqlstr = " and passed=1";

        if (sName != "")
        {
             sqlstr +=" and eSource.title like '%" + sName + "%'";
        }
        if (sClass != "")
        {
             sqlstr +=" and eSource.sClass like '%" + sClass + "%'";
        }

        if (sqlstr != "")
        {
            sqlstr = sqlstr.Substring(4);
            sqlstr = " where" + sqlstr;
        }

        int n = Convert.ToInt32(PublicFun.DataBase.DoSqlCommandFirst("select count(*) from eSource "+sqlstr));
        // Ceiling division. 25 matches at 10 per page gives (25+9)/10 = 3 pages, and 0 matches
        // gives 0.
        maxpage = (n + thePageSize - 1) / thePageSize; //获取总页数
        sqlstr = "select eSource.*,yk_dw.dwname from eSource left join yk_dw on eSource.updwid=yk_dw.id"
            +sqlstr + " order by eSource.id desc";

        // curpage and thePageSize go to the data layer along with the full query, ordered newest
        // id first.
        DataSet mytable = PublicFun.DataBase.DoSqlCommandData(sqlstr,curpage,thePageSize);

        string upusername;
        myListStr += "<div>\r\n";
        foreach (DataRow row in mytable.Tables[0].Rows)
        {
            // The uploader name costs one extra query per row. upuserxz above 0 looks the id up in
            // adminuser, otherwise in jieshuzheng by userid. An upuserid of 0 or less leaves the
            // name blank.
            int upuserxz = Convert.ToInt32(row["upuserxz"]);
            int upuserid = Convert.ToInt32(row["upuserid"]);

            upusername = "";
            if (upuserid > 0)
            {
                if (upuserxz > 0)
                {
                    upusername = PublicFun.DataBase.DoSqlCommandFirst("select usertruename from adminuser where id=" + upuserid);
                }
                else
                {
                    upusername  = PublicFun.DataBase.DoSqlCommandFirst("select usertruename from jieshuzheng where userid=" + upuserid);
                }
            }

            myListStr += "<div class=\"bklist\">\r\n";
            string title = PublicFun.Options.GetTxt(row["title"]);

            string picurl = PublicFun.Options.GetTxt(row["picurl"]);
            if (picurl == "")
            {
                picurl = "BookPics/nopic.gif";
            }
            else
            {
                // Stored paths using ../Upfile/ are made relative to this page, so ../Upfile/a.jpg
                // becomes Upfile/a.jpg. A row with no picture shows the nopic image.
                picurl = picurl.Replace("../Upfile/","Upfile/");
            }
            myListStr += "<div class=\"bkpic\"><img src=\"" + picurl + "\" width='127' height='180'/></div>\r\n";
            myListStr += "<div class=\"bkinfo\">";
            myListStr += "<div class=\"t\">" + title + "</div>"; 
            myListStr += "<div class=\"i\">上传单位:"+PublicFun.Options.GetTxt(row["dwname"])+"</div>";
            myListStr += "<div class=\"i\">上传人:"+upusername+"</div>";
            myListStr += "<div class=\"i\">分类编号:" + PublicFun.Options.GetTxt(row["sclass"]) + "</div>";
            myListStr += "<div class=\"i\">下载次数:" + row["clicked"] + "</div>";
            myListStr += "<br/>\r\n";
            myListStr += "<br/>\r\n";
            myListStr += "<div class=\"i\">";
            myListStr += "<input type=\"button\" value=\"下载\" onclick=\"javascript:location='eSourceInfo.aspx?id=" + row["id"] + "&stype=1';\"/> ";
            myListStr += "<input type=\"button\" value=\"详情\" onclick=\"javascript:location='eSourceInfo.aspx?id=" + row["id"] + "';\"/>";
            myListStr += "</div>\r\n";
            myListStr += "</div>\r\n";

            myListStr += "</div>\r\n";
        }

        myListStr += "</div>\r\n";

        myListStr += "<div style=\"clear:both;margin:10px;\">\r\n";
        myListStr += "<a href=\"?page=1" + linkstr + "\">首页</a>";
        // Previous and next are not bounded here. On page 1 the previous link asks for page=0,
        // which the load check turns back into 1.
        myListStr += "<a href=\"?page=" + (curpage - 1)+ linkstr + "\">上一页</a>";
        myListStr += "<a href=\"?page=" + (curpage + 1)+ linkstr + "\">下一页</a>";
        myListStr += "<a href=\"?page=" + maxpage+ linkstr + "\">尾页</a>";
        // Pressing Enter swaps the _page placeholder for the typed number and navigates, keeping
        // the filters from linkstr.
        myListStr += " 转到第<input type='text' name='page' size='3' maxlength='5' value='" + curpage + "' onKeyPress=\"if (event.keyCode==13){var turl='?page=_page"+ linkstr + "';turl=turl.replace('_page',this.value); window.location=turl;}\">页";
        myListStr += "</div>\r\n";

        return myListStr;
    }
    //图书的基本编目分类
    protected string ShowClass(string oldKey)
    {
        // Lists the direct children of a class code, meaning codes one character longer that start
        // with oldKey. oldKey "A" selects two-character codes beginning with A, and an empty key
        // selects the one-character top level. Each child links to BookList.aspx filtered by its
        // code.
        string txt = "";
        string sqlstr = "";
        int n;
        if (oldKey != "")
        {
            oldKey = oldKey.Trim();
            n = oldKey.Length;
            sqlstr = "select id,classname,classcode from bookClass where len(classcode)=" + Convert.ToString(n + 1) + "" +
                " and left(classcode," + n + ")='" + oldKey.Replace("'", "''") + "'";
        }
        else
        {
            sqlstr = "select id,classname,classcode from bookClass where len(classcode)=1";
        }

        DataSet mytable;
        mytable = PublicFun.DataBase.DoSqlCommandData(sqlstr);
        txt += "<div class=\"clist\">\r\n";
        txt += "<ul>\r\n";
        foreach (DataRow row in mytable.Tables[0].Rows)
        {
            txt += "<li><img src=\"images/ykfolder.gif\"/><br/><a href=\"BookList.aspx?sClass="
                + row["classcode"].ToString().Trim() + "\" title=\""
                + row["classname"].ToString().Trim() + "\">"
               + PublicFun.Options.GetTxt(row["classname"],10) + "</a></li>\r\n";
        }
        txt += "</ul>\r\n";

        txt += "</div>\r\n";
        return txt;
    }


    //按级别取出栏目名
    private string getCLassTxt()
    {
        string txt = "";

        // PathStr is reassigned here rather than appended, so the breadcrumb restarts from the
        // root before getClassTxt extends it.
        PathStr = "您现的位置：<a href='Default.aspx'>首页</a> >> <a href='eSourceList.aspx'>全部电子资源</a>";
        txt += "<ul style='margin-left: -20px;'>\r\n";

        txt += "<li class='treeli'>\r\n";
        txt += "<img src='images/tree_jian.gif'/>";
        txt += "<a href=\"eSourceList.aspx\" title=\"所有电子资源\">所有分类</a>\r\n";
        txt += getClassTxt("", sClass);
        txt += "</li>\r\n";
        txt += "</ul>\r\n";

        return txt;
    }
    //按类取出栏目
    private string getClassTxt(string theKey,string oldkey)
    {
        // Builds one tree level of codes one character longer than theKey, and recurses only into
        // a code that prefixes oldkey. For sClass "AB1", "A" expands, then "AB", then "AB1", whose
        // children are listed collapsed. Siblings such as "B" get the collapsed icon and are never
        // queried.
        string sqlstr;
        string txt = "";
        if (theKey == "")//根栏目
        {
            sqlstr = "select id,classname,classcode from bookClass where len(classcode)=1";
        }
        else
        {
            sqlstr = "select id,classname,classcode from bookClass where len(classcode)=" + Convert.ToString(theKey.Length + 1) + "" +
                " and left(classcode," + theKey.Length + ")='" + theKey.Replace("'", "''") + "'";
        }
        DataSet mytable;
        string mykey;
        mytable = PublicFun.DataBase.DoSqlCommandData(sqlstr);
        // A level with no rows returns an empty string, so leaf codes add no empty list.
        if (mytable.Tables[0].Rows.Count > 0)
        {
            txt += "<ul style='padding-left: 15px;margin:0px;'>\r\n";

            foreach (DataRow row in mytable.Tables[0].Rows)
            {
                mykey = row["classcode"].ToString().Trim();
                // An empty oldkey starts with no non-empty code, so with no class selected only
                // the top level is shown, all collapsed.
                if (oldkey.StartsWith(mykey))
                {
                    txt += "<li class='treeli'>\r\n<img src='images/tree_jian.gif'/><a href=\"?sClass="
                        + mykey + "\" title=\""
                        + row["classname"].ToString().Trim()+ "\">"
                        + row["classname"].ToString().Trim() + "</a>\r\n";
                    // Each expanded level adds a breadcrumb link, so PathStr ends at the selected
                    // class.
                    PathStr +=" >> <a href=\"?sClass=" + mykey + "\" title=\""
                        + row["classname"].ToString().Trim() + "\">"
                        + row["classname"].ToString().Trim() + "</a>";
                    // The child list is nested inside this li, which is closed only after the
                    // whole branch.
                    txt += getClassTxt(mykey,oldkey);

                }
                else
                {
                    txt += "<li class='treeli'>\r\n<img src='images/tree_jia.gif'/><a href=\"?sClass="
                        + mykey + "\" title=\""
                        + row["classname"].ToString().Trim()   + "\">"
                        + row["classname"].ToString().Trim() + "</a>\r\n";
                }

                txt += "</li>\r\n";
            }
            txt += "</ul>\r\n";
        }
        return txt;
    }
}
