/*
 * A window that only loads its XAML-defined layout and holds no further logic.
 */
using System.Windows;

namespace FenteVia
{
    /// <summary>
    /// 交班小票1
    /// </summary>
    public partial class TicketShiftWork : Window
    {
        public TicketShiftWork()
        {
            InitializeComponent();
        }

    }
}
