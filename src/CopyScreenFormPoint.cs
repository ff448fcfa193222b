/*
 * Captures the primary screen into a bitmap when the form loads and shows it as the background of
 * a borderless, maximized form, so the user clicks on a still image of the desktop. The first
 * mouse press passes its coordinates to the IPointCallBack and then closes the form. Set the
 * callback with setPointCallBack before the form is shown; with no callback, a click only closes
 * the form.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace FenteVia
{
    public class CopyScreenFormPoint : Form
    {
        private Point firstPoint ;
        private Image cachImage = null;
        private Tools.IPointCallBack mPointCallBack;
        private PictureBox pbMain;
        private System.ComponentModel.IContainer components = null;

        public CopyScreenFormPoint()
        {
            InitializeComponent();
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        private void CopyScreenFormPoint_Load(object sender, EventArgs e)
        {
            copyScreen();
        }

        private void copyScreen()
        {
            Rectangle rectangle = Screen.PrimaryScreen.Bounds;
            Image img = new Bitmap(rectangle.Width, rectangle.Height);
            Graphics gc = Graphics.FromImage(img);
            // Copies from screen origin (0,0) to bitmap origin over the full primary-screen size;
            // a 1920x1080 screen gives a 1920x1080 bitmap.
            gc.CopyFromScreen(new Point(0, 0), new Point(0, 0), rectangle.Size);
            gc.Dispose();
            this.Width = rectangle.Width;
            this.Height = rectangle.Height;
            this.Left = 0;
            this.Top = 0;
            // Fill docking with the designer's Stretch layout spreads the capture over the whole
            // client area; when that area equals the screen size the stretch is 1:1.
            pbMain.Dock = DockStyle.Fill;
            pbMain.Width = rectangle.Width;
            pbMain.Height = rectangle.Height;
            pbMain.BackgroundImage = img;
            cachImage = img;
        }

        private void pbMain_MouseDown(object sender, MouseEventArgs e)
        {
            // e.X and e.Y are relative to the picture box, not the screen.
            firstPoint= new Point(e.X, e.Y);
            firstPoint.X = e.X;
            firstPoint.Y = e.Y;
            Console.WriteLine("pt X:" + firstPoint.X.ToString() + "Y:" + firstPoint.Y.ToString());
            if (mPointCallBack != null)
            {
                // The callback runs before Close, while this modal form is still open.
                mPointCallBack.retPoint(firstPoint);
            }
            this.Close();
        }

        public void setPointCallBack( Tools.IPointCallBack pointCallBack)
        {
            mPointCallBack = pointCallBack;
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
            this.pbMain.Location = new System.Drawing.Point(79, 71);
            this.pbMain.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.pbMain.Name = "pbMain";
            this.pbMain.Size = new System.Drawing.Size(620, 438);
            this.pbMain.TabIndex = 0;
            this.pbMain.TabStop = false;
            this.pbMain.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbMain_MouseDown);
            // 
            // CopyScreenFormPoint
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(855, 612);
            this.Controls.Add(this.pbMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "CopyScreenWinFormPoint";
            this.Text = "CopyScreenWinFormPoint";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.CopyScreenFormPoint_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbMain)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
