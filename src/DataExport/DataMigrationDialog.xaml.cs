/*
 * Copies raw records of one device to another device in the database over a chosen time range. The
 * buttons check through the cloud service that the user may read the source device and write to
 * the destination device, which resolves both names to IDs. The copy runs on a BackgroundWorker
 * through a LINQ to SQL data context: ExportRawData splits the range into one-day windows, and
 * DataMigrate loads each window's source rows, queues copies tagged with the destination ID and
 * submits them. Progress and a running count reach the UI through ReportProgress and
 * AppendOrUpdate, and the buttons stay disabled until the worker completes.
 */
using LidarWare.Controls.WPF;
using PMTMX;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;


namespace RenriTor.ExportRawDataTools.DataExport
{
    /// <summary>
    /// Interaction logic for DataMigrationDialog.xaml
    /// </summary>
    public partial class DataMigrationDialog : UserControl
    {
        /// <summary>
        /// Used only for login and permission checks; rows are read and written through
        /// LidarMatrixDBDataContext, not through this proxy.
        /// </summary>
        MXProxy _client;

        StringBuilder _sbLog = new StringBuilder();

        public DataMigrationDialog()
        {
            InitializeComponent();
            _client = new MXProxy();
            _client.ServiceURL = Properties.Settings.Default.Server;
        }

        /// <summary>
        /// Name resolved with read permission; rows are copied from this device.
        /// </summary>
        public string SourceRemoterName
        {
            set { SetValue(SourceRemoterNameProperty, value); }
            get { return (string)GetValue(SourceRemoterNameProperty); }
        }
        public static readonly DependencyProperty SourceRemoterNameProperty =
            DependencyProperty.Register("SourceRemoterName", typeof(string), typeof(DataMigrationDialog), new UIPropertyMetadata(null));

        /// <summary>
        /// Name resolved with write permission; the copies are stored under this device's ID.
        /// </summary>
        public string DestinationRemoterName
        {
            set { SetValue(DestinationRemoterNameProperty, value); }
            get { return (string)GetValue(DestinationRemoterNameProperty); }
        }
        public static readonly DependencyProperty DestinationRemoterNameProperty =
            DependencyProperty.Register("DestinationRemoterName", typeof(string), typeof(DataMigrationDialog), new UIPropertyMetadata(null));

        /// <summary>
        /// Only reports the outcome; the resolved ID is discarded, and the export looks it up
        /// again.
        /// </summary>
        private void btnSourceConnect_Click(object sender, RoutedEventArgs e)
        {
            if (_client.Connect() != MXReturnValue.SUCCESSFUL)
            {
                MessageBox.Show("需要用户信息登录云端");
                return;
            }
            Guid? g = _client.Client.AccessPMTByDevName(SourceRemoterName, (int)AuthorizationTypes.ReadUnitData);
            if (!g.HasValue)
            {
                MessageBox.Show("导出设备名称不在列表中");
                return;
            }
            MessageBox.Show("导出设备连接成功");
        }

        /// <summary>
        /// Same check as for the source, but with WriteUnitData.
        /// </summary>
        private void btnDestinationConnect_Click(object sender, RoutedEventArgs e)
        {
            if (_client.Connect() != MXReturnValue.SUCCESSFUL)
            {
                MessageBox.Show("需要用户信息登录云端");
                return;
            }
            Guid? g = _client.Client.AccessPMTByDevName(DestinationRemoterName, (int)AuthorizationTypes.WriteUnitData);
            if (!g.HasValue)
            {
                MessageBox.Show("导入设备名称不在列表中");
                return;
            }
            MessageBox.Show("导入设备连接成功");
        }

        /// <summary>
        /// Resolves both devices before checking either, then copies in the background. The source
        /// is looked up with the read permission, the destination with the write permission.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            Guid? sLUCID;
            Guid? dLUCID;
            _txtOutput.Text = string.Empty;
            _sbLog.Clear();

            if (_client.Connect() != MXReturnValue.SUCCESSFUL)
            {
                _sbLog.AppendLine(string.Format("[{0}] 需要用户信息登录云端", DateTime.Now.ToString()));
                _txtOutput.Text = _sbLog.ToString();
                return;
            }
            sLUCID = _client.Client.AccessPMTByDevName(SourceRemoterName, (int)AuthorizationTypes.ReadUnitData);
            dLUCID = _client.Client.AccessPMTByDevName(DestinationRemoterName, (int)AuthorizationTypes.WriteUnitData);
            if (!sLUCID.HasValue)
            {
                _sbLog.AppendLine(string.Format("[{0}] 导出设备名称不在列表中", DateTime.Now.ToString()));
                _txtOutput.Text = _sbLog.ToString();
                return;
            }
            if (!dLUCID.HasValue)
            {
                _sbLog.AppendLine(string.Format("[{0}] 导入设备名称不在列表中", DateTime.Now.ToString()));
                _txtOutput.Text = _sbLog.ToString();
                return;
            }
            // Both times are required; an end at or before the start passes this check but copies
            // nothing, because ExportRawData's day loop never runs.
            if (!dtpStart.SelectedDateTime.HasValue || !dtpEnd.SelectedDateTime.HasValue)
            {
                _sbLog.AppendLine(string.Format("[{0}] 开始时间或结束时间为空", DateTime.Now.ToString()));
                _txtOutput.Text = _sbLog.ToString();
                return;
            }
            DateTime start = dtpStart.SelectedDateTime.Value;
            DateTime end = dtpEnd.SelectedDateTime.Value;
            var bgWorker = new BackgroundWorker();
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.WorkerReportsProgress = true;
            bgWorker.ProgressChanged += bgWorker_ProgressChanged;
            bgWorker.RunWorkerCompleted += bgWorker_RunWorkerCompleted;

            // Re-enabled by bgWorker_RunWorkerCompleted; exceptions are caught inside DoWork, so
            // that handler runs after the completion line is queued.
            btnSourceConnect.IsEnabled = false;
            btnDestinationConnect.IsEnabled = false;
            btnExport.IsEnabled = false;
            progressBar.Maximum = 100;
            progressBar.Minimum = 0;
            progressBar.Value = 0;
            bgWorker.DoWork += (a, b) =>
            {
                AppendOrUpdate(string.Empty, string.Format("[{0}] 开始导出数据", DateTime.Now.ToString()));
                try
                {
                    // Both IDs were checked for values above, so Value does not throw here; start
                    // and end are captured so DoWork does not touch the date pickers.
                    ExportRawData(start, end, sLUCID.Value, dLUCID.Value, (progress) =>
                    {
                        bgWorker.ReportProgress(progress);
                    });
                }
                catch (Exception ex)
                {
                    AppendOrUpdate(string.Empty, string.Format("[{0}] 导出操作异常：", DateTime.Now.ToString()));
                    AppendOrUpdate(string.Empty, ex.Message);
                }
                finally
                {
                    AppendOrUpdate(string.Empty, string.Format("[{0}] -------- 导出操作完成 --------", DateTime.Now.ToString()));
                }
            };
            bgWorker.RunWorkerAsync();
        }

        public delegate void ExportProgressCallback(int progress);

        /// <summary>
        /// Runs on the worker thread. One data context serves the whole copy and is disposed at the
        /// end; count covers the full range and is the denominator for every window's progress.
        /// </summary>
        public void ExportRawData(DateTime start, DateTime end, Guid sID, Guid dID, ExportProgressCallback progressCallback)
        {
            if (sID == Guid.Empty || dID == Guid.Empty)
                return;
            using (LidarMatrixDBDataContext context = new LidarMatrixDBDataContext())
            {
                int count = context.RawDatas.Where(r => r.acquiredAt >= start && r.acquiredAt <= end && r.acquiredFrom == sID).Count();
                int index = 0;
                // Worked example: a start at 00:00 on day 1 and an end at 12:00 on day 3 give the
                // windows day 1 to day 2, day 2 to day 3, and day 3 00:00 to 12:00, the last one
                // clipped to end.
                DateTime today = start;
                while (today < end)
                {
                    DateTime windowStart = today;
                    DateTime windowEnd = (today.AddDays(1) <= end ? today.AddDays(1) : end) ;
                    // Each window is submitted on its own, so rows of earlier windows stay written
                    // if a later window throws.
                    DataMigrate(context, ref index, count, windowStart, windowEnd, sID, dID, progressCallback);
                    today = today.AddDays(1);
                }
            }
        }

        private void DataMigrate(LidarMatrixDBDataContext context, ref int index, int count, DateTime start, DateTime end, Guid sID, Guid dID, ExportProgressCallback progressCallback)
        {
            // Each window is (start, end]: a record on a window boundary is copied once, by the
            // window that ends there.
            var list = context.RawDatas.Where(r => r.acquiredAt > start && r.acquiredAt <= end && r.acquiredFrom == sID).ToArray();
            string progress = string.Empty;

            for (int i = 0; i < list.Length; i++)
            {
                // Holds the text from the previous iteration so AppendOrUpdate can swap in the new
                // count; the first record of the migration appends the line. index is shared
                // across windows by ref, so the counter keeps rising across days.
                progress = string.Format("正在导入数据: {0}", index);
                index++;
                string p = string.Format("正在导入数据: {0}", index);
                AppendOrUpdate(index == 1 ? string.Empty : progress, p);
                // acquiredFrom is the only listed column that differs from the source row.
                RawData raw = new RawData
                {
                    acquiredFrom = dID,
                    acquiredAt = list[i].acquiredAt,
                    A = list[i].A,
                    B = list[i].B,
                    heading = list[i].heading,
                    pitch = list[i].pitch,
                    latitude = list[i].latitude,
                    longitude = list[i].longitude,
                    altitude = list[i].altitude,
                    energy = list[i].energy,
                    temperature = list[i].temperature,
                    numberOfPhoton = list[i].numberOfPhoton,
                    atomPressure = list[i].atomPressure,
                    humidity = list[i].humidity,
                    laserTemperature = list[i].laserTemperature,
                    innerTemperature = list[i].innerTemperature,
                    innerHumidity = list[i].innerHumidity,
                    rainRate = list[i].rainRate,
                    windSpeed = list[i].windSpeed,
                    windDirection = list[i].windDirection,
                    dewPoint = list[i].dewPoint,
                    resolution = list[i].resolution
                };
                // Only queues the insert; nothing reaches the database until SubmitChanges after
                // the loop.
                context.RawDatas.InsertOnSubmit(raw);
                // Percent over the whole range, e.g. record 250 of 1000 gives 25.
                if (progressCallback != null) progressCallback((int)((float)index / count * 100));
            }
            // One submit per window, so each day's copies are written together.
            context.SubmitChanges();
        }

        /// <summary>
        /// Runs when DoWork returns, which is always normal because DoWork catches its own
        /// exceptions.
        /// </summary>
        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            btnSourceConnect.IsEnabled = true;
            btnDestinationConnect.IsEnabled = true;
            btnExport.IsEnabled = true;
        }

        private void bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Lets the worker thread change the log, since the change is queued on the dispatcher; an
        /// empty oldStr appends a line, otherwise every occurrence of oldStr in the log is
        /// replaced, which updates the import counter in place.
        /// </summary>
        private void AppendOrUpdate(string oldStr, string newStr)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (string.IsNullOrEmpty(oldStr)) _sbLog.AppendLine(newStr);
                else _sbLog.Replace(oldStr, newStr);
                _txtOutput.Text = _sbLog.ToString();
            }));
        }
    }
}
