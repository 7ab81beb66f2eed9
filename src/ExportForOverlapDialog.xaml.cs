/*
 * Exports lidar records from the remote service to TXT files, one file-export call per record and
 * channel. A proxy built in the constructor from the Server setting does the work: connect checks
 * login and the device name, then Export asks for a folder if none is set, checks the date range
 * and runs a BackgroundWorker. The worker first downloads every record into a list, then exports
 * channels A and B for each record and reports progress after each record. All log text goes into
 * one StringBuilder that is only touched on the UI thread, through Dispatcher callbacks or the
 * worker's UI-thread events.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using PMTracer.AutoTools.Common;

namespace RenriTor.ExportRawDataTools
{
    /// <summary>
    /// ExportForOverlapDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ExportForOverlapDialog : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// One proxy is shared by the connect button and the export worker, and DoWork uses it from
        /// a background thread; its ServiceURL is the user-scoped Server setting read once at
        /// construction.
        /// </summary>
        PMTMX.MXProxy _client;
        /// <summary>
        /// Defaults to null, so the IsNullOrEmpty checks in Export treat an unset path the same as
        /// an empty one.
        /// </summary>
        public static readonly DependencyProperty SavedPathProperty =
            DependencyProperty.Register("SavedPath", typeof(string), typeof(ExportForOverlapDialog), new System.Windows.UIPropertyMetadata(null));

        public static readonly DependencyProperty RemoterNameProperty =
            DependencyProperty.Register("RemoterName", typeof(string), typeof(ExportForOverlapDialog), new System.Windows.UIPropertyMetadata(null));

        /// <summary>
        /// The full log for the output box; each change rewrites _txtOutput.Text with the whole
        /// buffer rather than appending to the control.
        /// </summary>
        private StringBuilder _sbLog = new StringBuilder();

        public ExportForOverlapDialog()
        {
            InitializeComponent();
            _client = new PMTMX.MXProxy();
            _client.ServiceURL = Properties.Settings.Default.Server;
        }

        public string SavedPath
        {
            get { return (string)GetValue(SavedPathProperty); }
            set { SetValue(SavedPathProperty, value); }
        }

        public string RemoterName
        {
            get { return (string)GetValue(RemoterNameProperty); }
            set { SetValue(RemoterNameProperty, value); }
        }

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            // Any result other than SUCCESSFUL is reported as needing a login; no detail from the
            // proxy is shown.
            if (_client.Connect() != PMTMX.MXReturnValue.SUCCESSFUL)
            {
                System.Windows.MessageBox.Show("需要用户信息登录云端");
            }
            else
            {
                // This only tests that the device name resolves to an id for reading unit data;
                // the id is not kept, and Export repeats the lookup.
                Guid? lucID = _client.Client.AccessPMTByDevName(RemoterName, (int)PMTMX.AuthorizationTypes.ReadUnitData);
                if (!lucID.HasValue)
                {
                    System.Windows.MessageBox.Show("设备名称不在列表中");
                }
                else
                {
                    System.Windows.MessageBox.Show("设备连接成功");
                }
            }
        }

        private void btnSelectPath_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SavedPath = fbd.SelectedPath;
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // Each export starts with an empty log, so messages from an earlier run are dropped.
            _sbLog.Clear();
            // With no folder chosen yet the folder picker opens; if the user cancels, SavedPath
            // stays empty and the next check stops the export.
            if (string.IsNullOrEmpty(SavedPath))
                this.btnSelectPath_Click(null, null);

            if (string.IsNullOrEmpty(SavedPath))
                return;

            if (_client.Connect() != PMTMX.MXReturnValue.SUCCESSFUL)
            {
                _sbLog.AppendLine(string.Format("[{0}] 需要用户信息登录云端", DateTime.Now.ToString()));
                _txtOutput.Text = _sbLog.ToString();
                return;
            }

            // The id is looked up again here and captured by the worker, which casts it to Guid
            // for every file; the HasValue check below keeps that cast from failing.
            Guid? lucID = _client.Client.AccessPMTByDevName(RemoterName, (int)PMTMX.AuthorizationTypes.ReadUnitData);
            if (!lucID.HasValue)
            {
                System.Windows.MessageBox.Show("设备名称不在列表中");
                return;
            }

            // Both pickers must hold a value because .Value is read into locals below.
            if (!dtpStart.SelectedDateTime.HasValue || !dtpEnd.SelectedDateTime.HasValue)
            {
                System.Windows.MessageBox.Show("开始时间或结束时间为空");
                return;
            }


            //启用一个线程处理所有数据下载以及后续处理
            System.ComponentModel.BackgroundWorker bgWorker = new System.ComponentModel.BackgroundWorker();
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.WorkerReportsProgress = true;
            // The worker is created on the UI thread, so ProgressChanged and RunWorkerCompleted
            // run there and may touch controls directly.
            bgWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(bgWorker_ProgressChanged);
            bgWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);

            //初始化界面
            btnConnect.IsEnabled = false;
            // The buttons and host box stay disabled until RunWorkerCompleted enables them again,
            // so a second export cannot start while one is running.
            btnSelectPath.IsEnabled = false;
            btnExport.IsEnabled = false;
            txtHost.IsEnabled = false;
            // The 0–100 range matches the percentage the worker reports after each record.
            progressBar.Maximum = 100;
            progressBar.Minimum = 0;
            progressBar.Value = 0;
            // The path and dates are copied into locals because DoWork runs off the UI thread,
            // where the dependency properties and pickers cannot be read.
            string savedPath = SavedPath;

            DateTime start = dtpStart.SelectedDateTime.Value;
            DateTime end = dtpEnd.SelectedDateTime.Value;

            bgWorker.DoWork += (a, b) =>
            {
                // An empty oldStr makes AppendOrUpdate add this as a new line rather than replace
                // text.
                this.AppendOrUpdate(string.Empty, string.Format("[{0}] 开始导出数据（Overlap）", DateTime.Now.ToString()));

                // Starts the query for the chosen range; the GetNextData loop below reads its
                // results until it returns null.
                _client.Client.BeginQueryData( start, end);

                //准备数据
                LidarWare.Tools.LidarRawData lidar;
                // Every record is held in memory before any file is written, so progress reporting
                // starts only after the download ends.
                List<LidarWare.Tools.LidarRawData> datasetRead = new List<LidarWare.Tools.LidarRawData>();
                // Holds the text of the previous counter line so each update replaces it in place,
                // e.g. "…: 2" becomes "…: 3" instead of adding a new line.
                string oldStr = string.Empty;
                int sum = 0;
                while ((lidar = _client.Client.GetNextData()) != null)
                {
                    sum++;
                    datasetRead.Add(lidar);
                    string newStr = "正在下载数据: " + sum;
                    this.AppendOrUpdate(oldStr,newStr);
                    oldStr = newStr;
                }

                // Counts processed records for the percentage; it goes up whether the exports
                // succeeded or failed.
                int proCount = 0;
                foreach (var datumRead in datasetRead)
                {
                    // Log updates are posted with BeginInvoke and the worker does not wait for
                    // them; this.SavedPath is read inside the callback because that runs on the UI
                    // thread.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _sbLog.AppendLine(string.Format(
                            "[{0}] 导出A通道[{1}]数据，目录 \"{2}\"",
                            DateTime.Now.ToString(),
                            datumRead.AcquiredAt.ToString(),
                            this.SavedPath));
                        _txtOutput.Text = _sbLog.ToString();
                    }));
                    // Each channel has its own try, so a failed A export is logged and the B
                    // export for the same record still runs, and the loop goes on to the next
                    // record.
                    try
                    {
                        // Channel A is written by passing the A_RAW algorithm together with the
                        // record's A data as one-element arrays; the metadata arguments are passed
                        // through unchanged.
                        ExportFileBuilderEx.MakeTXTForOverlap(
                               savedPath,
                               PMTracer.AutoTools.Common.ExportFileType.TXT,
                               datumRead.AcquiredAt,
                               (Guid)lucID,
                               datumRead.Heading,
                               datumRead.Pitch,
                               datumRead.Location.Latitude,
                               datumRead.Location.Longitude,
                               datumRead.Location.Altitude,
                               datumRead.Energy,
                               datumRead.Temperature,
                               datumRead.Humidity,
                               datumRead.LaserTemperature,
                               datumRead.InnerTemperature,
                               datumRead.InnerHumidity,
                               datumRead.AtomPressure,
                               datumRead.NumberOfPhoton,
                               datumRead.RainRate,
                               datumRead.WindDirection,
                               datumRead.WindSpeed,
                               datumRead.DewPoint,
                               new LidarWare.Tools.Algrithm[] 
                                   {LidarWare.Tools.Algrithm.A_RAW},
                               new object[] 
                                   {datumRead.A},
                               datumRead.Resolution);
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            _sbLog.AppendLine(string.Format(
                                "[{0}] -------- 导出A通道[{1}]数据操作完成 --------",
                                DateTime.Now.ToString(),
                                datumRead.AcquiredAt.ToString()));
                            _txtOutput.Text = _sbLog.ToString();
                        }));
                    }
                    catch (Exception exp)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            _sbLog.AppendLine(string.Format(
                                "[{0}] 导出A通道[{1}]数据操作异常：",
                                DateTime.Now.ToString(),
                                datumRead.AcquiredAt.ToString()));
                            _sbLog.AppendLine(exp.Message);
                            _txtOutput.Text = _sbLog.ToString();
                        }));
                    }

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _sbLog.AppendLine(string.Format(
                            "[{0}] 导出B通道[{1}]数据，目录 \"{2}\"",
                            DateTime.Now.ToString(),
                            datumRead.AcquiredAt.ToString(),
                            this.SavedPath));
                        _txtOutput.Text = _sbLog.ToString();
                    }));
                    try
                    {
                        // The same call as for channel A, but with B_RAW and the record's B data.
                        ExportFileBuilderEx.MakeTXTForOverlap(
                              savedPath,
                              PMTracer.AutoTools.Common.ExportFileType.TXT,
                              datumRead.AcquiredAt,
                              (Guid)lucID,
                              datumRead.Heading,
                              datumRead.Pitch,
                              datumRead.Location.Latitude,
                              datumRead.Location.Longitude,
                              datumRead.Location.Altitude,
                              datumRead.Energy,
                              datumRead.Temperature,
                              datumRead.Humidity,
                              datumRead.LaserTemperature,
                              datumRead.InnerTemperature,
                              datumRead.InnerHumidity,
                              datumRead.AtomPressure,
                              datumRead.NumberOfPhoton,
                              datumRead.RainRate,
                              datumRead.WindDirection,
                              datumRead.WindSpeed,
                              datumRead.DewPoint,
                              new LidarWare.Tools.Algrithm[] 
                                   {LidarWare.Tools.Algrithm.B_RAW},
                              new object[] 
                                   {datumRead.B},
                              datumRead.Resolution);
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            _sbLog.AppendLine(string.Format(
                                "[{0}] -------- 导出B通道[{1}]数据操作完成 --------",
                                DateTime.Now.ToString(),
                                datumRead.AcquiredAt.ToString()));
                            _txtOutput.Text = _sbLog.ToString();
                        }));
                    }
                    catch (Exception exp)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            _sbLog.AppendLine(string.Format(
                                "[{0}]导出B通道[{1}]数据异常：",
                                DateTime.Now.ToString(),
                                datumRead.AcquiredAt.ToString()));
                            _sbLog.AppendLine(exp.Message);
                            _txtOutput.Text = _sbLog.ToString();
                        }));
                    }

                    ++proCount;
                    // The float cast avoids integer division, which would give 0 until the last
                    // record. With 3 records the reports are 33, 66 and 100. With no records the
                    // loop never runs and the bar stays at 0.
                    bgWorker.ReportProgress((int)((float)proCount / datasetRead.Count * 100));
                }
            };

            bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the UI thread whether DoWork finished or threw, so the controls are always
        /// re-enabled; an error that ended DoWork is logged.
        /// </summary>
        private void bgWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                _sbLog.AppendLine(string.Format("[{0}] 导出操作异常：", DateTime.Now.ToString()));
                _sbLog.AppendLine(e.Error.Message);
                _txtOutput.Text = _sbLog.ToString();
            }
            btnConnect.IsEnabled = true;
            btnSelectPath.IsEnabled = true;
            btnExport.IsEnabled = true;
            txtHost.IsEnabled = true;
        }


        private void bgWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // ReportProgress works only because WorkerReportsProgress was set; otherwise it
            // throws.
            progressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Posts the change to the UI thread. An empty oldStr appends newStr as a new line;
        /// otherwise every occurrence of oldStr in the whole log is replaced with newStr. Chained
        /// updates depend on callbacks running in the order they were posted, so each replacement
        /// finds the text the previous one wrote.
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
