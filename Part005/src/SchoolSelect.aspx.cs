/*
 * Lets a visitor choose the current school and sends them back to the page they came from. A
 * request with act=setdw writes the chosen id and name to cookies and redirects, ending the
 * response. Any other request resolves the current school as the home page does, then builds
 * PathStr and PgTxt through SchoolsList, which highlights that school and extends the breadcrumb.
 * Session key oldurl2 carries the return address between the list view and the setdw request.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class SchoolSelect : System.Web.UI.Page
{
    private int sdwid;

    protected void Page_Load(object sender, EventArgs e)
    {
        // The referrer is captured only while oldurl2 is empty, so clicks within this page, whose
        // referrer is this page, do not replace the first return address.
        oldurl = Convert.ToString(Session["oldurl2"]) + "";
        if ((oldurl == "") && (Request.UrlReferrer != null)) { oldurl = Request.UrlReferrer.PathAndQuery; Session["oldurl2"] = oldurl; }
        if (Convert.ToString(Request["act"]) == "setdw")
        {
            sdwid = Convert.ToInt32(Request["id"]);
            sdwname = PublicFun.DataBase.GetDwname(sdwid);
            PublicFun.DataBase.WriteCookie2("sdwname", sdwname);
            PublicFun.DataBase.WriteCookie2("sdwid", sdwid.ToString());
            // Clearing oldurl2 lets the next visit record a fresh referrer.
            Session["oldurl2"] = "";
            // Only an address passing IsLocalUrl is followed; anything else reloads this page
            // instead.
            if (oldurl != "" && IsLocalUrl(oldurl))
            {
                Response.Write("<script>location='" + HttpUtility.JavaScriptStringEncode(oldurl) + "';</script>\r\n");
            }
            else
            {
                Response.Write("<script>location='SchoolSelect.aspx';</script>\r\n");
            }
            // Ends the response so no list markup follows the redirect script.
            Response.End();
        }
        else
        {

            if (PublicFun.DataBase.GetVerSchools() == 0)
            {
                sdwid = Convert.ToInt32(PublicFun.DataBase.ReadCookie2("sdwid"));
                sdwname = Convert.ToString(PublicFun.DataBase.ReadCookie2("sdwname"));
                if (sdwid == 0)
                {
                    sdwname = PublicFun.Options.DwName(0);
                }
            }
            else
            {
                DataSet ds = PublicFun.DataBase.DoSqlCommandData("select top 1 * from yk_dw");
                if (ds.Tables[0].Rows.Count < 1)
                {
                    PublicFun.UsersSet.SchoolAdd("北京市", "测试学校", "北京", "admin", "010-99999999", "1390000000", "111111", "guest@mail.example");
                    ds = PublicFun.DataBase.DoSqlCommandData("select top 1 * from yk_dw");
                }
                sdwid = Convert.ToInt32(ds.Tables[0].Rows[0]["id"]);
                sdwname = Convert.ToString(ds.Tables[0].Rows[0]["dwname"]);
            }
        }

        // This also covers the setdw branch, where id 0, the all schools entry, takes its name
        // from DwName(0).
        if (sdwid == 0)
        {
            sdwname = PublicFun.Options.DwName(0);
        }


        PathStr = "您现的位置：<a href='Default.aspx'>首页</a> >> <a href='?act=setdw&id=0'>所有学校</a>";

        PgTxt = PgTxt + SchoolsList();

    }

    private static bool IsLocalUrl(string url)
    {
        if (url.StartsWith("//") || url.StartsWith("/\\") || url.StartsWith("\\")) { return false; }
        int end = url.IndexOfAny(new char[] { '/', '?', '#' });
        string head = end < 0 ? url : url.Substring(0, end);
        return head.IndexOf(':') < 0;
    }

    private string SchoolsList()
    {
        string ret = "";
        string oldarea = "";

        // In this mode an all schools entry with id 0 comes first, followed by every yk_dw row
        // sorted by address and name; otherwise only the first row is listed.
        if (PublicFun.DataBase.GetVerSchools() == 0)
        {
            //虚拟机构
            ret = ret + "<div><img src=\"images/ykhome.gif\"/><br/><a href=\"?act=setdw&id=0\">所有学校</a></div>\r\n";
        }

        DataSet dsdw;
        if (PublicFun.DataBase.GetVerSchools() == 0)
        {
            dsdw = PublicFun.DataBase.DoSqlCommandData("select * from yk_dw order by address,dwname");
        }
        else
        {
            dsdw = PublicFun.DataBase.DoSqlCommandData("select top 1 * from yk_dw");
        }

        foreach (DataRow dr in dsdw.Tables[0].Rows)
        {
            if (dr["address"].ToString().Trim() != oldarea)
            {
                oldarea = dr["address"].ToString().Trim();
            }
            // The current school's entry gets a highlighted background and its name is appended to
            // PathStr, so Page_Load must set PathStr before calling this.
            if (Convert.ToInt32(dr["id"]) == sdwid)
            {
                PathStr = PathStr + " >> <a href='?act=setdw&id=" + sdwid + "'>" + dr["dwname"].ToString().Trim() + "</a>";
                ret = ret + "<div style=\"background-color:#99F;\"><a href=\"?act=setdw&id=" + dr["id"] + "\"><img src=\"images/ykhome.gif\" border='0'/></a><br/><a href=\"?act=setdw&id=" + dr["id"] + "\">" + dr["dwname"].ToString().Trim() + "</a></div>\r\n";
            }
            else
            {
                ret = ret + "<div><a href=\"?act=setdw&id=" + dr["id"] + "\"><img src=\"images/ykhome.gif\" border='0'/></a><br/><a href=\"?act=setdw&id=" + dr["id"] + "\">" + dr["dwname"].ToString().Trim() + "</a></div>\r\n";
            }
        }
        ret = ret + "<br/><br/>\r\n";
        return ret;
    }


    protected string PgTxt = "";
    protected string PathStr = "";
    private string sdwname = "";

    private string oldurl = "";

}
