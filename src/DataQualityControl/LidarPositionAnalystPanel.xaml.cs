using System;
using System.Windows;
using System.Windows.Controls;
using LidarWare.Tools;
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
            if (ConnectDevice())
                MessageBox.Show("设备连接成功");
        }

        /// <summary>
        /// Connects to the cloud and opens the device named in txtHost; a failure is shown and
        /// gives false.
        /// </summary>
        private bool ConnectDevice()
        {
            if (_client.Connect() != MXReturnValue.SUCCESSFUL)
            {
                MessageBox.Show("需要用户信息登录云端");
                return false;
            }

            // Reads the text box directly; this panel has no bound device name property.
            Guid? unitID = _client.Client.AccessPMTByDevName(txtHost.Text, (int)DataAccessControlType.Full);
            if (!unitID.HasValue)
            {
                MessageBox.Show("设备名称不在列表中");
                return false;
            }
            return true;
        }

        private void btnDo_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing unless both dates are picked.
            if (!dtpStart.SelectedDate.HasValue || !dtpEnd.SelectedDate.HasValue)
                return;

            // Connects again, as the statistics panels do, because an earlier connection test is
            // not remembered.
            if (!ConnectDevice())
                return;
            // The end date is included up to its last record.
            DateTime start = dtpStart.SelectedDate.Value;
            DateTime end = dtpEnd.SelectedDate.Value.AddDays(1);
            lstPosition.Items.Clear();

            System.Threading.ParameterizedThreadStart ts = new System.Threading.ParameterizedThreadStart((param) =>
            {
                // Records come in time order; a line is added for the first record and for every
                // record whose position differs from the one before it.
                GeoLocation last = null;
                LidarRawData data;
                _client.Client.BeginQueryData(start, end);
                while ((data = _client.Client.GetNextData()) != null)
                {
                    if (last != null && last.Latitude == data.Location.Latitude && last.Longitude == data.Location.Longitude)
                        continue;
                    last = data.Location;
                    string line = string.Format("{0}: ({1}, {2})", data.AcquiredAt.ToString("yyyy-MM-dd HH:mm:ss"), last.Latitude, last.Longitude);
                    Dispatcher.BeginInvoke(new Action(() => lstPosition.Items.Add(line)));
                }
            });

            new System.Threading.Thread(ts).Start();
        }
        #endregion
    }
}
