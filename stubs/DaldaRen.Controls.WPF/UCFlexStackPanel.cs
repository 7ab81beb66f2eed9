// Stand-in for DaldaRen.Controls.WPF.FlexStackPanel.UCFlexStackPanel (the maker's docking panel is
// not available): every document opens as a new selected tab.
using System.Windows;
using System.Windows.Controls;

namespace DaldaRen.Controls.WPF.FlexStackPanel
{
    public class UCFlexStackPanel : TabControl
    {
        public void AddDocument(string header, FrameworkElement control)
        {
            var tab = new TabItem { Header = header, Content = control };
            Items.Add(tab);
            SelectedItem = tab;
        }
    }
}
