using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Util;
using Newtonsoft.Json.Serialization;
using Emgu.CV.Structure;
using System.Text.RegularExpressions;

namespace FenteVia.Tools
{
    /// <summary>
    /// Reads the amount by capturing a screen region, preprocessing it, saving it to a file, and
    /// passing that file path to GetAmount in the OCR DLL.
    /// </summary>
    class TesseractOCR
    {
        private const string OcrDLL = "OcrDll.dll";
        private static DllInvoke OCRInvoke;
        public delegate string TesseractOCRDelegate(StringBuilder sin);
        static TesseractOCRDelegate GetAmount;

        static TesseractOCR()
        {
           OCRInvoke = new DllInvoke(OcrDLL);
           GetAmount = (TesseractOCRDelegate)OCRInvoke.Invoke("GetAmount", typeof(TesseractOCRDelegate));
        }
        /// <summary>
        /// Keeps only the characters listed in OcrNumber and stops at a second dot or a third
        /// decimal digit; for example, "12.345.6" gives "12.34".
        /// </summary>
        public static  string getAmount()
        {
            bool dotFlag = false;
            int decNum = 0;

            string result = getOCRData();
            Console.WriteLine("dev 结果1 :" + result);

            // A null result comes from a failed capture or OCR call and is returned as an empty
            // string.
            if (result == null)
                return "";
            result = result.Replace(" ", "");

            string moneyStr = "";
            foreach (char num in result)
            {
                if (GlobalValues.OcrNumber.Contains(num))
                {
                    if (".".Equals(num.ToString()))
                    {
                        if (moneyStr.Contains("."))
                        {
                            break;
                        }
                        else
                        {
                            dotFlag = true;
                        }
                    }
                    else
                    {
                        if (dotFlag)
                        {
                            decNum = decNum + 1;
                            if (decNum > 2)
                            {
                                break;
                            }
                        }
                    }
                    moneyStr = moneyStr + num.ToString();
                }
            }

            moneyStr = CommonTools.AmountFormat(moneyStr);
            Console.WriteLine("识别到金额：" + moneyStr);

            return moneyStr;
        }


        public static bool isMoney(string input)
        {
            string pattern = "^[0-9]{1,}(\\.[0-9]{1,}){0,1}$";
            return Regex.IsMatch(input, pattern, RegexOptions.IgnoreCase);
        }


        public static string getOCRData()
        {

            string ret = null;
            Bitmap tmpBitmap = getScreenCapture();
            //截屏失败时不识别上次留下的图片
            if (tmpBitmap == null)
            {
                return ret;
            }
            tmpBitmap.Dispose();
            Console.WriteLine("截屏路径：" + GlobalValues.AppPath);
            try
            {
                Console.WriteLine("开始:" + DateTime.Now.TimeOfDay.ToString());

                Console.WriteLine("路径：" + GlobalValues.AppPath+GlobalValues.scTmpName);

                StringBuilder sb = new StringBuilder(GlobalValues.AppPath + GlobalValues.scTmpName);
               
                ret = GetAmount(sb);
                
                Console.WriteLine("结束:" + DateTime.Now.TimeOfDay.ToString());
                string logStr = "识别结果：" + ret;
                Console.WriteLine(logStr);
                CommonTools.WriteLog(logStr);

            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("金额识别异常：" + ex.ToString());
            }

            return ret;
        }

        private static Bitmap getScreenCapture()
        {
            Bitmap scNxtImg = null;
            try
            {
                // Capture size is end minus start; for example, x 100 to 400 and y 50 to 110 gives
                // a 300×60 bitmap. End must be greater than start.
                scNxtImg = new Bitmap(GlobalValues.scEndX - GlobalValues.scStartX, GlobalValues.scEndY - GlobalValues.scStartY);
                Graphics g = Graphics.FromImage(scNxtImg);
                g.CopyFromScreen(GlobalValues.scStartX, GlobalValues.scStartY, 0, 0,
                new System.Drawing.Size(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height));
                g.Dispose();
                
                double times = (GlobalValues.scScale / 100.0);
                Console.WriteLine("缩放比例："+ GlobalValues.scScale.ToString()+" "+ times.ToString()+" orign width:" 
                    + scNxtImg.Width.ToString()+" orign Height:"+ scNxtImg.Height.ToString());
                // scScale is a percentage; 150 means the image is enlarged 1.5 times before OCR.
                if (GlobalValues.scScale != 100)
                {
                    Bitmap newBitmap = imresize(scNxtImg, times);
                    Console.WriteLine("缩放比例22：" + GlobalValues.scScale.ToString() + " " 
                        + times.ToString() + " new width:" + newBitmap.Width.ToString()
                        + " new Height:" + newBitmap.Height.ToString());
                    if (newBitmap != null)
                    {
                        scNxtImg.Dispose();
                        scNxtImg = newBitmap;
                    }
                }
                Bitmap dealtImg = dealBitmap(scNxtImg);
                scNxtImg.Dispose();
                scNxtImg = dealtImg;
                CommonTools.WriteLog("文件名："+GlobalValues.AppPath+GlobalValues.scTmpName);
                scNxtImg.Save(GlobalValues.AppPath+GlobalValues.scTmpName);
                scNxtImg.Save(GlobalValues.AppPath+GlobalValues.scTmpName);
            }
            catch(Exception ex)
            {
                CommonTools.WriteErrorLog("屏幕截取异常：" + ex.ToString());
                if (scNxtImg != null)
                {
                    scNxtImg.Dispose();
                }
                scNxtImg = null;
            }
            return scNxtImg;

        }

        /// <summary>
        /// Nearest-neighbour resize; each output pixel takes the source pixel at (j/times,
        /// i/times), clamped to the last row and column. For example, 100 px at times 0.5 gives 50
        /// px, sampling every second source pixel.
        /// </summary>
        public static Bitmap imresize(Bitmap Image, double times)
        {
            int Height = Image.Height;
            int Width = Image.Width;
            //定义输出图像的大小
            int OutHeight = (int)Math.Round(Height * times);
            int OutWidth = (int)Math.Round(Width * times);
            //构造输出图像
            Bitmap OutBitmap = new Bitmap(OutWidth, OutHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            for (int i = 0; i < OutHeight; i++)
            {
                for (int j = 0; j < OutWidth; j++)
                {
                    //定义临时目标坐标（Tmpi，Tmpj）
                    int Tmpj = (int)Math.Round(j * (1.0 / times));
                    int Tmpi = (int)Math.Round(i * (1.0 / times));
                    if (Tmpj >= Width - 1)
                    {
                        Tmpj = Width - 1;
                    }
                    if (Tmpi >= Height - 1)
                    {
                        Tmpi = Height - 1;
                    }
                    OutBitmap.SetPixel(j, i, Image.GetPixel(Tmpj, Tmpi));
                }
            }
            return OutBitmap;
        }


        /// <summary>
        /// Steps run in this order: grey, threshold at 70, automatic crop, manual margins. The
        /// automatic crop measures contours on the grey image, not on the thresholded one.
        /// </summary>
        private static Bitmap dealBitmap(Bitmap bmp)
        {
            Image<Bgr, Byte> img = new Image<Bgr, Byte>(bmp);
            Image<Gray, Byte> gimg = img.Convert<Gray, Byte>();
            Image<Gray, Byte> contourImage = gimg.CopyBlank();

            //灰度图像
            if (GlobalValues.scGrayFlag)
            {
                img = gimg.Convert<Bgr, Byte>();
            }

            //阈值           
            if (GlobalValues.scBlackFlag)
            {
                CvInvoke.Threshold(gimg, contourImage, 70, 255, ThresholdType.Binary);
                img = contourImage.Convert<Bgr, Byte>();
            }

            //截取
            if (GlobalValues.scAutoCutFlag)
            {
                try
                {
                    contourImage = gimg.Clone();
                    

                    CvInvoke.Canny(gimg, contourImage, 255, 255, 5, true);
                    using (VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint())
                    {
                        CvInvoke.FindContours(contourImage, contours, null, RetrType.External, ChainApproxMethod.ChainApproxSimple);
                        int count = contours.Size;

                        Rectangle bounding;

                        List<Rectangle> sizeList = new List<Rectangle>();
                        for (int i = 0; i < count; i++)
                        {
                            using (VectorOfPoint contour = contours[i])
                            {
                                bounding = CvInvoke.BoundingRectangle(contour);

                                sizeList.Add(bounding);
                            }
                        }
                        // Boxes are sorted by area in ascending order. The loop walks down from
                        // the largest box while each box contains the next smaller one.
                        sizeList.Sort(new RectangleCompare());
                        int minAreaIndex = -1;
                        
                        for (int i = sizeList.Count-1; i >0  ; i--)
                        {
                            Console.WriteLine("BoundingBox i ：" + i.ToString()+" size"+ sizeList[i].Size.ToString()
                                +" R:"+ sizeList[i].Right.ToString() + " T:" + sizeList[i].Top.ToString()
                                + " L:" + sizeList[i].Left.ToString() + " B:" + sizeList[i].Bottom.ToString());

                            if (sizeList[i].Contains(sizeList[i-1]))
                            {
                                minAreaIndex = i ;
                            }
                            else
                            {
                                break;
                            }
                        }
                        Console.WriteLine("minAreaIndex ：" + minAreaIndex.ToString());

                        // Only a contained chain reaching below the top box leads to a crop; index
                        // 0 is never chosen.
                        if (minAreaIndex > 0)
                        {
                            bounding = sizeList[minAreaIndex];
                            img = img.GetSubRect(bounding);
                        }
                    }
                }
                catch (Exception ex)
                {
                    CommonTools.WriteErrorLog("图片截取失败：" + ex.ToString());
                }
            }
                //扣取
                if (GlobalValues.scManualFlag)
            {
                // Trims the configured margins from each side. The margins must add up to less
                // than the image size, or the sub-rectangle is invalid.
                Rectangle rectangle = new Rectangle(0, 0, img.Width, img.Height);
                rectangle.X = rectangle.X + GlobalValues.scManualX;
                rectangle.Y = rectangle.Y + GlobalValues.scManualY;
                rectangle.Width = rectangle.Width - (GlobalValues.scManualX + GlobalValues.scManualEX);
                rectangle.Height = rectangle.Height - (GlobalValues.scManualY + GlobalValues.scManualEY);
                img = img.GetSubRect(rectangle);
            }

            return img.ToBitmap();

        }

        public static void AutoCutPicture(Image<Gray, Byte> src, Image<Bgr, Byte> draw)
        {
        }
    }

    /// <summary>
    /// Orders rectangles by area, smallest first.
    /// </summary>
    class RectangleCompare : IComparer<Rectangle>
    {
        public int Compare(Rectangle a, Rectangle b)
        {
           return (a.Width * a.Height).CompareTo(b.Width * b.Height);
        }
    }
}
