/*
 * A date-time entry control: a text block shows SelectedDate as "yyyy-MM-dd HH:mm:ss", and a
 * button toggles a popup holding a new TDateTimeView built from that text. Choosing a value in the
 * view writes the text, parses it back into SelectedDate, and closes and empties the popup. When
 * the yesterday/today flag is set, the view is limited to the months of yesterday and today, and
 * the other days are blacked out. NonTopmostPopup keeps its own open flag, which the button reads
 * to decide whether to close or open.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace FenteVia.DateTimepicker
{
    /// <summary>
    /// DateTimePicker.xaml 的交互逻辑
    /// </summary>    
    [ToolboxBitmap(typeof(DateTimePicker), "DateTimePicker.bmp")]
    public partial class DateTimePicker : UserControl
    {
        public DateTimePicker()
        {
            InitializeComponent();
            //默认设置为当前时间
            DateTime dt;
            if (SelectedEndFlag == true)
                dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
            else
                dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 00, 00, 00);
            SelectedDate = dt;
        }
        public DateTimePicker(string txt)
            : this()
        {
        }
        //仅显示有交易的日期
        private bool yTdateFlag = false;
        //弹出日历
        private void iconButton1_Click(object sender, RoutedEventArgs e)
        {
            if (popChioce.IsOpen || popChioce.selfIsOpen)
            {
                popChioce.IsOpen = false;
            }
            else
            {
                TDateTimeView dateTimeView = new TDateTimeView(this.textBlock1.Text);
                if (yTdateFlag == true)
                {
                    // Only yesterday and today stay selectable: the range runs from the first day
                    // of yesterday's month to the last day of today's month, and the two blackout
                    // ranges cover the rest. On the 1st, yesterday falls in the previous month, so
                    // the range starts there.
                    DateTime yDate = DateTime.Now.AddDays(-1);
                    DateTime nDate = DateTime.Now;
                    DateTime firstMonth = this.FirstDayOfMonth(yDate);
                    DateTime lastMonth = this.LastDayOfMonth(nDate);
                    dateTimeView.SetDateStartEnd(firstMonth, lastMonth);
                    dateTimeView.AddBlackoutDates(firstMonth, nDate.AddDays(-2));
                    dateTimeView.AddBlackoutDates(nDate.AddDays(1),lastMonth);
                }
                dateTimeView.DateTimeOK += ((string dateTimeStr) =>
                {
                    // Convert.ToDateTime throws if the returned text cannot be parsed. Clearing
                    // Child drops this view, since each opening builds a new one.
                    this.textBlock1.Text = dateTimeStr;
                    this.SelectedDate = Convert.ToDateTime(dateTimeStr);
                    popChioce.IsOpen = false;
                    popChioce.Child = null;
                });
                popChioce.Child = dateTimeView;
                popChioce.IsOpen = true;
            }
        }

        //获取本月第一天
        private DateTime FirstDayOfMonth(DateTime datetime)
        {
            // The time of day is kept: for the 17th, AddDays(-16) gives the 1st.
            return datetime.AddDays(1 - datetime.Day);
        }

        //获取本月最后一天
        private DateTime LastDayOfMonth(DateTime datetime)
        {
            // Goes to the 1st, forward one month, then back one day, so any day of a 30-day month
            // gives the 30th.
            DateTime firstDay = datetime.AddDays(1 - datetime.Day);
            firstDay = firstDay.AddMonths(1);
            return firstDay.AddDays(-1);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.textBlock1.Text = this.SelectedDate.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public DateTime SelectedDate { get; set; }

        public void SetDate(DateTime dt)
        {
            SelectedDate = dt;
            textBlock1.Text = SelectedDate.ToString("yyyy-MM-dd HH:mm:ss");
        }
        public void SetInputSwitch(bool flag) {
            textBlock1.IsEnabled = flag;
        }
        public void setDateYTFlag(bool flag) {
            yTdateFlag = flag;
        }
        public bool SelectedEndFlag{get;set;}
    }

    public class NonTopmostPopup : Popup
    {
        protected override void OnOpened(EventArgs e)
        {
            // The base is notified only once per opening. OnClosed clears selfIsOpen so that the
            // next opening is reported again.
            if (!selfIsOpen)
            {
                selfIsOpen = true;
                base.OnOpened(e);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            selfIsOpen = false;
            base.OnClosed(e);
        }

        public bool selfIsOpen { get; set; }
    }
}
