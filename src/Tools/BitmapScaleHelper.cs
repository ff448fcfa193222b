/*
 * Scales System.Drawing bitmaps using high-quality bicubic interpolation. ResizeImage and the
 * two-int ScaleToSize stretch an image to an exact size, and the Size and ratio overloads forward
 * to the latter. ScaleProportional works out a size that keeps the aspect ratio. The
 * background-colour overload centres that proportional result on a canvas of the requested size
 * filled with the given colour.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace FenteVia.Tools
{
    /// <summary> 
    /// 位图处理工具 
    /// </summary>  
    public static class BitmapScaleHelper
    {

        /// <summary> 
        /// 按新尺寸缩放位图 
        /// </summary>  
        /// <param name="bmp">原始位图</param> 
        /// <param name="newW">新宽度</param> 
        /// <param name="newH">新高度</param> 
        /// <returns>缩放后的位图</returns> 
        public static Bitmap ResizeImage(Bitmap bmp, int newW, int newH)
        {
            try
            {
                // Stretches to newW×newH regardless of aspect ratio; on any exception the error is
                // logged and null is returned instead of throwing.
                Bitmap b = new Bitmap(newW, newH);
                Graphics g = Graphics.FromImage(b);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic; //插值算法的质量  
                g.DrawImage(bmp, new Rectangle(0, 0, newW, newH), new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
                g.Dispose();
                return b;
            }
            catch(System.Exception e)
            {
                CommonTools.WriteErrorLog("图片缩放异常：" + e.ToString());
                return null;
            }

        }



        /// <summary> 
        /// 按指定尺寸缩放图片 
        /// </summary> 
        /// <param name="bitmap"></param> 
        /// <param name="width"></param> 
        /// <param name="height"></param> 
        /// <returns></returns> 
        public static Bitmap ScaleToSize(this Bitmap bitmap, int width, int height)
        {
            if (bitmap.Width == width && bitmap.Height == height)
            {
                // The same instance, not a copy, is returned when the size already matches, so
                // callers must not dispose it as if it were new.
                return bitmap;
            }

            Bitmap resultBitmap = new Bitmap(width, height);

            using (Graphics g = Graphics.FromImage(resultBitmap))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(bitmap, 0, 0, width, height);
            }

            return resultBitmap;
        }

        public static Bitmap ScaleToSize(this Bitmap bitmap, Size size)
        {
            return ScaleToSize(bitmap, size.Width, size.Height);
        }

        public static Bitmap ScaleToSize(this Bitmap bitmap, float ratio)
        {
            // Results are truncated: a 300×200 bitmap at 0.5 gives 150×100, and at 0.333 it gives
            // 99×66.
            return ScaleToSize(bitmap, (int)(bitmap.Width * ratio), (int)(bitmap.Height * ratio));
        }

        public static Bitmap ScaleProportional(this Bitmap bitmap, int width, int height)
        {
            float toWidth, toHeight;

            // A zero width or height means that side is derived from the other. Otherwise the
            // image fits inside the box: 400×200 into 100×100 gives 100/400×200 = 50, which is at
            // most 100, so the result is 100×50.
            if (width.Equals(0))
            {
                toWidth = ((float)height / (float)bitmap.Size.Height) * bitmap.Width;
                toHeight = height;
            }
            else if (height.Equals(0))
            {
                toWidth = width;
                toHeight = ((float)width / (float)bitmap.Size.Width) * bitmap.Height;
            }
            else if (((float)width / (float)bitmap.Size.Width) * bitmap.Size.Height <= height)
            {
                toWidth = width;
                toHeight = ((float)width / (float)bitmap.Size.Width) * bitmap.Height;
            }
            else
            {
                toWidth = ((float)height / (float)bitmap.Size.Height) * bitmap.Width;
                toHeight = height;
            }

            return ScaleToSize(bitmap, (int)toWidth, (int)toHeight);
        }

        public static Bitmap ScaleToSize(this Bitmap bitmap, Color backgroundColor, int width, int height)
        {
            Bitmap resultBitmap = new Bitmap(width, height);

            using (Graphics g = Graphics.FromImage(resultBitmap))
            {
                g.Clear(backgroundColor);
                Bitmap percentBitmap = bitmap.ScaleProportional(width, height);
                // Centres the scaled image: 100×50 in a 100×100 canvas lands at (0, 25), and odd
                // gaps truncate, so a 51-pixel height lands at y 24.
                Point ps = new Point((int)(((decimal)(width - percentBitmap.Width) / 2)), (int)(((decimal)(height - percentBitmap.Height) / 2)));
                g.DrawImage(percentBitmap, ps);
                // ScaleProportional hands back the source itself when no scaling was needed.
                if (percentBitmap != bitmap)
                {
                    percentBitmap.Dispose();
                }
            }

            return resultBitmap;
        }
    }
}
