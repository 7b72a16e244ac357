/*
 * Edits or creates an eSource record and its attachments for a logged-in userid. Page_Load works
 * in a fixed order: an act=delfj request first removes one attachment, then ReadData loads the
 * record named by id into the protected fields that the page markup reads, then act=save runs
 * SaveData. For an id of 0, SaveData first inserts a placeholder row to obtain an id.
 * Request.Files[0] is treated as the picture, and every later file becomes an attachment appended
 * to the comma-separated name|path list in files. ShowBox returns an empty string, so PgTxt
 * carries only SaveData's script.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;

public partial class Users_eSourceUp : System.Web.UI.Page
{
    protected string PgTxt = "";
    protected string Title = "";
    protected string sClass = "";
    protected string Content = "";
    protected string PicUrl = "";
    protected string Files = "";
    /// <summary>
    /// Holds the HTML for the existing picture and file links, built in ReadData.
    /// </summary>
    protected string OldPicAddFiles = "";

    private string act = "";
 
    protected int id;
    private int uid;
    private int udwid;
    protected void Page_Load(object sender, EventArgs e)
    {
        uid = Convert.ToInt32(Session["userid"]);
        udwid = Convert.ToInt32(Session["dwid"]);
        // Only userid is checked here, not userpower.
        if (uid <= 0)
        {
            Response.Redirect("Login.aspx");
        }
        id = Convert.ToInt32(Request["id"]);
        act = Convert.ToString(Request["act"]);
        if (act == "delfj")
        {
            // DelFJ runs before ReadData, so the links built from the reloaded files already leave
            // out the removed entry.
            DelFJ();
        }
        // When ReadData finds no row for the session's dwid, it resets id to 0, so a later save
        // inserts a new record.
        if (id > 0)
        {
            ReadData();
        }
        if (Convert.ToString(Request["act"]) == "save")
        {
            PgTxt += SaveData();
        }
        PgTxt += ShowBox();
    }
    private void DelFJ()
    {


        int fid = Convert.ToInt32(Request["fid"]);
        // This lookup filters on id alone; the count query below decides whether the uploader
        // belongs to udwid.
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select * from eSource where id=" + id);
        if (ds.Tables[0].Rows.Count > 0)
        {
            DataRow dr=ds.Tables[0].Rows[0];
            int xuid =Convert.ToInt32( dr["upuserid"]);
            int xuxz = Convert.ToInt32(dr["upuserxz"]);
            string tempstr = "";
            // When upuserxz is above 0, xuid is matched against adminuser ids; otherwise it is
            // matched against JieShuZheng userid, in both cases within udwid.
            if (xuxz > 0)
            {
                tempstr = "select count(*) from adminuser where id=" + xuid + " and dwid=" + udwid;
            }
            else
            {
                tempstr = "select count(*) from JieShuZheng where userid=" + xuid + " and dwid=" + udwid;
            }
            if (Convert.ToInt32(PublicFun.DataBase.DoSqlCommandFirst(tempstr)) > 0)
            {
           
            string txt=   PublicFun.Options.GetTxt(dr["files"]);
            if (txt != "")
            {
                string[] fjs = txt.Split(',');
                // A fid outside the list leaves files unchanged.
                if (fjs.Length > fid)
                    if (fjs[fid].Trim() != "")
                    {
                        // The appended "|" guarantees index 1, so an entry with no path gives an
                        // empty fname and nothing changes.
                        fjs[fid] =  fjs[fid].Trim() + "|";
                        string[] infixs = fjs[fid].Split('|');
                        string fname = infixs[1].Trim();
                        if (fname != "")
                        {
                            fname = Server.MapPath(fname);
                            if (System.IO.File.Exists(fname))
                            {
                                System.IO.File.Delete(fname);
                            }
                            // Blanking the entry and joining gives, for "a|p1,b|p2,c|p3" with fid
                            // 1, the string "a|p1,,c|p3", which Replace turns into "a|p1,c|p3";
                            // later entries' fids shift down by one.
                            fjs[fid] = "";
                            txt = String.Join(",", fjs);
                            txt = txt.Replace(",,", ",");
                            PublicFun.DataBase.DoSqlCommand("update eSource set files='" + txt.Replace("'", "''") + "' where id=" + this.id);
                        }
                    }
            }
            }
        }

    } 
    private void ReadData()
    {
        DataSet ds = PublicFun.DataBase.DoSqlCommandData("select * from eSource where updwid=" + udwid + " and id="+this.id);
        if (ds.Tables[0].Rows.Count > 0)
        {
            DataRow dr = ds.Tables[0].Rows[0];
            int xuid =Convert.ToInt32( dr["upuserid"]);
            int xuxz = Convert.ToInt32(dr["upuserxz"]);

            this.Title = PublicFun.Options.GetTxt(dr["title"]);
            this.sClass = PublicFun.Options.GetTxt(dr["sclass"]);
         
            this.Content = PublicFun.Options.GetTxt(dr["content"]);
            this.PicUrl = PublicFun.Options.GetTxt(dr["picurl"]);
            this.Files = PublicFun.Options.GetTxt(dr["files"]);
        }
        else
        {
            id = 0;
        }
        if (PicUrl != "")
        {
         
                OldPicAddFiles += "<div style='width:130;height:220;float:left'>原来的图片：<br/><img src='" + PicUrl + "' style='width:127;height:180;'></div>\r\n";
            
        }
        // The file list is built even when Files is empty, in which case getfileUrl returns an
        // empty string or the login prompt.
        OldPicAddFiles += "<div style='width:420;float:left'>原来的文件：<br/>" + getfileUrl(Files, id,1) + "</div>\r\n";

    }

  

    private string SaveData()
    {

        string vsTitle = PublicFun.Options.CheckInput(Request["title"]);
        string vsContent = PublicFun.Options.CheckInput(Request["content"]);
        string vsclass = PublicFun.Options.CheckInput(Request["sClass"]);
        string fjtxt = "";
        string ret = "";
        string tempPic = "";
        string ffname = "";
        string ext = "";
        string PicUrl = "";
        string PicUrlflj="";

        // An empty title is the only check; when ret is set, nothing is written and the alert
        // script is returned instead.
        if (vsTitle == "")
        {
            ret = "标题不可以为空!";
        }

       
        if (ret == "")
        {

            if (id <= 0)
            {
                // The random title serves as a lookup key: the row is inserted with it and read
                // back to learn the new id, and the update below then overwrites the title.
                string temptitle = PublicFun.Options.NewRomStr("T", 1, 20);
                PublicFun.DataBase.DoSqlCommand("insert eSource(title,upuserid,upuserxz,files,updwid) values('" + temptitle + "'," + uid + ",1,''," + udwid + ")");
                id =Convert.ToInt32( PublicFun.DataBase.DoSqlCommandFirst("select id from eSource where title='" + temptitle + "' and upuserid=" + uid + " and upuserxz=1"));

            }
            #region  ==================================图片====================
            // Request.Files[0] is read without checking the count, so the form must post at least
            // one file input.
            if (Request.Files[0].ContentLength > 0)
            {
                ffname = Request.Files[0].FileName;
                // Removes any client-side path from names that contain backslashes, keeping only
                // the last segment.
                int lastidx = ffname.LastIndexOf('\\');
                ffname = ffname.Substring(lastidx + 1);
                ext = Path.GetExtension(ffname).ToLower();
                // Any extension other than .jpg, .gif or .png is saved as .txt.
                if (ext != ".jpg" && ext != ".gif" && ext != ".png")
                {
                    ext = ".txt";
                }

                PicUrlflj = "../Upfile/eSource/pics";


                // Because the name is derived from id, a new picture overwrites the earlier one of
                // the same extension; for example, id 42 with .png always writes pic42.png.
                PicUrl = "pic" + this.id + ext;

                PicUrl = PicUrlflj + "/" + PicUrl;


                Request.Files[0].SaveAs(Server.MapPath(PicUrl));
                // The saved file is then passed to ImgToMini with 180 and 180.
                PublicFun.Options.ImgToMini(Server.MapPath( PicUrl), 180, 180);
                tempPic = PicUrl;
            }
            #endregion

            #region  ==================================文件处理===================
            // New attachments are appended to the files value already stored, so existing entries
            // keep their positions and fids.
            fjtxt = PublicFun.DataBase.DoSqlCommandFirst("select files from eSource where id=" + this.id);
            for (int i = 1; i < Request.Files.Count; i++)
            {

                if (Request.Files[i].ContentLength > 0)
                {
                    ffname = Request.Files[i].FileName;
                    PicUrl = PublicFun.Options.NewRomStr("F", 0, 20) + ".fj";

                    // Attachments go into one folder per year and month, which is created on first
                    // use.
                    string tempflj = DateTime.Now.ToString("yyyy-MM");
                    PicUrlflj = "../Upfile/eSource/" + tempflj; ;
                    if (!System.IO.Directory.Exists(Server.MapPath(PicUrlflj)))
                    {
                        System.IO.Directory.CreateDirectory(Server.MapPath(PicUrlflj));
                    }
                    int lastidx = ffname.LastIndexOf('\\');
                    ffname = ffname.Substring(lastidx + 1);

                    PicUrl = PicUrlflj + "/" + PicUrl;

                    Request.Files[i].SaveAs(Server.MapPath(PicUrl));
                    // Commas and pipes in the client's file name are replaced with full-width
                    // forms so they cannot break the name|path list; each entry ends with a comma.
                    fjtxt += ffname.Replace(",", "，").Replace("|", "｜") + "|" + PicUrl + ",";
                 
                }
            }
            #endregion

            string nsql = "update eSource set ";

            nsql += "title='" + vsTitle + "',";
            nsql += "content='" + vsContent + "',";
            nsql += "files='" + fjtxt.Replace("'", "''") + "',";
            nsql += "updwid=" + udwid + ",";

            // picurl changes only when a new picture was saved.
            if (tempPic != "")
            {
                nsql += "picurl='" + tempPic + "',";
            }
            nsql += "sClass='" + vsclass + "',";
            // Every save sets passed to 1.
            nsql += "passed=1";
            

            // The update is limited to udwid, so a record whose updwid differs is left unchanged.
            nsql += " where updwid=" + udwid + " and id=" + this.id;



            PublicFun.DataBase.DoSqlCommand(nsql);
            return "<script>alert('保存完毕!');location='eSourceList.aspx';</script>";
        }
        else
        {
            return "<script>alert('" + ret + "');</script>";
        }

    }
    private string ShowBox()
    {
        string tempStr = "";
      


        return tempStr;
    }
    /// <summary>
    /// Unlike the listing page's version, this one requires readerid or userid in the session and
    /// adds delete links to act=delfj that reuse the same index i as fid.
    /// </summary>
    private string getfileUrl(string inTxt,int sid,int passed)
    {
        if (Convert.ToInt32(Session["readerid"])<=0 && Convert.ToInt32(Session["userid"])<=0)
        {
            return "请在<a href='Login.aspx'>登录</a>后下载。";
        
        }

        string outTxt = "";

        inTxt = inTxt.Trim();
        if (inTxt == "")
        {
            return outTxt;
        }
        string[] fjs = inTxt.Split(',');


        for (int i = 0; i < fjs.Length; i++)
        {
            if (fjs[i].Trim() != "")
            {
                fjs[i] = fjs[i].Trim() + "|";
                string[] infixs = fjs[i].Split('|');

                outTxt += "<img src=\"../images/ico_down.gif\"/> <a href='../eSourceDown.aspx?sid=" + sid + "&fid=" + i + "' target='_blank'>" + HttpUtility.HtmlEncode(infixs[0].Trim()) + "</a> [<a href='?act=delfj&id="+sid+"&fid="+i+"'>删除</a>]<br/>";
                
            }
        }
        if (outTxt.EndsWith("<br/>"))
        {
            outTxt = outTxt.Substring(0, outTxt.Length - 5);
        }
        return outTxt;

    }
}
