/*
 * Shows a picker for a storage spot: one radio button per cabinet in the session unit's room, plus
 * a fixed column of shelf-level radios from 9 down to 1. The request's gui, storeid and ceng
 * values decide which buttons start checked.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class SelectStore : System.Web.UI.Page
{
    protected string PgTxt = "";
    private int uPower;
    private int id;
    private string act = "";
    private string barcode = "";
    private int room = 1;
    private int ceng = 1;
    private string gui = "";
    private int dwid;
    private int userid;
    private int storeid = 0;
    protected void Page_Load(object sender, EventArgs e)
    {
        uPower = Convert.ToInt32(Session["userpower"]);
        dwid = Convert.ToInt32(Session["dwid"]);
        userid = Convert.ToInt32(Session["userid"]);
        if (uPower <= 0)
        {
            Response.Redirect("Login.aspx");
        }
        // The room comes from the session, not the request; only negative values are reset to 1,
        // so a missing session value leaves room at 0.
        room = Convert.ToInt32(Session["room"]);
        if (room < 0) { room = 1; }
        // Concatenating "" turns a missing parameter into an empty string before Trim is called.
        gui = Convert.ToString(Request["gui"] + "").Trim();

        ceng = Convert.ToInt32(Request["ceng"]);
        storeid = Convert.ToInt32(Request["storeid"]);
        PgTxt += ShowBox();
    }

    /// <summary>
    /// 显示柜台
    /// </summary>
    private string ShowBox()
    {
        string reString = "<div>请先选择柜号，再选择层号。</div>";
        reString += "<div style='background-color:#CCC;margin:0px 115px 0px 0px;'>\r\n";

        DataSet st = PublicFun.DataBase.DoSqlCommandData("select * from StoreRoom where dwid=" + dwid + " and room=" + room + " order by gui");
        foreach (DataRow dr in st.Tables[0].Rows)
        {
            // A cabinet starts checked, with class gui_s, when its trimmed name equals the
            // requested gui or its id equals storeid; each button's value is the row id, not the
            // name.
            if (dr["gui"].ToString().Trim() == gui.Trim() || storeid == Convert.ToInt32(dr["id"]))
            {
                reString += "<div class='gui_s'><input type='radio' value='" + dr["id"] + "' id='g" + dr["id"] + "' name='gui' checked/><span id='s" + dr["id"] + "'>" + dr["gui"].ToString().Trim() + "</span></div>\r\n";
            }
            else
            {
                reString += "<div class='gui'><input type='radio' value='" + dr["id"] + "' id='g" + dr["id"] + "' name='gui'/><span id='s" + dr["id"] + "'>" + dr["gui"].ToString().Trim() + "</span></div>\r\n";
            }
        }
        reString += "</div>\r\n";
        reString += "<div style='position:fixed;width:100px;height:320px;border-left:1px solid #666;text-align:left;right:5px;top:5px;font-size:12px;padding:5px;'>\r\n";
        // A ceng of 0 or above 9 leaves no level checked; clicking any level calls the client
        // function sok.
        for (int i = 9; i > 0; i--)
        {
            if(i==ceng)
            {
                reString += "<div class='ceng_s'><input type='radio' value='" + i + "' id='c" + i + "' name='ceng' checked/ onclick='sok(this);'>第" + i + "层</div>\r\n";
            }
            else
            {
                reString += "<div class='ceng'><input type='radio' value='" + i + "' id='c" + i + "' name='ceng' onclick='sok(this);'/>第" + i + "层</div>\r\n";
            }
        }
        reString += "</div>\r\n";
        return reString;
    }
}
