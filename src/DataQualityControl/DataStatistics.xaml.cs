/*
 * Shows, for each whole day of a chosen period, whether a cloud device delivered raw lidar data in
 * all, some or none of its hours, on a calendar control. The start handler checks the connection,
 * the device name and the dates on the UI thread, clears and hides the calendar, then runs
 * CheckRawData on a BackgroundWorker. CheckRawData queries each hour for a record and sorts every
 * day into one of three calendar lists through Dispatcher.Invoke. It then has the calendar
 * redrawn. Progress reaches the bar through the worker, and RunWorkerCompleted re-enables the
 * buttons and shows the calendar.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using LidarWare.Tools;
using RenriTor.ExportRawDataTools.Properties;
using PMTMX;
using LidarWare.Controls.WPF.UCCalendar;

namespace RenriTor.ExportRawDataTools.DataQualityControl
{
    /// <summary>
    /// Interaction logic for DataStatistics.xaml
    /// </summary>
    public partial class DataStatistics : UserControl
    {
        /// <summary>
        /// Run log kept across runs, changed only on the UI thread.
        /// </summary>
        StringBuilder _sbLog = new StringBuilder();
        MXProxy _client;
        public DataStatistics()
        {
            InitializeComponent();
            _client = new MXProxy();
            _client.ServiceURL = Settings.Default.Server;
        }

        /// <summary>
        /// DeviceName
        /// </summary>
        public static readonly DependencyProperty RemoterNameProperty = DependencyProperty.Register("RemoterName", typeof(string), typeof(DataStatistics), new UIPropertyMetadata(null));
        public string RemoterName
        {
            set { SetValue(RemoterNameProperty, value); }
            get { return (string)GetValue(RemoterNameProperty); }
        }

        /// <summary>
        /// 检测连接
        /// </summary>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            // Only checks the connection and the device name; nothing is kept, and btnStart
            // repeats the same checks.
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

        /// <summary>
        /// 开始数据统计
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // Failures found before the worker starts are logged directly, because this handler
            // runs on the UI thread.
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
            DateTime start = dtpStart.SelectedDateTime.Value;
            DateTime end = dtpEnd.SelectedDateTime.Value;

            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.WorkerReportsProgress = true;
            bgWorker.ProgressChanged += new ProgressChangedEventHandler(bgWorker_ProgressChanged);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);

            btnStart.IsEnabled = false;
            btnConnect.IsEnabled = false;

            // Cleared before the worker starts, so the three lists hold only this run's days.
            this.Part_Calendar.ClearCalendar();
            this.Part_Calendar.Visibility = Visibility.Hidden;

            progressBar.Maximum = 100;
            progressBar.Minimum = 0;
            progressBar.Value = 0;

            // An exception is logged here instead of reaching RunWorkerCompleted, and the calendar
            // is still shown afterwards with the days that were already added.
            bgWorker.DoWork += delegate(object a, DoWorkEventArgs b)
            {
                try
                {
                    CheckRawData(unitID.Value, start, end, progress => bgWorker.ReportProgress(progress));
                }
                catch (Exception ex)
                {
                    this.AppendOrUpdate(string.Empty, string.Format("[{0}] 数据统计异常：", DateTime.Now.ToString()));
                    this.AppendOrUpdate(string.Empty, ex.Message);
                }
            };
            bgWorker.RunWorkerAsync();
        }

        public delegate void ExportProgressCallback(int progress);

        /// <summary>
        /// 从云端检测原始数据
        /// </summary>
        public void CheckRawData(Guid unitID, DateTime start, DateTime end, ExportProgressCallback progressCallback)
        {
            // An empty ID returns before UpdateCalendar, which leaves the cleared calendar in
            // place.
            if (unitID == Guid.Empty)
                return;

            int progressCount = 0;
            // Times of day are dropped: a start of day 1 at 10:00 and an end of day 3 at 08:00
            // cover days 1 and 2, which is 48 hours, and the end day is left out. If both dates
            // fall on the same day, the loop does not run and only the redraw happens.
            int hourSpan = (end.Date - start.Date).Days * 24;
            for (var t = start.Date; t < end.Date; t = t.AddDays(1))
            {
                // One item per day; ListHourData receives 24 flags in hour order.
                CustomItem item = new CustomItem();
                item.Date = t;

                for (int i = 0; i < 24; i++)
                {
                    DateTime hourStart = t.AddHours(i);
                    DateTime hourEnd = t.AddHours(i+1);
                    this._client.Client.BeginQueryData(hourStart, hourEnd);
                    // Only the first record is read, so an hour counts as covered if it has any
                    // record at all.
                    if (_client.Client.GetNextData() != null)
                    {
                        item.ListHourData.Add(true);
                    }
                    else
                    {
                        item.ListHourData.Add(false);
                    }
                    progressCount++;
                    // hourSpan counts 24 per calendar day, as the loop does, so the last hour
                    // gives 100.
                    if (progressCallback != null) progressCallback((int)((progressCount / (float)hourSpan) * 100));
                }
                // Number of covered hours, from 0 to 24, which picks the day's class below.
                int validCount = item.ListHourData.Where(d => d).ToArray().Length;
                // Dispatcher.Invoke waits for the UI thread, so each day is in its list before the
                // queries for the next day start. A full 24 hours counts as normal, 1 to 23 hours
                // as lacking valid data, and 0 hours as no data.
                if (validCount == 24)
                {
                    item.StrOfColor = "convNormal";
                    // The calendar belongs to the UI thread, so its lists are filled there; it
                    // stays hidden until RunWorkerCompleted shows it.
                    this.Dispatcher.Invoke(new Action(() => this.Part_Calendar.ItemListNormal.Add(item)));
                }
                else if (validCount < 24 && validCount > 0)
                {
                    item.StrOfColor = "convLackOfValidData";
                    this.Dispatcher.Invoke(new Action(() => this.Part_Calendar.ItemListLackOfValidData.Add(item)));
                }
                else
                {
                    item.StrOfColor = "convNoData";
                    this.Dispatcher.Invoke(new Action(() => this.Part_Calendar.ItemListNoData.Add(item)));
                }
            }
            // Drawn on the UI thread right after the last day is classified.
            this.Dispatcher.Invoke(new Action(this.Part_Calendar.UpdateCalendar));
        }

        /// <summary>
        /// Runs after the worker finishes, even after a caught exception, so the calendar becomes
        /// visible after every run.
        /// </summary>
        void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            btnStart.IsEnabled = true;
            btnConnect.IsEnabled = true;
            Part_Calendar.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Runs on the UI thread for each ReportProgress call made from CheckRawData.
        /// </summary>
        void bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Queues the log change on the UI thread, so the worker can call it; an empty oldStr
        /// appends newStr as a line, and otherwise every occurrence of oldStr is replaced.
        /// </summary>
        void AppendOrUpdate(string oldStr, string newStr)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (string.IsNullOrEmpty(oldStr))
                    _sbLog.AppendLine(newStr);
                else
                    _sbLog.Replace(oldStr, newStr);
                _txtOutput.Text = _sbLog.ToString();
            }));
        }
    }
}
