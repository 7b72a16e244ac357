/*
 * Fetches book details and cover images from external sites whose base addresses come from
 * appSettings. It cuts HTML fragments out of the fetched pages by fixed start and end markers and
 * returns them with script calls to functions in the parent frame. The type parameter picks the
 * path: 0 and 3 return a search-result fragment and differ only in the script they call; 4
 * downloads a cover image for infoid; any other value combines a detail table from one site with
 * fields scraped from another. Without an isbn, nothing is produced unless type is 4.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using System.IO; 
using System.Net; 
using System.Text;

public partial class Admin_InfoFromWeb :System.Web.UI.Page
{
        protected string PgTxt = "";
        protected int infoid=0;
        private int type;
    protected void Page_Load(object sender, EventArgs e)
    {
        // An absent type converts to 0, which selects ReadInfo.
        int type = Convert.ToInt32(Request["type"]);
        infoid = Convert.ToInt32(Request["infoid"]);
        string isbn = PublicFun.Options.CheckInput(Request["isbn"]);
        // Returning early leaves PgTxt empty.
        if (isbn == "" && type!=4)
        {
            return;
        }
        // Strips hyphens, so "978-7-1" becomes "97871".
        isbn = isbn.Replace("-", "");
        switch (type)
        {
            case 0:
                PgTxt += ReadInfo(isbn);
                break;
            case 3:
                PgTxt += ReadInfo3(isbn);
                break;
            case 4:
                PgTxt += savepic();
                break;
            default:
                PgTxt += ReadInfo2(isbn);
                break;
        }
    }
    //图书信息网站的地址（web.config）
    private static string Host(string key)
    {
        // A missing key gives null, which string concatenation treats as empty, so requests then
        // go to a relative path.
        return System.Configuration.ConfigurationManager.AppSettings[key];
    }
    private string savepic()
    {
        // Needs a positive infoid because the image is saved under that id; an absent picid
        // becomes 0.
        if (infoid <= 0)
        {
            return  "";
        }
        int picid= Convert.ToInt32(Request["picid"]);
        downLoadPic(Host("welanimage") + "/?" + picid, infoid);
        // Points the parent page's image at the saved file and hides its picture chooser.
        return "<script>parent.document.getElementById(\"bookimg\").src=\"../BookPics/" + infoid + ".jpg\";parent.document.getElementById('picselect').style.display='none';</script>\r\n";
    }
    private string ReadInfo3(string isbn)
    {
        string showTxt = "";
        string htmlStr = getFromUrl(Host("wlsearch") + "/search.aspx?q=" + isbn + "&index=4");
        showTxt = findTxt(htmlStr, "<!-- 图书分类显示模块 -->", "</ul>") + "</ul>";
        if (showTxt != "")
        { showTxt += "<script>showbookselect3();</script>"; }
        return showTxt;
    }
    
    private string ReadInfo(string isbn)
    {
        string htmlStr = getFromUrl(Host("wlsearch") + "/search.aspx?q=" + isbn + "&index=4");
        string showTxt = findTxt(htmlStr, "<!-- 图书分类显示模块 -->", "</ul>") + "</ul>";
        if (showTxt != "")
        { showTxt += "<script>showbookselect();</script>"; }
        return showTxt;
    }
    private string ReadInfo2(string isbn)
    {
        string htmlStr = "";
        string bookTxt = "";
            // Works in two steps: the search page yields a detail id, then the detail page yields
            // a table. Both markers include exact spacing and CRLFs, so any layout change on the
            // remote page makes the extraction return empty.
            htmlStr = getFromUrl(Host("bplisn") + "/booksearch.aspx?isbn=" + isbn,"utf-8");
            if (htmlStr != "")
            {
                // For example, a page containing href="bookdetail.aspx?id=123"
                // style="display:inline-block;"> gives "123".
                htmlStr = findTxt(htmlStr, "href=\"bookdetail.aspx?id=", "\" style=\"display:inline-block;\">");
            }
            if (htmlStr != "")
            {
                htmlStr = getFromUrl(Host("bplisn") + "/bookdetail.aspx?id=" + htmlStr);
                htmlStr = findTxt(htmlStr, "font-size: 13px; border-left: #000000 1px solid; width: 100%; border-bottom: #000000 1px solid;\r\n                    height: 274px\">", "</table>");
                if (htmlStr != "")
                {
                    htmlStr = "<table id=\"bookdata\">" + htmlStr + "</table>";
                    htmlStr += "<script>readdata();</script>";
                }
            }

            // Convert.ToString turns an absent id into an empty string.
            string pic = Convert.ToString(Request["id"]).ToString();
            bookTxt = getFromUrl(Host("wlweb") + "/" + pic);
            // Each field is the text between a fixed label and its closing tag. A label not found
            // on the page leaves that cell empty.
            string Title=findTxt(bookTxt, "class=\"pro layout blankbtm\">\r\n                <h1>","</h1>");
            string Author = findTxt(bookTxt, "        作者：", "<br />");
            string Publisher = findTxt(bookTxt, "      出版社：", "<br />");
            string PublicDate = findTxt(bookTxt, "    出版日期：", "<br />");
            string edition = findTxt(bookTxt,"        版次：<span>","</span>"); 
            string printCount = findTxt(bookTxt,"        字数：<span>","</span>");
            string bookSize = findTxt(bookTxt,"        开本：<span>","</span>"); 
            string bookPacking = findTxt(bookTxt,"        包装：<span>","</span>"); 
            string Price = findTxt(bookTxt,"<p>定价：<span><del>","</del>"); 
            string Pages = findTxt(bookTxt,"        页数：<span>","</span>"); 
            string bookdata="";
            bookdata += "<table id=\"bookcontent\">";
            bookdata += "<tr><td>书名</td><td>" + Title + "</td></tr>";
            bookdata += "<tr><td>作者</td><td>" + Author + "</td></tr>";
            bookdata += "<tr><td>出版社</td><td>" + Publisher + "</td></tr>";
            bookdata += "<tr><td>出版日期</td><td>" + PublicDate + "</td></tr>";
            bookdata += "<tr><td>定价2</td><td>" + Price + "</td></tr>";
            bookdata += "<tr><td>页数2</td><td>" + Pages + "</td></tr>";
            bookdata += "<tr><td>版次</td><td>" + edition + "</td></tr>";
            bookdata += "<tr><td>字数</td><td>" + printCount + "</td></tr>";
            bookdata += "<tr><td>开本</td><td>" + bookSize + "</td></tr>";
            bookdata += "<tr><td>包装</td><td>" + bookPacking + "</td></tr>";
            // The description is extracted last because bookTxt is reused here and overwritten
            // with the extracted text.
            bookTxt = findTxt(bookTxt, "                    <h4>内容简介</h4>", "                </div>\r\n                <!-- 商品详细");
            bookdata += "<tr><td>简介</td><td>" + bookTxt + "</td></tr>";
            bookdata += "</table>\r\n";
            bookdata += "<script>readinfo();</script>\r\n";
            // JavaScriptStringEncode lets the URL sit inside a JavaScript string literal without
            // breaking it.
            bookdata += "<script>parent.document.getElementById(\"picurl\").value=\"" + HttpUtility.JavaScriptStringEncode(Host("welanimage") + "/?" + pic) + "\";</script>\r\n";
            bookTxt = bookdata;
            // The second site's table is appended after the first site's table, so both come back
            // in one response.
            htmlStr += bookTxt;
        
        if (htmlStr == "")
        {
            htmlStr = "没有找到相关数据！";
        }
        return htmlStr;
    }
    /// <summary>
    /// Returns the text between the first occurrence of sTxt and the next eTxt after it, or "" if
    /// either is missing. For example, "a[b]c" with "[" and "]" gives i=1, then "b]c", then "b".
    /// </summary>
    private string findTxt(string inTxt,string sTxt,string eTxt)
    {
        string str = "";
        int i = inTxt.IndexOf(sTxt);
        if (i >= 0)
        {
            str = inTxt.Substring(i + sTxt.Length);
            i = str.IndexOf(eTxt);
            if (i >= 0)
            {
                str = str.Substring(0, i);
            }
            else
            {
                str = "";
            }
        }
            return str;
    }
    private string getFromUrl(string Url,string type)
        {
            // Sends fixed cookies with every request made by this overload.
            CookieContainer cookieContainer = new CookieContainer();
            cookieContainer.Add(new Cookie("bid", "jfEughjc8X4", "/", "book.douban.com"));
            cookieContainer.Add(new Cookie("viewed", "6710931_3242127", "/", "book.douban.com"));
            Encoding encoding = Encoding.Default;
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(Url);
            webRequest.Method = "get";
            webRequest.Accept = "text/html, application/xhtml+xml, */*";
            webRequest.ContentType = "application/x-www-form-urlencoded";
            webRequest.CookieContainer = cookieContainer;
            // There is no try/catch here, so network and HTTP errors propagate to the caller,
            // unlike the one-argument overload.
            HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
            // Decodes the body with the encoding named by type, such as "utf-8".
            using (var sr = new StreamReader(webResponse.GetResponseStream(), Encoding.GetEncoding(type)))
            {
                return sr.ReadToEnd();
            }
        }
        /// <summary>
        /// 通过HTTP读方式打开链接地址，得到源代码，允许使用POST方式发送数据。
        /// </summary>
        /// <param name="URL">要读取的地址</param>
        /// <param name="strPostdata">POST方式发送的数据</param>
        /// <param name="strEncoding">读取后的编码</param>
        /// <returns>得到的字符串</returns>
        public string OpenReadWithHttps(string URL, string strPostdata, string strEncoding)
        {
            Encoding e = Encoding.Default;
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(URL);
            webRequest.Method = "post";
            webRequest.Accept = "text/html, application/xhtml+xml, */*";
            webRequest.ContentType = "application/x-www-form-urlencoded";
            byte[] postData = e.GetBytes(strPostdata);
            webRequest.ContentLength = postData.Length;
            Stream requestStream = webRequest.GetRequestStream();
            requestStream.Write(postData, 0, postData.Length);
            HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
            using (var sr = new StreamReader(webResponse.GetResponseStream(), Encoding.GetEncoding(strEncoding)))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>通过HTTP读方式打开链接地址，得到源代码。</summary>
        /// <param name="url">要读取的地址</param>
        /// <returns>得到的字符串</returns>
        private string getFromUrl(string url)
        {
            string buffer = "";

            WebRequest wReq = WebRequest.Create(url);

            // Get the response instance.
            try
            {
                WebResponse wResp = wReq.GetResponse();

                Stream respStream = wResp.GetResponseStream();
                // Always decodes the body as UTF-8.
                buffer = new StreamReader(respStream, Encoding.UTF8).ReadToEnd();
                wResp.Close();
            }
            catch (Exception)
            {
                buffer = "检索页时出错";
            }
            return buffer;
        }
        /// <summary>
        /// Saves the image to BookPics/{bookid}.jpg, replacing any existing file. An empty URL or a
        /// non-positive id does nothing. The result is always "".
        /// </summary>
        private string downLoadPic(string picUrl,int bookid)
        {
            string str = "";
            
            if (picUrl == "")
            { return str;}
            if(bookid<=0){
            return str;
            }
            string addr = MapPath("../BookPics/");
            addr += bookid + ".jpg";
            System.Net.WebClient client = new System.Net.WebClient();
            client.Headers.Add("User-Agent", "Chrome");
            client.DownloadFile(picUrl, addr);
            client.Dispose(); 
            if (System.IO.File.Exists(addr))
            {
                System.IO.FileInfo fattr = new System.IO.FileInfo(addr);
                // A downloaded file of exactly 5886 bytes is deleted. Any other file is resized by
                // ImgToMini with 180 and 180.
                if (fattr.Length == 5886)
                {
                    fattr.Delete();
                }
                else
                {
                    PublicFun.Options.ImgToMini(addr, 180, 180);
                }
            }
            return str;
        }
    }
