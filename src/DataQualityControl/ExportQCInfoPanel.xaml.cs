/*
 * Exports one device's quality-control readings from the cloud service to a CSV file over a chosen
 * time range. The start button checks the login, the device name and both times, and asks for a
 * folder when none is set. It then runs ExportQCInfo on a BackgroundWorker while the three buttons
 * stay disabled. The worker thread reaches the log only through AppendOrUpdate, which posts to the
 * UI thread, and reaches the progress bar only through the worker's ProgressChanged event. Every
 * message goes into one StringBuilder, and its whole text is copied into the output box after each
 * change.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using LidarWare.Tools;
using RenriTor.ExportRawDataTools.Properties;
using PMTMX;

namespace RenriTor.ExportRawDataTools.DataQualityControl
{
    /// <summary>
    /// Interaction logic for ExportQCInfoPanel.xaml
    /// </summary>
    public partial class ExportQCInfoPanel : UserControl
    {
        /// <summary>
        /// The panel's whole log. Only the UI thread touches it: the click handlers do so directly,
        /// and the worker does so through AppendOrUpdate.
        /// </summary>
        StringBuilder _sbLog = new StringBuilder();
        /// <summary>
        /// One proxy for the life of the panel. Each click calls Connect again before using its
        /// Client.
        /// </summary>
        MXProxy _client;
        public ExportQCInfoPanel()
        {
            InitializeComponent();
            _client = new MXProxy();
            // The server address is read once, when the panel is built, so a changed setting takes
            // effect only in a new panel.
            _client.ServiceURL = Settings.Default.Server;
        }

        /// <summary>
        /// DeviceName
        /// </summary>
        public static readonly DependencyProperty RemoterNameProperty = DependencyProperty.Register("RemoterName", typeof(string), typeof(ExportQCInfoPanel), new UIPropertyMetadata(null));
        /// <summary>
        /// The device name that both the connect and the start buttons look up with
        /// AccessPMTByDevName.
        /// </summary>
        public string RemoterName
        {
            set { SetValue(RemoterNameProperty, value); }
            get { return (string)GetValue(RemoterNameProperty); }
        }

        /// <summary>
        /// 保存目录
        /// </summary>
        public static readonly DependencyProperty SavedPathProperty = DependencyProperty.Register("SavedPath", typeof(string), typeof(ExportQCInfoPanel), new UIPropertyMetadata(null));
        /// <summary>
        /// The target folder. btnStart_Click fills it through the folder dialog when it is empty.
        /// </summary>
        public string SavedPath
        {
            set { SetValue(SavedPathProperty, value); }
            get { return (string)GetValue(SavedPathProperty); }
        }

        /// <summary>
        /// 检测连接
        /// </summary>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            // This click only tests the login and the device name: a message box reports the
            // outcome and nothing is kept.
            if (_client.Connect() != MXReturnValue.SUCCESSFUL)
            {
                MessageBox.Show("需要用户信息登录云端");
                return;
            }

            Guid? unitID = _client.Client.AccessPMTByDevName(RemoterName, (int)DataAccessControlType.Full);
            if (!unitID.HasValue)
            {
                MessageBox.Show("设备名称不在列表中");
                return;
            }
            MessageBox.Show("设备连接成功");
        }

        private void btnSelectPath_Click(object sender, RoutedEventArgs e)
        {
            // A cancelled dialog leaves SavedPath as it was.
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SavedPath = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// 开始导出质控数据
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // The checks of btnConnect_Click are repeated here, so an export never depends on an
            // earlier click of that button. Failures go to the log rather than to a message box.
            if (_client.Connect() != MXReturnValue.SUCCESSFUL)
            {
                _sbLog.AppendLine(string.Format("[{0}] 需要用户信息登录云端", DateTime.Now.ToString()));
                _txtOutput.Text = _sbLog.ToString();
                return;
            }
            Guid? unitID = _client.Client.AccessPMTByDevName(RemoterName, (int)DataAccessControlType.Full);
            if (!unitID.HasValue)
            {
                _sbLog.AppendLine(string.Format("[{0}] 设备名称不在列表中", DateTime.Now.ToString()));
                _txtOutput.Text = _sbLog.ToString();
                return;
            }

            if (!dtpStart.SelectedDateTime.HasValue || !dtpEnd.SelectedDateTime.HasValue)
            {
                _sbLog.AppendLine(string.Format("[{0}] 开始时间或结束时间为空", DateTime.Now.ToString()));
                _txtOutput.Text = _sbLog.ToString();
                return;
            }
            if (string.IsNullOrEmpty(SavedPath))
            {
                // Reuses the folder handler to prompt. If the dialog is cancelled, SavedPath stays
                // empty and the next check ends the click without a log line.
                btnSelectPath_Click(null, null);
            }
            if (string.IsNullOrEmpty(SavedPath))
            {
                return;
            }
            // These values are copied into locals on the UI thread because the worker must not
            // read SavedPath or the pickers, which are WPF objects tied to this thread.
            DateTime start = dtpStart.SelectedDateTime.Value;
            DateTime end = dtpEnd.SelectedDateTime.Value;
            string savedPath = SavedPath;

            // The worker is created on the UI thread, so its ProgressChanged and
            // RunWorkerCompleted handlers run there and may set the controls directly.
            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.WorkerReportsProgress = true;
            bgWorker.ProgressChanged += new ProgressChangedEventHandler(bgWorker_ProgressChanged);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);

            // Disabling these blocks a second export or a folder change while one runs.
            // bgWorker_RunWorkerCompleted turns them back on.
            btnStart.IsEnabled = false;
            btnConnect.IsEnabled = false;
            btnSelectPath.IsEnabled = false;

            progressBar.Maximum = 100;
            progressBar.Minimum = 0;
            progressBar.Value = 0;

            // Runs on a pool thread. Exceptions from the export are caught and logged here, so the
            // completed event sees no error, and the closing line is logged in both cases.
            bgWorker.DoWork += delegate(object a, DoWorkEventArgs b)
            {
                AppendOrUpdate(string.Empty, string.Format("[{0}] 开始导出质控数据, 目录 \"{1}\"", DateTime.Now.ToString(), savedPath));
                try
                {
                    ExportQCInfo(start, end, savedPath, progress => bgWorker.ReportProgress(progress));
                }
                catch (Exception ex)
                {
                    this.AppendOrUpdate(string.Empty, string.Format("[{0}] 导出操作异常：", DateTime.Now.ToString()));
                    this.AppendOrUpdate(string.Empty, ex.Message);
                }
                finally
                {
                    this.AppendOrUpdate(string.Empty, string.Format("[{0}] -------- 导出操作完成 --------", DateTime.Now.ToString()));
                }
            };
            bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Receives the elapsed share of the time range in percent, as computed in ExportQCInfo.
        /// </summary>
        public delegate void ExportProgressCallback(int progress);

        /// <summary>
        /// Writes one CSV file for the range: a header row, then a row per record with its
        /// acquisition time and the instrument-state values that quality control reads. Progress is
        /// the share of the range up to the record just written.
        /// </summary>
        public void ExportQCInfo(DateTime start, DateTime end, string path, ExportProgressCallback progressCallback)
        {
            // The name holds both ends of the range as yyyyMMddHHmmss. A file of the same name in
            // the folder is overwritten, since the writer is opened without append.
            string file = Path.Combine(path, string.Format("QCInfo_{0}_{1}.csv", start.ToString("yyyyMMddHHmmss"), end.ToString("yyyyMMddHHmmss")));
            int count = 0;
            LidarRawData data;
            // The Chinese header and all rows are written in the GB2312 encoding.
            using (StreamWriter sw = new StreamWriter(file, false, Encoding.GetEncoding("GB2312")))
            {
                sw.WriteLine("时间,能量,温度,湿度,激光器温度,内部温度,内部湿度,气压,光子数");
                // BeginQueryData must come first. GetNextData then yields records one at a time
                // until it returns null, which ends the loop.
                this._client.Client.BeginQueryData(start, end);
                while ((data = this._client.Client.GetNextData()) != null)
                {
                    sw.WriteLine(string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}", data.AcquiredAt.ToString("yyyy-MM-dd HH:mm:ss"),
                        data.Energy, data.Temperature, data.Humidity, data.LaserTemperature,
                        data.InnerTemperature, data.InnerHumidity, data.AtomPressure, data.NumberOfPhoton));
                    count++;
                    // Integer share of the range elapsed at this record: in a 10-hour range, a
                    // record 2.5 hours after start gives 2.5 × 100 / 10 = 25.
                    if (progressCallback != null) progressCallback((int)((data.AcquiredAt - start).Ticks * 100 / (end - start).Ticks));
                }
            }
            // This runs on the worker thread, so the count line goes through AppendOrUpdate.
            AppendOrUpdate(string.Empty, string.Format("[{0}] 共导出{1}条数据: {2}", DateTime.Now.ToString(), count, file));
        }

        void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            btnStart.IsEnabled = true;
            btnConnect.IsEnabled = true;
            btnSelectPath.IsEnabled = true;
        }

        void bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
        }

        void AppendOrUpdate(string oldStr, string newStr)
        {
            // BeginInvoke queues the change on the UI thread without waiting, so the worker keeps
            // reading while its lines are applied in the order they were posted.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // An empty oldStr appends newStr as a new line. Otherwise every occurrence of
                // oldStr in the log is replaced by newStr.
                if (string.IsNullOrEmpty(oldStr))
                    _sbLog.AppendLine(newStr);
                else
                    _sbLog.Replace(oldStr, newStr);
                _txtOutput.Text = _sbLog.ToString();
            }));
        }
    }
}
