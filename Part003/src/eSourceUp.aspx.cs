/*
 * Takes an e-resource upload from a signed-in reader: title, text, category, an optional picture
 * and any number of attachments. SaveData makes sure a row owned by this reader exists, inserting
 * a placeholder when needed. It then writes the files to disk and finally updates that row with
 * the posted fields, resetting passed to 0. Page_Load appends the save result to PgTxt only when
 * act=save.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using PublicFun;
using System.IO;

public partial class Users_eSourceUp : System.Web.UI.Page
{
    protected string PgTxt = "";
    private int id;
    private int uid;
    private int udwid;
    protected void Page_Load(object sender, EventArgs e)
    {
        uid = Convert.ToInt32(Session["readerid"]);
        udwid = Convert.ToInt32(Session["readerdwid"]);
        if (uid <= 0)
        {
            Response.Redirect("../Login.aspx");
        }
        id = Convert.ToInt32(Request["id"]);
        if (Convert.ToString(Request["act"]) == "save")
        {
            PgTxt += SaveData();
        }
        PgTxt += ShowBox();
    }

    #region 保存数据
    private string SaveData()
    {
        string title = PublicFun.Options.CheckInput(Request["title"]);
        string content = PublicFun.Options.CheckInput(Request["content"]);
        string sClass = PublicFun.Options.CheckInput(Request["sClass"]);
        string files = "";
        string re = "";
        string fss, newfilename, dir = "",upid="",picurl="";
        int i;
        string fxz;
        if (title == "")
        {
            re = "标题不可以为空!";
        }
        if (re == "")
        {
            //不是自己上传的资源，当作新增，不改动别人的资源和图片
            if (id > 0 && DataBase.DoSqlCommandFirst("select count(*) from eSource where upuserid=" + uid + " and upuserxz=0 and id=" + id) == "0") { id = 0; }
            if (id <= 0)
            {
                //新增
                upid = PublicFun.Options.NewRomStr("T", 1, 20);
                PublicFun.DataBase.DoSqlCommand("insert eSource(title,upuserid,upuserxz) values('" + upid + "'," + uid + ",0)");
                id = Convert.ToInt32(PublicFun.DataBase.DoSqlCommandFirst("select id from eSource where title='" + upid + "' and upuserid=" + uid+" and upuserxz=0"));
            }
            //先上传图片然后再保存资料
            if (Request.Files[0].ContentLength > 0)
            {
                //上传图片
                fss = Request.Files[0].FileName;
                // Drops any client path up to the last backslash; with none, LastIndexOf gives -1
                // and Substring(0) keeps the whole name.
                i = fss.LastIndexOf('\\');
                fss = fss.Substring(i + 1);
                fxz = Path.GetExtension(fss).ToLower();
                // Extensions other than jpg, gif and png are stored as .txt.
                if (fxz != ".jpg" && fxz != ".gif" && fxz != ".png")
                {
                    fxz = ".txt";
                }
                dir = "../Upfile/eSource/pics";
                // The name depends only on the record id, so id 42 with a png gives
                // pics/pic42.png, replacing that record's earlier picture with the same extension.
                newfilename = "pic" + id + fxz;//重命名文件
                newfilename = dir + "/" + newfilename;
                Request.Files[0].SaveAs(Server.MapPath(newfilename));
                picurl = newfilename;
            }
            //保存附件
            for (int j = 1; j < Request.Files.Count; j++)
            {
                if (Request.Files[j].ContentLength > 0)
                {
                    fss = Request.Files[j].FileName;
                    //重命名文件
                    newfilename = PublicFun.Options.NewRomStr("F", 0, 20) + ".fj";
                    //创建目录
                    DateTime dt = DateTime.Now;
                    dir = dt.ToString("yyyy-MM");
                    dir = "../Upfile/eSource/" + dir;
                    if (!Directory.Exists(Server.MapPath(dir)))
                    {
                        Directory.CreateDirectory(Server.MapPath(dir));
                    }
                    i = fss.LastIndexOf('\\');
                    fss = fss.Substring(i + 1);
                    newfilename = dir + "/" + newfilename;
                    Request.Files[j].SaveAs(Server.MapPath(newfilename));
                    // Each entry is "original|path," with commas and bars in the original name
                    // replaced by full-width forms, so they cannot split the list.
                    files += fss.Replace(",", "，").Replace("|", "｜") + "|" + newfilename + ",";
                }
            }
            //开始保存数据
            string sql;
            sql = "update eSource set ";
            sql += "title='" + title + "',";
            sql += "content='" + content + "',";
            // files and picurl are set only when something was uploaded, so an edit without
            // uploads keeps the stored ones. New attachments replace the old list rather than
            // adding to it.
            if (files != "") { sql += "files='" + files.Replace("'", "''") + "',"; }
            sql +="updwid=" + udwid + ",";
            if (picurl != "") { sql += "picurl='" + picurl + "',"; }
            sql += "sClass='" + sClass + "',";
            // Every save, new or edited, sets passed back to 0.
            sql += "passed=0";          

            sql += " where upuserid=" + uid + " and upuserxz=0 and id="+id;
            DataBase.DoSqlCommand(sql);
            return "<script>alert('保存完毕!');location='eSourceList.aspx';</script>";
        }
        // Reached only when the title is empty.
        return "<script>alert('"+re+"');</script>";
    }
    #endregion

    #region 显示资料编辑窗口
    private string ShowBox()
    {
        string re = "";       
        return re;
    }
    #endregion
   
}
