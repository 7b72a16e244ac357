/*
 * Manages periodical subscriptions in the qikan table for the unit in session and records issue
 * arrivals in qklist. Page_Load renders the new-subscription form and the listing first, then runs
 * whichever save the request asks for. A new subscription is triggered by the submit button name
 * newzd; the other saves are triggered by the editlist, xuding and qikanin flags in the popup
 * forms' action URLs. The listing's edit, renew and check-in links return here with an id and a cz
 * value, and showqikan builds a popup for the matching row.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;


public partial class Admin_qikanin : System.Web.UI.Page
{
    protected string PgTxt = "";
    /// <summary>
    /// Unit id from session. It serves as the login check and scopes the listing and the new, edit
    /// and renew saves.
    /// </summary>
    int dwid;
    protected void Page_Load(object sender, EventArgs e)
    {
        PgTxt += "<div class=\"upath\">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> <a href='qikanin.aspx'>期刊征定管理</a></div>\r\n";
        dwid = Convert.ToInt32(Session["dwid"]);
        if (dwid <= 0)
        {
            // The one-argument Redirect ends the response, so a visitor without a positive dwid
            // gets no page content.
            Response.Redirect("Login.aspx");
        }
        // Both forms are built before any save runs. savenewqikan does not redirect, so a
        // subscription it adds shows in the listing only on the next request.
        PgTxt += newqikan();
        PgTxt += showqikan();
        // newzd is the name of the new-subscription submit button. It is posted, carrying its
        // caption, only when that button submits the form.
        if (PublicFun.Options.CheckInput(Request["newzd"]).Trim() != "")
        {
            savenewqikan();
        }
        // These flags come from the query strings of the popup forms' action URLs. Request[]
        // searches the query string as well as the form, so each popup triggers its own save.
        if (PublicFun.Options.CheckInput(Request["editlist"]) == "true")
        {
            savemod();
        }
        if (PublicFun.Options.CheckInput(Request["xuding"]) == "true")
        {
            savexuding();
        }
        if (PublicFun.Options.CheckInput(Request["qikanin"]) == "true")
        {
            saveinqikan();
        }
        
    }
    /// <summary>
    /// The form has no action and posts back to the current URL. Several inputs start as a single
    /// space, which the Trim calls in savenewqikan remove. The year is limited to the listed
    /// options, and the price starts at 5.
    /// </summary>
    private string newqikan()
    {
        string str = "";
        str += "<form name=\"formqikan\" method=\"post\" >\r\n";
        str += "<table>\r\n";
        str += "<tr><td>ISSN编码(*)：</td><td><input type=\"text\" name=\"issn\" size=\"13\" value=\" \">";
        str += "<td>CN编码(*)：</td><td><input type=\"text\" name=\"cn\" value=\" \" size=\"30\"></td></tr>";
        str += "<tr><td>期刊名(*)：</td><td class=\"redmsg\"><input type=\"text\" name=\"qikanname\" value=\" \" size=\"30\"></td>";
        str += "<td>主办/主管</td><td><input type=\"text\" name=\"zhuban\" size=\"30\" value=\" \"></td></tr>";
        str += "<tr><td>出版人：</td><td><input type=\"text\" name=\"chubanren\" value=\"\" ></td>";
        str += "<td>国内邮发代号：</td><td><input type=\"text\" name=\"cyfcode\" value=\"\" ></td></tr>";
        str += "<tr><td>国外邮发代号：</td><td><input type=\"text\" name=\"oyfcode\" value=\"\" ></td>";
        str += "<td>征定年份：</td><td><select name=\"zdnian\"><option>2014</option><option>2015</option><option>2016</option><option>2017</option></select></td></tr>";
        str += "<tr><td>总期数：</td><td><input type=\"text\" name=\"zqishu\" value=\"\" ></td>";
        str += "<td>单价：</td><td><input type=\"text\" name=\"price\" value=\"5\" ></td></tr>";
        str += "<tr><td><input type=\"submit\" value=\"新增征定\" name=\"newzd\" id=\"picurl\"/></td><td></td><td></td></tr>";
        str += "</table>\r\n";
        str += "</form>\r\n";
        return str;
    }
    private void savenewqikan()
    {
        string sql = "";
        string issn = PublicFun.Options.CheckInput(Request["issn"]).Trim();
        string cn = PublicFun.Options.CheckInput(Request["cn"]).Trim();
        string qkname = PublicFun.Options.CheckInput(Request["qikanname"]).Trim();
        string zhuban = PublicFun.Options.CheckInput(Request["zhuban"]).Trim();
        string chubanren = PublicFun.Options.CheckInput(Request["chubanren"]).Trim();
        string cyfcode = PublicFun.Options.CheckInput(Request["cyfcode"]).Trim();
        string oyfcode = PublicFun.Options.CheckInput(Request["oyfcode"]).Trim();
        string zdnian = PublicFun.Options.CheckInput(Request["zdnian"]).Trim();
        // If the issue count or price is empty or not a number, TryParse leaves 0 and that 0 is
        // stored instead of throwing.
        int.TryParse(Request["zqishu"], out int zqishu);
        double.TryParse(Request["price"], out double price);
        // Through this form an ISSN can exist once per unit. A match stops the insert with an
        // alert, while savexuding adds rows for an existing ISSN without this check.
        sql = "select id from qikan where issn='" + issn + "' and dwid=" + dwid;
        DataSet Rs = PublicFun.DataBase.DoSqlCommandData(sql);
        if (Rs.Tables[0].Rows.Count > 0)
        {
            Response.Write("<script>alert(\"已经存在该期刊，请执行续定！\")</script>");
            return;
        }
        sql = "insert qikan(dwid,issn,cn,qikanname,zhuban,chubanren,cyfcode,oyfcode,zdnian,zqishu,price) values("
            + dwid + ",'" + issn + "','" + cn + "','" + qkname + "','" + zhuban + "','" + chubanren + "','" + cyfcode + "','" + oyfcode + "','"+zdnian+"'," + zqishu + "," + price + " )";
        
        PublicFun.DataBase.DoSqlCommand(sql);
        Response.Write("<script>alert(\"新增成功！!\")</script>");
    }

    /// <summary>
    /// Builds the listing only when the unit has at least one subscription; otherwise it returns an
    /// empty string and no popup can appear. While walking the rows it collects into edit the popup
    /// fields for any row whose id matches editid, xudingid or inid from the request. cz then picks
    /// which wrapper and action flag surround them.
    /// </summary>
    private string showqikan()
    {
        string str = "";
        string edit="";
        string searchsql = "select id,dwid,issn,cn,qikanname,zhuban,chubanren,cyfcode,oyfcode,zdnian,zqishu,ydqishu,wdqishu,price from qikan where dwid="+dwid;
        DataSet Rs = PublicFun.DataBase.DoSqlCommandData(searchsql);
        if (Rs.Tables[0].Rows.Count > 0)
        {
            str += "<table width=\"1000\" id=\"maintable\"><tr>";
            str += "<td>ISSN编码</td><td>CN编码</td><td>期刊名称</td><td>主办/主管</td><td>出版人</td><td>国内邮发号</td><td>国外邮发号</td><td>征定年份</td><td>期数</td><td>已达期数</td><td>未达期数</td><td>单价</td><td>编辑</td><td>续定</td><td>入库</td></tr>";
            for (int i = 0; i < Rs.Tables[0].Rows.Count; i++)
            {
                DataRow dr = Rs.Tables[0].Rows[i];
                str += "<tr><td>" + dr["issn"] + "</td><td>" + dr["cn"] + "</td><td>" + dr["qikanname"] + "</td><td>" + dr["zhuban"] + "</td><td>" + dr["chubanren"] + "</td><td>" + dr["cyfcode"] + "</td><td>" + dr["oyfcode"] + "</td>";
                str+="<td>"+dr["zdnian"]+"</td><td>"+dr["zqishu"]+"</td><td>"+dr["ydqishu"] + "</td><td>" + dr["wdqishu"] + "</td><td>" + dr["price"] + "</td>";
                
                // Each row's three links carry the row id in a separate parameter along with cz,
                // so one click selects both the row and the kind of popup.
                str += "<td><a href=\"?editid=" + dr["id"] + "&cz=edit \" title=\"编辑\" ><img src=\"../images/ykedit.gif\" border=\"0\"/></a></td>";
                str += "<td><a href=\"?xudingid=" + dr["id"] + "&cz=xuding \" title=\"续定\" ><img src=\"../images/yknew.gif\" border=\"0\"/></a></td>";
                str += "<td><a href=\"?inid=" + dr["id"] + "&cz=in \" title=\"入库\" ><img src=\"../images/ykin.gif\" border=\"0\"/></a></td>";
                str += "</tr>";
                //编辑的数据
                if (Convert.ToInt32(dr["id"])==Convert.ToInt32(Request["editid"]))
                {
                    // Reached for the row matching editid. A missing editid converts to 0 and
                    // matches no row with a positive id.
                    edit += "<table>";
                    edit += "<tr><td>ISSN编码(*)：</td><td><input type=\"text\" name=\"issn\" size=\"13\" value=\""+dr["issn"]+"\"></td>";
                    edit += "<td>CN编码(*)：</td><td><input type=\"text\" name=\"cn\" value=\""+dr["cn"]+"\" size=\"30\"></td></tr>";
                    // The space appended after the name and sponsor values is removed by Trim in
                    // savemod.
                    edit += "<tr><td>期刊名(*)：</td><td class=\"redmsg\"><input type=\"text\" name=\"qikanname\" value=\"" + dr["qikanname"] + " \" size=\"30\"></td>";
                    edit += "<td>主办/主管</td><td><input type=\"text\" name=\"zhuban\" size=\"30\" value=\"" + dr["zhuban"] + " \"></td></tr>";
                    edit += "<tr><td>出版人：</td><td><input type=\"text\" name=\"chubanren\" value=\"" + dr["chubanren"] + "\" ></td>";
                    edit += "<td>国内邮发代号：</td><td><input type=\"text\" name=\"cyfcode\" value=\"" + dr["cyfcode"] + "\" ></td></tr>";
                    edit += "<tr><td>国外邮发代号：</td><td><input type=\"text\" name=\"oyfcode\" value=\"" + dr["oyfcode"] + "\" ></td>";
                    // The year is read-only here and savemod does not write it, so editing never
                    // changes a subscription's year.
                    edit += "<td>征定年份：</td><td><input type=\"text\" name=\"zdnian\" value=\""+dr["zdnian"]+"\"  readonly=\"readonly\"></td></tr>";
                    edit += "<tr><td>总期数：</td><td><input type=\"text\" name=\"zqishu\" value=\"" + dr["zqishu"] + "\" ></td>";
                    edit += "<td>单价：</td><td><input type=\"text\" name=\"price\" value=\"" + dr["price"] + "\" ></td></tr>";
                    edit += "</table>";
                    // editid is repeated as a hidden field because posting to ?editlist=true drops
                    // the original query string. savemod reads the id from this field.
                    edit += "<input type=\"submit\" name=\"editOK\" value=\"保存修改\"><input type=\"hidden\" value=\"" + Convert.ToInt32(Request["editid"]) + "\" name=\"editid\" />\r\n";
                    edit += "<input type=\"button\" name=\"B2\" value=\"关闭\" onclick=\"javascript:document.getElementById('inputdiv').style.display='none';\">\r\n";
                }
                //续订
                if (Convert.ToInt32(dr["id"]) == Convert.ToInt32(Request["xudingid"]))
                {
                    // Renewal popup: identifying fields are read-only copies, year and issue count
                    // start empty, and price is carried over.
                    edit += "<table>";
                    edit += "<tr><td>ISSN编码(*)：</td><td><input type=\"text\" name=\"issn\" size=\"13\" value=\"" + dr["issn"] + "\" readonly=\"readonly\"></td>";
                    edit += "<td>CN编码(*)：</td><td><input type=\"text\" name=\"cn\" value=\"" + dr["cn"] + "\" size=\"30\" readonly=\"readonly\"></td></tr>";
                    edit += "<tr><td>期刊名(*)：</td><td class=\"redmsg\"><input type=\"text\" name=\"qikanname\" value=\"" + dr["qikanname"] + " \" size=\"30\" readonly=\"readonly\"></td>";
                    edit += "<td>主办/主管</td><td><input type=\"text\" name=\"zhuban\" size=\"30\" value=\"" + dr["zhuban"] + " \" readonly=\"readonly\"></td></tr>";
                    edit += "<tr><td>出版人：</td><td><input type=\"text\" name=\"chubanren\" value=\"" + dr["chubanren"] + "\" readonly=\"readonly\"></td>";
                    edit += "<td>国内邮发代号：</td><td><input type=\"text\" name=\"cyfcode\" value=\"" + dr["cyfcode"] + "\" readonly=\"readonly\"></td></tr>";
                    edit += "<tr><td>国外邮发代号：</td><td><input type=\"text\" name=\"oyfcode\" value=\"" + dr["oyfcode"] + "\" readonly=\"readonly\" ></td>";
                    edit += "<td>征定年份：</td><td><input type=\"text\" name=\"zdnian\" value=\"\" ></td></tr>";
                    edit += "<tr><td>总期数：</td><td><input type=\"text\" name=\"zqishu\" value=\"\" ></td>";
                    edit += "<td>单价：</td><td><input type=\"text\" name=\"price\" value=\"" + dr["price"] + "\" ></td></tr>";
                    edit += "</table>";
                    edit += "<input type=\"submit\" name=\"editOK\" value=\"续订保存\">\r\n";
                    edit += "<input type=\"button\" name=\"B2\" value=\"关闭\" onclick=\"javascript:document.getElementById('inputdiv').style.display='none';\">\r\n";
                }
                // Check-in popup. The hidden inid keeps the subscription id for saveinqikan once
                // the post drops the query string.
                if (Convert.ToInt32(dr["id"]) == Convert.ToInt32(Request["inid"]))
                {
                    edit += "<table>";
                    edit += "<tr><td>期刊名：</td><td class=\"redmsg\"><input type=\"text\" name=\"qikanname\" value=\"" + dr["qikanname"] + " \" size=\"30\" readonly=\"readonly\"></td>";
                    edit += "<td>学校藏书号：</td><td><input type=\"text\" name=\"tCode\" size=\"30\" value=\"\" ></td></tr>";
                    edit += "<tr><td>征定年份：</td><td><input type=\"text\" name=\"zdnian\" value=\"" + dr["zdnian"] + "\"  readonly=\"readonly\"></td>";
                    edit += "<td>入库期号：</td><td><input type=\"text\" name=\"qihao\" size=\"30\" value=\"\" ></td><td></td><td></td></tr>";
                    edit += "</table>";
                    edit += "<input type=\"submit\" name=\"editOK\" value=\"入库保存\"><input type=\"hidden\" value=\"" + Convert.ToInt32(Request["inid"]) + "\" name=\"inid\" />\r\n";
                    edit += "<input type=\"button\" name=\"B2\" value=\"关闭\" onclick=\"javascript:document.getElementById('inputdiv').style.display='none';\">\r\n";
                }
            }
            str += "</table>";
            // The wrapper chosen here sets the form action flag that routes the post to savemod,
            // savexuding or saveinqikan.
            if (PublicFun.Options.CheckInput(Request["cz"]) == "edit")
            {
                str += "<div id=\"inputdiv\" style=\"top:100px;left:50px;width:900px;position:absolute;background-color:#97A3CF;padding:10px;border:solid 2px #666666;text-align:left\">\r\n";
                str += "<form name=\"formedit\" id=\"formedit\" method=\"post\" action=\"?editlist=true\" />\r\n";
                str += edit;
                str += "</form>\r\n";
                str += "</div>\r\n";
            }
            if (PublicFun.Options.CheckInput(Request["cz"]) == "xuding")
            {
                str += "<div id=\"inputdiv\" style=\"top:100px;left:50px;width:900px;position:absolute;background-color:#CC9933;padding:10px;border:solid 2px #666666;text-align:left\">\r\n";
                str += "<form name=\"formxd\" method=\"post\" action=\"?xuding=true\" />\r\n";
                str += edit;
                str += "</form>\r\n";
                str += "</div>\r\n";
            }
            if (PublicFun.Options.CheckInput(Request["cz"]) == "in")
            {
                str += "<div id=\"inputdiv\" style=\"top:100px;left:50px;width:900px;position:absolute;background-color:#CC9933;padding:10px;border:solid 2px #666666;text-align:left\">\r\n";
                str += "<form name=\"formin\" method=\"post\" action=\"?qikanin=true\" />\r\n";
                str += edit;
                str += "</form>\r\n";
                str += "</div>\r\n";
            }
        }
        return str; 
    
    }
    private void savemod()
    {
        string sql = "";
        string issn = PublicFun.Options.CheckInput(Request["issn"]).Trim();
        string cn = PublicFun.Options.CheckInput(Request["cn"]).Trim();
        string qkname = PublicFun.Options.CheckInput(Request["qikanname"]).Trim();
        string zhuban = PublicFun.Options.CheckInput(Request["zhuban"]).Trim();
        string chubanren = PublicFun.Options.CheckInput(Request["chubanren"]).Trim();
        string cyfcode = PublicFun.Options.CheckInput(Request["cyfcode"]).Trim();
        string oyfcode = PublicFun.Options.CheckInput(Request["oyfcode"]).Trim();
        int.TryParse(Request["zqishu"], out int zqishu);
        double.TryParse(Request["price"], out double price);
        int id = Convert.ToInt32(Request["editid"]);
        // zdnian is not updated. Matching on both id and dwid means an id belonging to another
        // unit changes nothing.
        sql = "update qikan set issn='" + issn + "',cn='" + cn + "',qikanname='" + qkname + "',zhuban='" + zhuban + "',chubanren='" + chubanren + "',cyfcode='" + cyfcode + "',oyfcode='" + oyfcode + "',zqishu=" + zqishu + ",price=" + price + " where id="+id + " and dwid=" + dwid;
        PublicFun.DataBase.DoSqlCommand(sql);
        // Redirecting to the bare page drops the editlist flag, so a refresh does not repeat the
        // update.
        Response.Redirect("qikanin.aspx");
    }
    private void savexuding()
    {
        string sql = "";
        string issn = PublicFun.Options.CheckInput(Request["issn"]).Trim();
        string cn = PublicFun.Options.CheckInput(Request["cn"]).Trim();
        string qkname = PublicFun.Options.CheckInput(Request["qikanname"]).Trim();
        string zhuban = PublicFun.Options.CheckInput(Request["zhuban"]).Trim();
        string chubanren = PublicFun.Options.CheckInput(Request["chubanren"]).Trim();
        string cyfcode = PublicFun.Options.CheckInput(Request["cyfcode"]).Trim();
        string oyfcode = PublicFun.Options.CheckInput(Request["oyfcode"]).Trim();
        // Convert.ToInt16 returns 0 for a missing field but throws on an empty or non-numeric
        // year, so the renewal year must be a number.
        int zdnian = Convert.ToInt16(Request["zdnian"]);
        int.TryParse(Request["zqishu"], out int zqishu);
        double.TryParse(Request["price"], out double price);
        // A renewal is stored as a separate row with the same ISSN and the new year, leaving the
        // old row unchanged.
        sql = "insert qikan(dwid,issn,cn,qikanname,zhuban,chubanren,cyfcode,oyfcode,zdnian,zqishu,price) values("
            + dwid + ",'" + issn + "','" + cn + "','" + qkname + "','" + zhuban + "','" + chubanren + "','" + cyfcode + "','" + oyfcode + "','"+zdnian+"'," + zqishu + "," + price + " )";
        PublicFun.DataBase.DoSqlCommand(sql);
        Response.Redirect("qikanin.aspx");
    }

    private void saveinqikan()
    {
        string sql = "";
        string qihao = PublicFun.Options.CheckInput(Request["qihao"]).Trim();
        string tCode = PublicFun.Options.CheckInput(Request["tCode"]).Trim();
        int qkid = Convert.ToInt32(Request["inid"]);
        // The holding code must be unused across all of qklist, not only this unit. If it is
        // taken, nothing is inserted and the redirect follows without a message.
        sql = "select tCode from qklist where tCode='" + tCode + "'";
        DataSet Rs = PublicFun.DataBase.DoSqlCommandData(sql);
        if (Rs.Tables[0].Rows.Count == 0)
        {
            // The issue record is stored with state 5 and the server's current time, written as a
            // string in the server culture's default format.
            sql = "insert qklist(qkid,tCode,qihao,state,theTime) values(" + qkid + ",'" + tCode + "','" + qihao + "',5,'" + DateTime.Now + "')";
            PublicFun.DataBase.DoSqlCommand(sql);
            // Under standard SQL every SET expression sees the row as it was before the update, so
            // the -1 counts the issue just recorded. With zqishu 12 and ydqishu 3, the row becomes
            // 4 received and 8 outstanding.
            sql = "update qikan set ydqishu=ydqishu+1,wdqishu=zqishu-ydqishu-1 where id="+qkid;
            PublicFun.DataBase.DoSqlCommand(sql);
        }
        Response.Redirect("qikanin.aspx");
    
    }
}
