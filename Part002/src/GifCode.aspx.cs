/*
 * Serves a 60×22 GIF of a random four-digit number and stores that number in Session["gif"], so a
 * later post can compare the typed code with it. The image is drawn, saved to memory, and written
 * as the whole response.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using System.Web.UI;

//验证码图片：随机数字存入 Session["gif"]，登录页比较 yzcode
public partial class GifCode : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        Random rand = new Random();
        // Next's upper bound is exclusive, so the code runs from 1000 to 9999 and always has four
        // digits.
        string code = rand.Next(1000, 10000).ToString();
        Session["gif"] = code;

        Bitmap image = new Bitmap(60, 22);
        Graphics g = Graphics.FromImage(image);
        g.Clear(Color.White);
        for (int i = 0; i < 10; i++)
        {
            g.DrawLine(Pens.Silver, rand.Next(60), rand.Next(22), rand.Next(60), rand.Next(22));
        }
        g.DrawString(code, new Font("Arial", 12, FontStyle.Bold), Brushes.DarkBlue, 4, 2);
        MemoryStream ms = new MemoryStream();
        image.Save(ms, ImageFormat.Gif);
        g.Dispose();
        image.Dispose();
        Response.ClearContent();
        Response.ContentType = "image/gif";
        Response.BinaryWrite(ms.ToArray());
        Response.End();
    }
}
