/*
 * Measures the time between successive raw lidar records of one cloud device over a chosen period,
 * and reports intervals that fall outside a tolerance band around the expected acquisition time.
 * The start handler checks the connection, the device name and both dates on the UI thread. It
 * then derives the band from AcqTime and AcqTimeRange and runs CheckRawData on a BackgroundWorker.
 * CheckRawData reads the records hour by hour and queues each out-of-band interval to one of two
 * text boxes through the Dispatcher. Its progress reaches the bar through the worker, and the
 * buttons stay disabled until the worker completes.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LidarWare.Tools;
using RenriTor.ExportRawDataTools.Properties;
using PMTMX;

namespace RenriTor.ExportRawDataTools.DataQualityControl
{
    /// <summary>
    /// Interaction logic for AcqTimeStatistics.xaml
    /// </summary>
    public partial class AcqTimeStatistics : UserControl
    {
        /// <summary>
        /// Log kept for the lifetime of the control, so each run adds to the text of earlier runs;
        /// after every change the whole text is copied into _txtOutput, always on the UI thread.
        /// </summary>
        StringBuilder _sbLog = new StringBuilder();
        /// <summary>
        /// Proxy shared by both buttons; each click calls Connect again before using Client.
        /// </summary>
        MXProxy _client;
        public AcqTimeStatistics()
        {
            InitializeComponent();
            _client = new MXProxy();
            _client.ServiceURL = Settings.Default.Server;
        }

        /// <summary>
        /// DeviceName
        /// </summary>
        public static readonly DependencyProperty RemoterNameProperty = DependencyProperty.Register("RemoterName", typeof(string), typeof(AcqTimeStatistics), new UIPropertyMetadata(null));
        public string RemoterName
        {
            set { SetValue(RemoterNameProperty, value); }
            get { return (string)GetValue(RemoterNameProperty); }
        }

        /// <summary>
        /// 采集时间
        /// </summary>
        public static readonly DependencyProperty AcqTimeProperty = DependencyProperty.Register("AcqTime", typeof(int), typeof(AcqTimeStatistics), new UIPropertyMetadata(180));
        /// <summary>
        /// Expected seconds between two records, default 180, compared against the intervals
        /// measured in CheckRawData.
        /// </summary>
        public int AcqTime
        {
            set { SetValue(AcqTimeProperty, value); }
            get { return (int)GetValue(AcqTimeProperty); }
        }

        /// <summary>
        /// 采集时间范围(%)
        /// </summary>
        public static readonly DependencyProperty AcqTimeRangeProperty = DependencyProperty.Register("AcqTimeRange", typeof(int), typeof(AcqTimeStatistics), new UIPropertyMetadata(10));
        /// <summary>
        /// Tolerance as a whole percentage of AcqTime, default 10.
        /// </summary>
        public int AcqTimeRange
        {
            set { SetValue(AcqTimeRangeProperty, value); }
            get { return (int)GetValue(AcqTimeRangeProperty); }
        }

        /// <summary>
        /// 检测连接
        /// </summary>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            // Only tests the connection and the device name; the resulting ID is not kept, and
            // btnStart repeats both checks.
            if (_client.Connect() != MXReturnValue.SUCCESSFUL)
            {
                MessageBox.Show("需要用户信息登录云端");
                return;
            }

            Guid? unitID = _client.Client.AccessPMTByDevName(RemoterName,(int)DataAccessControlType.Full);
            if (!unitID.HasValue)
            {
                MessageBox.Show("设备名称不在列表中");
                return ;
            }
            MessageBox.Show("设备连接成功");
        }

        /// <summary>
        /// 开始数据统计
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // Failures found before the worker starts are written to the log directly, because
            // this handler runs on the UI thread.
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
            // Dates are read here on the UI thread and captured as locals, because the worker must
            // not touch the pickers.
            DateTime start = dtpStart.SelectedDateTime.Value;
            DateTime end = dtpEnd.SelectedDateTime.Value;

            // Dividing by 100.0f keeps the fraction of the integer percentage: AcqTime 180 and
            // AcqTimeRange 10 give 180 * 0.9 = 162 and 180 * 1.1 = 198 seconds.
            float rangeMin = AcqTime * (1 - AcqTimeRange/100.0f);
            float rangeMax = AcqTime * (1 + AcqTimeRange/100.0f);
            // A new worker is created for each run, with handlers that move the progress bar and
            // re-enable the buttons.
            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.WorkerReportsProgress = true;
            bgWorker.ProgressChanged += new ProgressChangedEventHandler(bgWorker_ProgressChanged);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);

            // Disabled so a second run cannot start while this one is working;
            // bgWorker_RunWorkerCompleted enables them again.
            btnStart.IsEnabled = false;
            btnConnect.IsEnabled = false;

            progressBar.Maximum = 100;
            progressBar.Minimum = 0;
            progressBar.Value = 0;
            // Clears the interval lists of the previous run, while the log keeps its earlier
            // lines.
            Part_HigherAcqTime.Text = string.Empty;
            Part_LowerAcqTime.Text = string.Empty;

            // Runs off the UI thread, so every log line goes through AppendOrUpdate; an exception
            // is logged here rather than passed to RunWorkerCompleted, and the closing line is
            // written in either case.
            bgWorker.DoWork += delegate(object a, DoWorkEventArgs b)
            {
                AppendOrUpdate(string.Empty, string.Format("[{0}] 开始数据统计", DateTime.Now.ToString()));
                try
                {
                    // ReportProgress raises ProgressChanged on the UI thread, where the bar is
                    // set.
                    CheckRawData(unitID.Value, start, end, rangeMin, rangeMax, progress => bgWorker.ReportProgress(progress));
                }
                catch (Exception ex)
                {
                    this.AppendOrUpdate(string.Empty, string.Format("[{0}] 数据统计异常：", DateTime.Now.ToString()));
                    this.AppendOrUpdate(string.Empty, ex.Message);
                }
                finally
                {
                    this.AppendOrUpdate(string.Empty, string.Format("[{0}] -------- 数据统计完成 --------", DateTime.Now.ToString()));
                }
            };
            bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Receives a percentage, from 0 to 100.
        /// </summary>
        public delegate void ExportProgressCallback(int progress);

        /// <summary>
        /// 从云端检测原始数据包采集时间
        /// </summary>
        public void CheckRawData(Guid unitID, DateTime start, DateTime end, float rangeMin, float rangeMax,ExportProgressCallback progressCallback)
        {
            // An empty ID ends the run without a statistics line.
            if (unitID == Guid.Empty)
                return;

            // dataCount counts intervals, not records, so N records over the whole period give N -
            // 1.
            int dataCount = 0;
            int lowerCount = 0;
            int higherCount = 0;
            // Started hours, as many as the loop's slices: a range of 2 h 30 min gives 3.
            int hourSpan = (int)Math.Ceiling((end - start).TotalHours);
            int progressCount = 0;
            LidarRawData data = null;
            // lastData is carried across slices, so the gap between the last record of one hour
            // and the first record of the next hour is measured too.
            LidarRawData lastData = null;

            // Queries hour by hour; the last slice ends at end.
            for (var t = start; t < end; t = t.AddHours(1))
            {
                DateTime sliceStart = t;
                DateTime sliceEnd = t.AddHours(1) < end ? t.AddHours(1) : end;
                this._client.Client.BeginQueryData(sliceStart, sliceEnd);
                while ((data = this._client.Client.GetNextData()) != null)
                {
                    if (lastData != null)
                    {
                        TimeSpan space = data.AcquiredAt - lastData.AcquiredAt;
                        // Interval in seconds with millisecond precision: 1 min 2.5 s gives 60 + 2
                        // + 0.5 = 62.5.
                        float acq = (space.Days * 24 * 60 * 60 + space.Hours * 60 * 60 + space.Minutes * 60 + space.Seconds) + space.Milliseconds / 1000.0f;
                        // Each out-of-band interval is listed under the time of the earlier record
                        // of the pair.
                        if (acq > rangeMax)
                        {
                            higherCount++;
                            // line is local to this block, so each queued closure keeps its own
                            // line of text.
                            string line = string.Format("{0}: {1}s \r\n", lastData.AcquiredAt.ToString("yyyyMMdd HH:mm"), acq);
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                Part_HigherAcqTime.AppendText(line);
                            }));
                        }
                        if (acq < rangeMin)
                        {
                            lowerCount++;
                            string line = string.Format("{0}: {1}s \r\n", lastData.AcquiredAt.ToString("yyyyMMdd HH:mm:ss.fff"), acq.ToString("f3"));
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                Part_LowerAcqTime.AppendText(line);
                            }));
                        }

                        dataCount++;
                    }
                    lastData = data;
                }
                // Progress after each slice: with hourSpan 3, the slices report 33, 66 and 100.
                progressCount++;
                if (progressCallback != null) progressCallback((int)((progressCount / (float)hourSpan) * 100));
            }
            // The rate is the share of intervals that lie inside the band: 100 intervals with 3
            // high and 2 low give 95.00 %. The argument order puts lowerCount at {0} and
            // higherCount at {1}.
            string statistics = string.Format("共计{2}条数据, 其中采集时间超上限{1}条, 超下限{0}条. 数据有效率为{3:P}", lowerCount, higherCount, dataCount, (dataCount - lowerCount - higherCount) / (float)dataCount);
            AppendOrUpdate(string.Empty, statistics);
        }

        /// <summary>
        /// Runs on the UI thread once DoWork returns, including after an exception that was caught
        /// there.
        /// </summary>
        void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            btnStart.IsEnabled = true;
            btnConnect.IsEnabled = true;
        }

        void bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Queues the log change on the UI thread, so the worker can call it. An empty oldStr
        /// appends newStr as a new line; otherwise every occurrence of oldStr in the log is
        /// replaced with newStr.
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

    public class ListItem
    {
        public string Time { get; set; }
        public string AcqTime { get; set; }
    }
}
