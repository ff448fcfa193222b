// Stand-in for Emgu CV (the OpenCV wrapper), which the package registry here does not serve. Only
// the members FenteVia's TesseractOCR calls.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Emgu.CV.Util
{
    /// <summary>
    /// 点序列（一条轮廓）
    /// </summary>
    public class VectorOfPoint : IDisposable
    {
        internal Point[] Points;

        internal VectorOfPoint(Point[] points)
        {
            Points = points;
        }

        // 托管实现，没有非托管资源要释放
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// 轮廓序列，由 CvInvoke.FindContours 填写
    /// </summary>
    public class VectorOfVectorOfPoint : IOutputArray, IDisposable
    {
        internal List<Point[]> Contours = new List<Point[]>();

        public int Size
        {
            get { return Contours.Count; }
        }

        public VectorOfPoint this[int index]
        {
            get { return new VectorOfPoint(Contours[index]); }
        }

        public void Dispose()
        {
        }
    }
}
