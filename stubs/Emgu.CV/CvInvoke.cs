// Stand-in for Emgu CV (the OpenCV wrapper), which the package registry here does not serve. Only
// the members FenteVia's TesseractOCR calls, done in managed code on 8-bit grey images.
using System;
using System.Collections.Generic;
using System.Drawing;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;

namespace Emgu.CV
{
    /// <summary>
    /// 图像处理函数：阈值、Canny边缘、外轮廓、外接矩形
    /// </summary>
    public static class CvInvoke
    {
        // 八邻域方向，下标递增为屏幕上的顺时针：东、东南、南、西南、西、西北、北、东北
        private static readonly int[] dx = { 1, 1, 0, -1, -1, -1, 0, 1 };
        private static readonly int[] dy = { 0, 1, 1, 1, 0, -1, -1, -1 };

        /// <summary>
        /// 二值化：大于 threshold 的像素取 maxValue，其余取0；返回所用阈值
        /// </summary>
        public static double Threshold(IInputArray src, IOutputArray dst, double threshold, double maxValue, ThresholdType thresholdType)
        {
            // thresholdType is not read in this stub, so every call binarizes, while OpenCV also
            // honours the other threshold types.
            Image<Gray, Byte> s = GrayOf(src, "src");
            Image<Gray, Byte> d = Output(dst, "dst", s);
            byte max = (byte)Math.Max(0, Math.Min(255, Math.Round(maxValue)));
            for (int i = 0; i < s.Data.Length; i++)
            {
                d.Data[i] = s.Data[i] > threshold ? max : (byte)0;
            }
            return threshold;
        }

        /// <summary>
        /// Canny 边缘：Sobel 梯度（孔径3、5、7），非极大值抑制，双阈值滞后连接；边缘为255，其余为0
        /// </summary>
        public static void Canny(IInputArray image, IOutputArray edges, double threshold1, double threshold2, int apertureSize, bool l2Gradient)
        {
            Image<Gray, Byte> src = GrayOf(image, "image");
            int w = src.Width, h = src.Height;
            int[] smooth, deriv;
            switch (apertureSize)
            {
                case 3: smooth = new[] { 1, 2, 1 }; deriv = new[] { -1, 0, 1 }; break;
                case 5: smooth = new[] { 1, 4, 6, 4, 1 }; deriv = new[] { -1, -2, 0, 2, 1 }; break;
                case 7: smooth = new[] { 1, 6, 15, 20, 15, 6, 1 }; deriv = new[] { -1, -4, -5, 0, 5, 4, 1 }; break;
                default: throw new ArgumentException("孔径只能是3、5、7", "apertureSize");
            }
            int[] gx = Sobel(src.Data, w, h, deriv, smooth);
            int[] gy = Sobel(src.Data, w, h, smooth, deriv);
            double[] mag = new double[w * h];
            for (int i = 0; i < mag.Length; i++)
            {
                mag[i] = l2Gradient ? Math.Sqrt((double)gx[i] * gx[i] + (double)gy[i] * gy[i]) : Math.Abs(gx[i]) + Math.Abs(gy[i]);
            }
            double low = Math.Min(threshold1, threshold2), high = Math.Max(threshold1, threshold2);

            // 非极大值抑制：沿梯度方向比前后两点，2为强边缘，1为弱边缘
            byte[] state = new byte[w * h];
            Stack<int> stack = new Stack<int>();
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int i = y * w + x;
                    double m = mag[i];
                    if (m <= low)
                        continue;
                    double ax = Math.Abs(gx[i]), ay = Math.Abs(gy[i]);
                    int ox, oy;
                    if (ay <= ax * 0.41421356)
                    {
                        ox = 1; oy = 0;
                    }
                    else if (ay >= ax * 2.41421356)
                    {
                        ox = 0; oy = 1;
                    }
                    else
                    {
                        ox = 1; oy = (gx[i] > 0) == (gy[i] > 0) ? 1 : -1;
                    }
                    if (m > MagAt(mag, w, h, x - ox, y - oy) && m >= MagAt(mag, w, h, x + ox, y + oy))
                    {
                        state[i] = m > high ? (byte)2 : (byte)1;
                        if (state[i] == 2)
                            stack.Push(i);
                    }
                }
            }

            // 滞后连接：与强边缘八邻域相连的弱边缘也是边缘
            byte[] result = new byte[w * h];
            while (stack.Count > 0)
            {
                int i = stack.Pop();
                if (result[i] != 0)
                    continue;
                result[i] = 255;
                int x = i % w, y = i / w;
                for (int k = 0; k < 8; k++)
                {
                    int nx = x + dx[k], ny = y + dy[k];
                    if (nx >= 0 && ny >= 0 && nx < w && ny < h && state[ny * w + nx] != 0 && result[ny * w + nx] == 0)
                        stack.Push(ny * w + nx);
                }
            }
            Image<Gray, Byte> dst = Output(edges, "edges", src);
            dst.Data = result;
        }

        /// <summary>
        /// 找非零像素（八连通）的最外层轮廓，即不在其它区域的孔洞里的区域的外边界，点按顺时针、压缩为线段端点
        /// </summary>
        public static void FindContours(IInputArray image, IOutputArray contours, IOutputArray hierarchy, RetrType mode, ChainApproxMethod method)
        {
            Image<Gray, Byte> src = GrayOf(image, "image");
            VectorOfVectorOfPoint result = contours as VectorOfVectorOfPoint;
            if (result == null)
                throw new ArgumentException("只支持 VectorOfVectorOfPoint", "contours");
            // A hierarchy output throws here, unlike Emgu CV, which fills it.
            if (hierarchy != null)
                throw new NotSupportedException("不输出轮廓层级");
            // mode and method are ignored in this stub, so the result is always outer contours
            // with simple chain compression, while Emgu CV follows both arguments.
            int w = src.Width, h = src.Height;
            byte[] px = src.Data;

            // 与图像外相连（四连通）的背景
            bool[] outside = new bool[w * h];
            Stack<int> stack = new Stack<int>();
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int i = y * w + x;
                    if ((x == 0 || y == 0 || x == w - 1 || y == h - 1) && px[i] == 0)
                    {
                        outside[i] = true;
                        stack.Push(i);
                    }
                }
            }
            while (stack.Count > 0)
            {
                int i = stack.Pop();
                int x = i % w, y = i / w;
                for (int k = 0; k < 8; k += 2)
                {
                    int nx = x + dx[k], ny = y + dy[k];
                    if (nx >= 0 && ny >= 0 && nx < w && ny < h && px[ny * w + nx] == 0 && !outside[ny * w + nx])
                    {
                        outside[ny * w + nx] = true;
                        stack.Push(ny * w + nx);
                    }
                }
            }

            // 逐个区域：挨着外部背景或图像边的是最外层，从它按行扫描的第一个像素起描边
            result.Contours.Clear();
            bool[] seen = new bool[w * h];
            for (int start = 0; start < px.Length; start++)
            {
                if (px[start] == 0 || seen[start])
                    continue;
                bool external = false;
                seen[start] = true;
                stack.Push(start);
                while (stack.Count > 0)
                {
                    int i = stack.Pop();
                    int x = i % w, y = i / w;
                    for (int k = 0; k < 8; k++)
                    {
                        int nx = x + dx[k], ny = y + dy[k];
                        if (nx < 0 || ny < 0 || nx >= w || ny >= h)
                        {
                            external = true;
                            continue;
                        }
                        int n = ny * w + nx;
                        if (px[n] == 0)
                        {
                            external |= k % 2 == 0 && outside[n];
                        }
                        else if (!seen[n])
                        {
                            seen[n] = true;
                            stack.Push(n);
                        }
                    }
                }
                if (external)
                    result.Contours.Add(Simplify(Trace(px, w, h, start)));
            }
        }

        /// <summary>
        /// 点集的外接矩形（含两端像素）
        /// </summary>
        public static Rectangle BoundingRectangle(VectorOfPoint points)
        {
            Point[] pts = points.Points;
            if (pts.Length == 0)
                return Rectangle.Empty;
            int minX = int.MaxValue, minY = int.MaxValue, maxX = int.MinValue, maxY = int.MinValue;
            foreach (Point p in pts)
            {
                minX = Math.Min(minX, p.X);
                minY = Math.Min(minY, p.Y);
                maxX = Math.Max(maxX, p.X);
                maxY = Math.Max(maxY, p.Y);
            }
            return new Rectangle(minX, minY, maxX - minX + 1, maxY - minY + 1);
        }

        private static Image<Gray, Byte> GrayOf(object arr, string name)
        {
            // Only Image<Gray, Byte> is accepted in this stub, while Emgu CV takes other image and
            // array types.
            Image<Gray, Byte> img = arr as Image<Gray, Byte>;
            if (img == null)
                throw new ArgumentException("只支持 Image<Gray, Byte>", name);
            return img;
        }

        // 输出图像，大小与输入不同时重新分配
        private static Image<Gray, Byte> Output(IOutputArray arr, string name, Image<Gray, Byte> like)
        {
            Image<Gray, Byte> img = GrayOf(arr, name);
            if (img.Width != like.Width || img.Height != like.Height)
                img.Create(like.Width, like.Height);
            return img;
        }

        // 可分离卷积：横向 kx、纵向 ky，边界取最近像素
        private static int[] Sobel(byte[] px, int w, int h, int[] kx, int[] ky)
        {
            int r = kx.Length / 2;
            int[] tmp = new int[w * h];
            int[] res = new int[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int sum = 0;
                    for (int j = 0; j < kx.Length; j++)
                        sum += kx[j] * px[y * w + Math.Max(0, Math.Min(w - 1, x + j - r))];
                    tmp[y * w + x] = sum;
                }
            }
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int sum = 0;
                    for (int j = 0; j < ky.Length; j++)
                        sum += ky[j] * tmp[Math.Max(0, Math.Min(h - 1, y + j - r)) * w + x];
                    res[y * w + x] = sum;
                }
            }
            return res;
        }

        private static double MagAt(double[] mag, int w, int h, int x, int y)
        {
            return x < 0 || y < 0 || x >= w || y >= h ? 0 : mag[y * w + x];
        }

        // 摩尔邻域描边：从区域左上像素起顺时针走外边界，回到起点且下一步与第一步相同时结束
        private static List<Point> Trace(byte[] px, int w, int h, int start)
        {
            List<Point> pts = new List<Point>();
            int x = start % w, y = start / w;
            int back = 4;
            int firstDir = -1;
            pts.Add(new Point(x, y));
            while (true)
            {
                int found = -1;
                for (int k = 1; k <= 8; k++)
                {
                    int d = (back + k) & 7;
                    int nx = x + dx[d], ny = y + dy[d];
                    if (nx >= 0 && ny >= 0 && nx < w && ny < h && px[ny * w + nx] != 0)
                    {
                        found = d;
                        break;
                    }
                }
                if (found < 0 || (x == start % w && y == start / w && found == firstDir))
                    break;
                if (firstDir < 0)
                    firstDir = found;
                // 新的回溯点是找到之前看过的那个邻点，换成相对新位置的方向
                int prev = (found + 7) & 7;
                int bx = dx[prev] - dx[found], by = dy[prev] - dy[found];
                x += dx[found];
                y += dy[found];
                for (int d = 0; d < 8; d++)
                {
                    if (dx[d] == bx && dy[d] == by)
                        back = d;
                }
                pts.Add(new Point(x, y));
            }
            if (pts.Count > 1)
                pts.RemoveAt(pts.Count - 1);
            return pts;
        }

        // 压缩：去掉前后两步方向相同的中间点
        private static Point[] Simplify(List<Point> pts)
        {
            int n = pts.Count;
            if (n <= 2)
                return pts.ToArray();
            List<Point> res = new List<Point>();
            for (int i = 0; i < n; i++)
            {
                Point a = pts[(i + n - 1) % n], p = pts[i], b = pts[(i + 1) % n];
                if (p.X - a.X != b.X - p.X || p.Y - a.Y != b.Y - p.Y)
                    res.Add(p);
            }
            return res.ToArray();
        }
    }
}
