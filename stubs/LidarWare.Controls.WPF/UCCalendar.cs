// Stand-in for LidarWare.Controls.WPF.UCCalendar (the maker's control library is not available):
// shows each day of the filled item lists as a tile in the colour its StrOfColor names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LidarWare.Controls.WPF.UCCalendar
{
    /// <summary>
    /// One calendar day: ListHourData holds a flag per hour, StrOfColor the state that colours it.
    /// </summary>
    public class CustomItem
    {
        public DateTime Date { get; set; }
        public List<bool> ListHourData { get; } = new List<bool>();
        public string StrOfColor { get; set; }
    }

    public class UCCalendar : UserControl
    {
        private readonly WrapPanel _days = new WrapPanel();

        public UCCalendar()
        {
            Content = new ScrollViewer { Content = _days };
        }

        public List<CustomItem> ItemListNormal { get; } = new List<CustomItem>();
        public List<CustomItem> ItemListLackOfValidData { get; } = new List<CustomItem>();
        public List<CustomItem> ItemListNoData { get; } = new List<CustomItem>();

        public void ClearCalendar()
        {
            ItemListNormal.Clear();
            ItemListLackOfValidData.Clear();
            ItemListNoData.Clear();
            _days.Children.Clear();
        }

        /// <summary>
        /// May be called from any thread: the lists are read here and the drawing is handed to the
        /// calendar's own Dispatcher.
        /// </summary>
        public void UpdateCalendar()
        {
            var items = ItemListNormal.Concat(ItemListLackOfValidData).Concat(ItemListNoData).OrderBy(i => i.Date).ToList();
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _days.Children.Clear();
                foreach (var item in items)
                {
                    _days.Children.Add(new Border
                    {
                        Width = 64,
                        Margin = new Thickness(2),
                        Padding = new Thickness(4),
                        Background = BrushOf(item.StrOfColor),
                        ToolTip = string.Format("{0}/{1} h", item.ListHourData.Count(h => h), item.ListHourData.Count),
                        Child = new TextBlock { Text = item.Date.ToString("yyyy-MM-dd"), TextWrapping = TextWrapping.Wrap }
                    });
                }
            }));
        }

        private static Brush BrushOf(string strOfColor)
        {
            switch (strOfColor)
            {
                case "convNormal":
                    return Brushes.LightGreen;
                case "convLackOfValidData":
                    return Brushes.Gold;
                default:
                    return Brushes.LightGray;
            }
        }
    }
}
