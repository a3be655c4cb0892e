/*
 * Command-line example: opens the infrared file named by the first argument and prints its picture
 * size, palette, measurement parameters, user text, whether a visible photo is present, and the
 * centre, hottest and coldest temperatures. Given a second argument, it also saves the infrared
 * picture as PNG, then closes the file. It returns 1 when no argument is given or OpenImage fails,
 * and 0 otherwise.
 */
using System;
using System.Drawing.Imaging;
using IRMeterLibrary;

namespace IRMeterExample
{
    /// <summary>
    /// 示例：打开红外文件，打印内容和温度，可将伪彩色图像存为PNG
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: IRMeterExample.exe FILE.hir [PICTURE.png]");
                return 1;
            }
            Irimage_data image = new Irimage_data();
            if (!image.OpenImage(args[0]))
            {
                Console.WriteLine("not an infrared image file: " + args[0]);
                return 1;
            }

            IR160struct._IR_Para_Setup para = image.IrParaSetupAll();
            Console.WriteLine("size: " + image.IrImage.Width + " x " + image.IrImage.Height);
            Console.WriteLine("palette: " + image.ColorType);
            Console.WriteLine("parameters: emissivity " + para.Emiss + ", distance " + para.Dist + " m, air " + para.Env + " C, humidity " + para.Humid + ", reflected " + para.Reflec + " C, offset " + para.Offset + " C");
            Console.WriteLine("taken by: " + image.getUserStr);
            Console.WriteLine("visible photo: " + (image.VisibleImage != null ? "yes" : "no"));
            // F1 rounds to one decimal, so 36.54 prints as 36.5.
            Console.WriteLine("centre: " + image.RectMidTemp.ToString("F1") + " C");
            Console.WriteLine("hottest: " + image.RectMaxTemp.ToString("F1") + " C at " + image.RectMaxTempPoint);
            Console.WriteLine("coldest: " + image.RectMinTemp.ToString("F1") + " C at " + image.RectMinTempPoint);
            if (args.Length > 1)
            {
                // The picture is PNG-encoded whatever extension the second argument has.
                image.IrImage.Save(args[1], ImageFormat.Png);
                Console.WriteLine("picture: " + args[1]);
            }
            image.CloseImage();
            return 0;
        }
    }
}
