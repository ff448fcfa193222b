/*
 * Borderless-style notice window kept topmost and out of the taskbar, placed at the left and top
 * values passed to the constructor. The position is applied when the grid loads.
 */
using FenteVia.Tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace FenteVia
{
    /// <summary>
    /// DanPinWin.xaml 的交互逻辑
    /// </summary>
    public partial class DanPinWin : Window
    {
        private double gdLeft;
        private double gdTop;
        private DBManage dbmanage = new DBManage();

        public DanPinWin(double dLeft, double dTop,MainWin mainWin)
        {
            InitializeComponent();
            gdLeft = dLeft;
            gdTop = dTop;
            this.ShowInTaskbar = false;
            this.Topmost = true;
        }
        /// <summary>
        /// Sets Topmost again each time it is raised, so the window returns to the front.
        /// </summary>
        private void timeCycle(object sender, EventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("提示窗口置顶");
            this.Topmost = true;
        }

        private void gridDanPin_Loaded(object sender, RoutedEventArgs e)
        {
            // Applies the stored constructor coordinates once the content has loaded.
            this.Left = gdLeft;
            this.Top = gdTop;
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void frmDanPinWin_Closed(object sender, EventArgs e)
        {
        }
    }
}
