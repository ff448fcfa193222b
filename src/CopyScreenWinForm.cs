/*
 * Lets the user drag a rectangle over a frozen full-screen capture of the primary screen and saves
 * its corners to the app config. copyScreen on load keeps the untouched capture in cachImage.
 * After MouseDown sets begin, each MouseMove draws one red frame on a fresh copy of that capture.
 * The bounds pass from MouseMove to MouseUp through the minX..maxY fields. MouseUp writes them
 * under OrcConfig through CommonTools and closes the form, and a double click also closes it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FenteVia
{
    public class CopyScreenWinForm : Form
    {
        //确定截图区域的起点和终点
        private bool begin = false;
        /// <summary>
        /// firstPoint is where the button went down; secondPoint is the latest pointer position
        /// during the drag.
        /// </summary>
        private Point firstPoint = new Point(0, 0);
        private Point secondPoint = new Point(0, 0);
        private Image cachImage = null;
        /// <summary>
        /// Normalized bounds, so dragging up-left works: press at (300,200) and move to (100,50),
        /// which gives minX=100, minY=50, maxX=300, maxY=200. If the mouse is released without a
        /// move in between, the fields still hold 0 or the values from an earlier drag.
        /// </summary>
        private int minX;
        private int minY;
        private int maxX;
        private int maxY;
        private PictureBox pbMain;
        private System.ComponentModel.IContainer components = null;

        /// 写入INI文件
        ///INI文件名
        ///欲写入节点名称
        ///欲写入Key值
        ///欲写入Key值的内容
        [DllImport("kernel32")]
        private static extern int WritePrivateProfileString(string lpApplicationName, string lpKeyName, string lpString, string lpFileName);

        public CopyScreenWinForm()
        {
            InitializeComponent();
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        private void copyScreen()
        {
            Rectangle rectangle = Screen.PrimaryScreen.Bounds;
            Image img = new Bitmap(rectangle.Width, rectangle.Height);
            Graphics gc = Graphics.FromImage(img);
            gc.CopyFromScreen(new Point(0, 0), new Point(0, 0), rectangle.Size);
            gc.Dispose();
            this.Width = rectangle.Width;
            this.Height = rectangle.Height;
            this.Left = 0;
            this.Top = 0;
            pbMain.Dock = DockStyle.Fill;
            pbMain.Width = rectangle.Width;
            pbMain.Height = rectangle.Height;
            pbMain.BackgroundImage = img;
            cachImage = img;
        }

        private void CopyScreenWinForm_Load(object sender, EventArgs e)
        {
            copyScreen();
        }

        private void pbMain_MouseMove(object sender, MouseEventArgs e)
        {
            if (begin)
            {
                secondPoint = new Point(e.X, e.Y);
                minX = Math.Min(firstPoint.X, secondPoint.X);
                minY = Math.Min(firstPoint.Y, secondPoint.Y);
                maxX = Math.Max(firstPoint.X, secondPoint.X);
                maxY = Math.Max(firstPoint.Y, secondPoint.Y);
                //那鼠标给的x,y坐标绘制矩形框
                Image img = new Bitmap(cachImage);//注意这里需要重新复制图像副本
                using (Graphics gc = Graphics.FromImage(img))
                using (Pen pen = new Pen(Color.Red))
                {
                    // With the example above, the frame is drawn at (100,50) with width 200 and
                    // height 150.
                    gc.DrawRectangle(pen, minX, minY, maxX - minX, maxY - minY);
                }
                //换下的上一帧（不是截屏原图）释放
                Image oldImg = pbMain.BackgroundImage;
                pbMain.BackgroundImage = img;
                // The first background replaced here is the capture itself, which copyScreen
                // assigned, so the cachImage check keeps it alive for later copies.
                if (oldImg != null && oldImg != cachImage)
                {
                    oldImg.Dispose();
                }
                GC.Collect();
            }
        }

        private void pbMain_MouseDown(object sender, MouseEventArgs e)
        {
            begin = true;
            firstPoint = new Point(e.X, e.Y);
        }

        private void pbMain_MouseUp(object sender, MouseEventArgs e)
        {
            // Reads the config, overwrites four OrcConfig keys with string values and saves it
            // back. The OrcConfig section must already exist, because indexing a missing key on a
            // JObject yields null.
            Newtonsoft.Json.Linq.JObject jo = Tools.CommonTools.getAppcfg();
            jo["OrcConfig"]["OrcStartX"] = minX.ToString();
            jo["OrcConfig"]["OrcStartY"] = minY.ToString();
            jo["OrcConfig"]["OrcEndX"] = maxX.ToString();
            jo["OrcConfig"]["OrcEndY"] = maxY.ToString();
            Tools.CommonTools.saveAppcfg(jo);
            
            this.Close();
        }

        private void pbMain_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pbMain = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbMain)).BeginInit();
            this.SuspendLayout();
            // 
            // pbMain
            // 
            this.pbMain.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pbMain.Location = new System.Drawing.Point(59, 57);
            this.pbMain.Name = "pbMain";
            this.pbMain.Size = new System.Drawing.Size(465, 350);
            this.pbMain.TabIndex = 0;
            this.pbMain.TabStop = false;
            this.pbMain.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.pbMain_MouseDoubleClick);
            this.pbMain.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbMain_MouseDown);
            this.pbMain.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pbMain_MouseMove);
            this.pbMain.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbMain_MouseUp);
            // 
            // CopyScreenWinForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(641, 490);
            this.Controls.Add(this.pbMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "CopyScreenWinForm";
            this.Text = "CopyScreenWinForm";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.CopyScreenWinForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbMain)).EndInit();
            this.ResumeLayout(false);
        }
    }

}
