/*
 * Static helpers for an ASP.NET library-management web application, split into two classes.
 * DataBase runs OLE DB SQL against connection strings read from appSettings, opening and closing a
 * new connection inside every query method. Its higher-level operations (operation logs, per-unit
 * settings in systeminfo, reader card changes, password resets and book reservations) take the
 * unit id from Session "dwid" or "readerdwid". Options holds text and HTML formatting helpers and
 * image shrinking. It also holds an activation check: checkActive compares table counts with
 * limits stored in yk_dw and matches the stored activation code against MakeJHCode, fed with a
 * machine code from GetDiskVolume, while GetDwinfo refreshes those limits from a remote XML
 * service. Parameterised helpers bind values to ? placeholders by position, and other SQL is built
 * by concatenation.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using PublicFun;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace PublicFun
{
    public class DataBase
    {
        public DataBase()
        {
        }



        /// <summary>
        /// Returns the appSettings value "connstr", or null when that key is absent; every non-user
        /// query in this class connects with it.
        /// </summary>
        public static string GetConnStr()
        {
            String connStr = "";            
            connStr = ConfigurationManager.AppSettings["connstr"];
            return connStr;
        }
        /// <summary>
        /// Returns 0 when appSettings "sysver" starts with "DATACENTER" (a case-sensitive match)
        /// and 1 otherwise; the key must exist, because StartsWith is called on the raw value.
        /// </summary>
        public static int GetVerSchools()
        {
            String sysVer = ConfigurationManager.AppSettings["sysver"];
            if (sysVer.StartsWith("DATACENTER"))
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
        /// <summary>
        /// isUser selects the separate "userconnstr" database, which ResetReaderPassword relies on
        /// to reach the account tables; false falls back to "connstr".
        /// </summary>
        public static string GetConnStr(Boolean isUser)
        {
            String connStr = "";
            if (isUser == true)
            {
                connStr = ConfigurationManager.AppSettings["userconnstr"];
            }
            else
            {
                connStr = GetConnStr();
            }
            return connStr;


        }

        public static int DoSqlCommand(string sqlstr)
        {
            return DoSqlCommand(sqlstr, false);
        }
        /// <summary>
        /// Runs a statement that returns no rows and reports ExecuteNonQuery's affected-row count,
        /// which callers such as WriteInfo test to decide whether an insert is needed.
        /// </summary>
        public static int DoSqlCommand(string sqlstr, Boolean isUser)
        {
            OleDbConnection con; 
            if (isUser == true)
            {
                con = new OleDbConnection(GetConnStr(true));
            }
            else
            {
                con = new OleDbConnection(GetConnStr());
            }
            
            OleDbCommand cmd = new OleDbCommand(sqlstr);
            con.Open();
            cmd.Connection = con;
            int rows = cmd.ExecuteNonQuery();
            con.Close();
            cmd.Dispose();
            con.Dispose();            
            return rows;
        }

        //带参数执行，参数按 ? 的顺序传入
        public static int DoParamCommand(string sqlstr, Boolean isUser, params string[] values)
        {
            // OLE DB parameters are positional, so AddParams must add values in the same order as
            // the ? marks appear in sqlstr; the "?" name given to each one plays no part in
            // binding.
            OleDbConnection con = new OleDbConnection(GetConnStr(isUser));
            OleDbCommand cmd = new OleDbCommand(sqlstr);
            AddParams(cmd, values);
            con.Open();
            cmd.Connection = con;
            int rows = cmd.ExecuteNonQuery();
            con.Close();
            cmd.Dispose();
            con.Dispose();
            return rows;
        }

        public static string DoParamCommandFirst(string sqlstr, Boolean isUser, params string[] values)
        {
            OleDbConnection con = new OleDbConnection(GetConnStr(isUser));
            OleDbCommand cmd = new OleDbCommand(sqlstr);
            AddParams(cmd, values);
            con.Open();
            cmd.Connection = con;
            // Convert.ToString turns a missing row (null) or a DBNull scalar into "", so callers
            // receive "" rather than null when the query finds nothing.
            string result = Convert.ToString(cmd.ExecuteScalar());
            if (result == null)
                result = "";
            result = result.Trim();
            con.Close();
            cmd.Dispose();
            con.Dispose();
            return result;
        }

        private static void AddParams(OleDbCommand cmd, string[] values)
        {
            foreach (string value in values)
            {
                // Null values are bound as empty strings, so a null argument still fills its
                // placeholder and keeps later values in their positions.
                cmd.Parameters.AddWithValue("?", value ?? "");
            }
        }

        public static string DoSqlCommandFirst(string sqlstr )
        {
            return DoSqlCommandFirst(sqlstr, false);
        }
        public static string DoSqlCommandFirst(string sqlstr,Boolean isUser)
        {
            OleDbConnection con;
            if (isUser == true)
            {
                con = new OleDbConnection(GetConnStr(true));
            }
            else
            {
                con = new OleDbConnection(GetConnStr());
            }
            
            OleDbCommand cmd = new OleDbCommand(sqlstr);
            con.Open();
            cmd.Connection = con;
            // Only the first column of the first row is returned, trimmed; count(*) callers then
            // pass the result to Convert.ToInt32.
            string result = Convert.ToString(cmd.ExecuteScalar());
            if (result == null)
                result = "";
            result = result.Trim();
            con.Close();
            cmd.Dispose();
            con.Dispose();
            return result;
        }

        public static DataSet DoSqlCommandData(string sqlstr)
        {
            return DoSqlCommandData(sqlstr, 1, 0,false);
        }
        public static DataSet DoSqlCommandData(string sqlstr, Boolean isUser)
        {
            return DoSqlCommandData(sqlstr, 1, 0, isUser);
        }


        public static DataSet DoSqlCommandData(string sqlstr, int DQpage, int PageSize)
        {
            return DoSqlCommandData(sqlstr, DQpage, PageSize,false);

        }
        /// <summary>
        /// With PageSize &gt; 0, the first "select" (or "select distinct") is rewritten to fetch
        /// just enough rows to reach the requested page, and Fill then skips the earlier pages.
        /// Example: DQpage 3, PageSize 10 gives "select top 30", and Fill skips 20 rows and keeps
        /// 10 in table "TempTable".
        /// </summary>
        public static DataSet DoSqlCommandData(string sqlstr, int DQpage, int PageSize,Boolean isUser)
        {         
            // Page numbers of zero or less are treated as page 1, so the skip count (DQpage - 1) *
            // PageSize never goes negative.
            if (DQpage <= 0)
            {
                DQpage = 1;
            }
            if (PageSize > 0)
            {
                // The Regex match is case-sensitive and replaces only the first occurrence, so the
                // keyword must be lower-case; IndexOf > 0 also ignores a "distinct" at position 0.
                if (sqlstr.IndexOf("distinct") > 0)
                {
                    sqlstr = new System.Text.RegularExpressions.Regex("select distinct").Replace(sqlstr, "select distinct top " + Convert.ToString(PageSize * DQpage), 1);
                }
                else
                {
                    sqlstr = new System.Text.RegularExpressions.Regex("select").Replace(sqlstr, "select top " + Convert.ToString(PageSize * DQpage), 1);
                }
            }
            OleDbConnection con;
            if (isUser == true)
            {
                con = new OleDbConnection(GetConnStr(true));
            }
            else
            {
                con = new OleDbConnection(GetConnStr());
            }
            
            con.Open();
            DataSet ds = new DataSet();            
            OleDbDataAdapter da = new OleDbDataAdapter(sqlstr, con);
            // Without paging, the whole result lands in the default first table, which is why
            // callers read ds.Tables[0] in both modes.
            if (PageSize <= 0)
            {
                da.Fill(ds);
            }
            else
            {
                da.Fill(ds, (DQpage - 1) * PageSize, PageSize, "TempTable");
            }
            con.Close();
            da.Dispose();
            con.Dispose();            
            return ds;
        }
        //Type 0  截取头为字符串
        //Type 1  截取后面三位字符为...
        public static string CuteStr(string oldStr, int len, int type)
        {
            // Type 0 cuts to len characters and type 1 keeps len - 3 characters plus "...". For
            // example, "abcdefghij" with len 5 gives "abcde" or "ab...". Other types and short
            // strings are returned unchanged, and len -1 always yields "".
            string newStr = oldStr;
            int oldlen = oldStr.Length;
            if (len > 0 && oldlen > len)
            {
                if (type == 0)
                {
                    newStr = oldStr.Substring(0, len);
                }
                else if (type == 1)
                {
                    newStr = oldStr.Substring(0, len - 3) + "...";
                }
            }
            if (len == -1)
            {
                newStr = "";
            }
            return newStr;
        }
        //  验证用户登录情况
        public static int UserPower()
        {
            int power = 0;           
            if (power <= 0)
            {
                HttpContext.Current.Response.Redirect("Login.aspx");
                HttpContext.Current.Response.End();
            }
            return power;
        }
        //查找单位名称
        public static string GetDwname(int dwid)
        {
            // dwid is an int, so the concatenated id is numeric; the name stays "" when no yk_dw
            // row matches.
            string dwname = "";
            DataSet ds = DataBase.DoSqlCommandData("select dwname from yk_dw where id=" + dwid);
            if (ds.Tables[0].Rows.Count > 0)
            {
                dwname = ds.Tables[0].Rows[0]["dwname"].ToString().Trim();
            }            
            return dwname;
        }
        //图书流通的日志
        public static int BookLog(int UserId, int BookId, int Action, int Reader, string Content)
        {
            // The timestamp goes into the SQL as a quoted literal in the server's current culture
            // format, while Content is bound as the single ? parameter; Readerxz is always written
            // as 0 here.
            string sqlstr = "";
            sqlstr = "insert bookLog(theTime,userid,bookid,action,Reader,Readerxz,theContent) values('" +
                DateTime.Now + "'," + UserId + "," + BookId + "," + Action + "," + Reader +
                ",0,?)";
            DataBase.DoParamCommand(sqlstr, false, Content);
            return UserId;

        }
        /// <summary>
        /// Same as the other overload, but the caller supplies the time and the Readerxz value; the
        /// return value is just the UserId passed in, not a row count.
        /// </summary>
        public static int BookLog(DateTime date, int UserId, int BookId, int Action, int Reader, int Readerxz, string Content)
        {
            string sqlstr = "";
            sqlstr = "insert bookLog(theTime,userid,bookid,action,Reader,Readerxz,theContent) values('" +
                date + "'," + UserId + "," + BookId + "," + Action + "," + Reader +
                "," + Readerxz + ",?)";
            DataBase.DoParamCommand(sqlstr, false, Content);
            return UserId;

        }
        public static int SystemLog(int UserId, int Action, int Reader, int Readerxz, string Content)
        {
            string sqlstr = "";
            int dwid = 0;
            // Staff actions (UserId > 0) are charged to the staff unit in Session "dwid", and
            // reader actions to Session "readerdwid"; a missing session value converts to 0.
            if (UserId > 0)
            {
                dwid = Convert.ToInt32( System.Web.HttpContext.Current.Session["dwid"]);
            }
            else
            {
                dwid = Convert.ToInt32( System.Web.HttpContext.Current.Session["readerdwid"]);
            }
            string ip = System.Web.HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
            sqlstr = "insert SystemLog(theTime,userid,dwid,action,Reader,Readerxz,theContent,ipaddress) values('" +
                DateTime.Now + "'," + UserId + "," + dwid + "," + Action + "," + Reader 
                + "," + Readerxz + ",?,?)";
            // Content and the client IP fill the two ? placeholders in that order.
            DataBase.DoParamCommand(sqlstr, false, Content, ip);
            return UserId;
        }
        //读者重换借书证
        //为了重新确定每个人的借书证号字节 

        public static string SetJieShuZheng(int Userxz, int Userid, string JieShuCard)
        {
            // Both lookups read the reader's current row in jieshuzheng; nothing is written when
            // the requested card equals the old one.
            string msgstring = "";
            string OldJieShuCard = DataBase.DoSqlCommandFirst("select jieshucard from jieshuzheng where userid="
                + Userid.ToString() + " and userxz=" + Userxz.ToString());
            String theUserTxt = DataBase.DoSqlCommandFirst("select rtrim(bj)+usertruename from jieshuzheng where userid="
                + Userid.ToString() + " and userxz=" + Userxz.ToString());
            if (JieShuCard != OldJieShuCard)
            {
                // The new card number must be unused within the staff member's unit (Session
                // "dwid"); a count of zero allows the change.
                if (Convert.ToInt32(
                    DataBase.DoParamCommandFirst("select count(*) from jieshuzheng where dwid="
                    + HttpContext.Current.Session["dwid"] +
                    " and jieshucard=?", false, JieShuCard)
                ) <= 0)
                {


                    // This is an upsert on readerCard: the update runs first, and a new row is
                    // inserted only when no existing row was updated.
                    if (Convert.ToInt32
                        (DataBase.DoParamCommand("update readerCard set jieshuCard=? where userxz=" +
                        Userxz.ToString() + " and userid=" + Userid.ToString(), false, JieShuCard)) == 0)
                    {
                        DataBase.DoParamCommand("insert into readerCard(userid,userxz,jieshuCard) values(" + Userid.ToString() +
                            "," + Userxz.ToString() + ",?)", false, JieShuCard);
                    }
                    // The change is logged as SystemLog action 7 with the reader label and an
                    // "[old]->new" card note, under the logged-in staff user id.
                    SystemLog(Convert.ToInt32(HttpContext.Current.Session["userid"]), 7, Userid, Userxz, "修改借书证：" + theUserTxt + "[" + OldJieShuCard + "]->" + JieShuCard);
                }
                else
                {
                    msgstring = "这个卡已经被别人用了！";
                }
            }
            // The result is either "" on success or no change, or a ready-to-emit script tag that
            // shows the message in a browser alert.
            if (msgstring != "")
            {
                msgstring = "<script>alert('" + msgstring + "');</script>\r\n";
            }
            return msgstring;
        }

        //参数读取

        public static string ReadInfo(string infoKey, string defaultValue)
        {
            // Keys are upper-cased before lookup, so reads and WriteInfo writes match regardless
            // of case. A stored value that is an empty string is also replaced by defaultValue.
            string retValue= "";
            infoKey = infoKey.ToUpper();
            int dwid = Convert.ToInt32(HttpContext.Current.Session["dwid"]);
            // A visitor without a staff unit (dwid 0) falls back to the reader's unit, so
            // reservation pages read that school's settings.
            if (dwid <= 0)
            {
                //读者（预约）读本校的参数
                dwid = Convert.ToInt32(HttpContext.Current.Session["readerdwid"]);
            }
            retValue = DataBase.DoParamCommandFirst("select top 1 thevalue from systeminfo where dwid=" + dwid +
                " and thekey=?", false, infoKey);
            if (retValue == "")
            {
                retValue = defaultValue;
            }
            return retValue;
        }
        //参数设置
        public static string WriteInfo(string infoKey, string theValue)
        {
            // Upsert on systeminfo keyed by (dwid, upper-cased key); theValue and infoKey bind to
            // the two ? marks in that order in both statements. The method always returns "".
            string retValue = "";
            infoKey = infoKey.ToUpper();
            int dwid = Convert.ToInt32(HttpContext.Current.Session["dwid"]);
            
            int rest = DataBase.DoParamCommand("update systeminfo set thevalue=?" +
                    " where dwid=" + dwid +
                    " and thekey=?", false, theValue, infoKey);
            if (rest <= 0)
            {
                
                DataBase.DoParamCommand("insert into systeminfo(thevalue,dwid,thekey) values(?," + dwid +
                    ",?)", false, theValue, infoKey);
            }

            return retValue;
        }
        public static string ResetReaderPassword(int uid,int uxz,string newpass)
        {

            // The reader must exist in jieshuzheng under the staff member's unit before any
            // password is changed; otherwise "ERR" is returned and nothing is written.
            int dwid = Convert.ToInt32(HttpContext.Current.Session["dwid"]);
            string buzhou = "";
            string sql = "";
            if (Convert.ToInt32( DataBase.DoSqlCommandFirst("select count(*) from jieshuzheng where userxz="+uxz.ToString()+" and userid="
                +uid.ToString()+" and dwid="+dwid)) <=0)
            {
                buzhou = "ERR";

            }
            if (buzhou =="")
            {
                // Reader type 1 is stored in ykuser and any other type in bbt_students, both on
                // the user connection; "OK" means at least one row was updated.
                if (uxz == 1)
                {
                    sql = "update ykuser set password=? where id="+uid.ToString();
                }
                else
                {
                    sql = "update bbt_students set password=? where id="+uid.ToString();
                }
                if (DataBase.DoParamCommand(sql, true, newpass) > 0)
                {
                    buzhou = "OK";
                }
                else
                {
                    buzhou = "ERR";
                }


            }
            return buzhou;
        }
        //读者预约功能取消
        public static string ReaderAppointDel(int readerID, int readerXZ, int bookInfoId, int dwid)
        {
            // Deletes the one reader's reservation of that book in that unit and always returns
            // "", even when no row matched.
            string msgstring = "";
            DataBase.DoSqlCommand("delete bookwant where bookinfo=" + bookInfoId +
                " and readerxz=" + readerXZ +
                " and readerid=" + readerID +
                " and dwid=" + dwid);
            return msgstring;
        }

        //读者预约功能
        //返回值，空 表示预约成功 
        //       否则 为出错信息

        public static string ReaderAppoint(int readerID, int readerXZ, int bookInfoId, int dwid)
        {
            // The checks run in sequence, and each runs only while msgstring is still empty, so
            // the first failure message is returned. "" means the reservation was inserted.
            string msgstring = "";
            int maxBook = 0;
            // Reader types of zero or less use the "maxbook_stu" limit and others use
            // "maxbook_tea", both defaulting to 5 when unset.
            if (readerXZ <= 0)
            {
                maxBook = Convert.ToInt32(DataBase.ReadInfo("maxbook_stu", "5"));
            }
            else
            {
                maxBook = Convert.ToInt32(DataBase.ReadInfo("maxbook_tea", "5"));
            }

            if (readerID <= 0)
            {
                msgstring = "请先登录系统。";
            }
            int BookCount = 0;
            if (msgstring == "")//重新预约
            {
                BookCount = Convert.ToInt32(DataBase.DoSqlCommandFirst("select count(*) from bookwant where bookinfo=" + bookInfoId +
                    " and dwid=" + dwid +
                    " and readerxz=" + readerXZ +
                    " and readerid=" + readerID
                    ));
                if (BookCount > 0)
                {
                    msgstring = "您已经预约了这一本书。";
                }

            }
            if (msgstring == "")
            {
                // The reservation proceeds only if at least one books row for this title in this
                // unit has state 5.
                BookCount = Convert.ToInt32(DataBase.DoSqlCommandFirst("select count(*) from books where state=5 and dwid="
                    + dwid + " and infoid=" + bookInfoId));
                if (BookCount <= 0)
                {
                    msgstring = "本校此书已经全部借出。";
                }

            }

            if (msgstring == "")
            {
                // Counts all of this reader's reservations in the unit. For example, with maxBook
                // 5, a reader holding 5 is refused and one holding 4 can add a fifth.
                BookCount = Convert.ToInt32(DataBase.DoSqlCommandFirst("select count(*) from bookwant where dwid="
                                 + dwid + " and readerxz=" + readerXZ + " and readerid=" + readerID
                                       ));
                if (BookCount >= maxBook)
                {
                    msgstring = "已经超过最大预约图书量(" + maxBook + ")。";
                }


            }
            if (msgstring == "")
            {

                DataBase.DoSqlCommand("insert into bookwant(bookinfo,readerxz,readerid,thetime,dwid) values(" + bookInfoId +
                    "," + readerXZ + "," + readerID + ",'" + DateTime.Now.ToString() + "'," + dwid + ")");
            }
            return msgstring;
        }
        /// <summary>
        /// Builds one string with an entry "[id]diqudwname|" for each yk_dw row, every field passed
        /// through CheckInput. Two rows give "[1]AB|[2]CD|", with a trailing separator after the
        /// last entry.
        /// </summary>
        public static string dwnamelist()
        {
            string retStr = "";
            DataSet ds = DataBase.DoSqlCommandData("select id,diqu,dwname from yk_dw");
            if (ds.Tables[0].Rows.Count > 0)
            {
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    DataRow dr = ds.Tables[0].Rows[i];
                    retStr += "[" + Options.CheckInput(dr["id"]) 
                        + "]" + Options.CheckInput(dr["diqu"]) 
                        + Options.CheckInput(dr["dwname"]) + "|";
                }
            }
            return retStr;
        }
        //写cookie值
        public static void WriteCookie(string Cooikename, string FormName)
        {
            // Copies the named request field into a URL-encoded cookie that expires one year from
            // now.
            HttpCookie objCookie = new HttpCookie(Cooikename, HttpContext.Current.Server.UrlEncode(HttpContext.Current.Request[FormName]));
            objCookie.Expires = System.DateTime.Now.AddYears(1);
            HttpContext.Current.Response.AppendCookie(objCookie);
        }
        //取cookie值
        public static string ReadCookie(string Cooikename, string FormName)
        {
            // Returns a script block that runs in the browser: it decodes document.cookie, finds
            // the named cookie and copies it into the form element with id FormName. The cookie
            // name doubles as a JavaScript variable name, so it must be a valid identifier.
            string CookieValue = "";
            CookieValue += "<script language=\"javascript\" type=\"text/javascript\">\r\n";
            CookieValue += " var strCookie=decodeURI(document.cookie);\r\n ";
            CookieValue += "var " + Cooikename + ";\r\n";
            CookieValue += "var arrCookie=strCookie.split(\"; \"); \r\n";
            CookieValue += "for(var i=0;i<arrCookie.length;i++)\r\n";
            CookieValue += "{ \r\n";
            CookieValue += "var arr=arrCookie[i].split(\"=\");\r\n ";
            CookieValue += " if(\"" + Cooikename + "\"==arr[0])\r\n";
            CookieValue += "{\r\n";
            CookieValue += Cooikename + "=decodeURI(arr[1]);\r\n ";
            CookieValue += " break;}\r\n ";
            CookieValue += "}\r\n";
            CookieValue += "document.getElementById(\"" + FormName + "\").value=" + Cooikename + ";\r\n";
            CookieValue += "</script>";
            return CookieValue;
        }


        //写cookie值  最新包含汉字
        public static void WriteCookie2(string theKey, string theValue)
        {
            // Stores the given value URL-encoded, so non-ASCII text survives in the cookie; it
            // expires after one year.
            HttpCookie objCookie = new HttpCookie(theKey, HttpContext.Current.Server.UrlEncode(theValue));
            objCookie.Expires = System.DateTime.Now.AddYears(1);
            HttpContext.Current.Response.AppendCookie(objCookie);
        }
        //取cookie值  最新包含汉字
        public static string  ReadCookie2(string theKey)
        {
            // Reads the cookie on the server and URL-decodes it to reverse WriteCookie2; null
            // means the cookie is not present.
            HttpCookie cookie = System.Web.HttpContext.Current.Request.Cookies[theKey];
            if (cookie != null)
            {
                return HttpContext.Current.Server.UrlDecode(cookie.Value);
            }

            return null;
        }
        //计算单位流通的情况
        public static string CountUnit(string DateSheet, string Conditions, string FirstRecord)
        {
            // Composes "select count(field) as num from table where conditions" directly from the
            // three arguments and returns the count as text.
            string sqlstr, retStr;
            sqlstr = "select count(" + FirstRecord + ") as num from " + DateSheet + " where " + Conditions;
            retStr = DataBase.DoSqlCommandFirst(sqlstr);
            return retStr;
        }

    }
}

namespace PublicFun
{
    public class Options
    {


        public Options()
        {
        }
        //图书流通日志的操作类型(bookLog.action)
        public enum BookActionType
        {
            /// <summary>
            /// Matches the Action value written by BookLog into bookLog.action.
            /// </summary>
            Return = 2
        }
        //分离硬盘卷标号
        [DllImport("kernel32.dll")]
        private static extern int GetVolumeInformation(string lpRootPathName,
           string lpVolumeNameBuffer, int nVolumeNameSize,
           ref int lpVolumeSerialNumber, int lpMaximumComponentLength, int
           lpFileSystemFlags, string lpFileSystemNameBuffer, int
           nFileSystemNameSize);
        /// <summary>
        /// Reads the volume serial of drive drvID, XORs it with a fixed constant and formats it as
        /// 8 lower-case hex digits. A short result such as "1a2b" is left-padded to "00001a2b", and
        /// a negative int already prints as 8 two's-complement digits.
        /// </summary>
        public static string GetDiskVolume(string drvID)
        {
            int VSNum = 0;
            int maxComponentLength = 0;
            int fileSystemFlags = 0;
            string str1 = null;
            string str2 = null;
            GetVolumeInformation(drvID + ":\\", str1, 256, ref VSNum, maxComponentLength, fileSystemFlags, str2, 256);
            int incode = Convert.ToInt32("86F350A7", 16);
            VSNum = VSNum ^ incode;
            string hexstr = VSNum.ToString("x");
            hexstr = "00000000" + hexstr;
            hexstr = hexstr.Substring(hexstr.Length - 8);
            return hexstr;
        }
        //单位名称
        public static string DZ_DWNAME = "";
        public static string DZ_TS_BAN = "";
        /// <summary>
        /// Returns fixed display names: 1 gives the product name with a system-title suffix, 2
        /// gives the company name, and any other value gives the bare product name.
        /// </summary>
        public static string DwName(int k)
        {
            string retStr = "";
            string company = "示例科技";
            string proname = "示例";

            switch (k)
            {
                case 1:
                    retStr = proname + "图书管理系统";
                    break;

                case 2:
                    retStr = company;
                    break;


                default:
                    retStr = proname;
                    break;
            }

            return retStr;
        }
        //判断一下字符串是否有内容。
        public static string GetTxt(object inTxt)
        {
            // Convert.ToString maps null and DBNull to "", so database cells of any type come back
            // as trimmed, non-null text.
            string backTxt = "";

            backTxt = Convert.ToString(inTxt);
            if (backTxt == null)
            {
                backTxt = "";
            }

            backTxt = backTxt.Trim();
            return backTxt;
        }
        //判断一下字符串是否有内容。
        //截取指定长度
        public static string GetTxt(object inTxt, int Length)
        {
            // Over-long text is cut to Length - 2 characters plus "..". For example, "abcdefg"
            // with Length 5 becomes "abc..".
            string backTxt = GetTxt(inTxt);
            if (backTxt.Length > Length)
            {
                backTxt = backTxt.Substring(0, Length - 2) + "..";
            }
            return backTxt;
        }
        //验证输入的字符串是否有特殊连接符。
        public static string CheckInput(object inTxt)
        {
            // The object overload converts null or DBNull to "" first and then applies the string
            // overload's quote doubling.
            string backTxt = "";
            backTxt = Convert.ToString(inTxt);
            if (backTxt == null)
            {
                backTxt = "";
            }
            backTxt = CheckInput(backTxt);
            return backTxt;
        }
        /// <summary>
        /// Doubles single quotes and trims, so the text can sit inside a '...' SQL literal. For
        /// example, " O'Neil " becomes "O''Neil".
        /// </summary>
        public static string CheckInput(string inTxt)
        {
            if (inTxt == null)
            {
                inTxt = "";
            }
            inTxt = inTxt.Replace("'", "''");

            inTxt = inTxt.Trim();
            return inTxt;
        }

        //随机数生成
        public static string  NewRomStr(string  HeadChr,int sType,int sLen)
        {               
            // Type 0 builds HeadChr + a yyyyMMddHHmmss timestamp + 8 random digits. The "00000000"
            // padding guarantees 8 characters exist for the cut. Type 1 uses the 32 hex digits of
            // a new Guid without dashes. Either result is then cut to sLen.
            string returntext = "";
            Random Rand = new Random();
            // 单位号 16 
            if (sType == 0)
            {
                returntext = Rand.Next(10000).ToString() + Rand.Next(10000) + Rand.Next(10000) + Rand.Next(10000) + "00000000";
                returntext = HeadChr +System.DateTime.Now.ToString("yyyyMMddHHmmss")+returntext.Substring(0,8);
            }
            // 单位号 16 
            if (sType == 1)
            {
                returntext = System.Guid.NewGuid().ToString().Replace("-", "");
            }
            return  returntext.Substring(0,sLen);
        }
        //取得图书的图片信息
        public static string GetBookPic(int bookinfoid, string urlPath)
        {
            // urlPath is joined directly to the file name, so it must end with a path separator.
            // The book's "<id>.jpg" is used when that file exists on disk, and "nopic.gif" in the
            // same folder otherwise.
            string piclj = "";
            if (bookinfoid > 0)
            {
                string totalName =System.Web.HttpContext.Current.Server.MapPath( urlPath + bookinfoid + ".jpg");
                if (File.Exists(totalName))
                {
                    piclj = urlPath + bookinfoid + ".jpg";
                }
                else
                {
                    piclj =  urlPath + "nopic.gif";
                }
            }
            else
            {
                piclj =  urlPath + "nopic.gif";
            }

            return piclj;
        }
        //alert()
        public static string AlertTxt(string inTxt)
        {
            // Empty or blank text yields "", so no script is emitted; double quotes are escaped so
            // the text stays inside the JavaScript string literal.
            inTxt = inTxt.Trim();
            if (inTxt == "")
            {
                return "";
            }
            inTxt = inTxt.Replace("\"", "\\\"");
            return "<script>alert(\"" + inTxt + "\")</script>";
        }
        //通过中间站点的地址，解析成导航格式
        public static string Daostrsty(string dstr)
        {
            // Each comma-separated stop is wrapped in a coloured span followed by a ">>" separator
            // span.
            string dostr = "";
            string[] daozhanarr;
            int i;
            daozhanarr = dstr.Split(',');
            for (i = 0; i < daozhanarr.Length; i++)
            {
                dostr = dostr + "<span  style=\"color:#00cc33\">&nbsp;&nbsp;" + daozhanarr[i] + "</span><span style=\"color: #FF6633\"> &gt;&gt;</span>";
            }
            // The separator span is exactly 45 characters long, so cutting 45 drops the separator
            // after the last stop before the line breaks are appended.
            dostr = dostr.Substring(0, dostr.Length - 45) + "</br></br></br>";
            return dostr;
        }

        //定比压缩图片
        public static void ImgToMini(string strSourceFileName, int intWidth, int intHeight)
        {
            // Shrinks the image in place, keeping its aspect ratio, so it fits within intWidth by
            // intHeight; images that already fit are left untouched.
            if (System.IO.File.Exists(strSourceFileName))
            {
                string tempfilename = strSourceFileName + ".tmp";
                //下面创建一个实体的引用
                Stream fsSource = new FileStream(strSourceFileName, FileMode.Open);
                System.Drawing.Image sourceImage = System.Drawing.Image.FromStream(fsSource);
                double h = 1;
                double w = 1;
                if (sourceImage.Height > intHeight)
                {
                    h = (double)sourceImage.Height / intHeight;
                }
                if (sourceImage.Width > intWidth)
                {
                    w = (double)sourceImage.Width / intWidth;
                }
                // The larger of the two overflow ratios decides the scale. Example: 1600x1200 into
                // 800x800 gives h = 1.5 and w = 2, so the ratio is 2 and the result is 800x600.
                if (w > h) h = w;
                if (h > 1)
                {
                    intWidth = Convert.ToInt32(sourceImage.Width / h);
                    intHeight = Convert.ToInt32(sourceImage.Height / h);
                    //缩略图的大小
                    sourceImage = sourceImage.GetThumbnailImage(intWidth, intHeight, null, new System.IntPtr());
                    //将第二张图片保存为jpg类型
                    sourceImage.Save(tempfilename, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
                //释放资源
                fsSource.Dispose();
                sourceImage.Dispose();
                // The .tmp file exists only when a thumbnail was saved. The source stream is
                // disposed first because Image.FromStream keeps it open, and the original file
                // cannot be deleted while it is open.
                if (System.IO.File.Exists(tempfilename))
                {
                    System.IO.File.Delete(strSourceFileName);
                    System.IO.File.Move(tempfilename, strSourceFileName);
                }
            }
        }

        // 格式序列号
        public static string formatSN(string sn)
        {
            // Upper-cases the input, removes dashes and regroups it into blocks of five joined by
            // "-". For example, "abcde12345xy" becomes "ABCDE-12345-XY". Input of five characters
            // or fewer is returned without grouping.
            string retSN = "";
            if (sn == null)
            {
                sn = "";
            }
            sn = sn.ToUpper().Trim().Replace("-","");
            if (sn.Length > 5)
            {
                for (int i = 0; i < sn.Length; i = i + 5)
                {
                    if (sn.Length >= i + 5)
                    {
                        retSN = retSN + sn.Substring(i, 5) + "-";
                    }
                    else
                    {
                        retSN  = retSN + sn.Substring(i);
                    }
                }
            }
            else
            {
                retSN = sn;
            }
            // When the length is a multiple of five, the loop leaves a trailing "-" (for example
            // "ABCDE-12345-"), which this step removes.
            if (retSN.EndsWith("-"))
            {
                retSN = retSN.Substring(0, retSN.Length - 1);
            }
            return retSN;
        }



    
     /// <summary>
        /// md5加密算法
        /// </summary>
        public static string md5(string test)
        {
            //常规MD5加密方式
            return System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(test, "MD5");
        }

    
    

        //获得单位信息
        public static void GetDwinfo(string sn, string jqcode)
        {
            // Dashes are stripped and quotes doubled before the serial is placed into the
            // registration server query string.
            sn = sn.Replace("-", "");
            sn = CheckInput(sn);
            int dwid = Convert.ToInt32(HttpContext.Current.Session["dwid"]);
            string act_dwname = "";
            string dq = "";
            string ActiveCode = "";
            int maxBooks = 2000;
            int maxReaders = 100;
            XmlDocument xmldata = new XmlDocument();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Ignore;
            // Fetches XML from the URL in appSettings "regserver" with the serial and machine code
            // as query arguments; DTDs in the response are ignored.
            using (XmlReader reader = XmlReader.Create(ConfigurationManager.AppSettings["regserver"] + "?act=getdwinfo&sn=" + sn+"&jqcode="+jqcode, settings))
            {
                xmldata.Load(reader);
            }
            // The Err node must hold text Convert.ToBoolean accepts ("True" or "False"); only
            // "False" leads to the update, and otherwise nothing is changed.
            if (!Convert.ToBoolean(xmldata.SelectSingleNode("/ykbook/Err").InnerText))
            {
               
                XmlNode tmpnode = xmldata.SelectSingleNode("/ykbook/SN");
                sn = tmpnode.InnerText;
                act_dwname = xmldata.SelectSingleNode("/ykbook/dwname").InnerText;
                dq = xmldata.SelectSingleNode("/ykbook/dq").InnerText;
                maxBooks = Convert.ToInt32(xmldata.SelectSingleNode("/ykbook/MaxBooks").InnerText);
                maxReaders = Convert.ToInt32(xmldata.SelectSingleNode("/ykbook/MaxReaders").InnerText);
                ActiveCode = xmldata.SelectSingleNode("/ykbook/ActiveCode").InnerText;
                string  sql = "";
                // Writes the returned unit name, region, serial, activation code and limits into
                // the current unit's yk_dw row; quotes are doubled in text fields and removed from
                // the serial.
                sql = "update yk_dw set dwname='" + act_dwname.Replace("'","''") + "',diqu='" + dq.Replace("'","''") + "',sn='" + sn.Replace("'", "") + "',activecode='" + ActiveCode.Replace("'", "''") +"'" +
                    ",maxbooks=" + maxBooks + ",maxreaders=" + maxReaders +
                    " where id=" + dwid;
                DataBase.DoSqlCommand(sql);
            }


        }
        //检查序列号
        public static Boolean checkActive()
        {
            // The machine code comes from drive C, so the activation code is tied to this server's
            // system volume.
            string jqc = GetDiskVolume("c");
            int dwid = Convert.ToInt32(HttpContext.Current.Session["dwid"]);           
            string ActiveCode = "";
            string sn = "";
            int maxBooks = 2000;
            int maxReaders = 100;
            
            DataSet ds = DataBase.DoSqlCommandData("select * from yk_dw where id=" + dwid);
            // Without a yk_dw row, the limits stay at 2000 books and 100 readers, and the serial
            // and code stay empty.
            if (ds.Tables[0].Rows.Count > 0)
            {
                maxBooks = Convert.ToInt32(ds.Tables[0].Rows[0]["maxbooks"]);
                maxReaders = Convert.ToInt32(ds.Tables[0].Rows[0]["maxreaders"]);
                sn = Convert.ToString(ds.Tables[0].Rows[0]["sn"] + "").Trim();
                ActiveCode = Convert.ToString(ds.Tables[0].Rows[0]["activecode"] + "").Trim();
                

            }
            // Exceeding either stored limit fails the check, whatever the activation code says.
            if (Convert.ToInt32(DataBase.DoSqlCommandFirst("select count(*) from books where dwid=" + dwid)) > maxBooks)
            {
                return false;

            }
            if (Convert.ToInt32(DataBase.DoSqlCommandFirst("select count(*) from jieshuzheng where dwid=" + dwid)) > maxReaders)
            {
                return false;

            }
            // Units limited to at most 100 books and 10 readers pass without any activation code.
            if (maxBooks <= 100 && maxReaders <= 10)
            {
                return true;
            }
            Boolean retValue = false;
            // Dashes are ignored on both sides and the stored code is upper-cased; MakeJHCode
            // already yields only digits and upper-case letters, so the comparison is
            // case-insensitive in effect.
            if (sn != "" && ActiveCode.Replace("-", "").ToUpper() == MakeJHCode(jqc, sn,maxBooks,maxReaders).Replace("-", ""))
            {
                retValue = true;

            }

            return retValue;

        }
        //按本公司流程生成激活码
        public static string MakeJHCode(string jqcode,string sn,int MaxBooks,int MaxReaders)
        {
            // The machine code is left-padded to 8 characters and split into four 2-character
            // pairs; for example, "1a2b" becomes "00001a2b" and then "00","00","1a","2b".
            jqcode = "0000000000" + jqcode;
            jqcode = jqcode.Substring(jqcode.Length - 8);
            string[] jqc = new string[4];
            string snCode = md5(sn);
            string x_key = "";
            string jmstr = "";
            for (int i = 0; i < 4; i++)
            {
                jqc[i] = jqcode.Substring(i * 2, 2);
            }
            // The key takes the characters at even positions 0 to 14 of the serial's 32-digit MD5
            // hex string and reads those 8 hex digits as an int; values of 0x80000000 or more
            // become negative.
            for (int i = 0; i < 8; i++)
            {
                x_key = x_key +snCode.Substring(i * 2,1);
            }
            int x_key2 = Convert.ToInt32(x_key.ToString(), 16);
            // The plain string interleaves the two-digit year of one year ago, the two-digit month
            // of one month ahead and both limits with the four pairs, so the expected code depends
            // on the current date.
            jmstr = DateTime.Now.AddYears(-1).ToString("yy") + jqc[0] + DateTime.Now.AddMonths(1).ToString("MM") + jqc[1] +
                MaxBooks + jqc[2] + MaxReaders + jqc[3];
            string tmpstr = "";
            string retStr = "";
           
            int xs;
            string y;
            // Each chunk of up to 8 characters is read as hex, XORed with the key and appended as
            // unpadded lower-case hex.
            for (int i = 0; i < jmstr.Length; i = i + 8)
            {
                if (i + 8 <= jmstr.Length )
                {
                    y = jmstr.Substring(i, 8);
                }
                else
                {
                    y = jmstr.Substring(i);
                }
                
                  xs = Convert.ToInt32(y, 16);
                xs = xs ^ x_key2;
                 tmpstr = tmpstr + xs.ToString("x");
                
                
            }
            // The second MD5 yields 16 bytes. Each byte below 30 becomes a digit via xs % 10 + 48,
            // and every other byte becomes a letter via xs % 26 + 65. For example, 27 gives '7'
            // and 200 gives 'S'.
            tmpstr = md5(tmpstr + "2");
            for (int i = 0; i < tmpstr.Length; i = i + 2)
            {
                xs = Convert.ToInt32(tmpstr.Substring(i, 2), 16);
                if (xs < 30)
                {
                    xs = xs % 10 + 48;
                    retStr = retStr + (char)xs;
                }
                else
                {
                    xs = xs % 26;
                    xs = xs + 65;
                    retStr = retStr + (char)xs;
                }

            }

            // Dropping the first of the 16 characters leaves 15, which formatSN splits into three
            // dash-joined groups of five.
            retStr = retStr.Substring(1);
            retStr = formatSN(retStr);
            return retStr;

        }

    }
}
