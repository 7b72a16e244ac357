/*
 * Sends one attachment of an e-resource record as a download, after checking that a reader or user
 * is logged in and may see the record. The files column is a comma-separated list of name|path
 * entries. fid picks one entry, its path is mapped to disk, the click count is raised, and the
 * file is streamed under its stored name.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.UI;

public partial class eSourceDown : System.Web.UI.Page
{
    //下载电子资源的一个附件：eSource.files = "原文件名|../Upfile/eSource/yyyy-MM/Fxxx.fj,..."
    protected void Page_Load(object sender, EventArgs e)
    {
        int sid = Convert.ToInt32(Request["sid"]);
        int fid = Convert.ToInt32(Request["fid"]);
        if (Convert.ToInt32(Session["readerid"]) <= 0 && Convert.ToInt32(Session["userid"]) <= 0)
        {
            Response.Write("请在<a href='Login.aspx'>登录</a>后下载。");
            return;
        }
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select * from eSource where id=" + sid);
        if (ds.Tables[0].Rows.Count < 1)
        {
            Response.Write("没有找到或者还没有审核通过！");
            return;
        }
        DataRow dr = ds.Tables[0].Rows[0];
        //与eSourceInfo相同：自己上传的、本单位资料管理员、系统管理员或已审核通过的可以下载
        int hasseeinto = 0;
        if (Convert.ToInt32(dr["upuserxz"]) == 0 && Convert.ToInt32(dr["upuserid"]) == Convert.ToInt32(Session["readerid"])) { hasseeinto = 1; }
        if (Convert.ToInt32(dr["updwid"]) == Convert.ToInt32(Session["dwid"]) && Convert.ToInt32(Session["userpower"]) >= 5) { hasseeinto = 1; }
        if (Convert.ToInt32(Session["userpower"]) >= 9) { hasseeinto = 1; }
        if (Convert.ToInt32(dr["passed"]) > 0) { hasseeinto = 1; }
        string[] files = Convert.ToString(dr["files"]).Trim().Split(',');
        // fid must index a non-empty entry. A trailing comma in files leaves an empty last entry,
        // and this check refuses it.
        if (hasseeinto <= 0 || fid < 0 || fid >= files.Length || files[fid].Trim() == "")
        {
            Response.Write("没有找到或者还没有审核通过！");
            return;
        }
        // Appending "|" makes f[1] exist even for an entry with no path, so the indexing below
        // cannot throw.
        string[] f = (files[fid].Trim() + "|").Split('|');
        string path = Server.MapPath(f[1].Trim().Replace("../", "~/"));
        if (!File.Exists(path))
        {
            Response.Write("没有找到这个文件！");
            return;
        }
        PublicFun.DataBase.DoSqlCommand("update eSource set clicked=clicked+1 where id=" + sid);
        Response.ContentType = "application/octet-stream";
        // filename* with UTF-8 and percent-encoding carries non-ASCII names. UrlEncode writes
        // spaces as +, so they are turned into %20.
        Response.AppendHeader("Content-Disposition", "attachment;filename*=UTF-8''" + HttpUtility.UrlEncode(f[0].Trim()).Replace("+", "%20"));
        Response.WriteFile(path);
        Response.End();
    }
}
