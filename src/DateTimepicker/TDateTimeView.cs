using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace FenteVia.DateTimepicker
{
    /// <summary>
    /// 弹出的日历视图：点选一天后以 "yyyy-MM-dd HH:mm:ss" 文本触发 DateTimeOK，
    /// 时分秒沿用打开时文本框里的时间
    /// </summary>
    public class TDateTimeView : UserControl
    {
        public delegate void DateTimeOKDelegate(string dateTimeStr);

        /// <summary>
        /// 选定日期
        /// </summary>
        public event DateTimeOKDelegate DateTimeOK;

        private Calendar calendar;
        /// <summary>
        /// Stays zero when the opening text does not parse, so a pick from an unparsable text comes
        /// out at midnight.
        /// </summary>
        private TimeSpan timeOfDay = TimeSpan.Zero;

        public TDateTimeView(string txt)
        {
            calendar = new Calendar();
            DateTime dt;
            // 文本解析不了时从今天开始，时间取 00:00:00
            if (DateTime.TryParse(txt, out dt))
            {
                // Only the time part is kept; the date comes from the click. A text ending
                // 14:30:05 yields 14:30:05 on whichever day is chosen.
                timeOfDay = dt.TimeOfDay;
            }
            else
            {
                dt = DateTime.Now;
            }
            // 只定位显示的月份，不预先选中，黑名单日期才不会与选中日期冲突
            calendar.DisplayDate = dt.Date;
            calendar.SelectedDatesChanged += calendar_SelectedDatesChanged;
            this.Content = calendar;
        }

        /// <summary>
        /// 限定可显示的日期范围
        /// </summary>
        public void SetDateStartEnd(DateTime start, DateTime end)
        {
            calendar.DisplayDateStart = start.Date;
            calendar.DisplayDateEnd = end.Date;
        }

        /// <summary>
        /// 不可选的日期段；起日晚于止日时（如月初前两天）没有要屏蔽的日子
        /// </summary>
        public void AddBlackoutDates(DateTime start, DateTime end)
        {
            if (start.Date <= end.Date)
            {
                calendar.BlackoutDates.Add(new CalendarDateRange(start.Date, end.Date));
            }
        }

        private void calendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            // Null when the change removed the selection; nothing is reported then.
            if (calendar.SelectedDate == null)
            {
                return;
            }
            // 日历点选后仍占着鼠标捕获，先释放，否则弹出框关闭后第一次点击无效
            Mouse.Capture(null);
            DateTime dt = calendar.SelectedDate.Value.Date + timeOfDay;
            if (DateTimeOK != null)
            {
                DateTimeOK(dt.ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }
    }
}
