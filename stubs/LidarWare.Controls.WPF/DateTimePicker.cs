// Stand-in for LidarWare.Controls.WPF.DateTimePicker (the maker's control library is not available):
// a date picker beside a time-of-day box.
using System;
using System.Windows.Controls;

namespace LidarWare.Controls.WPF
{
    public class DateTimePicker : UserControl
    {
        private readonly DatePicker _date = new DatePicker();
        private readonly TextBox _time = new TextBox { Text = "00:00:00", Width = 64 };

        public DateTimePicker()
        {
            var panel = new DockPanel();
            DockPanel.SetDock(_time, Dock.Right);
            panel.Children.Add(_time);
            panel.Children.Add(_date);
            Content = panel;
        }

        /// <summary>
        /// The picked date at the typed time of day (HH:mm:ss); null until a date is picked or
        /// while the time cannot be read.
        /// </summary>
        public DateTime? SelectedDateTime
        {
            get
            {
                TimeSpan time;
                if (!_date.SelectedDate.HasValue || !TimeSpan.TryParse(_time.Text, out time))
                    return null;
                return _date.SelectedDate.Value.Date + time;
            }
        }
    }
}
