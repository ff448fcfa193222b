using System.Windows.Controls;

namespace FenteVia.DateTimepicker
{
    /// <summary>
    /// 日期框右侧弹出日历的小按钮
    /// </summary>
    public class IconButton : Button
    {
        public IconButton()
        {
            this.Content = "▼";
            this.Width = 22;
            // Clicking the button leaves keyboard focus where it was, for example in the date text
            // box.
            this.Focusable = false;
        }
    }
}
