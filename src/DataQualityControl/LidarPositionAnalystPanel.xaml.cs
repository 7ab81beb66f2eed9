using System;
using System.Windows;
using System.Windows.Controls;
using PMTMX;

namespace RenriTor.ExportRawDataTools.DataQualityControl
{
    /// <summary>
    /// Interaction logic for LidarPositionAnalystPanel.xaml
    /// </summary>
    public partial class LidarPositionAnalystPanel : UserControl
    {
        /// <summary>
        /// 云端终端类
        /// </summary>
        MXProxy _client;
        public LidarPositionAnalystPanel()
        {
            InitializeComponent();
            _client = new MXProxy();
            _client.ServiceURL = RenriTor.ExportRawDataTools.Properties.Settings.Default.Server;
        }

        #region UI Event Handler

        /// <summary>
        /// 云端连接
        /// </summary>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            if (_client.Connect() != 0)
            {
                MessageBox.Show("需要用户信息登录云端");
                return;
            }

            // Reads the text box directly; this panel has no bound device name property.
            Guid? unitID = _client.Client.AccessPMTByDevName(txtHost.Text, (int)DataAccessControlType.Full);
            if (!unitID.HasValue)
            {
                MessageBox.Show("设备名称不在列表中");
                return;
            }
            MessageBox.Show("设备连接成功");
        }

        private void btnDo_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing unless both dates are picked.
            if (!dtpStart.SelectedDate.HasValue || !dtpEnd.SelectedDate.HasValue)
                return;

            System.Threading.ParameterizedThreadStart ts = new System.Threading.ParameterizedThreadStart((param) =>
            {
            });

            // The thread is created but never started, so the analysis does not run.
            new System.Threading.Thread(ts);
        }
        #endregion
    }
}
