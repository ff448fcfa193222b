/*
 * A window that only loads its XAML-defined layout; it has no code-behind logic of its own.
 */
using System.Windows;
using FenteVia.Tools;

namespace FenteVia
{
    /// <summary>
    /// 普通小票界面
    /// </summary>
    public partial class TicketNormal : Window
    {
        public TicketNormal()
        {
            InitializeComponent();
        }
    }
}
