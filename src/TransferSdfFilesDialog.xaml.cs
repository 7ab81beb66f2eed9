/*
 * Imports SQL Server Compact .sdf files from a chosen folder into the tbl_data table of a
 * LidarWareDB database on the server named by DevName. The Transfer button checks both inputs,
 * then a BackgroundWorker walks the folder's top-level files and calls Import for each .sdf file,
 * stopping at the first one that fails. Import opens the file, requires a single device row,
 * copies the raw rows in acquisition order and saves them in batches of 100. Progress and errors
 * go into a log buffer through AppendOrUpdate, which applies each change on the UI thread.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data.SqlServerCe;
using System.IO;
using PMTracer.AutoTools.Common;
using PMTracer.DB;

namespace RenriTor.ExportRawDataTools
{
    /// <summary>
    /// TransferSdfFilesDialog.xaml 的交互逻辑
    /// </summary>
    public partial class TransferSdfFilesDialog : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Both properties default to an empty string, which the IsNullOrEmpty checks in Transfer
        /// reject with a log message.
        /// </summary>
        public static readonly DependencyProperty SourcePathProperty =
            DependencyProperty.Register("SourcePath", typeof(string), typeof(TransferSdfFilesDialog), new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty DevNameProperty =
            DependencyProperty.Register("DevName", typeof(string), typeof(TransferSdfFilesDialog), new PropertyMetadata(string.Empty));

        private StringBuilder _sbLog = new StringBuilder();

        public TransferSdfFilesDialog()
        {
            InitializeComponent();
        }

        public string SourcePath
        {
            get { return (string)GetValue(SourcePathProperty); }
            set { SetValue(SourcePathProperty, value); }
        }

        public string DevName
        {
            get { return (string)GetValue(DevNameProperty); }
            set { SetValue(DevNameProperty, value); }
        }

        private void BtnSelectSourcePath_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SourcePath = fbd.SelectedPath;
            }
        }

        private void BtnTransfer_Click(object sender, RoutedEventArgs e)
        {
            // Missing input is reported in the log, not in a message box, and nothing starts.
            if (string.IsNullOrEmpty(SourcePath))
            {
                this.AppendOrUpdate(string.Empty, string.Format("[{0}] 请选择要导入的数据目录", DateTime.Now.ToString()));
                return;
            }

            if(string.IsNullOrEmpty(DevName))
            {
                this.AppendOrUpdate(string.Empty, string.Format("[{0}] 请选择要导入的设备编号", DateTime.Now.ToString()));
                return;
            }

            // Only files directly in the folder are listed, not files in subfolders; they are
            // taken on the UI thread before the worker starts.
            string[] files = System.IO.Directory.GetFiles(SourcePath);
            // DevName is copied because the worker thread cannot read the dependency property.
            string devName = DevName;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (a, b) =>
            {
                // No RunWorkerCompleted handler is attached, so this catch is the only place an
                // exception from Import is reported, such as SingleOrDefault finding more than one
                // device row. The exception also ends the loop over the remaining files.
                try
                {
                    foreach (var file in files)
                    {
                        // This is an exact, case-sensitive match, so a file ending in ".SDF" is
                        // skipped.
                        if (System.IO.Path.GetExtension(file) == ".sdf")
                        {
                            this.AppendOrUpdate(string.Empty, string.Format("[{0}] 开始导入数据文件: {1}", DateTime.Now.ToString(), file)); 
                            bool isSuccessful = Import(file, devName);
                            if (!isSuccessful)
                            {
                                // A false result stops the loop, so later files are not imported
                                // after one fails validation.
                                break;
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    this.AppendOrUpdate(string.Empty, string.Format("[{0}] 转换出现异常: {1} \r\n{2}", DateTime.Now.ToString(), exp.Message, exp.StackTrace));  
                }
            };

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Returns true only when the file exists, holds a valid database and has exactly one
        /// device row, even if it has no raw rows. A missing file returns false without a log
        /// message.
        /// </summary>
        private bool Import(string file, string devName)
        {
            bool isSuccessful = false;
            SqlCeConnectionStringBuilder ceConnStrBld = new SqlCeConnectionStringBuilder 
            { 
                DataSource = file
            };

            if (File.Exists(file))
            {
                using (SqlCeConnection conn = new SqlCeConnection(ceConnStrBld.ConnectionString))
                {
                    using (var dataFile = new ImportExportDataFile(conn))
                    {
                        if (dataFile.DatabaseExists())
                        {
                            var device = dataFile.DeviceInfo.SingleOrDefault();
                            if (device != null)
                            {
                                // devName is used as the SQL Server data source, with Windows
                                // integrated security.
                                string strConn = string.Format("Data Source={0};Initial Catalog=LidarWareDB;Integrated Security=True", devName);
                                using (var context = new tbl_dataDataContext(strConn))
                                {
                                    // Sorting by AcquiredAt means rows are inserted in time order.
                                    var raws = dataFile.ExportedRawData.OrderBy(raw=>raw.AcquiredAt);
                                    if (raws != null)
                                    {
                                        int index = 0;
                                        string oldInfo = string.Empty;
                                        string newInfo = string.Empty;
                                        foreach (var raw in raws)
                                        {
                                            index++;
                                            // Each source row maps field by field to a new
                                            // tbl_data entity. The four weather values become null
                                            // when they are NaN, so 12.5 stays 12.5 while NaN and
                                            // null both become null.
                                            tbl_data data = new tbl_data
                                            { 
                                                A =  raw.A,
                                                B =  raw.B,
                                                acquiredAt = raw.AcquiredAt,
                                                latitude = raw.Latitude,
                                                longitude = raw.Longitude,
                                                altitude = raw.Altitude,
                                                atomPressure = raw.AtomPressure,
                                                cumulativeFrequency = raw.CumulativeFrequency,
                                                energy = raw.Energy,
                                                heading = raw.Heading,
                                                humidity = raw.Humidity,
                                                innerHumidity = raw.InnerHumidity,
                                                innerTemperature = raw.InnerTemperature,
                                                laserTemperature = raw.LaserTemperature,
                                                pitch = raw.Pitch,
                                                resolution = raw.Resolution,
                                                temperature = raw.Temperature,
                                                dewPoint = raw.DewPoint == null ? null : (!float.IsNaN((float)raw.DewPoint) ? (float?)raw.DewPoint : null),
                                                rainRate = raw.RainRate == null ? null : (!float.IsNaN((float)raw.RainRate) ? (float?)raw.RainRate : null),
                                                windDirection  = raw.WindDirection == null ? null : (!float.IsNaN((float)raw.WindDirection) ? (float?)raw.WindDirection : null),
                                                windSpeed = raw.WindSpeed == null ? null : (!float.IsNaN((float)raw.WindSpeed) ? (float?)raw.WindSpeed : null)
                                            };
                                            context.tbl_data.InsertOnSubmit(data);
                                            // Changes are submitted every 100 rows, so with 250
                                            // rows the submits happen at 100 and 200 and the final
                                            // SubmitChanges below writes the last 50.
                                            if (index % 100 == 0) { context.SubmitChanges(); }
                                            newInfo = string.Format("[{0}] 导入雷达数据 [{1}]", DateTime.Now.ToString(), index);
                                            // The counter line is replaced in place; every newInfo
                                            // has a fresh timestamp, so replacing the exact
                                            // previous text updates only that line.
                                            this.AppendOrUpdate(oldInfo, newInfo);
                                            oldInfo = newInfo;
                                        }
                                        context.SubmitChanges();
                                        newInfo = string.Format("[{0}] 导入雷达数据完毕", DateTime.Now.ToString());
                                        this.AppendOrUpdate(string.Empty, newInfo);
                                    }
                                }
                                isSuccessful = true;
                            }
                            else
                            {
                                this.AppendOrUpdate(string.Empty, string.Format("[{0}] 无法找到设备信息，请重新选择文件", DateTime.Now.ToString())); 
                                isSuccessful = false;
                            }
                        }
                        else
                        {
                            this.AppendOrUpdate(string.Empty, string.Format("[{0}] 不是有效的数据文件，请重新选择文件",DateTime.Now.ToString())); 
                            isSuccessful = false;
                        }
                    }
                    conn.Dispose();
                }
            }
            return isSuccessful;
        }

        /// <summary>
        /// Works like the copy in the overlap dialog: an empty oldStr appends a line, otherwise
        /// every occurrence of oldStr is replaced, and the text box is refreshed on the UI thread
        /// in the order the calls were posted.
        /// </summary>
        private void AppendOrUpdate(string oldStr, string newStr)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (string.IsNullOrEmpty(oldStr))
                    {
                        _sbLog.AppendLine(newStr);
                    }
                    else
                    {
                        _sbLog.Replace(oldStr, newStr);
                    }

                    _txtOutput.Text = _sbLog.ToString();
                }));
        }
    }
}
