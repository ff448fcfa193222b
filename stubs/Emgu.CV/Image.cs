// Stand-in for Emgu CV (the OpenCV wrapper), which the package registry here does not serve. Only
// the members FenteVia's TesseractOCR calls, done in managed code on System.Drawing bitmaps.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Emgu.CV
{
    /// <summary>
    /// 可作输入的图像数组
    /// </summary>
    public interface IInputArray
    {
    }

    /// <summary>
    /// 可作输出的图像数组
    /// </summary>
    public interface IOutputArray
    {
    }

    /// <summary>
    /// 颜色类型：每个像素的通道数
    /// </summary>
    public interface IColor
    {
        int Dimension { get; }
    }

    /// <summary>
    /// 图像：像素按行存放，每像素 Dimension 个字节（Bgr 依次为 B、G、R），只支持 Byte 深度
    /// </summary>
    public class Image<TColor, TDepth> : IInputArray, IOutputArray
        where TColor : struct, IColor
        where TDepth : new()
    {
        private static readonly int channels = new TColor().Dimension;

        internal byte[] Data;
        private int width;
        private int height;

        private Image(int width, int height)
        {
            // Other depths throw in this stub, unlike Emgu CV, which supports them and converts
            // between them.
            if (typeof(TDepth) != typeof(Byte))
                throw new NotSupportedException("只支持 Byte 深度");
            Create(width, height);
        }

        /// <summary>
        /// 由位图生成图像
        /// </summary>
        public Image(Bitmap bmp) : this(bmp.Width, bmp.Height)
        {
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                byte[] row = new byte[width * 3];
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(bd.Scan0 + y * bd.Stride, row, 0, row.Length);
                    CopyPixels(row, 3, 0, Data, channels, y * width, width);
                }
            }
            finally
            {
                bmp.UnlockBits(bd);
            }
        }

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }

        internal void Create(int width, int height)
        {
            this.width = width;
            this.height = height;
            Data = new byte[width * height * channels];
        }

        /// <summary>
        /// 转换颜色类型（Bgr 转 Gray 按 0.299R+0.587G+0.114B，Gray 转 Bgr 三通道同值）
        /// </summary>
        public Image<TOtherColor, TOtherDepth> Convert<TOtherColor, TOtherDepth>()
            where TOtherColor : struct, IColor
            where TOtherDepth : new()
        {
            Image<TOtherColor, TOtherDepth> res = new Image<TOtherColor, TOtherDepth>(width, height);
            CopyPixels(Data, channels, 0, res.Data, new TOtherColor().Dimension, 0, width * height);
            return res;
        }

        /// <summary>
        /// 同样大小的全黑图像
        /// </summary>
        public Image<TColor, TDepth> CopyBlank()
        {
            return new Image<TColor, TDepth>(width, height);
        }

        public Image<TColor, TDepth> Clone()
        {
            Image<TColor, TDepth> res = CopyBlank();
            Buffer.BlockCopy(Data, 0, res.Data, 0, Data.Length);
            return res;
        }

        /// <summary>
        /// 取矩形区域的图像（复制），区域须在图像内
        /// </summary>
        public Image<TColor, TDepth> GetSubRect(Rectangle rect)
        {
            // The result here is a copy, so writes to it never reach this image, unlike Emgu CV,
            // where the sub-image shares this image's data.
            if (rect.X < 0 || rect.Y < 0 || rect.Width <= 0 || rect.Height <= 0 || rect.Right > width || rect.Bottom > height)
                throw new ArgumentOutOfRangeException("rect", rect, "区域超出图像范围");
            Image<TColor, TDepth> res = new Image<TColor, TDepth>(rect.Width, rect.Height);
            for (int y = 0; y < rect.Height; y++)
            {
                Buffer.BlockCopy(Data, ((rect.Y + y) * width + rect.X) * channels, res.Data, y * rect.Width * channels, rect.Width * channels);
            }
            return res;
        }

        /// <summary>
        /// 转成24位位图
        /// </summary>
        public Bitmap ToBitmap()
        {
            // A Gray image also gives a 24-bit bitmap here, while Emgu CV gives an 8-bit indexed
            // one.
            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            try
            {
                byte[] row = new byte[width * 3];
                for (int y = 0; y < height; y++)
                {
                    CopyPixels(Data, channels, y * width, row, 3, 0, width);
                    Marshal.Copy(row, 0, bd.Scan0 + y * bd.Stride, row.Length);
                }
            }
            finally
            {
                bmp.UnlockBits(bd);
            }
            return bmp;
        }

        /// <summary>
        /// 复制 count 个像素，通道数不同时在 BGR 与灰度之间换算
        /// </summary>
        private static void CopyPixels(byte[] src, int srcCh, int srcPixel, byte[] dst, int dstCh, int dstPixel, int count)
        {
            if (srcCh == dstCh)
            {
                Buffer.BlockCopy(src, srcPixel * srcCh, dst, dstPixel * dstCh, count * srcCh);
                return;
            }
            for (int i = 0; i < count; i++)
            {
                int s = (srcPixel + i) * srcCh;
                int d = (dstPixel + i) * dstCh;
                if (srcCh == 3 && dstCh == 1)
                {
                    dst[d] = (byte)((src[s] * 114 + src[s + 1] * 587 + src[s + 2] * 299 + 500) / 1000);
                }
                else if (srcCh == 1 && dstCh == 3)
                {
                    dst[d] = dst[d + 1] = dst[d + 2] = src[s];
                }
                else
                {
                    throw new NotSupportedException("不支持的通道数转换");
                }
            }
        }
    }
}
