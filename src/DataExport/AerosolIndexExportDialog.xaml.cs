/*
 * Exports hourly aerosol index averages for one cloud-registered device into one text file per
 * day. The export button checks login, device access and the time range on the UI thread, then
 * hands the work to a BackgroundWorker that runs ExportCalData. ExportCalData asks the server to
 * compute results for the range, drains them into a list, and groups consecutive records by hour,
 * writing one averaged line per hour into the file of that hour's day. Progress reaches the
 * progress bar through ReportProgress, and log lines reach the output box through AppendOrUpdate,
 * which queues them on the dispatcher. The buttons stay disabled until the worker completes.
 */
using LidarWare.Controls.WPF;
using LidarWare.Tools;
using PMTMX;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace RenriTor.ExportRawDataTools.DataExport
{
    /// <summary>
    /// Interaction logic for AerosolIndexExportDialog.xaml
    /// </summary>
    public partial class AerosolIndexExportDialog : UserControl
    {
        /// <summary>
        /// Shared by the connect and export handlers, each of which calls Connect again before use;
        /// ExportCalData also uses it from the worker thread.
        /// </summary>
        MXProxy _client;

        /// <summary>
        /// Log text mirrored into _txtOutput. It is cleared at the start of each export, and
        /// AppendOrUpdate changes it on the dispatcher thread so the worker can add to it.
        /// </summary>
        StringBuilder _sbLog = new StringBuilder();

        public AerosolIndexExportDialog()
        {
            InitializeComponent();
            // The service address comes from application settings and is set once here; connecting
            // happens later, on each button press.
            _client = new MXProxy();
            _client.ServiceURL = Properties.Settings.Default.Server;
        }

        /// <summary>
        /// Target folder for the daily files, filled by the folder browser; being a dependency
        /// property, it can also be set by binding.
        /// </summary>
        public string SavedPath
        {
            set { SetValue(SavedPathProperty, value); }
            get { return (string)GetValue(SavedPathProperty); }
        }
        public static readonly DependencyProperty SavedPathProperty =
            DependencyProperty.Register("SavedPath", typeof(string), typeof(AerosolIndexExportDialog), new UIPropertyMetadata(null));

        /// <summary>
        /// Device name the service resolves to an ID with read permission; both the connect check
        /// and the export use it.
        /// </summary>
        public string RemoterName
        {
            set { SetValue(RemoterNameProperty, value); }
            get { return (string)GetValue(RemoterNameProperty); }
        }
        public static readonly DependencyProperty RemoterNameProperty =
            DependencyProperty.Register("RemoterName", typeof(string), typeof(AerosolIndexExportDialog), new UIPropertyMetadata(null));


        /// <summary>
        /// Only reports whether login and device lookup succeed; the resolved ID is not kept, so
        /// the export looks it up again.
        /// </summary>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            if (_client.Connect() != MXReturnValue.SUCCESSFUL)
            {
                MessageBox.Show("需要用户信息登录云端");
                return;
            }
            Guid? g = _client.Client.AccessPMTByDevName(RemoterName, (int)AuthorizationTypes.ReadUnitData);
            if (!g.HasValue)
            {
                MessageBox.Show("设备名称不在列表中");
                return;
            }
            MessageBox.Show("设备连接成功");
        }

        private void btnSelectPath_Click(object sender, RoutedEventArgs e)
        {
            // Windows Forms folder browser used from WPF; SavedPath stays unchanged when the
            // dialog is cancelled.
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SavedPath = dialog.SelectedPath;
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            Guid? lucID;
            _txtOutput.Text = string.Empty;
            _sbLog.Clear();

            if (_client.Connect() != MXReturnValue.SUCCESSFUL)
            {
                _sbLog.AppendLine(string.Format("[{0}] 需要用户信息登录云端", DateTime.Now.ToString()));
                _txtOutput.Text = _sbLog.ToString();
                return;
            }
            lucID = _client.Client.AccessPMTByDevName(RemoterName, (int)AuthorizationTypes.ReadUnitData);
            if (!lucID.HasValue)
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
            // Fetched on the UI thread before the worker starts, like start and end, so the
            // background work only reads captured locals.
            AlgrithmParams algrithmParams = _client.Client.GetAlgrithmParam();
            var bgWorker = new BackgroundWorker();
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.WorkerReportsProgress = true;
            bgWorker.ProgressChanged += bgWorker_ProgressChanged;
            bgWorker.RunWorkerCompleted += bgWorker_RunWorkerCompleted;

            // Buttons are re-enabled only by bgWorker_RunWorkerCompleted, which also runs directly
            // below when no folder is chosen.
            btnConnect.IsEnabled = false;
            btnSelectPath.IsEnabled = false;
            btnExport.IsEnabled = false;
            progressBar.Maximum = 100;
            progressBar.Minimum = 0;
            progressBar.Value = 0;
            Algrithm algrithm = Algrithm.AerosolIndex;
            // If no folder is set yet, the folder browser opens here; cancelling it ends the
            // export before it starts.
            if (string.IsNullOrEmpty(SavedPath))
            {
                btnSelectPath_Click(null, null);
            }
            if (string.IsNullOrEmpty(SavedPath))
            {
                // Called directly with null arguments only to re-enable the buttons; the handler
                // uses neither argument.
                bgWorker_RunWorkerCompleted(null, null);
                return;
            }
            // Copied into a local because a dependency property can only be read on the thread
            // that owns the control, and DoWork runs on a pool thread.
            string savedPath = SavedPath;

            // Every exception is caught inside DoWork and its message logged, so
            // RunWorkerCompleted always sees a normal finish and the completion line is logged in
            // every case.
            bgWorker.DoWork += (a, b) =>
            {
                AppendOrUpdate(string.Empty, string.Format("[{0}] 导出数据, 目录 \"{1}\"", DateTime.Now.ToString(), savedPath));
                try
                {
                    // timeR and spatialR are passed as null, so the compute config carries no time
                    // or spatial resolution.
                    ExportCalData(lucID.Value, algrithmParams, algrithm, start, end, null, null, savedPath, (progress) =>
                    {
                        // ReportProgress raises ProgressChanged on the UI thread, where the worker
                        // was created, so the handler can set the progress bar directly.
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
        /// Runs on the worker thread. unitID only gates the call against Guid.Empty; the server
        /// calls below take no device argument. When the server returns no data, no file is
        /// written.
        /// </summary>
        public void ExportCalData(Guid unitID, AlgrithmParams algrithmParams, Algrithm algrithm, DateTime start, DateTime end, int? timeR, int? spatialR, string path, ExportProgressCallback progressCallback)
        {
            if (unitID == Guid.Empty) return;
            PMTracer.Data.ComputeStatisticsConfig config = new PMTracer.Data.ComputeStatisticsConfig
            {
                AcquiredAtFormat = true,
                SpatialResolution = spatialR,
                TimeResolution = timeR
            };
            // Compute has to come first; GetNextComputeData then hands back this request's results
            // one at a time.
            _client.Client.Compute(start, end, algrithmParams, config);
            PMTracer.Data.ComputedResult data = null;
            List<PMTracer.Data.ComputedResult> list = new List<PMTracer.Data.ComputedResult>();
            // Holds the last progress line so AppendOrUpdate replaces it instead of adding a line
            // per record; the empty first value makes the first call append.
            string progress = string.Empty;
            int counter = 0;
            //repeat until null is reached
            while ((data = _client.Client.GetNextComputeData(algrithm)) != null)
            {
                counter++;
                //output to list
                list.Add(data);
                var p = "正在下载数据: " + counter.ToString();
                AppendOrUpdate(progress, p);
                progress = p;
            }
            // MinValue makes the first record count as a new day, so the first day's file is
            // created with its header.
            DateTime lastOne = DateTime.MinValue;
            int index = 0;
            int valueCount = 0;
            float total = 0;
            if (list.Count > 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    var fileName2 = string.Format("{0}\\AerosolIndex_{1}_.{2}", path, list[i].AccquiredAt.ToString("yyyyMMdd"), "txt");
                    if (list[i].AccquiredAt.Year != lastOne.Year || list[i].AccquiredAt.Month != lastOne.Month || list[i].AccquiredAt.Day != lastOne.Day)
                    {
                        // Opened with append set to false, so a day file left by an earlier export
                        // is overwritten and restarts with the header line.
                        using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fileName2, false))
                        {
                            sw.WriteLine(string.Format("{0} {1}", "时间", "AerosolIndex"));
                        }
                    }
                    // A change of date or hour from the previous record flushes the average of the
                    // records collected so far, stamped with the previous record's hour, into the
                    // previous record's file. The first record has nothing to flush.
                    if (i > 0 && (lastOne.Date != list[i].AccquiredAt.Date || lastOne.Hour != list[i].AccquiredAt.Hour))
                    {
                        // Worked example: records at 10:05, 10:35 and 11:10 on one day. At 11:10
                        // the hour changes, so the two ten o'clock ratios are averaged and written
                        // stamped 10:00:00, and 11:10 starts a new sum. If no record in an hour
                        // produced a ratio, 0f/0 gives NaN, which is written as is.
                        float value2 = total / valueCount;
                        // Removes minutes and seconds so the line carries the start of the hour;
                        // milliseconds remain, but the output format omits them.
                        var timeStamp2 = lastOne.AddMinutes(-lastOne.Minute).AddSeconds(-lastOne.Second);
                        using (System.IO.StreamWriter sw = new System.IO.StreamWriter(string.Format("{0}\\AerosolIndex_{1}_.{2}", path, timeStamp2.ToString("yyyyMMdd"), "txt"), true))
                        {
                            sw.WriteLine(string.Format("{0} {1}", timeStamp2.ToString("yyyy-MM-dd HH:mm:ss"), value2));
                        }
                        valueCount = 0;
                        total = 0;
                    }
                    try
                    {
                        // Ratio for one record: the first value of Data[0] divided by the largest
                        // non-NaN value of Data[1]. Max throws InvalidOperationException when
                        // every value is NaN or the array is empty, and a missing entry throws
                        // too; such records add nothing to the sum but still move lastOne and the
                        // progress.
                        float v1 = list[i].Data[1].ToFloatArray().Where(p => !float.IsNaN(p)).Max();
                        float v2 = list[i].Data[0].ToFloatArray()[0];
                        total += (v2 / v1);
                        valueCount++;
                    }
                    catch (InvalidOperationException)
                    {

                    }
                    catch (Exception)
                    {
                    }

                    index++;
                    // Percent of records processed; with 3 records this gives 33, then 66, then
                    // 100.
                    if (progressCallback != null) progressCallback((int)((float)index / list.Count * 100));
                    // Set after the day and hour checks, so the next record is compared against
                    // this one.
                    lastOne = list[i].AccquiredAt;
                }
                // The last hour never meets a following record, so it is flushed here; in the
                // example above, the 11:10 record is written stamped 11:00:00.
                float value = total / valueCount;
                var timeStamp = lastOne.AddMinutes(-lastOne.Minute).AddSeconds(-lastOne.Second);
                var fileName = string.Format("{0}\\AerosolIndex_{1}_.{2}", path, timeStamp.ToString("yyyyMMdd"), "txt");
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fileName, true))
                {
                    sw.WriteLine(string.Format("{0} {1}", timeStamp.ToString("yyyy-MM-dd HH:mm:ss"), value));
                }
            }
        }

        /// <summary>
        /// Re-enables the buttons after the worker finishes, or directly when the export stops for
        /// want of a folder.
        /// </summary>
        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            btnConnect.IsEnabled = true;
            btnSelectPath.IsEnabled = true;
            btnExport.IsEnabled = true;
        }

        private void bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Can be called from the worker thread because the change is queued on the dispatcher in
        /// call order. An empty oldStr appends newStr as a new line; otherwise every occurrence of
        /// oldStr in the log becomes newStr, which is how the download counter updates in place.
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
