/*
 * WPF dialog that connects to a remote by name through the Proxy singleton, lets the user pick an
 * output folder, and exports raw lidar records for a chosen time range. For each record it calls
 * the text exporter twice, once for channel A and once for channel B. The export runs in a
 * BackgroundWorker. DoWork first reads every record into a list, then writes them, posting log
 * lines to the UI thread with Dispatcher.BeginInvoke and reporting a percentage after each record.
 * The completion handler logs a fatal error and re-enables the inputs. The shared log in _sbLog is
 * only touched on the UI thread and is copied whole into _txtOutput after each message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Windows;

using LidarWare.Tools;
using LidarWare.Controls.WPF;

using PMTracer.AutoTools.Common;
using PMTracer.DB;

namespace RenriTor.ExportRawDataTools
{
    /// <summary>
    /// LocalExportForOverlapDialog.xaml 的交互逻辑
    /// </summary>
    public partial class LocalExportForOverlapDialog
    {
        #region Define property

        /// <summary>
        /// 输出目录属性
        /// </summary>
        public static readonly DependencyProperty SavedPathProperty =
            DependencyProperty.Register("SavedPath", typeof(string), typeof(LocalExportForOverlapDialog), new UIPropertyMetadata(null));
        /// <summary>
        /// 输出目录属性
        /// </summary>
        public string SavedPath
        {
            get { return (string)GetValue(SavedPathProperty); }
            set { SetValue(SavedPathProperty, value); }
        }
        /// <summary>
        /// 累积环境名称属性
        /// </summary>
        public static readonly DependencyProperty RemoterNameProperty =
            DependencyProperty.Register("RemoterName", typeof(string), typeof(LocalExportForOverlapDialog), new UIPropertyMetadata(null));
        /// <summary>
        /// 累积环境名称属性
        /// </summary>
        public string RemoterName
        {
            // Copied into Proxy.Instance.URLString before every Connect call, so a connect or an
            // export always uses the name shown at that moment.
            get { return (string)GetValue(RemoterNameProperty); }
            set { SetValue(RemoterNameProperty, value); }
        }


        #endregion

        #region Init string builder

        /// <summary>
        /// 输出信息的字符串生成器
        /// </summary>
        StringBuilder _sbLog = new StringBuilder();

        #endregion

        #region Create dialog

        public LocalExportForOverlapDialog()
        {
            InitializeComponent();
        }

        #endregion

        #region Button Event

        /// <summary>
        /// Only shows the connect result to the user. The export button sets the name and connects
        /// again on its own, so pressing this first is not required.
        /// </summary>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            //连接累积环境
            Proxy.Instance.URLString = RemoterName;
            // Any result other than XError.Success gets the same "not in list" message, whatever
            // the real cause of the failure.
            XError error = Proxy.Instance.Connect();

            if (error != XError.Success)
                MessageBox.Show("设备名称不在列表中");
            else
                MessageBox.Show("设备连接成功");
        }

        private void btnSelectPath_Click(object sender, RoutedEventArgs e)
        {
            // WinForms folder picker. If the user cancels, SavedPath keeps its previous value.
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

            if (System.Windows.Forms.DialogResult.OK == dialog.ShowDialog())
            {

                //记录导出路径
                SavedPath = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// The order of steps is: make sure an output folder is set, connect, check both dates,
        /// disable the inputs, then start the worker.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            //没有选择导出路径, 先选择再导出
            if (string.IsNullOrEmpty(SavedPath))
                btnSelectPath_Click(null, null);
            // The second check catches a cancel in the folder dialog that was just opened; in that
            // case the export stops without a message.
            if (string.IsNullOrEmpty(SavedPath))
                return;

            //连接代理服务.
            Proxy.Instance.URLString = RemoterName;
            XError error = Proxy.Instance.Connect();

            if (error != XError.Success)
                MessageBox.Show("设备名称不在列表中");
            else
            {
                //检查导出时间参数
                if (!dtpStart.SelectedDateTime.HasValue || !dtpEnd.SelectedDateTime.HasValue)
                {
                    // This check comes after the connect, so a missing date is only reported once
                    // the connection has succeeded.
                    MessageBox.Show("开始时间或结束时间为空");
                    return;
                }

                //开始导出数据
                BackgroundWorker bgWorker = new BackgroundWorker() { WorkerSupportsCancellation = true, WorkerReportsProgress = true };
                // The worker is started from the UI thread, so both handlers run there and can
                // touch controls directly.
                bgWorker.ProgressChanged += new ProgressChangedEventHandler(bgWorker_ProgressChanged);
                bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);

                //禁止控制对象
                btnConnect.IsEnabled = false;
                // These controls stay disabled until RunWorkerCompleted, which blocks a second
                // export or a host change while one is running.
                btnSelectPath.IsEnabled = false;
                btnExport.IsEnabled = false;
                txtHost.IsEnabled = false;
                // The bar range matches the 0 to 100 values passed to ReportProgress.
                progressBar.Maximum = 100;
                progressBar.Minimum = 0;
                progressBar.Value = 0;

                // The path and dates are copied into locals on the UI thread, because dependency
                // properties and the date pickers throw if read from the worker thread.
                string savedPath = SavedPath;
                DateTime start = dtpStart.SelectedDateTime.Value;
                DateTime end = dtpEnd.SelectedDateTime.Value;
                bgWorker.DoWork += (a, b) =>
                {
                    // BeginLoadData sets the time range on the proxy, and each ReadNext then
                    // returns one record until it returns null.
                    Proxy.Instance.BeginLoadData(start, end);

                    LidarRawData raw;
                    // Every record is buffered before any file is written, so the total count is
                    // known for the percentage. Memory grows with the size of the time range.
                    List<LidarRawData> lst = new List<LidarRawData>();

                    while ((raw = Proxy.Instance.ReadNext()) != null)
                    {
                        lst.Add(raw);
                    }

                    int count = 0;

                    foreach (var o in lst)
                    {
                        //Export A
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // This lambda reads SavedPath itself, which is allowed because it runs
                            // on the UI thread through the dispatcher.
                            _sbLog.AppendLine(string.Format("[{0}] 导出A通道[{1}]数据，目录 \"{2}\"", DateTime.Now.ToString(), o.AcquiredAt.ToString(), SavedPath));
                            _txtOutput.Text = _sbLog.ToString();
                        }));

                        // Each channel has its own try block: a failure on channel A is logged,
                        // and channel B and later records are still exported.
                        try
                        {
                            // The algorithm array and the data array each hold a single entry, so
                            // this call exports channel A only.
                            int[] dataA = o.ABin.ToInt32Array();
                            ExportFileBuilderEx.MakeTXTForOverlap(savedPath, ExportFileType.BackgroundCorrected, o.AcquiredAt, Proxy.Instance.ID, o.Heading, o.Pitch, o.Location.Latitude, o.Location.Longitude, o.Location.Altitude, o.Energy, o.Temperature, o.Humidity, o.LaserTemperature, o.InnerTemperature, o.InnerHumidity, o.AtomPressure, o.NumberOfPhoton, o.RainRate, o.WindDirection, o.WindSpeed, o.DewPoint, new Algrithm[] { Algrithm.AverageA }, new object[] { dataA }, o.Resolution);

                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                _sbLog.AppendLine(string.Format("[{0}] -------- 导出A通道[{1}]数据操作完成 --------", DateTime.Now.ToString(), o.AcquiredAt.ToString()));
                                _txtOutput.Text = _sbLog.ToString();
                            }));
                        }
                        catch (Exception exp)
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                _sbLog.AppendLine(string.Format("[{0}] 导出A通道[{1}]数据操作异常：", DateTime.Now.ToString(), o.AcquiredAt.ToString()));
                                _sbLog.AppendLine(exp.Message);
                                _txtOutput.Text = _sbLog.ToString();
                            }));
                        }

                        //Export B
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            _sbLog.AppendLine(string.Format("[{0}] 导出B通道[{1}]数据，目录 \"{2}\"", DateTime.Now.ToString(), o.AcquiredAt.ToString(), SavedPath));
                            _txtOutput.Text = _sbLog.ToString();
                        }));
                        try
                        {
                            int[] dataB = o.BBin.ToInt32Array();
                            ExportFileBuilderEx.MakeTXTForOverlap(savedPath, ExportFileType.BackgroundCorrected, o.AcquiredAt, Proxy.Instance.ID, o.Heading, o.Pitch, o.Location.Latitude, o.Location.Longitude, o.Location.Altitude, o.Energy, o.Temperature, o.Humidity, o.LaserTemperature, o.InnerTemperature, o.InnerHumidity, o.AtomPressure, o.NumberOfPhoton, o.RainRate, o.WindDirection, o.WindSpeed, o.DewPoint, new Algrithm[] { Algrithm.AverageB }, new object[] { dataB }, o.Resolution);

                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                _sbLog.AppendLine(string.Format("[{0}] -------- 导出B通道[{1}]数据操作完成 --------", DateTime.Now.ToString(), o.AcquiredAt.ToString()));
                                _txtOutput.Text = _sbLog.ToString();
                            }));
                        }
                        catch (Exception exp)
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                _sbLog.AppendLine(string.Format("[{0}]导出B通道[{1}]数据异常：", DateTime.Now.ToString(), o.AcquiredAt.ToString()));
                                _sbLog.AppendLine(exp.Message);
                                _txtOutput.Text = _sbLog.ToString();
                            }));
                        }

                        count++;
                        // For example, with 3 records the reported values are 33, 66 and 100,
                        // because the float result is truncated to an int. An empty list never
                        // enters the loop, so there is no division and no report.
                        bgWorker.ReportProgress((int)(((float)count) / lst.Count * 100));
                    }
                };

                bgWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on the UI thread once the worker ends, whether it finished or threw, logs an error
        /// that ended it, and re-enables the inputs the export turned off.
        /// </summary>
        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only exceptions that escape DoWork land here, such as ones from BeginLoadData or
            // ReadNext. Per-channel export errors are caught and logged inside the loop.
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

        private void bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressPercentage is already within the 0 to 100 range set on the bar when the
            // export began.
            progressBar.Value = e.ProgressPercentage;
        }


        #endregion
    }
}
