/*
 * A window that only loads its XAML-defined layout and holds no further logic.
 */
using System.Windows;

namespace FenteVia
{
    /// <summary>
    /// 交班小票2
    /// </summary>
    public partial class TicketShiftWork2 : Window
    {
        public TicketShiftWork2()
        {
            InitializeComponent();
        }

    }
}
