/*
 * Static helpers that validate input and build SQL text for schools (yk_dw), grades (yk_lj),
 * classes (yk_ban), students, reader cards, book reviews and per-unit setup rows. They run it
 * through DataBase.DoSqlCommand and DoSqlCommandFirst. Most methods return an empty string on
 * success and a message on the first rule that fails. SchoolAdd instead returns fixed success
 * text. Text values pass through SqlStr before being placed in quotes. Many methods read the
 * current unit from Session["dwid"] (and PingLunAdd reads Session["readerid"]), so they need a
 * live HttpContext with session state. The deletes check for dependents first, so classes and
 * teachers must be removed before their school, and classes before their grade.
 */
using System;
using System.Data.OleDb;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
namespace PublicFun
{
    /// <summary>
    /// 用户类
    /// </summary>
    public class UsersSet
    {
        public UsersSet()
        {
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string SqlStr(string s)
        {
            // Doubles each single quote so the text can sit inside a quoted SQL literal; for
            // example, O'Neil becomes O''Neil. Null is passed back unchanged.
            return s == null ? s : s.Replace("'", "''");
        }

        /// <summary>
        /// 单位添加功能
        /// </summary>
        /// <param name="diqu">地区名</param>
        /// <param name="dwname">学校名称</param>
        /// <param name="address">学校地址</param>
        /// <param name="lxr">联系人</param>
        /// <param name="phone">学校电话</param>
        /// <param name="mphone">联系人电话</param>
        /// <param name="qq">QQ号码</param>
        /// <param name="email">邮箱地址</param>
        /// <returns>提示信息</returns>
        public static string SchoolAdd(string diqu, string dwname,string address, string lxr,string  phone,string  mphone,string  qq,  string  email)
        {
            string  szSql ="",sn;

            // sn normally gets the value from Options.NewRomStr. When DataBase.GetVerSchools()
            // returns 1, it is stored empty instead.
            sn = Options.NewRomStr("", 1, 20);
            if (DataBase.GetVerSchools() == 1)
            {
                sn = "";
            }
            szSql = "insert into yk_dw(diqu,dwname,address,lxr,phone,mphone,qq,email,sn) values('" +
                SqlStr(diqu)  + "','" +
                SqlStr(dwname)  + "','"  +
                SqlStr(address)  + "','"  +
                SqlStr(lxr)  + "','"  +
                SqlStr(phone)  + "','" +
                SqlStr(mphone) + "','" +
                SqlStr(qq) + "','" +
                SqlStr(email) + "','" + sn +  "')";
            DataBase.DoSqlCommand(szSql);
            return "新建成功!";
        }


        /// <summary>
        /// 学校职责添加或编辑功能
        /// </summary>
        /// <param name="id">学校编号</param>
        /// <param name="dwname">学校名称</param>
        /// <param name="book">应配书架层数</param>
        /// <param name="zrs">应配置人员数</param>
        /// <returns>提示信息</returns>
        public static string SchoolEdit(int id, string dwname,int book,int zrs)
        {
            string szSql = "";
            // Trimming first means a name made only of spaces is rejected as empty, and the
            // trimmed form is what gets compared and stored.
            dwname = dwname.Trim();
            if (dwname == "")
            {
                return "单位名称不可以为空!";
            }
            
            //判断单位名是否已存在
           
                if (Convert.ToInt32(DataBase.DoSqlCommandFirst("select count(*) from yk_dw where id<>" + id + " and dwname='" + SqlStr(dwname) + "'")) > 0)
                {
                    // Reached when another school already has this name. The id<> filter keeps an
                    // edited school from matching its own row.
                    return "这个学校名已经存在!";
                }         
            // A positive id updates the existing school. Zero or below inserts a new school with
            // only the name, book and zrs columns set.
            if (id > 0)
            {
                szSql = "update yk_dw set dwname='" + SqlStr(dwname) + "',book=" + book + ",zrs=" + zrs + " where id=" + id;
     
            }
            else
            {
                szSql = "insert into yk_dw(dwname,book,zrs) values('" + SqlStr(dwname) + "'," + book + "," + zrs + ")";
      
            }
            DataBase.DoSqlCommand(szSql);
            return "";
        }

        /// <summary>
        /// 学校删除功能
        /// </summary>
        /// <param name="id">学校编号</param>
        /// <returns>提示信息</returns>
        public static string SchoolDelete(int id)
        {

            //判断该学校班级是否已经配置
            if (Convert.ToInt32(DataBase.DoSqlCommandFirst("select count(*) from yk_ban where dwid=" + id)) > 0)
            {
                // A school with classes cannot be removed. The teacher check runs only after this
                // one passes.
                return "请先删除这个学校的班!";
            }
            //判断该学校教师是否已经配置
            if (Convert.ToInt32(DataBase.DoSqlCommandFirst("select count(*) from yk_teachers where dwid=" + id)) > 0)
            {
                return "请先删除这个学校的教师!";
            }
            
            string szSql = "";
            // Reached only when both dependent counts are zero.
            szSql = "delete yk_dw where id=" + id;      
            DataBase.DoSqlCommand(szSql);
            return "";
        }

        /// <summary>
        /// 学生添加或编辑
        /// </summary>
        /// <param name="id">学生编号</param>
        /// <param name="UserName">登录名</param>
        /// <param name="UserTrueName">真实姓名</param>
        /// <param name="Password">密码</param>
        /// <param name="Birthday">生日</param>
        /// <param name="BanID">班编号</param>
        /// <param name="xjCode">学籍编号</param>
        /// <param name="sfz">身份证</param>
        /// <param name="QQ">QQ号</param>
        /// <param name="Phone">手机</param>
        /// <param name="Address">地址</param>
        /// <param name="Sex">性别</param>
        /// <param name="Nation">名族</param>
        /// <returns>提示信息</returns>
        public static string StudentEdit(int id,string UserName, string UserTrueName, string Password, 
            DateTime  Birthday, int BanID,  string xjCode, string sfz,
            string QQ,string Phone, string Address,string Sex,string Nation)
        {
            string szSql = "",readercard,cardstart;
            // The checks run in order and the first failure returns at once. The name checks
            // compare against an empty string without trimming.
            if (BanID <= 0) { return "班级不可以为空"; }
            if (UserName == "") { return "用户名不可以为空"; }
            if (UserTrueName == "") { return "真实姓名不可以空"; }
            //新增加学生
            if (id <= 0)
            {
                //姓名在本班中不重复；       
                if (Convert.ToInt32(DataBase.DoSqlCommandFirst("select count(*) from yk_Students where banid="+BanID+" and usertruename='"+SqlStr(UserTrueName)+"'")) <= 0)
                { DataBase.DoSqlCommand("insert yk_Students(banid,userTruename) values("+BanID+",'" + SqlStr(UserTrueName)+"')"); }
                // After the conditional insert, the student is found by class and real name. If
                // the name already existed in the class, no row is added, and that existing
                // student's id is used, so its data is overwritten below.
                id = Convert.ToInt32(DataBase.DoSqlCommandFirst("select top 1 id from yk_Students where banid=" + BanID + " and usertruename='" + SqlStr(UserTrueName) + "'"));

            }
            // For an existing id, or one just looked up, every field below is written in one
            // update.
            if (id >= 0)//更新学生的信息
            {
                szSql = "";
                szSql = "update yk_Students set ";
                szSql = szSql + "username='" + SqlStr(UserName) +"',";
                szSql = szSql + "usertruename='" + SqlStr(UserTrueName) +"',";

                // An empty Password leaves the stored password unchanged. Every other column is
                // always overwritten.
                if (Password != "") { szSql = szSql + "password='" + SqlStr(Password) + "',"; }
                // The date goes into the SQL as DateTime.ToString() text, so its format follows
                // the server's current culture.
                szSql = szSql + "birthday='" + Birthday +"',";
                szSql = szSql + "banid=" + BanID +",";          
                szSql = szSql + "xjcode='" + SqlStr(xjCode) +"',";
                szSql = szSql + "sfz='" + SqlStr(sfz) +"',";
                szSql = szSql + "QQ='" + SqlStr(QQ) +"',";
                szSql = szSql + "phone='" + SqlStr(Phone) +"',";
                szSql = szSql + "address='" + SqlStr(Address) +"',";
                szSql = szSql + "sex='" + SqlStr(Sex) +"',";
                szSql = szSql + "nation='" + SqlStr(Nation) + "'";
                szSql = szSql + " where id=" + id;
                DataBase.DoSqlCommand(szSql);
            }
            //借书证不存在就加入一个
            if (Convert.ToInt32(DataBase.DoSqlCommandFirst("select count(*) from readerCard where UserID=" + id)) <= 0)
            {
               //借书证号码1+单位3+编号8，长度12
                readercard = "000000" + System.Web.HttpContext.Current.Session["dwid"];
                cardstart = "0000000000" + id;
                // The card number is "1", then the last 3 digits of the session unit, then the
                // last 8 digits of the student id. For example, unit 7 and id 1234 give "007" and
                // "00001234", so the card is "100700001234", 12 characters. Larger numbers keep
                // only their rightmost digits.
                readercard = readercard.Substring(readercard.Length - 3);
                cardstart = cardstart.Substring(cardstart.Length - 8);
                readercard = "1"+readercard+cardstart;
                DataBase.DoSqlCommand("insert readerCard(UserID,Userxz,JieShuCard) values(" + id + ",0,'" + readercard + "')");
            }
            return "";
        }

        /// <summary>
        /// 新建班级
        /// </summary>
        /// <param name="ban"> 班ID，如果是更新班信息用到</param>
        /// <param name="ljid"></param>
        /// <param name="banname"></param>
        /// <returns></returns>
        public static string BanEdit(int ban,int ljid,string banname)
        {
            // Looks up the grade name from its id within the session's unit, then hands both to
            // the full overload.
            string ljname="";
           int  dwid = Convert.ToInt32(System.Web.HttpContext.Current.Session["dwid"]);
           ljname=DataBase.DoSqlCommandFirst("select ljName from yk_lj where dw="+dwid +" and id="+ ljid);
           return BanEdit(ban, ljid, ljname, banname);
        }

        public static string BanEdit(int ban, string ljname, string banname)
        {
            int ljid, dwid = Convert.ToInt32(System.Web.HttpContext.Current.Session["dwid"]);
            // The reverse of the overload above: finds the grade id by its name within the
            // session's unit, then delegates.
            ljid = Convert.ToInt32(DataBase.DoSqlCommandFirst("select id from yk_lj where dw=" + dwid + " and ljName='" + SqlStr(ljname) + "'"));
            return BanEdit(ban, ljid, ljname, banname);
        }

        /// <summary>
        /// 班级添加或编辑功能
        /// </summary>
        /// <param name="ban">班级编号，如果是更新班信息用到</param>
        /// <param name="ljid">所在的部门</param>
        /// <param name="ljname">部门名称</param>
        /// <param name="banname">班级名称</param>
        /// <returns>提示信息</returns>
        public static string BanEdit(int ban, int ljid,string ljname, string banname)
        {
            string szMsg = "";
            string szSql = "";
            int dwid = Convert.ToInt32(System.Web.HttpContext.Current.Session["dwid"]);
            // These checks do not return early, so a later failing check overwrites an earlier
            // message. For example, an empty banname with no login yields "请先登录系统!". Nothing is
            // written unless all checks pass.
            if (ljname == "") { szMsg = "部门名不能为空！"; }
            if (banname == "") { szMsg = "子部门名不可以为空！"; }
   
            if (ljid <= 0) { szMsg = "请选择正确的部门！"; }
            if (dwid <= 0) { szMsg = "请先登录系统!"; }
            if (szMsg == "")
            {
                if (ban > 0)
                {
                    // nj stores the grade id and lj stores a copy of the grade name, so both must
                    // be given together.
                    szSql = "update yk_ban set dwid=" + dwid + ",nj=" + ljid + ",lj='" + SqlStr(ljname) + "',ban='" + SqlStr(banname) + "' where id=" + ban;
                }
                else
                {
                    // A new class is created with rs fixed at 30.
                    szSql = "insert yk_ban(dwid,nj,lj,ban,rs) values(" + dwid + "," + ljid + ",'" + SqlStr(ljname) + "','" + SqlStr(banname) + "',30)";
                }
                DataBase.DoSqlCommand(szSql);

            }
        
            return szMsg;
        }

        /// <summary>
        /// 年级添加或编辑功能
        /// </summary>
        /// <param name="id">年级ID，如果在编辑对应信息用到</param>
        /// <param name="NjXz">年级性质</param>
        /// <param name="NjName">年级名字称</param>
        /// <param name="nian">年级级别</param>
        /// <returns>提示信息</returns>
        public static string GradeEdit(int id,string NjXz, string NjName,int nian)
        {
            string szMsg = "";
            string szSql = "";
            int dwid = Convert.ToInt32(System.Web.HttpContext.Current.Session["dwid"]);
            // Trimmed before the empty check, as in SchoolEdit.
            NjName = NjName.Trim();
            if (NjName == "")
            {
                return "年级名称不可以为空!";
            }
            if (dwid <= 0)
            {
                return "请先登录系统!";
            }
            //不允许添加相同的name
            if (Convert.ToInt32(DataBase.DoSqlCommandFirst("select count(*) from yk_lj where id<>" + id + " and dw=" + dwid + " and ljname='" + SqlStr(NjName)+"' and ljxz='"+SqlStr(NjXz) +"'")) > 0)
            {
                // A duplicate means the same name and the same NjXz within the session's unit,
                // excluding this row. The same name with a different NjXz is allowed.
                return "这个年级名已经存在!";
            }         
            if (id > 0)
            {
                // An update also sets dw to the session's unit.
                szSql = "update yk_lj set ljname='" + SqlStr(NjName) + "',ljxz='" + SqlStr(NjXz) + "',nian=" + nian + ",dw=" + dwid + " where id=" + id;
                 
            }
            else
            {
                szSql = "insert into yk_lj(ljxz,ljname,nian,dw) values('" + SqlStr(NjXz) +   "','" + SqlStr(NjName)  + "'," + nian +  "," + dwid +  ")";
               
            }
            DataBase.DoSqlCommand(szSql);
            return "";
        }

        /// <summary>
        /// 年级删除功能
        /// </summary>
        /// <param name="id">年级id</param>
        /// <returns>提示信息</returns>
        public static string GradeDelete(int id)
        {
            int dwid = Convert.ToInt32(System.Web.HttpContext.Current.Session["dwid"]);
            //判断该年级是否已经有班配置
            if (Convert.ToInt32(DataBase.DoSqlCommandFirst("select count(*) from yk_ban where nj=" + id)) > 0)
            {
                // Any class whose nj equals this id blocks the delete.
                return "还有班在这个年级中,不可以删除该年级!";
            }
            string szSql = "";
            // The dw condition means an id belonging to another unit deletes nothing.
            szSql = "delete yk_lj where dw=" + dwid + " and id=" + id;
            DataBase.DoSqlCommand(szSql);
            return "";
        }

        
        /// <summary>
        /// 评论保存功能
        /// </summary>
        /// <param name="bid">图书Bid</param>
        /// <param name="btype">图书Btype</param>
        /// <param name="defen">图书的评分</param>
        /// <param name="content">图书的评论内容</param>
        /// <returns>成功则返回 空</returns>
        public static string PingLunAdd(int bid, int btype, int defen, string content)
        {
            string szMsg = "";
            // A missing session value converts to 0 and is rejected on the next line.
            int readerid = Convert.ToInt32(System.Web.HttpContext.Current.Session["readerid"]);
            if (readerid <= 0) { return "请先以读者身份登录！"; }
            if (content.Trim() =="") { return "必须要有文字描述！"; }
            // The client address from the request is stored with the review.
            string ip = System.Web.HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
            //只能发表评论一次
            DataBase.DoSqlCommand("delete from PingLun where bid=" + bid + " and btype=" + btype + " and readerid=" + readerid);
            
            // The delete just before this removes the reader's earlier review of the same bid and
            // btype, so each reader keeps at most one review per book, and saving again replaces
            // it. pldate is DateTime.Now as culture-formatted text.
            DataBase.DoSqlCommand("insert into PingLun(bid,btype,defen,content,pldate,readerid,ip) values(" + bid + "," + btype + "," + defen + ",'" + content.Replace("'", "''") + "','" + System.DateTime.Now.ToString() + "'," + readerid + ",'" + ip + "')");
            return szMsg;
        }

        /// <summary>
        /// 查询学校是否初始化
        /// 如果没有初始化，则初始化
        /// </summary>
        /// <param name="dwid"></param>
        /// <returns></returns>
        public static string ReSetDw(int dwid)
        {
             string  szMsg = "";
            //检测管理员是否已经添加
             if (Convert.ToInt32(DataBase.DoSqlCommandFirst("select count(*) from adminuser where dwid=" + dwid)) <= 0)
             {
                 // Creates a default admin account with userpower 5, only when the unit has no
                 // admin users yet.
                 DataBase.DoSqlCommand("insert into adminuser(dwid,username,password,userpower,usertruename,room) values(" + dwid + ",'admin','admin',5,'管理员',1)");
             }
             // Creates the dwInfo row once per unit. PrintSetup.saveDataBase only updates, so
             // print settings persist only after this row exists.
             if (Convert.ToInt32(DataBase.DoSqlCommandFirst("select count(*) from dwInfo where dwid=" + dwid)) <= 0)
             {
                 //插入单位私有信息
                 string dwname;
                 // Options.DZ_DWNAME decides whether yk_dw is matched on its dwid column or its id
                 // column.
                 if (Options.DZ_DWNAME == "cynevik")
                 {
                     dwname = DataBase.DoSqlCommandFirst("select dwname from yk_dw where dwid=" + dwid);
                 }
                 else
                 {
                     dwname = DataBase.DoSqlCommandFirst("select dwname from yk_dw where id=" + dwid);
                 }
                    
                    // The school name is trimmed, then stored as NameShort.
                    dwname = dwname.Trim();
                 DataBase.DoSqlCommand("insert into dwInfo(dwid,NameShort) values(" + dwid + ",'" + SqlStr(dwname) +  "')");
             }

            return szMsg;
        }


       

       
        
    }
}
