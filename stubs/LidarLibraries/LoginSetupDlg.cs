// Stand-in for the maker's sign-in dialog of PMTMX (the sign-in service is not available): asks a
// user name and stores it on this machine through the MXProxy it is given.
using System.Windows;
using System.Windows.Controls;

namespace PMTMX
{
    public class LoginSetupDlg : Window
    {
        private readonly TextBox _userName = new TextBox { Margin = new Thickness(8, 0, 8, 8) };

        public LoginSetupDlg()
        {
            Title = "登录设置";
            Width = 300;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var ok = new Button { Content = "确定", IsDefault = true, Width = 75, Margin = new Thickness(8), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (s, e) =>
            {
                if (string.IsNullOrWhiteSpace(_userName.Text))
                    return;
                MXClient.SaveIDInfo(_userName.Text.Trim());
                DialogResult = true;
            };
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = "用户名:", Margin = new Thickness(8) });
            panel.Children.Add(_userName);
            panel.Children.Add(ok);
            Content = panel;
            Loaded += (s, e) => _userName.Text = InitReason == LoginResult.OK ? MXClient.UserName : string.Empty;
        }

        public MXProxy MXClient { get; set; }

        public LoginResult InitReason { get; set; }
    }
}
