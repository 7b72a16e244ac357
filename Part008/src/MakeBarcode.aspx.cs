/*
 * Renders a barcode for the request's text as a JPEG in the response, using GDI+. Page_Load reads
 * the type, text, size and a unit id from the request, resolves a caption into the title field,
 * picks an image width for the chosen symbology, and calls one of the EAN-13, Code 128 or Code 39
 * generators; on bad input it draws the message with ShowErr instead. Each generator draws bars
 * into a Bitmap, then blanks the top 15 pixels and writes the title there, so title must be set
 * before any generator runs. Code 128 runs as a chain: CodetoEncoded, CheckDigitCode128,
 * EncodeString, then DrawBarCode.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Collections.Generic;

public partial class MakeBarcode : System.Web.UI.Page
{
    /// <summary>
    /// Error text for this request; Page_Load treats an empty value as no error and renders a
    /// barcode, otherwise it renders this text through ShowErr.
    /// </summary>
    protected string PgTxt = "";
    /// <summary>
    /// Caption that every generator draws in the top 15-pixel band of its image; Page_Load fills it
    /// before calling them.
    /// </summary>
    string title = "";
    /// <summary>
    /// Code 128 start symbol values, written straight into the encoded list, so they double as
    /// indexes into the bar table in EncodeString (103, 104 and 105 are the last three entries
    /// there).
    /// </summary>
    private enum Code128StartModes
    {
        CodeUnset = 0,
        CodeA = 103, // start A
        CodeB = 104, // start B
        CodeC = 105, // start C
    }

    /// <summary>
    /// Code 128 symbol values that switch the code set mid-barcode; like the start values they
    /// index the bar table directly.
    /// </summary>
    private enum Code128ChangeModes
    {
       CodeA = 101,
       CodeB = 100,
       CodeC = 99,
     };

    int uPower;

    int dwid;
    /// <summary>
    /// Reads and defaults the request values, sets PgTxt when input is unusable, and writes exactly
    /// one JPEG image to the response.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Prefixing "0" turns a missing parameter into "0", giving 0 instead of an exception; "25"
        // becomes "025", which is still 25.
        int type = Convert.ToInt32("0" + Request["type"]);
        String sTxt = Convert.ToString(Request["sTxt"]);
        int width = Convert.ToInt32("0" + Request["width"]);
        int height = Convert.ToInt32("0"+Request["height"]);
        int dwid = Convert.ToInt32("0"+Request["dwid"]);
        title = PublicFun.Options.GetTxt(Request["title"]);
        // When no title is passed, it is looked up by dwid, first in one table and then in another
        // if the first gives nothing.
        if (title == "") title = PublicFun.DataBase.DoSqlCommandFirst("select nameshort from dwinfo where dwid=" + dwid);
        if (title == "") title = PublicFun.DataBase.DoSqlCommandFirst("select dwname from yk_dw where id=" + dwid);
        // Widths or heights of 10 or less fall back to 400 and 100; ShowErr uses these values,
        // while the barcode branches replace the width.
        if (width <= 10) width = 400;
        if (height <= 10) height = 100;
        if (sTxt == null) sTxt = "";
        if (sTxt == "")
            PgTxt = "参数错误！";
        // Checked after the text check, so a missing title's message replaces the missing-text
        // message when both fail.
        if (title == "")
            PgTxt = "单位名错误！";
        Bitmap img;
        if (PgTxt == "")
        {
            switch (type)
            {
                // EAN-13 takes exactly 12 digits, from which the check digit is derived.
                case 1:
                    if (sTxt.Length > 12) sTxt = sTxt.Substring(0, 12);
                    // Short input is left-padded with zeros: "12345" takes 7 zeros and becomes
                    // "000000012345"; input longer than 12 characters was cut to its first 12.
                    if (sTxt.Length < 12) sTxt = "000000000000".Substring(0, 12 - sTxt.Length) + sTxt;
                    // 110 equals 13*7+19, the divisor in Paint_EAN13, so each module there is
                    // exactly 1 pixel wide.
                    width = 110;
                    img = GetCodeEAN13(sTxt, width, height);
                    break;
                case 2:
                    // Room for the bars: "AB" gives 64 pixels, and its 57 modules then draw at 1
                    // pixel each in DrawBarCode.
                    width = sTxt.Length * 12 + 40;
                    img = GetCode128(sTxt, width, height, true);
                    break;
                default:
                    // Any other type, 0 included, selects Code 39. '*' is removed because it is
                    // the start/stop character and GetCode39 rejects it inside the data.
                    sTxt = sTxt.Replace("*", "");
                    // With this width, GetCode39's narrow width works out to 1 pixel, since 13n+30
                    // divided by 13(n+2) is 1 for any length n.
                    width = sTxt.Length * 13 + 30;
                    img = GetCode39(sTxt, width, height);
                    break;
            }
        }
        else
        {
            img = ShowErr(PgTxt, width, height);
        }
        Response.ContentType = "image/jpeg";
        // The bitmap is encoded as JPEG straight into the response stream, then released.
        img.Save(Response.OutputStream, ImageFormat.Jpeg);
        img.Dispose();
    }
    /// <summary>
    /// Draws errTxt in red at (10,10) on a white width by height bitmap; the caller saves and
    /// disposes it.
    /// </summary>
    public Bitmap ShowErr(string errTxt, int width, int height)
    {
        Bitmap img = new Bitmap(width, height);
        Graphics g = Graphics.FromImage(img);
        g.FillRectangle(Brushes.White, 0, 0, width, height);
        g.DrawString(errTxt, new Font("宋体", 10), Brushes.Red, 10, 10);
        return img;
    }
    /// <summary>
    /// Draws a Code 39 barcode: bars built from start pattern, characters and stop pattern, the
    /// text below, and the title above.
    /// </summary>
    public Bitmap GetCode39(string strSource, int width, int height)
    {
        int startX = 5;
        int startY = 0;
        int introwLen = strSource.Length + 2;
        int sourceLen = strSource.Length;
        // Narrow element width in pixels, at least 1; wide elements are twice that.
        int rowLen = width / (introwLen * 13);
        if (rowLen < 1) rowLen = 1;
        int bigLen = rowLen * 2;
        int textY = 15;
        int codeLen = height - textY;
        // Start pattern; it matches the table entry for '*', and the same nine elements are added
        // again as the stop pattern.
        string strFixedChars = "010010100";
        string strEncodeChars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%*";
        // Indexed in parallel with strEncodeChars. Each entry lists nine elements, bar and space
        // in turn, where '1' means wide.
        string[] strEncode39 = new string[]
        {
            "000110100","100100001","001100001","101100000","000110001","100110000","001110000","000100101","100100100",
			"001100100","100001001","001001001","101001000","000011001","100011000","001011000","000001101","100001100",
			"001001100","000011100","100000011","001000011","101000010","000010011","100010010","001010010","000000111",
			"100000110","001000110","000010110","110000001","011000001","111000000","010010001","110010000","011010000",
			"010000101","110000100","011000100","010101000","010100010","010001010","000101010","010010100"
        };//strFixedChars为固定字符010010100
        // Upper-casing first lets lowercase letters pass the check below.
        strSource = strSource.ToUpper();
        // Width gives each of the n+2 symbols (start and stop included) three wide and six narrow
        // elements plus one narrow gap: with 1 and 2 pixel widths that is 13 per symbol, so "AB"
        // gives 13*4+10=62. Height comes back to the requested height.
        Bitmap img = new Bitmap((bigLen * 3 + rowLen * 7) * (sourceLen+2) + startX * 2, codeLen + startY * 2+textY);
        Graphics g = Graphics.FromImage(img);
        g.FillRectangle(Brushes.White, 0, 0, img.Width, img.Height);
        for (int i = 0; i < sourceLen; i++)//验证字符串是否合理
        {
            // On the first character outside the alphabet it returns an image holding only the red
            // message; earlier characters were encoded but never drawn.
            if (strEncodeChars.IndexOf(strSource[i]) == -1 || strSource[i] == '*')
            {
                g.DrawString("含有非法字符", SystemFonts.DefaultFont, Brushes.Red, startX, startY);
                return img;
            }
            // The '0' is the narrow space between characters, so each character adds ten elements
            // and its first element falls on an even index.
            strFixedChars = String.Format("{0}0{1}", strFixedChars, strEncode39[strEncodeChars.IndexOf(strSource[i])]);
        }
        strFixedChars = String.Format("{0}0010010100", strFixedChars);//strFixedChars为编码后的字符串
        int FixedCharsLen = strFixedChars.Length;
        int curtLen = bigLen;
        for (int i = 0; i < FixedCharsLen; i++)
        {
            curtLen = strFixedChars[i] == '1' ? bigLen : rowLen;//strFixedChars[i] == '1' 为1则为粗线 否则细线
            // Even indexes are bars and odd ones spaces; this holds because the start pattern and
            // each character block keep the count even.
            g.FillRectangle(i % 2 == 0 ? Brushes.Black : Brushes.White, startX, startY, curtLen, codeLen);
            startX += curtLen;
        }
        // The text goes in the bottom 15 pixels (codeLen = height - 15), below the bars.
        g.DrawString(strSource, new Font("宋体", 10), Brushes.Black, 5, codeLen);
        // Blanking the top band cuts the bars short, so they show only from y=15 to codeLen,
        // leaving room for the title.
        g.FillRectangle(Brushes.White, 0, 0, img.Width, 15);
        g.DrawString(title, new Font("宋体", 10), Brushes.Black, 0, 0);
        return img;
    }
    /// <summary>
    /// Checks that every character is a digit and paints the EAN-13 symbol; otherwise it returns an
    /// image with only a red message.
    /// </summary>
    public Bitmap GetCodeEAN13(string strSource, int width, int height)
    {
        Bitmap img = new Bitmap(width, height);
        Graphics g = Graphics.FromImage(img);
        g.FillRectangle(new SolidBrush(Color.White), new Rectangle(0, 0, width, height));
        string strEncodeChars = "0123456789";
        for (int i = 0; i < strSource.Length; i++)
        {
            if (strEncodeChars.IndexOf(strSource[i]) < 0)
            {
                g.DrawString("含有非法字符", SystemFonts.DefaultFont, Brushes.Red, 0, 0);
                return img;
            }
        }
        Paint_EAN13(strSource, g, new Rectangle(0, 0, width, height));
        return img;
    }
    #region ean13
    /// <summary>
    /// Adds the check digit. Weight 1 applies to even indexes and weight 3 to odd ones. For
    /// "400638133393": 4+0+3+1+3+9=20, (0+6+8+3+3+3)*3=69, sum 89, remainder 9, check 10-9=1,
    /// giving "4006381333931". The caller must pass at least 12 characters.
    /// </summary>
    private string getEAN13Code(string Numbers12bit)
    {
        int sum1 = 0;
        int sum2 = 0;
        for (int i = 0; i < 11; i += 2)
        {
            sum1 += int.Parse(Numbers12bit[i].ToString());
            sum2 += int.Parse(Numbers12bit[i + 1].ToString());
        }
        int sum = sum1 + sum2 * 3;
        // Integer division makes this sum mod 10.
        sum = sum - sum / 10 * 10;
        // A remainder of 0 gives check digit 0, not 10, keeping the result at 13 characters.
        if (sum == 0)
            return Numbers12bit + 0;
        int result = 10 - sum;
        return Numbers12bit + result;
    }

    /// <summary>
    /// Paints the 13-digit EAN-13 symbol left to right: leading digit as text, start guard, six
    /// left digits, centre guard, six right digits, end guard. xStart advances one module per
    /// element.
    /// </summary>
    private void Paint_EAN13(string Numbers12bit, Graphics g, Rectangle drawBounds)
    {
        string numbers = getEAN13Code(Numbers12bit);
        char[] ch = numbers.ToCharArray();
        // Gives up quietly, drawing nothing, unless the result is 13 digits.
        if (numbers.Length != 13) return;
        foreach (char c in ch)
            if (!Char.IsDigit(c)) return;
        int lastOne = Convert.ToInt32(ch[12].ToString());
        int lastTwo = 0;
        bool skip = true;
        // Recomputes the same 1/3 weighted sum as getEAN13Code; for the example above, lastTwo is
        // 89.
        for (int i = 0; i < 12; i++)
        {
            if (skip)
            {
                lastTwo = lastTwo + Convert.ToInt32(ch[i].ToString());
                skip = false;
            }
            else
            {
                lastTwo = lastTwo + Convert.ToInt32(ch[i].ToString()) * 3;
                skip = true;
            }
        }
        char[] cha = lastTwo.ToString().ToCharArray();
        // Continues only if the check digit is 0 or equals 10 minus the sum's last digit (1 = 10 -
        // 9 in the example); this agrees with getEAN13Code.
        if (lastOne != 0 && lastOne != (10 - Convert.ToInt32(cha[cha.Length - 1].ToString()))) return;
        Font font = new Font("Microsoft Sans Serif", 8);
        // Module width in pixels. 13*7+19=110 is slightly more than the 95 modules plus the
        // 10-pixel lead-in, and with the 110-pixel width from Page_Load it gives w = 1.
        int w = drawBounds.Width / (ch.Length * 7 + 19); // 13 numbers + start/end bars
        if (w < 1) w = 1;
        int xStart = drawBounds.X;
        // The first digit has no bars of its own; it is printed in the 10 pixels left of the start
        // guard.
        g.DrawString(ch[0].ToString(), font, new SolidBrush(Color.Black), xStart, drawBounds.Y + drawBounds.Height - 16);
        xStart += 10;
        // Start guard: bar, space, bar, each one module wide and full height, so it extends below
        // the digit bars.
        g.DrawLine(new Pen(Color.Black, (float)w), xStart, drawBounds.Y, xStart, drawBounds.Y + drawBounds.Height);
        xStart += w;
        g.DrawLine(new Pen(Color.White, (float)w), xStart, drawBounds.Y, xStart, drawBounds.Y + drawBounds.Height);
        xStart += w;
        g.DrawLine(new Pen(Color.Black, (float)w), xStart, drawBounds.Y, xStart, drawBounds.Y + drawBounds.Height);
        xStart += w;
        // As in EAN-13, the first digit is carried only by which of two 7-module tables encodes
        // each of the next six digits: true picks the first table below, false the second. top[0]
        // is true for every digit.
        bool[] top = new bool[6];
        top[0] = top[1] = top[2] = top[3] = top[4] = top[5] = false;
        switch (ch[0])
        {
            case '0':
                top[0] = top[1] = top[2] = top[3] = top[4] = top[5] = true;
                break;
            case '1':
                top[0] = top[1] = top[3] = true;
                top[2] = top[4] = top[5] = false;
                break;
            case '2':
                top[0] = top[1] = top[4] = true;
                top[2] = top[3] = top[5] = false;
                break;
            case '3':
                top[0] = top[1] = top[5] = true;
                top[2] = top[3] = top[4] = false;
                break;
            case '4':
                top[0] = top[2] = top[3] = true;
                top[1] = top[4] = top[5] = false;
                break;
            case '5':
                top[0] = top[3] = top[4] = true;
                top[1] = top[2] = top[5] = false;
                break;
            case '6':
                top[0] = top[4] = top[5] = true;
                top[1] = top[2] = top[3] = false;
                break;
            case '7':
                top[0] = top[2] = top[4] = true;
                top[1] = top[3] = top[5] = false;
                break;
            case '8':
                top[0] = top[2] = top[5] = true;
                top[1] = top[3] = top[4] = false;
                break;
            case '9':
                top[0] = top[3] = top[5] = true;
                top[1] = top[2] = top[4] = false;
                break;
        }
        #region
        string codesBottom = "";
        // Builds the module string for digits 2 to 7 (ch[1]..ch[6]).
        for (int i = 0; i < 6; i++)
        {
            if (top[i])
            {
                switch (ch[i + 1])
                {
                    case '0': codesBottom += "0001101"; break;
                    case '1': codesBottom += "0011001"; break;
                    case '2': codesBottom += "0010011"; break;
                    case '3': codesBottom += "0111101"; break;
                    case '4': codesBottom += "0100011"; break;
                    case '5': codesBottom += "0110001"; break;
                    case '6': codesBottom += "0101111"; break;
                    case '7': codesBottom += "0111011"; break;
                    case '8': codesBottom += "0110111"; break;
                    case '9': codesBottom += "0001011"; break;
                }
            }
            else
            {
                switch (ch[i + 1])
                {
                    case '0': codesBottom += "0100111"; break;
                    case '1': codesBottom += "0110011"; break;
                    case '2': codesBottom += "0011011"; break;
                    case '3': codesBottom += "0100001"; break;
                    case '4': codesBottom += "0011101"; break;
                    case '5': codesBottom += "0111001"; break;
                    case '6': codesBottom += "0000101"; break;
                    case '7': codesBottom += "0010001"; break;
                    case '8': codesBottom += "0001001"; break;
                    case '9': codesBottom += "0010111"; break;
                }
            }
        }
        #endregion
        // The left digits are printed under their bars, which stop 12 pixels above the bottom to
        // leave space for them.
        g.DrawString(numbers.Substring(1, 6), font, new SolidBrush(Color.Black), xStart, drawBounds.Y + drawBounds.Height - 12);
        foreach (char c in codesBottom.ToCharArray())
        {
            if (c == '1')
                g.DrawLine(new Pen(Color.Black, (float)w), xStart, drawBounds.Y, xStart, drawBounds.Y + drawBounds.Height - 12);
            else
                g.DrawLine(new Pen(Color.White, (float)w), xStart, drawBounds.Y, xStart, drawBounds.Y + drawBounds.Height - 12);
            xStart += w;
        }
        // Centre guard: five modules, space-bar-space-bar-space, full height.
        g.DrawLine(new Pen(Color.White, (float)w), xStart, drawBounds.Y, xStart, drawBounds.Y + drawBounds.Height);
        xStart += w;
        g.DrawLine(new Pen(Color.Black, (float)w), xStart, drawBounds.Y, xStart, drawBounds.Y + drawBounds.Height);
        xStart += w;
        g.DrawLine(new Pen(Color.White, (float)w), xStart, drawBounds.Y, xStart, drawBounds.Y + drawBounds.Height);
        xStart += w;
        g.DrawLine(new Pen(Color.Black, (float)w), xStart, drawBounds.Y, xStart, drawBounds.Y + drawBounds.Height);
        xStart += w;
        g.DrawLine(new Pen(Color.White, (float)w), xStart, drawBounds.Y, xStart, drawBounds.Y + drawBounds.Height);
        xStart += w;
        #region
        string codes = "";
        // The right half uses one table for every digit and includes the check digit ch[12].
        for (int i = 7; i < 13; i++)
        {
            switch (ch[i])
            {
                case '0': codes += "1110010"; break;
                case '1': codes += "1100110"; break;
                case '2': codes += "1101100"; break;
                case '3': codes += "1000010"; break;
                case '4': codes += "1011100"; break;
                case '5': codes += "1001110"; break;
                case '6': codes += "1010000"; break;
                case '7': codes += "1000100"; break;
                case '8': codes += "1001000"; break;
                case '9': codes += "1110100"; break;
            }
        }
        #endregion
        g.DrawString(numbers.Substring(7, 6), font, new SolidBrush(Color.Black), xStart, drawBounds.Y + drawBounds.Height - 12);
        foreach (char c in codes.ToCharArray())
        {
            if (c == '1')
                g.DrawLine(new Pen(Color.Black, (float)w), xStart, drawBounds.Y, xStart, drawBounds.Y + drawBounds.Height - 12);
            else
                g.DrawLine(new Pen(Color.White, (float)w), xStart, drawBounds.Y, xStart, drawBounds.Y + drawBounds.Height - 12);
            xStart += w;
        }
        // End guard: bar, space, bar. Then the top band is blanked and the title written, as in
        // the other generators.
        g.DrawLine(new Pen(Color.Black, (float)w), xStart, drawBounds.Y, xStart, drawBounds.Y + drawBounds.Height);
        xStart += w;
        g.DrawLine(new Pen(Color.White, (float)w), xStart, drawBounds.Y, xStart, drawBounds.Y + drawBounds.Height);
        xStart += w;
        g.DrawLine(new Pen(Color.Black, (float)w), xStart, drawBounds.Y, xStart, drawBounds.Y + drawBounds.Height);
        g.FillRectangle(Brushes.White, 0, 0, drawBounds.Width, 15);
        g.DrawString(title, new Font("宋体", 10), Brushes.Black, 0, 0);
    }
    #endregion
    #region code128
    /// <summary>
    /// Draws text as Code 128 at (x,y) in the given box and returns the width used: the bar width,
    /// or the text width if that is wider.
    /// </summary>
    public int EncodeBarcode(string code, Graphics g, int x, int y, int width, int height, bool showText)
    {
        if (string.IsNullOrEmpty(code))
            new Exception("条码不能为空");

        // Order matters: the check value is computed over the start symbol and data and appended
        // before the bar string is built; EncodeString then adds the stop pattern.
        List<int> encoded = CodetoEncoded(code);
        encoded.Add(CheckDigitCode128(encoded));

        string encodeString = EncodeString(encoded);


        if (showText)
        {
            Font font = new Font("宋体", 10);
            SizeF TextSize = g.MeasureString(code, font);

            // With text shown, the bars shrink by the measured text height and the text goes in
            // the strip freed below them.
            height = height - (int)TextSize.Height;
            g.DrawString(code, font, Brushes.Black, x, y + height);

            int codeWidth = DrawBarCode(g, encodeString, x, y, width, height);

            if ((int)TextSize.Width <= codeWidth)
                return codeWidth;
            else
                return (int)TextSize.Width;
        }
        else
            return DrawBarCode(g, encodeString, x, y, width, height);

      
    }
    /// <summary>
    /// Turns the text into Code 128 symbol values. Even runs of at least 4 digits use set C, two
    /// digits per symbol; everything else uses set B, one character per symbol. A start symbol
    /// opens the first run and a change symbol begins each later switch of set.
    /// </summary>
    private List<int> CodetoEncoded(string code)
    {
        List<int> encoded = new List<int>();
        const int modeUnset = 0;
        const int modeB = 2;
        const int modeC = 3;
        int change = modeUnset;
        int encodedLength = 0;
        while (code.Length > 0)
        {
            // Only an even count is used, so "12345" encodes "1234" in set C and then "5" alone in
            // set B after a change symbol.
            int digits = countLeadingDigits(code);
            if (digits >= 4)
            {
                // "AB123456" becomes 104, 33, 34, then 99 to switch to set C, then 12, 34, 56.
                if (change == modeUnset)
                    encoded.Add((int)Code128StartModes.CodeC);
                else if (change != modeC)
                    encoded.Add((int)Code128ChangeModes.CodeC);
                change = modeC;
                for (int i = 0; i < digits; i += 2)
                {
                    // Each pair of digits becomes one value from 0 to 99, e.g. "07" gives 7.
                    encoded.Add(int.Parse(code.Substring(0, 2)));
                    code = code.Substring(2);
                }
            }
            else
            {
                // Set B covers only characters 32 to 126; anything else throws, and Page_Load does
                // not catch it.
                if ((code[0] < 32) || (code[0] > 126))
                    throw new Exception("字符串必须是数字或字母");

                if (change == modeUnset)
                    encoded.Add((int)Code128StartModes.CodeB);
                else if (change != modeB)
                    encoded.Add((int)Code128ChangeModes.CodeB);
                change = modeB;

                // Set B value is the character code minus 32, so 'A' (65) becomes 33.
                encoded.Add(code[0] - 32);
                code = code.Substring(1);
            }
            ++encodedLength;
        }
        return encoded;
    }
    /// <summary>
    /// Code 128 check: the start value counts once and each later value is multiplied by its
    /// position, total mod 103. For 104, 33, 34: 104+33+68=205, and 205 mod 103 = 102. The list
    /// must not be empty, which Page_Load's non-empty text check ensures.
    /// </summary>
    private int CheckDigitCode128(List<int> encoded)
    {
        int checksum = encoded[0];

        for (int i = 1; i < encoded.Count; ++i)
        {
            checksum += encoded[i] * i;
        }

        return checksum % 103;
    }
    /// <summary>
    /// Joins the 11-module pattern for each symbol value, then the 13-module stop, so the string is
    /// 11*count+13 characters of '1' for bar and '0' for space.
    /// </summary>
    private string EncodeString(List<int> encoded)
    {
        // Position in this array is the symbol value, 0 to 105; check values stay below 103, so
        // they always fall inside it.
        string[] code128Bars = 
        {
            "11011001100", // 00
			"11001101100", // 01
			"11001100110", // 02
			"10010011000", // 03
			"10010001100", // 04
			"10001001100", // 05
			"10011001000", // 06
			"10011000100", // 07
			"10001100100", // 08
			"11001001000", // 09
			"11001000100", // 10
			"11000100100", // 11
			"10110011100", // 12
			"10011011100", // 13
			"10011001110", // 14
			"10111001100", // 15
			"10011101100", // 16
			"10011100110", // 17
			"11001110010", // 18
			"11001011100", // 19
			"11001001110", // 20
			"11011100100", // 21
			"11001110100", // 22
			"11101101110", // 23
			"11101001100", // 24
			"11100101100", // 25
			"11100100110", // 26
			"11101100100", // 27
			"11100110100", // 28
			"11100110010", // 29
			"11011011000", // 30
			"11011000110", // 31
			"11000110110", // 32
			"10100011000", // 33
			"10001011000", // 34
			"10001000110", // 35
			"10110001000", // 36
			"10001101000", // 37
			"10001100010", // 38
			"11010001000", // 39
			"11000101000", // 40
			"11000100010", // 41
			"10110111000", // 42
			"10110001110", // 43
			"10001101110", // 44
			"10111011000", // 45
			"10111000110", // 46
			"10001110110", // 47
			"11101110110", // 48
			"11010001110", // 49
			"11000101110", // 50
			"11011101000", // 51
			"11011100010", // 52
			"11011101110", // 53
			"11101011000", // 54
			"11101000110", // 55
			"11100010110", // 56
			"11101101000", // 57
			"11101100010", // 58
			"11100011010", // 59
			"11101111010", // 60
			"11001000010", // 61
			"11110001010", // 62
			"10100110000", // 63
			"10100001100", // 64
			"10010110000", // 65
			"10010000110", // 66
			"10000101100", // 67
			"10000100110", // 68
			"10110010000", // 69
			"10110000100", // 70
			"10011010000", // 71
			"10011000010", // 72
			"10000110100", // 73
			"10000110010", // 74
			"11000010010", // 75
			"11001010000", // 76
			"11110111010", // 77
			"11000010100", // 78
			"10001111010", // 79
			"10100111100", // 80
			"10010111100", // 81
			"10010011110", // 82
			"10111100100", // 83
			"10011110100", // 84
			"10011110010", // 85
			"11110100100", // 86
			"11110010100", // 87
			"11110010010", // 88
			"11011011110", // 89
			"11011110110", // 90
			"11110110110", // 91
			"10101111000", // 92
			"10100011110", // 93
			"10001011110", // 94
			"10111101000", // 95
			"10111100010", // 96
			"11110101000", // 97
			"11110100010", // 98
			"10111011110", // 99
			"10111101110", // 100
			"11101011110", // 101
			"11110101110", // 102
            "11010000100", // 103 Start A
            "11010010000", // 104 Start B
            "11010011100"  // 105 Start C
        };
        string encodeString = "";

        for (int i = 0; i < encoded.Count; ++i)
        {
            encodeString += code128Bars[encoded[i]];
        }
        encodeString += "1100011101011"; // Stop

        return encodeString;
    }
    /// <summary>
    /// Draws one rowLen-pixel column per module and returns the bar width plus two modules.
    /// </summary>
    private int DrawBarCode(Graphics g, string encodeString, int x, int y, int width, int height)
    {
        // Pixels per module, at least 1. For "AB" the string has 57 modules and the width is 64,
        // giving 1 pixel each.
        int rowLen = width / encodeString.Length;
        if (rowLen < 1) rowLen = 1;

        for (int i = 0; i < encodeString.Length; ++i)
        {
            g.FillRectangle((encodeString[i] == '0' ? Brushes.White : Brushes.Black), x, y, rowLen, height);
            x += rowLen;
        }

        // In that example this returns 59, which GetCode128 uses as the output image width.
        return rowLen * (encodeString.Length + 2);

    }
    /// <summary>
    /// Counts the leading digits and, when odd, drops one so the run splits evenly into set C
    /// pairs.
    /// </summary>
    private int countLeadingDigits(string code)
    {
        int digits = 0;
        for (int i = 0; i < code.Length; i++)
        {
            if (!char.IsNumber(code[i]))
                break;
            ++digits;

        }

        if ((digits % 2) != 0)
            --digits;

        return digits;

    }

    /// <summary>
    /// Draws on a canvas of the requested size, adds the title band, then copies the canvas into a
    /// new bitmap only codeWidth wide, trimming unused width on the right. The caller owns the
    /// returned bitmap.
    /// </summary>
    public Bitmap GetCode128(string code, int width, int height, bool showText)
    {
        Bitmap canvas = new Bitmap(width, height);
        using (Graphics g = Graphics.FromImage(canvas))
        {
            g.Clear(Color.White);

            int codeWidth = EncodeBarcode(code, g, 0, 0, width, height, showText);

            // Like the other generators, the top 15 pixels of bars are blanked and the title
            // written there.
            g.FillRectangle(Brushes.White, 0, 0, width, 15);
            g.DrawString(title, new Font("宋体", 10), Brushes.Black, 0, 0);

            Bitmap img = new Bitmap(codeWidth, height);
            using (Graphics cg = Graphics.FromImage(img))
            {
                cg.DrawImage(canvas, 0, 0);
                return img;
            }

        }
    }

    /// <summary>
    /// Renders the same Code 128 image and returns it as BMP-encoded bytes, disposing the bitmap.
    /// </summary>
    private byte[] EncodeBarcodeByte(string code, int width, int height, bool showText)
    {
        Bitmap canvas = GetCode128(code, width, height, showText);
        MemoryStream ms = new MemoryStream();
        canvas.Save(ms, ImageFormat.Bmp);
        byte[] imgByte = ms.ToArray();
        ms.Close();
        canvas.Dispose();
        return imgByte;
    }

    #endregion
}
