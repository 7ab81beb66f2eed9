/*
 * Lets the user pick a SQL Server Compact (.sdf) file, checks it, and copies its raw lidar rows
 * into the AQAS database through LINQ to SQL. Choosing a file starts a background check that opens
 * the file, requires a device row and reports how many scan rows it holds. The import button
 * starts a second BackgroundWorker that reads ExportedRawData ordered by AcquiredAt, maps each row
 * to lidar_data and submits the rows in batches. Both workers share one completion handler that
 * logs errors. All status text goes through AppendOrUpdate, which edits a shared log on the UI
 * thread.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using AQAS.DB;
using PMTracer.AutoTools.Common;
using WinForms = System.Windows.Forms;

namespace RenriTor.ExportRawDataTools
{
    /// <summary>
    /// ImportDataDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ImportDataDialog : UserControl
    {
        /// <summary>
        /// Backing store for ImportPath, defaulting to an empty string; the dialog button sets it
        /// and both the check and the import read it.
        /// </summary>
        public static readonly DependencyProperty ImportPathProperty =
            DependencyProperty.Register("ImportPath", typeof(string), typeof(ImportDataDialog), new UIPropertyMetadata(string.Empty));

        #region 构造函数

        /// <summary>
        /// Whole log text shown in _txtOutput; it is only changed inside the dispatcher callback in
        /// AppendOrUpdate, so it is only touched on the UI thread.
        /// </summary>
        private readonly StringBuilder _sbLog = new StringBuilder();

        public ImportDataDialog()
        {
            InitializeComponent();
        }

        public string ImportPath
        {
            get { return (string)GetValue(ImportPathProperty); }
            set { SetValue(ImportPathProperty, value); }
        }

        #endregion

        private void BtnSelectPath_Click(object sender, RoutedEventArgs e)
        {
            WinForms.OpenFileDialog fileDialog = new WinForms.OpenFileDialog
                {
                    Filter = "PMTracer 数据文件|*.sdf",
                };

            // Only an OK result stores the path and checks it; cancelling keeps the previous path
            // and logs nothing.
            if (fileDialog.ShowDialog() == WinForms.DialogResult.OK)
            {
                this.ImportPath = fileDialog.FileName;

                this.CheckDataFile();
            }
        }

        private void CheckDataFile()
        {
            // Empty and missing paths are reported at once on the UI thread; only an existing file
            // is opened, in the background.
            if (string.IsNullOrEmpty(this.ImportPath))
                this.AppendOrUpdate(string.Empty, string.Format("[{0}] 请选择要导入的数据文件", DateTime.Now.ToString()));
            else if (!File.Exists(this.ImportPath))
                this.AppendOrUpdate(string.Empty, string.Format("[{0}] 要导入的文件不存在", DateTime.Now.ToString()));
            else
            {
                // The path is copied here because a dependency property can only be read on the
                // thread that owns the control, not inside DoWork.
                string dataFileName = this.ImportPath;

                BackgroundWorker work = new BackgroundWorker();
                work.RunWorkerCompleted += Work_RunWorkerCompleted;
                work.DoWork += (sender, obj) =>
                    {
                        this.AppendOrUpdate(string.Empty, string.Format("[{0}] 验证文件 ... ", DateTime.Now.ToString()));

                        // Both limits are in megabytes; the same settings are used again in
                        // Import.
                        SqlCeConnectionStringBuilder connStr = new SqlCeConnectionStringBuilder
                            {
                                TempFileMaxSize = 1024,
                                MaxDatabaseSize = 1024,
                                DataSource = dataFileName
                            };
                        using (SqlCeConnection conn = new SqlCeConnection(connStr.ConnectionString))
                        {
                            using (ImportExportDataFile dataCtx = new ImportExportDataFile(conn))
                            {
                                // A file that opens but fails DatabaseExists is reported as not
                                // being a valid data file.
                                if (dataCtx.DatabaseExists())
                                {
                                    // SingleOrDefault returns null when the DeviceInfo table is
                                    // empty and throws when it has more than one row; that
                                    // exception ends the worker and is logged by
                                    // Work_RunWorkerCompleted.
                                    DeviceInfo device = dataCtx.DeviceInfo.SingleOrDefault();
                                    if (device != null)
                                    {
                                        // The count is only shown to the user; Import opens and
                                        // reads the file again itself.
                                        int countOfScan = dataCtx.ScanInfo.Count();
                                        this.AppendOrUpdate(string.Empty, string.Format("[{0}] {1} 个扫描记录 ", DateTime.Now.ToString(), countOfScan));
                                    }
                                    else
                                    {
                                        this.AppendOrUpdate(string.Empty, string.Format("[{0}] 无法找到设备信息，请重新选择文件", DateTime.Now.ToString()));
                                    }
                                }
                                else
                                {
                                    this.AppendOrUpdate(string.Empty, string.Format("[{0}] 不是有效的数据文件，请重新选择文件", DateTime.Now.ToString()));                                    
                                }
                            }
                        }
                    };
                work.RunWorkerAsync();
            }
        }

        private void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            // Read on the UI thread for the same reason as in CheckDataFile; the existence check
            // happens inside Import.
            string file = this.ImportPath;

            BackgroundWorker work = new BackgroundWorker();
            // Sharing the completion handler means an exception thrown during the import, such as
            // from a failed SubmitChanges, is logged and not lost.
            work.RunWorkerCompleted += Work_RunWorkerCompleted;
            work.DoWork += (a, b) =>
                {
                    this.Import(file);
                };
            work.RunWorkerAsync();
        }

        /// <summary>
        /// Logs the error that ended a check or an import.
        /// </summary>
        private void Work_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A null Error means the run finished without an exception; the worker code has
            // already logged its own outcome, so nothing more is added.
            if (e.Error != null)
                this.AppendOrUpdate(string.Empty, string.Format("[{0}] 操作异常：{1}", DateTime.Now.ToString(), e.Error.Message));
        }

        /// <summary>
        /// Runs on a worker thread, so all feedback goes through AppendOrUpdate. It uses the same
        /// validity and device checks as CheckDataFile before it opens the target context.
        /// </summary>
        private void Import(string file)
        {
            SqlCeConnectionStringBuilder connStr = new SqlCeConnectionStringBuilder
            {
                TempFileMaxSize = 1024,
                MaxDatabaseSize = 1024,
                DataSource = file
            };

            if (File.Exists(file))
            {
                using (SqlCeConnection conn = new SqlCeConnection(connStr.ConnectionString))
                {
                    using (ImportExportDataFile dataCtx = new ImportExportDataFile(conn))
                    {
                        if (dataCtx.DatabaseExists())
                        {
                            DeviceInfo device = dataCtx.DeviceInfo.SingleOrDefault();
                            if (device != null)
                            {
                                using (AQASDBDataContext aqasCtx = new AQASDBDataContext())
                                {
                                    // Ordering by AcquiredAt makes the rows reach the target in
                                    // acquisition order.
                                    IOrderedQueryable<ExportedRawData> lstLidarDatum = dataCtx.ExportedRawData.OrderBy(raw => raw.AcquiredAt);
                                    if (lstLidarDatum != null)
                                    {
                                        // tick counts the rows read so far; oldStr holds the last
                                        // progress line so the next one can replace it in place.
                                        int tick = 0;
                                        string oldStr = string.Empty;
                                        string newStr = string.Empty;

                                        foreach (ExportedRawData datum in lstLidarDatum)
                                        {
                                            tick++;
                                            
                                            // Fields are copied one to one, except the four
                                            // nullable readings, where NaN becomes null: a
                                            // DewPoint of NaN stores null, 12.5 stores 12.5, and
                                            // null stays null.
                                            lidar_data lidarDatum = new lidar_data
                                                {
                                                    A = datum.A,
                                                    B = datum.B,
                                                    acquiredAt = datum.AcquiredAt,
                                                    acquiredFrom = datum.AcquiredFrom,
                                                    latitude = datum.Latitude,
                                                    longitude = datum.Longitude,
                                                    altitude = datum.Altitude,
                                                    atomPressure = datum.AtomPressure,
                                                    cumulativeFrequency = datum.CumulativeFrequency,
                                                    dewPoint = datum.DewPoint.HasValue ? (float.IsNaN(datum.DewPoint.Value) ? (float?)null : datum.DewPoint.Value) : null,
                                                    energy = datum.Energy,
                                                    heading = datum.Heading,
                                                    humidity = datum.Humidity,
                                                    innerHumidity = datum.InnerHumidity,
                                                    innerTemperature = datum.InnerTemperature,
                                                    laserTemperature = datum.LaserTemperature,
                                                    pitch = datum.Pitch,
                                                    rainRate = datum.RainRate.HasValue ? (float.IsNaN(datum.RainRate.Value) ? (float?)null : datum.RainRate.Value) : null,
                                                    resolution = datum.Resolution,
                                                    temperature = datum.Temperature,
                                                    windDirection = datum.WindDirection.HasValue ? (float.IsNaN(datum.WindDirection.Value) ? (float?)null : datum.WindDirection.Value) : null,
                                                    windSpeed = datum.WindSpeed.HasValue ? (float.IsNaN(datum.WindSpeed.Value) ? (float?)null : datum.WindSpeed.Value) : null
                                                };
                                            aqasCtx.lidar_datas.InsertOnSubmit(lidarDatum);

                                            // Rows are sent every 100 inserts. For 250 rows,
                                            // submits happen at ticks 100 and 200, and the last 50
                                            // go in the final SubmitChanges below.
                                            if (tick % 100 == 0)
                                                aqasCtx.SubmitChanges();

                                            // The count and time differ on every row, so each
                                            // progress line replaces the previous one instead of
                                            // adding a new log line.
                                            newStr = string.Format("[{0}] 导入雷达数据 [{1}]", DateTime.Now.ToString(), tick);
                                            this.AppendOrUpdate(oldStr, newStr);
                                            oldStr = newStr;
                                        }
                                        // Sends the remaining rows, fewer than 100; if none are
                                        // pending it has nothing to send.
                                        aqasCtx.SubmitChanges();

                                        newStr = string.Format("[{0}] 导入雷达数据完毕", DateTime.Now.ToString());
                                        // An empty oldStr appends, so the last progress line stays
                                        // above this completion line.
                                        this.AppendOrUpdate(string.Empty, newStr);
                                    }
                                }
                            }
                            else
                            {
                                this.AppendOrUpdate(string.Empty, string.Format("[{0}] 无法找到设备信息，请重新选择文件", DateTime.Now.ToString()));
                            }
                        }
                        else
                        {
                            this.AppendOrUpdate(string.Empty, string.Format("[{0}] 不是有效的数据文件，请重新选择文件", DateTime.Now.ToString()));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Safe to call from any thread. BeginInvoke queues the edit to the UI thread without
        /// waiting, and calls queued at the same priority run in the order they were made. An empty
        /// oldStr appends newStr as a new line. Otherwise every occurrence of oldStr in the log is
        /// replaced with newStr, so the text passed in must match the text shown.
        /// </summary>
        private void AppendOrUpdate(string oldStr, string newStr)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (string.IsNullOrEmpty(oldStr))
                        _sbLog.AppendLine(newStr);
                    else
                        _sbLog.Replace(oldStr, newStr);

                    // The whole log is written back to the text box on every call, including each
                    // per-row progress update.
                    _txtOutput.Text = _sbLog.ToString();
                }));
        }
    }
}
