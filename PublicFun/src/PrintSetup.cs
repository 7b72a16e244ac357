/*
 * Loads, holds and saves the print layout numbers for one unit, for either barcode (TiaoMa) or
 * label (BiaoQian) printing. The constructor sets defaults by print type and then calls
 * readDataBase, which replaces them with the pipe-separated string stored in dwinfo for that unit,
 * if there is one. saveDataBase writes the seven fields back in the same positions that
 * readDataBase reads them from. The print type decides which column is used: printbq for labels,
 * printtm for barcodes.
 */
using System;
using System.Data.OleDb;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace PublicFun
{
		/// <summary>
		/// 打印设置
		/// </summary>
		public class PrintSetup
    {
        public int FontSize;
        public int hs;//字符前的间隔
        public int ls;//字符之间的间隔
        //下列是标签打印，多余的值
        public int pTiaoMa;
        public int pBookName;
        public int pBookWZ;
        public int pFangXiang;
        private int Dwid;
        public enum PrintType
        {
            TiaoMa,
            BiaoQian
        }
        /// <summary>
        /// Fixed at construction. It chooses the dwinfo column that both readDataBase and
        /// saveDataBase use.
        /// </summary>
        private PrintType pType;
        /// <summary>
        /// 打印设置
        /// </summary>
        /// <param name="ptype">打印类型</param>
        /// <param name="dwid">学校编号</param>
        public PrintSetup(PrintType ptype,int dwid)
        {
            Dwid = dwid;
            pType = ptype;
            hs = 8;
            ls = 5;
            //下列是标签打印，多余的值
            pTiaoMa = 1;
            pBookName = 1;
            pBookWZ = 0;
            pFangXiang = 0;
            FontSize = 5;
            // Label printing starts with pTiaoMa 0 and pBookWZ and pFangXiang 1. Barcode printing
            // keeps 1, 0 and 0.
            if (pType == PrintType.BiaoQian)
            {
                pTiaoMa = 0;
                pBookWZ = 1;
                pFangXiang = 1;
            }
            // Runs after the defaults are set, so stored values win and the defaults remain only
            // when nothing is stored.
            readDataBase();
        }
        /// <summary>
        /// 从数据库读取设置
        /// </summary>
        public void readDataBase()
        {
           string sql="";
           if (pType == PrintType.BiaoQian)
           {
               sql="select printbq from dwinfo where dwid="+Dwid;               
           }
            else
           {
               sql="select printtm from dwinfo where dwid="+Dwid;
           }
           string str= DataBase.DoSqlCommandFirst(sql);
            if(str!="")
            {
                // Padding guarantees at least seven entries. For example, "8|5" becomes
                // "8|5||||||||", which splits into 10 items, so sr[2] through sr[6] exist and are
                // empty.
                str = str + "||||||||";
                string[] sr = str.Split('|');
                 // The leading "0" turns an empty field into "0", which parses as 0. A value such
                 // as "12" becomes "012", which still parses as 12.
                 hs=Convert.ToInt32("0"+sr[0]);
                 ls = Convert.ToInt32("0" + sr[1]);
                 //下列是标签打印，多余的值
                 pTiaoMa = Convert.ToInt32("0" + sr[2]);
                 pBookName = Convert.ToInt32("0" + sr[3]);
                 pBookWZ = Convert.ToInt32("0" + sr[4]);
                 pFangXiang = Convert.ToInt32("0" + sr[5]);
                 FontSize = Convert.ToInt32("0" + sr[6]);
                 // Only hs, ls and FontSize are raised to a minimum of 1. The p* flags may
                 // legitimately stay 0.
                 if (hs < 1) { hs = 1; }
                 if (ls < 1) { ls = 1; }
                 if (FontSize < 1) {FontSize = 1;}
            }

        }

        /// <summary>
        /// 数据库保存设置
        /// </summary>
        public void saveDataBase()
        {
            string str,sql;
            // The field order here must match the indexes used in readDataBase. For example,
            // defaults for barcodes give "8|5|1|1|0|0|5".
            str = hs + "|" +  ls + "|" +  pTiaoMa + "|" +  pBookName + "|" +  pBookWZ + "|" +  pFangXiang + "|" +  FontSize;
            sql = "";
            if (pType == PrintType.BiaoQian)
            {
                sql = "update dwinfo set printbq='"+str +"' where dwid=" +Dwid;
            }
            else
            {
                sql = "update dwinfo set printtm='" + str + "' where dwid=" + Dwid;
            }
            DataBase.DoSqlCommand(sql);
        }
    }
}
