/*
 * Runs a WPF panel that pulls lidar records for one named device from a remote service over a
 * chosen time range and writes them to disk. The output can be text or CSV, SQL Server Compact
 * database files, fixed-layout binary profiles, or JSON with derived results. The user picks a
 * file type and a destination through radio buttons and dialogs. The export button then logs in,
 * resolves the device name to an ID, and hands the matching export method to a BackgroundWorker.
 * Each export method opens a query on the shared MXProxy client with BeginQueryData, drains it
 * with GetNextData until null, and writes the records while reporting a percentage, with log lines
 * reaching the UI thread through AppendOrUpdate.
 */
using AVORS.Common;
using CalculateInterface;
using DataLoader;
using LidarWare.Controls.WPF;
using LidarWare.Tools;
using Newtonsoft.Json;
using PMTMX;
using PMTracer.AutoTools.Common;
using PMTracer.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace RenriTor.ExportRawDataTools
{
    /// <summary>
    /// Interaction logic for ExportDataDialog.xaml
    /// </summary>
    public partial class ExportDataDialog : UserControl
    {
        /// <summary>
        /// Dependency properties back the destination folder, destination file, free-text comment
        /// and device name. All four default to null, so the first export asks for a destination
        /// when none has been picked yet.
        /// </summary>
        public static readonly DependencyProperty SavedPathProperty = DependencyProperty.Register("SavedPath", typeof(string), typeof(ExportDataDialog), new UIPropertyMetadata(null));
        public static readonly DependencyProperty SavedFileProperty = DependencyProperty.Register("SavedFile", typeof(string), typeof(ExportDataDialog), new UIPropertyMetadata(null));
        public static readonly DependencyProperty CommentProperty = DependencyProperty.Register("Comment", typeof(string), typeof(ExportDataDialog), new UIPropertyMetadata(null));
        public static readonly DependencyProperty RemoterNameProperty = DependencyProperty.Register("RemoterName", typeof(string), typeof(ExportDataDialog), new UIPropertyMetadata(null));
        /// <summary>
        /// FileType defaults to Txt and calls OnFileTypePropertyChanged whenever its value changes,
        /// which rearranges the destination controls through UpdateUIByFileType.
        /// </summary>
        public static readonly DependencyProperty FileTypeProperty = DependencyProperty.Register("FileType", typeof(PMTracer.AutoTools.Common.ExportFileType), typeof(ExportDataDialog), new UIPropertyMetadata(PMTracer.AutoTools.Common.ExportFileType.Txt, new PropertyChangedCallback(OnFileTypePropertyChanged)));

        /// <summary>
        /// Receives a percentage from the export methods. The export button wires it to
        /// BackgroundWorker.ReportProgress, so it is called from the worker thread.
        /// </summary>
        public delegate void ExportProgressCallback(int progress);

        /// <summary>
        /// Service proxy shared by the connect button, the export button and every export method.
        /// Each export method opens a query with BeginQueryData and reads it to the end with
        /// GetNextData before it opens the next one.
        /// </summary>
        private PMTMX.MXProxy _client = null;
        /// <summary>
        /// Log text shown in _txtOutput. It is cleared when an export starts and is changed only on
        /// the UI thread, either directly in BtnExport_Click or inside the dispatcher call made by
        /// AppendOrUpdate.
        /// </summary>
        private StringBuilder _sbLog = new StringBuilder();

        /// <summary>
        /// Holds every value of the Algrithm enum, read once through Enum.GetValues when the type
        /// is first used.
        /// </summary>
        private static LidarWare.Tools.Algrithm[] TotalAlgorithms = (LidarWare.Tools.Algrithm[])Enum.GetValues(typeof(LidarWare.Tools.Algrithm));
        /// <summary>
        /// Eleven algorithm values. NoneDignosticWithScan below holds the first eight of them,
        /// leaving out AOD, Visibility and AerosolExpression.
        /// </summary>
        private static LidarWare.Tools.Algrithm[] NoneDignostic = new Algrithm[]
        {
           Algrithm.RCEstimator,Algrithm.MergeLidar,Algrithm.BackScattering,Algrithm.HSRLDepolar,
            Algrithm.ExtinctionAOD,Algrithm.PBL,Algrithm.Cloud,Algrithm.FogBase,
            Algrithm.AOD, Algrithm.Visibility,Algrithm.AerosolExpression
        };
        private static LidarWare.Tools.Algrithm[] NoneDignosticWithScan = new Algrithm[]
        {
          Algrithm.RCEstimator,Algrithm.MergeLidar,Algrithm.BackScattering,Algrithm.HSRLDepolar,
            Algrithm.ExtinctionAOD,Algrithm.PBL,Algrithm.Cloud,Algrithm.FogBase
        };

        public ExportDataDialog() : base()
        {
            this.InitializeComponent();
            // The service address comes from the application settings and is read once here, so a
            // changed setting only takes effect in a dialog built after the change.
            _client = new PMTMX.MXProxy();
            _client.ServiceURL = Properties.Settings.Default.Server;
            // A PropertyChangedCallback does not run for a property's default value, so the layout
            // for the default Txt type is applied by hand here.
            UpdateUIByFileType(this.FileType);
        }

        /// <summary>
        /// Selects which records a JSON export includes. It is set by the four data-type radio
        /// buttons and read only in ExportDataAsJson, where any value other than Scan, Sailing or
        /// Fixed falls through to the all-records path.
        /// </summary>
        public ExportDataType Type { get; set; }

        public string SavedPath
        {
            get { return (string)GetValue(SavedPathProperty); }
            set { SetValue(SavedPathProperty, value); }
        }
        public string SavedFile
        {
            get { return (string)GetValue(SavedFileProperty); }
            set { SetValue(SavedFileProperty, value); }
        }
        public string Comment
        {
            get { return (string)GetValue(CommentProperty); }
            set { SetValue(CommentProperty, value); }
        }
        public string RemoterName
        {
            get { return (string)GetValue(RemoterNameProperty); }
            set { SetValue(RemoterNameProperty, value); }
        }
        public PMTracer.AutoTools.Common.ExportFileType FileType
        {
            get { return (PMTracer.AutoTools.Common.ExportFileType)GetValue(FileTypeProperty); }
            set { SetValue(FileTypeProperty, value); }
        }

        /// <summary>
        /// Static callback required by the registration; it casts the sender back to the dialog and
        /// forwards the new value to the instance method.
        /// </summary>
        private static void OnFileTypePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ExportDataDialog dlg = (ExportDataDialog)sender;
            dlg.OnFileTypeChanged((PMTracer.AutoTools.Common.ExportFileType)args.NewValue);
        }

        private void OnFileTypeChanged(PMTracer.AutoTools.Common.ExportFileType fileType)
        {
            UpdateUIByFileType(fileType);
        }

        /// <summary>
        /// Every branch clears SavedPath and the path text box, so switching the file type makes
        /// the user pick a folder again, while SavedFile is left as it was. Hidden keeps a
        /// control's layout space and Collapsed gives it up.
        /// </summary>
        private void UpdateUIByFileType(PMTracer.AutoTools.Common.ExportFileType fileType)
        {
            switch (fileType)
            {
                // Text and CSV exports go to a folder and take neither a comment nor a data-type
                // choice.
                case PMTracer.AutoTools.Common.ExportFileType.Txt:
                case PMTracer.AutoTools.Common.ExportFileType.Csv:
                    this.SavedPath = null;
                    this.txtPath.Text = null;
                    this.txtLocation.Text = "导出到目录";
                    this.exportDataTypeList.Visibility = System.Windows.Visibility.Collapsed;
                    this.commentPanel.Visibility = System.Windows.Visibility.Collapsed;
                    this.txtPath.Visibility = System.Windows.Visibility.Visible;
                    this.txtFileName.Visibility = System.Windows.Visibility.Hidden;
                    break;
                // A single-file SDF export shows the file name box instead of the folder box. It
                // also shows the comment panel, because ExportRawData stores the comment in the
                // new database.
                case PMTracer.AutoTools.Common.ExportFileType.Sdf:
                    this.SavedPath = null;
                    this.txtPath.Text = null;
                    this.txtLocation.Text = "导出到文件";
                    this.exportDataTypeList.Visibility = System.Windows.Visibility.Collapsed;
                    this.commentPanel.Visibility = System.Windows.Visibility.Visible;
                    this.txtPath.Visibility = System.Windows.Visibility.Hidden;
                    this.txtFileName.Visibility = System.Windows.Visibility.Visible;
                    break;
                // The per-day SDF and binary exports write many files into one folder. The comment
                // panel is shown, but only the single-file SDF case of BtnExport_Click passes
                // Comment on.
                case PMTracer.AutoTools.Common.ExportFileType.SdfByDate:
                case PMTracer.AutoTools.Common.ExportFileType.Qxj:
                    this.SavedPath = null;
                    this.txtPath.Text = null;
                    this.txtLocation.Text = "导出到目录";
                    this.exportDataTypeList.Visibility = System.Windows.Visibility.Collapsed;
                    this.commentPanel.Visibility = System.Windows.Visibility.Visible;
                    this.txtPath.Visibility = System.Windows.Visibility.Visible;
                    this.txtFileName.Visibility = System.Windows.Visibility.Hidden;
                    break;
                // JSON is the only file type that shows the data-type list, whose choice becomes
                // Type.
                case PMTracer.AutoTools.Common.ExportFileType.Json:
                    this.SavedPath = null;
                    this.txtPath.Text = null;
                    this.txtLocation.Text = "导出到目录";
                    this.exportDataTypeList.Visibility = System.Windows.Visibility.Visible;
                    this.commentPanel.Visibility = System.Windows.Visibility.Visible;
                    this.txtPath.Visibility = System.Windows.Visibility.Visible;
                    this.txtFileName.Visibility = System.Windows.Visibility.Hidden;
                    break;
            }
        }

        /// <summary>
        /// Each format radio button only sets FileType; the property callback does the rest of the
        /// work.
        /// </summary>
        private void RbTXT_Checked(object sender, RoutedEventArgs e)
        {
            this.FileType = ExportFileType.Txt;
        }

        private void RbCSV_Checked(object sender, RoutedEventArgs e)
        {
            this.FileType = ExportFileType.Csv;
        }

        private void RbSDF_Checked(object sender, RoutedEventArgs e)
        {
            this.FileType = ExportFileType.Sdf;
        }

        private void RbSDFByDate_Checked(object sender, RoutedEventArgs e)
        {
            this.FileType = ExportFileType.SdfByDate;
        }

        private void RbQXJ_Checked(object sender, RoutedEventArgs e)
        {
            this.FileType = ExportFileType.Qxj;
        }

        private void RbJson_Checked(object sender, RoutedEventArgs e)
        {
            this.FileType = ExportFileType.Json;
        }

        /// <summary>
        /// Asks for a destination matching the current file type: a save-file dialog for
        /// single-file SDF, a folder browser for every other type. Cancelling leaves the earlier
        /// value untouched. BtnExport_Click calls this with null arguments when no destination has
        /// been chosen yet.
        /// </summary>
        private void BtnSelectPath_Click(object sender, RoutedEventArgs e)
        {
            switch (this.FileType)
            {
                case ExportFileType.Sdf:
                    // The filter limits the choice to .sdf names. The chosen name lands in
                    // SavedFile, and ExportRawData deletes any existing file there before it
                    // builds a new one.
                    System.Windows.Forms.SaveFileDialog dlgSaveFile = new System.Windows.Forms.SaveFileDialog()
                    {
                        AddExtension = true,
                        DefaultExt = "pmd",
                        Filter = "PMTracer 数据文件|*.sdf"
                    };
                    if (dlgSaveFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        this.SavedFile = dlgSaveFile.FileName;
                    }
                    break;
                default:
                    // Every other file type exports into a folder, and the chosen folder is stored
                    // in SavedPath.
                    System.Windows.Forms.FolderBrowserDialog dlgFolder = new System.Windows.Forms.FolderBrowserDialog();
                    if(dlgFolder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        this.SavedPath = dlgFolder.SelectedPath;
                    }
                    break;
            }
        }

        /// <summary>
        /// Checks the login and the device access without exporting anything. The ID it obtains is
        /// not kept, and BtnExport_Click repeats both steps on its own.
        /// </summary>
        private void BtnConnect_Click(object sender, RoutedEventArgs e)
        {
            if (_client.Connect() != MXReturnValue.SUCCESSFUL)
            {
                MessageBox.Show("需要用户信息登录云端");
            }
            else
            {
                // Looks the device up by RemoterName and asks for read access to its unit data.
                // The code treats a null result as a name that is not in the device list.
                var lucID = _client.Client.AccessPMTByDevName(this.RemoterName, (int)AuthorizationTypes.ReadUnitData);
                if (lucID == null)
                {
                    MessageBox.Show("设备名称不在列表中");
                }
                else
                {
                    MessageBox.Show("设备连接成功");
                }
            }
        }

        /// <summary>
        /// Validates the destination, the login, the device and the time range in that order,
        /// logging the first failure and returning. It then disables the inputs, builds a
        /// BackgroundWorker whose DoWork runs the export method for the current FileType, and
        /// starts it. The inputs are enabled again in BgWorker_RunWorkerCompleted.
        /// </summary>
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // Each export starts with an empty log, so the messages of an earlier run disappear.
            _sbLog.Clear();
            // Folder-based types need SavedPath and single-file SDF needs SavedFile. When the
            // field is empty the picker is shown, and the second empty check returns when the
            // picker was cancelled.
            switch (this.FileType)
            {
                case ExportFileType.Txt:
                case ExportFileType.Csv:
                case ExportFileType.SdfByDate:
                case ExportFileType.Qxj:
                case ExportFileType.Json:
                    if (string.IsNullOrEmpty(this.SavedPath))
                    {
                        this.BtnSelectPath_Click(null, null);
                    }
                    if (string.IsNullOrEmpty(this.SavedPath))
                    {
                        return;
                    }
                    break;
                default:
                    if (string.IsNullOrEmpty(this.SavedFile))
                    {
                        this.BtnSelectPath_Click(null, null);
                    }
                    if (string.IsNullOrEmpty(this.SavedFile))
                    {
                        return;
                    }
                    break;
            }

            // Connect is called again on every export; a successful press of the connect button is
            // not relied on.
            if (_client.Connect() != MXReturnValue.SUCCESSFUL)
            {
                _sbLog.AppendLine(string.Format("[{0}] 需要用户信息登录云端", DateTime.Now.ToString()));
                this._txtOutput.Text = _sbLog.ToString();
                return;
            }
            // lucID can be null. Its Value is captured by the worker lambdas below and passed on
            // as the unit ID.
            var lucID = _client.Client.AccessPMTByDevName(this.RemoterName, (int)AuthorizationTypes.ReadUnitData);
            if (lucID == null)
            {
                _sbLog.AppendLine(string.Format("[{0}] 设备名称不在列表中", DateTime.Now.ToString()));
                this._txtOutput.Text = _sbLog.ToString();
                return;
            }

            // Both date pickers must hold a value. Start and end are read here on the UI thread,
            // so the worker only sees plain DateTime copies.
            if (!this.dtpStart.SelectedDateTime.HasValue || !this.dtpEnd.SelectedDateTime.HasValue)
            {
                _sbLog.AppendLine(string.Format("[{0}] 开始时间或结束时间为空", DateTime.Now.ToString()));
                this._txtOutput.Text = _sbLog.ToString();
                return;
            }
            DateTime start = this.dtpStart.SelectedDateTime.Value;
            DateTime end = this.dtpEnd.SelectedDateTime.Value;
            // The algorithm parameters are fetched once, on the UI thread, and shared by every
            // record of the export. SDF files store them as XML, and the JSON export feeds them to
            // the processing step.
            var algrithmParams = _client.Client.GetAlgrithmParam();
            // WorkerReportsProgress must be true, or the ReportProgress calls inside the progress
            // callbacks throw InvalidOperationException.
            BackgroundWorker bgWorker = new BackgroundWorker()
            {
                WorkerSupportsCancellation = true,
                WorkerReportsProgress = true
            };
            // Both handlers run on the UI thread because the worker is started from it, so they
            // can touch controls directly.
            bgWorker.ProgressChanged += BgWorker_ProgressChanged;
            bgWorker.RunWorkerCompleted += BgWorker_RunWorkerCompleted;

            // Every input that could change FileType, Type, the destination or the comment is
            // locked while the worker runs.
            this.btnSelectPath.IsEnabled = false;
            this.btnExport.IsEnabled = false;
            this.rbAll.IsEnabled = false;
            this.rbFixed.IsEnabled = false;
            this.rbScan.IsEnabled = false;
            this.rbSailing.IsEnabled = false;
            this.rbTXT.IsEnabled = false;
            this.rbCSV.IsEnabled = false;
            this.rbSDF.IsEnabled = false;
            this.rbSDFByDate.IsEnabled = false;
            this.rbQXJ.IsEnabled = false;
            this.rbJson.IsEnabled = false;
            this.txtComment.IsEnabled = false;
            // The bar spans 0 to 100, matching the percentages the export methods compute.
            this.progressBar.Maximum = 100;
            this.progressBar.Minimum = 0;
            this.progressBar.Value = 0;

            // Each case copies the dependency properties it needs into locals first. A
            // DependencyObject can only be read on the thread that owns it, and DoWork runs on a
            // thread-pool thread.
            switch (this.FileType)
            {
                case ExportFileType.Txt:
                case ExportFileType.Csv:
                    {
                        if (string.IsNullOrEmpty(this.SavedPath))
                        {
                            this.BtnSelectPath_Click(null, null);
                        }
                        if (string.IsNullOrEmpty(this.SavedPath))
                        {
                            return;
                        }
                        var fileType = this.FileType;
                        var savedPath = this.SavedPath;
                        // DoWork runs on a thread-pool thread. Its try, catch and finally log a
                        // start line, any exception message and a closing line, so the worker
                        // itself always ends without an error.
                        bgWorker.DoWork += (a, b) =>
                        {
                            this.AppendOrUpdate(string.Empty, string.Format("[{0}] 导出数据，文件类型：{1}，目录 \"{2}\"", DateTime.Now.ToString(), fileType, savedPath));
                            try
                            {
                                // The callback turns each percentage into a ProgressChanged event
                                // that is raised on the UI thread.
                                this.ExportRawDataWithTXT(lucID.Value, algrithmParams, start, end, savedPath, fileType, (progress) =>
                                {
                                    bgWorker.ReportProgress(progress);
                                });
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
                    }
                    break;
                case ExportFileType.Sdf:
                    {
                        if (string.IsNullOrEmpty(this.SavedFile))
                        {
                            this.BtnSelectPath_Click(null, null);
                        }
                        if (string.IsNullOrEmpty(this.SavedFile))
                        {
                            return;
                        }
                        // SavedFile and Comment are copied for the same thread reason as above.
                        // The comment ends up in the DeviceInfo row of the new database.
                        var savedFileName = this.SavedFile;
                        var comment = this.Comment;
                        bgWorker.DoWork += (a, b) =>
                        {
                            this.AppendOrUpdate(string.Empty, string.Format("[{0}] 导出数据，文件类型：二进制，文件 \"{1}\"", DateTime.Now.ToString(), savedFileName));
                            try
                            {
                                this.ExportRawData(lucID.Value, algrithmParams, start, end, savedFileName, comment, (progress) =>
                                {
                                    bgWorker.ReportProgress(progress);
                                });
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
                    }
                    break;
                case ExportFileType.SdfByDate:
                    {
                        if (string.IsNullOrEmpty(this.SavedPath))
                        {
                            this.BtnSelectPath_Click(null, null);
                        }
                        if (string.IsNullOrEmpty(this.SavedPath))
                        {
                            return;
                        }
                        var fileType = this.FileType;
                        var savedPath = this.SavedPath;
                        bgWorker.DoWork += (a, b) =>
                        {
                            this.AppendOrUpdate(string.Empty, string.Format("[{0}] 导出数据，文件类型：{1}，目录 \"{2}\"", DateTime.Now.ToString(), fileType, savedPath));
                            try
                            {
                                // The per-day SDF export catches and logs exceptions for each day
                                // itself, so an exception reaching this catch comes from outside
                                // its day loop, such as creating the folder.
                                this.ExportRawDataByDate(lucID.Value, algrithmParams, start, end, savedPath, (progress) =>
                                {
                                    bgWorker.ReportProgress(progress);
                                });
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
                    }
                    break;
                case ExportFileType.Qxj:
                    {
                        if (string.IsNullOrEmpty(this.SavedPath))
                        {
                            this.BtnSelectPath_Click(null, null);
                        }
                        if (string.IsNullOrEmpty(this.SavedPath))
                        {
                            return;
                        }
                        var fileType = this.FileType;
                        var savedPath = this.SavedPath;
                        bgWorker.DoWork += (a, b) =>
                        {
                            this.AppendOrUpdate(string.Empty, string.Format("[{0}] 导出数据，文件类型：{1}，目录 \"{2}\"", DateTime.Now.ToString(), fileType, savedPath));
                            try
                            {
                                // The binary export names and places its files itself; savedPath
                                // is only the root folder.
                                this.ExportRawDataAsBin(lucID.Value, algrithmParams, start, end, savedPath, fileType, (progress) =>
                                {
                                    bgWorker.ReportProgress(progress);
                                });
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
                    }
                    break;
                case ExportFileType.Json:
                    {
                        if (string.IsNullOrEmpty(this.SavedPath))
                        {
                            this.BtnSelectPath_Click(null, null);
                        }
                        if (string.IsNullOrEmpty(this.SavedPath))
                        {
                            return;
                        }
                        var fileType = this.FileType;
                        var savedPath = this.SavedPath;
                        bgWorker.DoWork += (a, b) =>
                        {
                            this.AppendOrUpdate(string.Empty, string.Format("[{0}] 导出数据，文件类型：{1}，目录 \"{2}\"", DateTime.Now.ToString(), fileType, savedPath));

                            try
                            {
                                // The JSON export also reads this.Type, which is not copied into a
                                // local. It stays fixed during the run because its radio buttons
                                // are disabled until the worker completes.
                                this.ExportDataAsJson(lucID.Value, algrithmParams, start, end, savedPath, fileType, (progress) =>
                                {
                                    bgWorker.ReportProgress(progress);
                                });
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
                    }
                    break;
            }

            // Starts DoWork and returns at once, so the UI stays responsive while the export runs.
            bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Re-enables exactly the controls that were disabled before the run. The progress bar
        /// keeps its last value until the next export resets it to 0.
        /// </summary>
        private void BgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.btnSelectPath.IsEnabled = true;
            this.btnExport.IsEnabled = true;
            this.rbAll.IsEnabled = true;
            this.rbFixed.IsEnabled = true;
            this.rbScan.IsEnabled = true;
            this.rbSailing.IsEnabled = true;
            this.rbTXT.IsEnabled = true;
            this.rbCSV.IsEnabled = true;
            this.rbSDF.IsEnabled = true;
            this.rbSDFByDate.IsEnabled = true;
            this.rbQXJ.IsEnabled = true;
            this.rbJson.IsEnabled = true;
            this.txtComment.IsEnabled = true;
        }
        /// <summary>
        /// Runs on the UI thread for each ReportProgress call made by the worker.
        /// </summary>
        private void BgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.progressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Downloads every record in the range into memory first, then writes each one through
        /// ExportFileBuilderEx.Make into path, reporting progress per record. Only the two raw
        /// profiles are passed as channel data, in binary form. They go with the record's time,
        /// heading, pitch, position, energy, temperature and photon count, while the other numeric
        /// slots get NaN.
        /// </summary>
        public void ExportRawDataWithTXT(Guid unitID, LidarWare.Tools.AlgrithmParams algrithmParams, DateTime start, DateTime end, string path, PMTracer.AutoTools.Common.ExportFileType fileType, ExportProgressCallback progressCallback)
        {
            // An empty ID means nothing is queried or written; the same guard opens every public
            // export method here.
            if (unitID == Guid.Empty)
            {
                return;
            }

            // Opens the range query on the shared client. GetNextData below returns its records
            // one at a time and null when none are left.
            this._client.Client.BeginQueryData(start, end);
            List<LidarWare.Tools.LidarRawData> data = new List<LidarWare.Tools.LidarRawData>();
            var msg = string.Empty;
            int count = 0;
            while (true)
            {
                var d = this._client.Client.GetNextData();
                if (d == null)
                    break;

                count++;
                data.Add(d);
                // The running count replaces the previous count line in the log, so the log shows
                // one growing counter instead of a line per record.
                var tmpMsg = "正在下载数据: " + count;
                AppendOrUpdate(msg, tmpMsg);
                msg = tmpMsg;
            }

            int idx = 0;
            foreach (var d in data)
            {
                // Binary forms are preferred: ABin or BBin is used when present, and otherwise the
                // integer profile is converted with Helper.ToBinary.
                object[] dt = new object[]
                {
                    d.ABin ?? LidarWare.Tools.Helper.ToBinary(d.A),
                    d.BBin ?? LidarWare.Tools.Helper.ToBinary(d.B)
                };
                ExportFileBuilderEx.Make(path, fileType, d.AcquiredAt, unitID, d.Heading, d.Pitch,
                    d.Location.Latitude, d.Location.Longitude, d.Location.Altitude,
                    d.Energy, d.Temperature, double.NaN,
                    double.NaN, double.NaN, double.NaN, double.NaN,
                    d.NumberOfPhoton, float.NaN, float.NaN, float.NaN, float.NaN,
                    new LidarWare.Tools.Algrithm[] { LidarWare.Tools.Algrithm.NDA, LidarWare.Tools.Algrithm.NDB },    //纯大气反演后向散射系数
                    dt, 15);

                idx++;
                if (progressCallback!=null)
                {
                    // The percentage uses float division before the cast, so record 3 of 8 gives
                    // 37.5 and reports 37, and the last record reports 100. An empty list skips
                    // the loop, so no division by zero occurs.
                    progressCallback((int)((float)idx / data.Count*100));
                }
            }
        }

        /// <summary>
        /// Adds or edits a log line from any thread by queueing the work on the dispatcher. An
        /// empty oldStr appends newStr as a new line. Otherwise every occurrence of oldStr in the
        /// log is replaced, which is how the download counters update in place. The text box is
        /// then refreshed and scrolled to the end.
        /// </summary>
        private void AppendOrUpdate(string oldStr, string newStr)
        {
            this.Dispatcher.BeginInvoke(new Action(()=> {
                if (string.IsNullOrEmpty(oldStr))
                {
                    this._sbLog.AppendLine(newStr);
                }
                else
                {
                    // Callers pass the text they logged last time as oldStr, so a counter line
                    // ending in 4 becomes the same line ending in 5.
                    this._sbLog.Replace(oldStr, newStr);
                }

                this._txtOutput.Text = this._sbLog.ToString();
                this._txtOutput.Focus();
                // Moving the caret to the end and scrolling keeps the newest line in view.
                this._txtOutput.SelectionStart = this._txtOutput.Text.Length;
                this._txtOutput.ScrollToEnd();
            }));
        }

        /// <summary>
        /// Builds one SQL Server Compact file that holds the device info, the scans and sailings
        /// fetched for the range, and every raw record queried. Raw rows are inserted one by one,
        /// with progress reported after each.
        /// </summary>
        public void ExportRawData(Guid unitID, LidarWare.Tools.AlgrithmParams algrithmParams, DateTime start, DateTime end, string file, string comment, ExportProgressCallback progressCallback)
        {
            if (unitID == Guid.Empty)
            {
                return;
            }

            SqlCeConnectionStringBuilder sb = new SqlCeConnectionStringBuilder();
            sb.DataSource = file;
            // CreateDatabase works on a fresh file, so an existing file at that path is removed
            // first and the result never mixes with an older export.
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            using (var conn = new SqlCeConnection(sb.ConnectionString))
            {
                using (var dc = new ImportExportDataFile(conn))
                {
                    // Creates the schema in the new file before any insert. InsertOnSubmit only
                    // queues rows; SubmitChanges writes them.
                    dc.CreateDatabase();
                    dc.DeviceInfo.InsertOnSubmit(new PMTracer.AutoTools.Common.DeviceInfo()
                    {
                        DeviceID = unitID,
                        CaculatingParameters = LidarWare.Tools.Serializer.ToXmlString(algrithmParams),
                        Comment = comment
                    });

                    // Scans and sailings are fetched for the requested range only, before that
                    // range is widened below.
                    var scans = this._client.Client.GetScans(start, end);
                    var sailings = this._client.Client.GetSailing(start, end);
                    // Scan and sailing rows are stored when either exists in the range.
                    if((scans!=null && scans.Length > 0) || (sailings != null && sailings.Length > 0))
                    {
                        foreach (var s in scans)
                        {
                            dc.ScanInfo.InsertOnSubmit(new PMTracer.AutoTools.Common.ScanInfo()
                            {
                                Altitude = s.Location.Altitude,
                                Latitude = s.Location.Latitude,
                                Longitude = s.Location.Longitude,
                                StartAt = s.StartAt,
                                EndAt = s.EndAt
                            });
                        }

                        foreach (var s in sailings)
                        {
                            dc.SailingInfo.InsertOnSubmit(new PMTracer.AutoTools.Common.SailingInfo()
                            {
                                Altitude = s.Location.Altitude,
                                Latitude = s.Location.Latitude,
                                Longitude = s.Location.Longitude,
                                StartAt = s.StartAt,
                                EndAt = s.EndAt
                            });
                        }
                    }
                    // Writes the device, scan and sailing rows in one submit, before any raw data
                    // is read.
                    dc.SubmitChanges();

                    // The raw-data range is widened to cover scans that begin before start or end
                    // after end. For example, a range from 08:00 to 09:00 with scans from 07:50 to
                    // 08:20 and from 08:50 to 09:10 is queried from 07:50 to 09:10. Sailings do
                    // not widen it.
                    var sd = start;
                    var ed = end;
                    if (scans!=null && scans.Length > 0)
                    {
                        var sortScans = scans.OrderBy(sc => sc.StartAt);
                        var first = sortScans.First().StartAt;
                        var last = sortScans.Max(sc => sc.EndAt);
                        if (first<sd)
                        {
                            sd = first;
                        }
                        if (last>ed)
                        {
                            ed = last;
                        }
                    }

                    // The widened range opens one query, and all of its records are downloaded
                    // into memory before any is inserted.
                    this._client.Client.BeginQueryData(sd, ed);
                    LidarWare.Tools.LidarRawData d = null;
                    List<LidarWare.Tools.LidarRawData>  data = new List<LidarWare.Tools.LidarRawData>();

                    var msg = string.Empty;
                    int count = 0;
                    while(true)
                    {
                        d = this._client.Client.GetNextData();
                        if (d == null) break;
                        count++;
                        data.Add(d);
                        var tmpMsg = "正在下载数据: " + count;
                        AppendOrUpdate(msg, tmpMsg);
                        msg = tmpMsg;
                    }

                    int idx = 0;
                    foreach (var rec in data)
                    {
                        dc.ExportedRawData.InsertOnSubmit(new PMTracer.AutoTools.Common.ExportedRawData()
                        {
                            A = rec.ABin ?? LidarWare.Tools.Helper.ToBinary(rec.A),
                            B = rec.BBin ?? LidarWare.Tools.Helper.ToBinary(rec.B),
                            AcquiredAt = rec.AcquiredAt,
                            AcquiredFrom = unitID,
                            Altitude = rec.Location.Altitude,
                            AtomPressure = rec.AtomPressure,
                            CumulativeFrequency = rec.NumberOfPhoton,
                            DewPoint = rec.DewPoint,
                            Energy = rec.Energy,
                            Heading = rec.Heading,
                            Humidity = rec.Humidity,
                            InnerHumidity = rec.InnerHumidity,
                            InnerTemperature = rec.InnerTemperature,
                            LaserTemperature = rec.LaserTemperature,
                            Latitude = rec.Location.Latitude,
                            Longitude = rec.Location.Longitude,
                            Pitch = rec.Pitch,
                            RainRate = rec.RainRate,
                            Resolution = rec.Resolution,
                            Temperature = rec.Temperature,
                            WindDirection = rec.WindDirection,
                            WindSpeed = rec.WindSpeed
                        });
           
                        // Submitting after each record writes the rows one at a time, so the
                        // progress below reflects rows already stored.
                        dc.SubmitChanges();

                        idx++;
                        if (progressCallback != null)
                        {
                            progressCallback((int)((float)idx / data.Count * 100));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one SDF file per calendar day into pathName, named after the day as yyyyMMdd.sdf.
        /// For each day it fetches that day's scans and sailings, widens the raw-data range to the
        /// end of any of them that runs past the day, and stores device info, those scans and
        /// sailings, and the raw records. Failures are logged per day and the loop moves on.
        /// </summary>
        public void ExportRawDataByDate(Guid unitID, LidarWare.Tools.AlgrithmParams algrithmParams, DateTime start, DateTime end, string pathName, ExportProgressCallback progressCallback)
        {
            if (unitID == Guid.Empty)
            {
                return;
            }

            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(pathName))
            {
                Directory.CreateDirectory(pathName);
            }

            // The first pass starts at the chosen start time; later passes start at midnight,
            // because the step uses date.Date. A start at 10:00 covers 10:00 until the next
            // midnight first, and the last day ends at end. The loop stops before end, so an end on
            // midnight writes no file for the day that follows.
            for (var date = start; date < end; date = date.Date.AddDays(1))
            {
                // The name uses date rather than date.Date, but the yyyyMMdd format drops the
                // time, so a first day starting at 10:00 is still named after its day.
                var file = System.IO.Path.Combine(pathName, string.Format("{0}.sdf", date.ToString("yyyyMMdd")));
                SqlCeConnectionStringBuilder sb = null;
                SqlCeConnection conn = null;
                ImportExportDataFile dc = null;
                // sb, conn and dc are declared inside the loop, so each day starts with none and
                // the finally block disposes only what that day opened.
                try
                {
                    this.AppendOrUpdate(string.Empty, string.Format("开始导出[{0}]数据... ", date.Date));
                    // CreateDatabase needs the file to be absent, so a day file of an earlier
                    // export is deleted first.
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                    // sEnd is the next midnight or end, whichever comes first: on the last day
                    // with end at 15:00 it is 15:00, and on any earlier day it is the following
                    // midnight.
                    var sEnd = date.Date.AddDays(1) < end ? date.Date.AddDays(1) : end;
                    var scans = this._client.Client.GetScans(date, sEnd);
                    var sailings = this._client.Client.GetSailing(date, sEnd);
                    // When scans or sailings exist, the day file is created here along with their
                    // rows. Otherwise it is created further down, with device info only.
                    if ((scans != null && scans.Length > 0) || (sailings != null && sailings.Length > 0))
                    {
                        sb = new SqlCeConnectionStringBuilder();
                        sb.DataSource = file;
                        conn = new SqlCeConnection(sb.ConnectionString);
                        dc = new ImportExportDataFile(conn);

                        dc.CreateDatabase();
                        dc.DeviceInfo.InsertOnSubmit(new PMTracer.AutoTools.Common.DeviceInfo()
                        {
                            DeviceID = unitID,
                            CaculatingParameters = LidarWare.Tools.Serializer.ToXmlString(algrithmParams)
                        });
                        foreach (var s in scans)
                        {
                            dc.ScanInfo.InsertOnSubmit(new PMTracer.AutoTools.Common.ScanInfo()
                            {
                                Altitude = s.Location.Altitude,
                                Latitude = s.Location.Latitude,
                                Longitude = s.Location.Longitude,
                                StartAt = s.StartAt,
                                EndAt = s.EndAt
                            });
                        }

                        foreach (var s in sailings)
                        {
                            dc.SailingInfo.InsertOnSubmit(new PMTracer.AutoTools.Common.SailingInfo()
                            {
                                Altitude = s.Location.Altitude,
                                Latitude = s.Location.Latitude,
                                Longitude = s.Location.Longitude,
                                StartAt = s.StartAt,
                                EndAt = s.EndAt
                            });
                        }

                        dc.SubmitChanges();
                    }

                    // The query starts at date but can end after sEnd. A scan from 23:40 to 00:30
                    // moves ed to 00:30, so that scan's records stay with the day it was fetched
                    // for.
                    var sd = date;
                    var ed = sEnd;
                    if (scans != null && scans.Length > 0)
                    {
                        var sortScans = scans.OrderBy(sc => sc.StartAt);
                        var last = sortScans.Max(sc => sc.EndAt);
                        if (last > ed)
                        {
                            ed = last;
                        }
                    }
                    if (sailings != null && sailings.Length > 0)
                    {
                        var sortSailings = sailings.OrderBy(sc => sc.StartAt);
                        var last = sortSailings.Max(sc => sc.EndAt);
                        if (last > ed)
                        {
                            ed = last;
                        }
                    }
                    // dc is still null only when the day had neither scans nor sailings. The file
                    // is then created here with device info alone, so every day in the range gets
                    // a file.
                    if (dc == null)
                    {
                        sb = new SqlCeConnectionStringBuilder();
                        sb.DataSource = file;
                        conn = new SqlCeConnection(sb.ConnectionString);
                        dc = new ImportExportDataFile(conn);

                        dc.CreateDatabase();
                        dc.DeviceInfo.InsertOnSubmit(new PMTracer.AutoTools.Common.DeviceInfo()
                        {
                            DeviceID = unitID,
                            CaculatingParameters = LidarWare.Tools.Serializer.ToXmlString(algrithmParams)
                        });
                    }
                    LidarWare.Tools.LidarRawData d = null;
                    List<LidarWare.Tools.LidarRawData> data = new List<LidarWare.Tools.LidarRawData>();

                    var msg = string.Empty;
                    int count = 0;
                    // A zero counter line is appended before the download. msg stays empty, so the
                    // first counted line is appended as a separate line and only the later ones
                    // replace it.
                    this.AppendOrUpdate(msg, string.Format("正在下载数据: {0} {1}", date.ToString("yyyy-MM-dd"), count));
                    this._client.Client.BeginQueryData(sd, ed);
                    while (true)
                    {
                        d = this._client.Client.GetNextData();
                        if (d == null) break;
                        count++;
                        data.Add(d);
                        var tmpMsg = string.Format("正在下载数据: {0} {1}", date.ToString("yyyy-MM-dd"), count);
                        AppendOrUpdate(msg, tmpMsg);
                        msg = tmpMsg;
                    }

                    int idx = 0;
                    foreach (var rec in data)
                    {
                        dc.ExportedRawData.InsertOnSubmit(new PMTracer.AutoTools.Common.ExportedRawData()
                        {
                            A = rec.ABin ?? LidarWare.Tools.Helper.ToBinary(rec.A),
                            B = rec.BBin ?? LidarWare.Tools.Helper.ToBinary(rec.B),
                            AcquiredAt = rec.AcquiredAt,
                            AcquiredFrom = unitID,
                            Altitude = rec.Location.Altitude,
                            AtomPressure = rec.AtomPressure,
                            CumulativeFrequency = rec.NumberOfPhoton,
                            DewPoint = rec.DewPoint,
                            Energy = rec.Energy,
                            Heading = rec.Heading,
                            Humidity = rec.Humidity,
                            InnerHumidity = rec.InnerHumidity,
                            InnerTemperature = rec.InnerTemperature,
                            LaserTemperature = rec.LaserTemperature,
                            Latitude = rec.Location.Latitude,
                            Longitude = rec.Location.Longitude,
                            Pitch = rec.Pitch,
                            RainRate = rec.RainRate,
                            Resolution = rec.Resolution,
                            Temperature = rec.Temperature,
                            WindDirection = rec.WindDirection,
                            WindSpeed = rec.WindSpeed
                        });
                        // Each record is submitted on its own, as in ExportRawData. Progress
                        // restarts at 0 every day because idx and data belong to one pass of the
                        // loop.
                        dc.SubmitChanges();

                        idx++;
                        if (progressCallback != null)
                        {
                            progressCallback((int)((float)idx / data.Count * 100));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged with its stack trace and the loop goes on to the
                    // next day. The partly written day file stays on disk.
                    this.AppendOrUpdate(string.Empty, string.Format("导出[{0}]出现异常: {1} \r\n{2}", date.Date, ex.Message, ex.StackTrace));
                }
                finally
                {
                    // The context and the connection are disposed separately, each in its own try,
                    // so a failing dispose neither skips the other nor stops the loop.
                    try
                    {
                        if (dc != null)
                        {
                            dc.Dispose();
                        }
                    }
                    catch { }
                    try
                    {
                        if (conn != null)
                        {
                            conn.Dispose();
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Writes one fixed-layout binary file per profile into per-day subfolders of path, working
        /// through the range in 24-hour windows from start. Records whose A holds exactly 2000
        /// values are written through SaveRawBinFileForQXJ; all other records are downloaded and
        /// counted but not saved.
        /// </summary>
        public void ExportRawDataAsBin(Guid unitID, LidarWare.Tools.AlgrithmParams algrithmParams, DateTime start, DateTime end, string path, PMTracer.AutoTools.Common.ExportFileType fileType, ExportProgressCallback progressCallback)
        {
            if (unitID == Guid.Empty)
            {
                return;
            }

            // Unlike the per-day SDF export, the step adds a full day to date itself, so the
            // windows keep the start's time of day. A start at 10:00 gives windows from 10:00 to
            // 10:00 on the next day, and the last window is cut at end.
            for (DateTime date = start; date < end; date = date.AddDays(1))
            {
                // Progress drops to 0 at the start of each window and climbs to 100 as that
                // window's records are written.
                if (progressCallback != null)
                {
                    progressCallback(0);
                }
                if (date.AddDays(1) >= end)
                    this._client.Client.BeginQueryData(date, end);
                else
                    this._client.Client.BeginQueryData(date, date.AddDays(1));

                List<LidarWare.Tools.LidarRawData> data = new List<LidarWare.Tools.LidarRawData>();
                var msg = string.Empty;
                int count = 0;
                while (true)
                {
                    var d = this._client.Client.GetNextData();
                    if (d == null)
                        break;

                    count++;
                    // Profiles can arrive only in binary form; the bin file is written from A and B.
                    if (d.A == null)
                    {
                        d.A = Helper.ToInt32Array(d.ABin);
                    }
                    if (d.B == null)
                    {
                        d.B = Helper.ToInt32Array(d.BBin);
                    }
                    data.Add(d);
                    var tmpMsg = string.Format("正在下载[{0}]数据: {1}", date.ToString("yyyy-MM-dd"), count);
                    AppendOrUpdate(msg, tmpMsg);
                    msg = tmpMsg;
                }

                int idx = 0;
                foreach (var d in data)
                {
                    // Only 2000-value profiles fit the file layout: 2000 four-byte floats fill
                    // exactly the 8000 bytes that SaveRawBinFileForQXJ reserves for each channel.
                    if (d.A.Length == 2000)
                    {
                        // The last part of the name is the acquisition time as yyyyMMddHHmmss.
                        // SaveRawBinFileForQXJ splits the name on underscores and takes the first
                        // eight characters of the fifth part as the day folder, so the name must
                        // keep four underscores before the time.
                        string fileName = string.Format("{0}_{1}_{2}_Lidar_{3}.bin", "AL01", "L0110", "54424", d.AcquiredAt.ToString("yyyyMMddHHmmss"));
                        this.SaveRawBinFileForQXJ(path, fileName, d, 532, "L0110");
                    }

                    idx++;
                    if (progressCallback != null)
                    {
                        progressCallback((int)((float)idx / data.Count * 100));
                    }
                }
            }
        }

        /// <summary>
        /// Fills a zeroed buffer of 310 header bytes followed by two 8000-byte channel areas, then
        /// writes it to pathname\day\filename. Header fields sit at fixed byte offsets in the
        /// machine's byte order from BitConverter, except the site number, which EncodeSiteID makes
        /// big-endian. waveLength goes into the common header, while both channel blocks write 532
        /// directly.
        /// </summary>
        private void SaveRawBinFileForQXJ(string pathname, string filename, LidarWare.Tools.LidarRawData data, int waveLength, string site)
        {
            int header = 310;
            int length = 8000;
            // 16310 bytes in all: channel A data starts at byte 310 and channel B at byte 8310.
            // Bytes that no field writes stay zero.
            int capacity = header + (length * 2);
            byte[] buffer = new byte[capacity];

            var isEnergyValidBytes = BitConverter.GetBytes((ushort)(0));
            Array.Copy(isEnergyValidBytes, 0, buffer, 14, isEnergyValidBytes.Length);

            var recordMode = BitConverter.GetBytes((ushort)(1));
            Array.Copy(recordMode, 0, buffer, 16, recordMode.Length);

            // The site code must be one letter followed by digits, as EncodeSiteID expects.
            var siteID = EncodeSiteID(site);
            Array.Copy(siteID, 0, buffer, 18, siteID.Length);

            // Longitude, latitude, pitch and heading each take the two bytes produced by
            // EncodeValue.
            var longitude = EncodeValue(data.Location.Longitude);
            Array.Copy(longitude, 0, buffer, 22, longitude.Length);

            var latitude = EncodeValue(data.Location.Latitude);
            Array.Copy(latitude, 0, buffer, 24, latitude.Length);

            // Altitude is cast to an unsigned 16-bit integer, so its fractional part is dropped.
            var altitude = BitConverter.GetBytes((ushort)data.Location.Altitude);
            Array.Copy(altitude, 0, buffer, 26, altitude.Length);

            var dataType = BitConverter.GetBytes((ushort)(1));
            Array.Copy(dataType, 0, buffer, 30, dataType.Length);

            // The start and end times are seconds since midnight, written as four-byte integers.
            // The day count from EncodeJulianDate goes at offset 40.
            var mcaStartTime = BitConverter.GetBytes(EncodeTime(data.AcquiredAt));
            Array.Copy(mcaStartTime, 0, buffer, 32, mcaStartTime.Length);

            // The end time is taken as acquisition time plus one minute. EncodeTime wraps at
            // midnight, so a record at 23:59:30 gets an end value smaller than its start.
            var mcaEndTime = BitConverter.GetBytes(EncodeTime(data.AcquiredAt.AddMinutes(1)));
            Array.Copy(mcaEndTime, 0, buffer, 36, mcaEndTime.Length);

            var julianClk = BitConverter.GetBytes(EncodeJulianDate(data.AcquiredAt));
            Array.Copy(julianClk, 0, buffer, 40, julianClk.Length);

            var pitch = EncodeValue(data.Pitch);
            Array.Copy(pitch, 0, buffer, 42, pitch.Length);

            var heading = EncodeValue(data.Heading);
            Array.Copy(heading, 0, buffer, 44, heading.Length);

            var laserWaveLength = BitConverter.GetBytes((ushort)waveLength);
            Array.Copy(laserWaveLength, 0, buffer, 46, laserWaveLength.Length);

            // Two channel blocks follow. Each holds a data flag, a centre wavelength, a polarity
            // mode, the bin width, a constant value, the byte offset of its data and its bin
            // count.
            var channelCount = BitConverter.GetBytes((ushort)(2));
            Array.Copy(channelCount, 0, buffer, 52, channelCount.Length);

            //Channel 1
            var channel1DataFlag = BitConverter.GetBytes((ushort)(1));
            Array.Copy(channel1DataFlag, 0, buffer, 54, channel1DataFlag.Length);

            // 532 is 0x0214, so setting bit 0x40 of the high byte stores 0x4214.
            var channel1CenterWaveLength = BitConverter.GetBytes((ushort)532);
            channel1CenterWaveLength[1] = (byte)(channel1CenterWaveLength[1] | 0x40);
            Array.Copy(channel1CenterWaveLength, 0, buffer, 56, channel1CenterWaveLength.Length);

            var channel1PolarityMode = BitConverter.GetBytes((ushort)(1));
            Array.Copy(channel1PolarityMode, 0, buffer, 58, channel1PolarityMode.Length);

            // The bin width is written in centimetres as 2 bytes, so 7.5 m becomes 750.
            var channel1BinWidth = BitConverter.GetBytes((ushort)(data.Resolution * 100));
            Array.Copy(channel1BinWidth, 0, buffer, 60, channel1BinWidth.Length);

            var channel1MethFlag = BitConverter.GetBytes((int)(600));
            Array.Copy(channel1MethFlag, 0, buffer, 62, channel1MethFlag.Length);

            // Channel A's data offset is the header size, 310.
            var channel1CountProfileStartIndex = BitConverter.GetBytes(header);
            Array.Copy(channel1CountProfileStartIndex, 0, buffer, 64, channel1CountProfileStartIndex.Length);

            // The 8000 bytes of a channel hold 8000 / 4 = 2000 float bins.
            var channel1CountProfileNumberOfBins = BitConverter.GetBytes((ushort)(length / 4));
            Array.Copy(channel1CountProfileNumberOfBins, 0, buffer, 68, channel1CountProfileNumberOfBins.Length);

            //Channel 2
            var channel2DataFlag = BitConverter.GetBytes((ushort)(2));
            Array.Copy(channel2DataFlag, 0, buffer, 70, channel2DataFlag.Length);

            var channel2CenterWaveLength = BitConverter.GetBytes((ushort)532);
            channel2CenterWaveLength[1] = (byte)(channel2CenterWaveLength[1] | 0x40);
            Array.Copy(channel2CenterWaveLength, 0, buffer, 72, channel2CenterWaveLength.Length);

            var channel2PolarityMode = BitConverter.GetBytes((ushort)(2));
            Array.Copy(channel2PolarityMode, 0, buffer, 74, channel2PolarityMode.Length);

            var channel2BinWidth = BitConverter.GetBytes((ushort)(data.Resolution * 100));
            Array.Copy(channel2BinWidth, 0, buffer, 76, channel2BinWidth.Length);

            var channel2MethFlag = BitConverter.GetBytes((int)(600));
            Array.Copy(channel2MethFlag, 0, buffer, 78, channel2MethFlag.Length);

            // Channel B's data begins right after channel A's area, at 310 + 8000 = 8310.
            var channel2CountProfileStartIndex = BitConverter.GetBytes(header + length);
            Array.Copy(channel2CountProfileStartIndex, 0, buffer, 80, channel2CountProfileStartIndex.Length);

            var channel2CountProfileNumberOfBins = BitConverter.GetBytes((ushort)(length / 4));
            Array.Copy(channel2CountProfileNumberOfBins, 0, buffer, 84, channel2CountProfileNumberOfBins.Length);

            // Each integer count is written as a four-byte float, so value i of A lands at byte
            // 310 + 4i; the third value, i = 2, lands at byte 318.
            for (int i = 0; i < data.A.Length; i++)
            {
                var dataA = BitConverter.GetBytes((float)data.A[i]);
                Array.Copy(dataA, 0, buffer, header + i * dataA.Length, dataA.Length);
            }

            // B follows the same pattern, starting at byte 8310.
            for (int i = 0; i < data.B.Length; i++)
            {
                var dataB = BitConverter.GetBytes((float)data.B[i]);
                Array.Copy(dataB, 0, buffer, header + length + i * dataB.Length, dataB.Length);
            }

            // The fifth underscore-separated part starts with the yyyyMMddHHmmss time, so its
            // first eight characters name the day folder.
            var dataYMD = filename.Split('_')[4].Substring(0, 8);
            var fileF = string.Format(@"{0}\{1}\{2}", pathname, dataYMD, filename);
            if (!Directory.Exists(pathname))
            {
                Directory.CreateDirectory(pathname);
            }
            if (!Directory.Exists(pathname + "\\" + dataYMD))
            {
                Directory.CreateDirectory(pathname + "\\" + dataYMD);
            }
            // OpenOrCreate does not truncate, but every file written here is exactly 16310 bytes,
            // so rewriting a file of the same name replaces all of its content.
            using (FileStream fs = new FileStream(fileF, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                using (BinaryWriter wr = new BinaryWriter(fs))
                {
                    wr.Write(buffer);
                }
            }
        }

        /// <summary>
        /// Walks the range in windows of at most one day and exports each window as JSON according
        /// to Type. A window's end moves out to the end of the last scan or sailing fetched for it,
        /// and the next window starts from that moved end, so windows never overlap. A window from
        /// 10:00 with a scan ending at 10:20 the next day runs to 10:20, and the next one starts at
        /// 10:20.
        /// </summary>
        public void ExportDataAsJson(Guid unitID, LidarWare.Tools.AlgrithmParams algrithmParams, DateTime start, DateTime end, string path, PMTracer.AutoTools.Common.ExportFileType fileType, ExportProgressCallback progressCallback)
        {
            if (unitID == Guid.Empty)
            {
                return;
            }

            var dateStart = start;
            // dateEnd is assigned before it is used in every pass; the loop step then moves
            // dateStart to it.
            var dateEnd = DateTime.MinValue;
            for (; dateStart < end; dateStart = dateEnd)
            {
                if (progressCallback != null)
                {
                    progressCallback(0);
                }

                if (dateStart.AddDays(1) >= end)
                    dateEnd = end;
                else
                    dateEnd = dateStart.AddDays(1);

                // Scans and sailings are fetched here only to move the window's end; the
                // processing methods fetch what they need again.
                var scans = this._client.Client.GetScans(dateStart, dateEnd);
                var sailings = this._client.Client.GetSailing(dateStart, dateEnd);
                if (scans != null && scans.Length > 0)
                {
                    var sortScans = scans.OrderBy(sc => sc.StartAt);
                    var last = sortScans.Max(sc => sc.EndAt);
                    if (last > dateEnd)
                    {
                        dateEnd = last;
                    }
                }
                if (sailings != null && sailings.Length > 0)
                {
                    var sortSailings = sailings.OrderBy(sc => sc.StartAt);
                    var last = sortSailings.Max(sc => sc.EndAt);
                    if (last > dateEnd)
                    {
                        dateEnd = last;
                    }
                }

                // The scan and sailing paths query each record group's own time span, the fixed
                // path keeps only steep records, and any other Type exports every record with a
                // name chosen from its scan or sailing.
                if (this.Type == ExportDataType.Scan)
                {
                    this.ProcessScanDatasForJson(algrithmParams, dateStart, dateEnd, path, progressCallback);
                }
                else if (this.Type == ExportDataType.Sailing)
                {
                    this.ProcessSailingDatasForJson(algrithmParams, dateStart, dateEnd, path, progressCallback);
                }
                else if (this.Type == ExportDataType.Fixed)
                {
                    this.ProcessFixedDatasForJson(algrithmParams, dateStart, dateEnd, path, progressCallback);
                }
                else
                {
                    this.ProcessAllDatasForJson(algrithmParams, dateStart, dateEnd, path, progressCallback);
                }
            }
        }

        /// <summary>
        /// Downloads every record of the window, fills A and B from their binary forms where
        /// needed, and writes one JSON file per record through SaveAllDataAsJson.
        /// </summary>
        private void ProcessAllDatasForJson(LidarWare.Tools.AlgrithmParams algrithmParams, DateTime start, DateTime end, string path, ExportProgressCallback progressCallback)
        {
            this._client.Client.BeginQueryData(start, end);
            List<LidarWare.Tools.LidarRawData> data = new List<LidarWare.Tools.LidarRawData>();
            var msg = string.Empty;
            int count = 0;
            while (true)
            {
                var d = this._client.Client.GetNextData();
                if (d == null)
                    break;
                count++;
                if (d.A == null)
                {
                    d.A = Helper.ToInt32Array(d.ABin);
                }
                if (d.B == null)
                {
                    d.B = Helper.ToInt32Array(d.BBin);
                }

                data.Add(d);
                // The counter label shows the window's start day, so a window extended past
                // midnight still counts under its first day.
                var tmpMsg = string.Format("正在下载[{0}]数据: {1}",start.ToString("yyyy-MM-dd"), count);
                AppendOrUpdate(msg, tmpMsg);
                msg = tmpMsg;
            }

            int idx = 0;
            foreach (var d in data)
            {
                SaveAllDataAsJson(path, d, algrithmParams);
                idx++;
                if (progressCallback != null)
                {
                    progressCallback((int)((float)idx / data.Count * 100));
                }
            }
        }
        /// <summary>
        /// Does the same download as the all-records path, but keeps and writes only records with
        /// Pitch above 70, as Fixed files. count still includes the skipped records, so the log
        /// counter can exceed the number of files written.
        /// </summary>
        private void ProcessFixedDatasForJson(LidarWare.Tools.AlgrithmParams algrithmParams, DateTime start, DateTime end, string path, ExportProgressCallback progressCallback)
        {
            this._client.Client.BeginQueryData(start, end);
            List<LidarWare.Tools.LidarRawData> data = new List<LidarWare.Tools.LidarRawData>();
            var msg = string.Empty;
            int count = 0;
            while (true)
            {
                var d = this._client.Client.GetNextData();
                if (d == null)
                    break;
                count++;
                // A pitch of 90 is kept, while a pitch of exactly 70 or of 45 is skipped.
                if (d.Pitch > 70)
                {
                    if (d.A == null)
                    {
                        d.A = Helper.ToInt32Array(d.ABin);
                    }
                    if (d.B == null)
                    {
                        d.B = Helper.ToInt32Array(d.BBin);
                    }
                    data.Add(d);
                }
                var tmpMsg = string.Format("正在下载[{0}]数据: {1}", start.ToString("yyyy-MM-dd"), count);
                AppendOrUpdate(msg, tmpMsg);
                msg = tmpMsg;
            }

            int idx = 0;
            foreach (var d in data)
            {
                SaveFixedDataAsJson(path, d, algrithmParams);
                idx++;
                if (progressCallback != null)
                {
                    progressCallback((int)((float)idx / data.Count * 100));
                }
            }
        }

        /// <summary>
        /// Fetches the scans of the window and, for each one, queries only that scan's own
        /// start-to-end span, so records outside every scan are not exported here. Progress
        /// restarts for each scan.
        /// </summary>
        private void ProcessScanDatasForJson(LidarWare.Tools.AlgrithmParams algrithmParams, DateTime start, DateTime end, string path, ExportProgressCallback progressCallback)
        {
            var scans = this._client.Client.GetScans(start, end);
            if (scans != null && scans.Length > 0)
            {
                foreach (var s in scans)
                {
                    // A scan fetched for the window can start before it or end after it; the query
                    // follows the scan, not the window.
                    this._client.Client.BeginQueryData(s.StartAt, s.EndAt);
                    List<LidarWare.Tools.LidarRawData> data = new List<LidarWare.Tools.LidarRawData>();
                    var msg = string.Empty;
                    int count = 0;
                    while (true)
                    {
                        var d = this._client.Client.GetNextData();
                        if (d == null)
                            break;
                        count++;
                        if (d.A == null)
                        {
                            d.A = Helper.ToInt32Array(d.ABin);
                        }
                        if (d.B == null)
                        {
                            d.B = Helper.ToInt32Array(d.BBin);
                        }
                        data.Add(d);
                        var tmpMsg = string.Format("正在下载[{0}-{1}]数据: {2}", s.StartAt.ToString("yyyy-MM-dd HH:mm:ss"), s.EndAt.ToString("yyyy-MM-dd HH:mm:ss"), count);
                        AppendOrUpdate(msg, tmpMsg);
                        msg = tmpMsg;
                    }

                    int idx = 0;
                    foreach (var d in data)
                    {
                        SaveScanDataAsJson(path, d, s, algrithmParams);
                        idx++;
                        if (progressCallback != null)
                        {
                            progressCallback((int)((float)idx / data.Count * 100));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The sailing counterpart of ProcessScanDatasForJson: it queries each sailing's own span
        /// and names the files after the sailing's start time.
        /// </summary>
        private void ProcessSailingDatasForJson(LidarWare.Tools.AlgrithmParams algrithmParams, DateTime start, DateTime end, string path, ExportProgressCallback progressCallback)
        {
            var sailings = this._client.Client.GetSailing(start, end);
            if (sailings != null && sailings.Length > 0)
            {
                foreach (var s in sailings)
                {
                    this._client.Client.BeginQueryData(s.StartAt, s.EndAt);
                    List<LidarWare.Tools.LidarRawData> data = new List<LidarWare.Tools.LidarRawData>();
                    var msg = string.Empty;
                    int count = 0;
                    while (true)
                    {
                        var d = this._client.Client.GetNextData();
                        if (d == null)
                            break;
                        count++;
                        if (d.A == null)
                        {
                            d.A = Helper.ToInt32Array(d.ABin);
                        }
                        if (d.B == null)
                        {
                            d.B = Helper.ToInt32Array(d.BBin);
                        }
                        data.Add(d);
                        var tmpMsg = string.Format("正在下载[{0}-{1}]数据: {2}", s.StartAt.ToString("yyyy-MM-dd HH:mm:ss"), s.EndAt.ToString("yyyy-MM-dd HH:mm:ss"), count);
                        AppendOrUpdate(msg, tmpMsg);
                        msg = tmpMsg;
                    }

                    int idx = 0;
                    foreach (var d in data)
                    {
                        SaveSailingDataAsJson(path, d, s, algrithmParams);
                        idx++;
                        if (progressCallback != null)
                        {
                            progressCallback((int)((float)idx / data.Count * 100));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Names the file after any scan or sailing covering the record's time, computes derived
        /// results with DataProcesser.C0, and writes the same JSON text twice: flat in pathname,
        /// and in a subfolder built from the file name. Missing PBL, cloud base, AOD and
        /// signal-to-noise values are written as -999.
        /// </summary>
        private void SaveAllDataAsJson(string pathname, LidarWare.Tools.LidarRawData data, LidarWare.Tools.AlgrithmParams algrithm)
        {
            string fileName = string.Empty;
            // Each lookup uses the record's acquisition time; the code treats a null result as no
            // scan or sailing covering that time.
            var existScan = this._client.Client.GetScanRecordByDateTime(data.AcquiredAt);
            var existSailing = this._client.Client.GetSailingRecordByDateTime(data.AcquiredAt);
            // A record inside a scan only is named after the scan's start, and one inside a
            // sailing only after the sailing's start. A record inside both or neither is named as
            // a fixed record under its day.
            if (existScan != null && existSailing == null)
            {
                fileName = string.Format("Scan_{0}_{1}.json", existScan.StartAt.ToString("yyyyMMddHHmmss"), data.AcquiredAt.ToString("yyyyMMddHHmmss"));
            }
            else if (existScan == null && existSailing != null)
            {
                fileName = string.Format("Sailing_{0}_{1}.json", existSailing.StartAt.ToString("yyyyMMddHHmmss"), data.AcquiredAt.ToString("yyyyMMddHHmmss"));
            }
            else
            {
                fileName = string.Format("Fixed_{0}_{1}.json", data.AcquiredAt.ToString("yyyyMMdd"), data.AcquiredAt.ToString("yyyyMMddHHmmss"));                
            }

            // 计算出各激光雷达数据需要的参数
            PMTProcessResult proResult = PMTProcessResult.Create(data.A.Length, false);
            // Heights step by 15 per bin from 0, so 2000 bins run 0, 15, 30 up to 29985;
            // data.Resolution does not enter this array.
            int[] height = new int[data.A.Length];
            for (int j = 0; j < data.A.Length; j++)
            {
                height[j] = 15 * j;
            }
            // C0 fills proResult, which was sized to the profile length, in place. The other
            // arguments pass the record's raw channels and measured conditions along with the two
            // constants shown.
            DataProcesser.C0(ExtMethod.RayleighFit, PMMethod.hsrl, data.A, data.B,
                data.Resolution, data.NumberOfPhoton, data.Energy, data.Location.Altitude,
                data.Pitch, data.Temperature, data.AtomPressure, data.Humidity,
                algrithm, 0.25f, 0.06f, ref proResult, false);
            // 抬升高度
            float pbl = float.IsNaN(proResult.PBL[0]) ? -999.0f : proResult.PBL[0];
            // NaN cloud bases are dropped first. The lowest remaining one is used, or 0 when none
            // remain, so a profile with no cloud base is written with 0 rather than -999.
            float[] cloudbase = proResult.Cloudbase.Where(c => !float.IsNaN(c)).ToArray();
            // 云底高
            float yundigao = cloudbase == null || cloudbase.Length == 0 ? 0.0f : cloudbase.Min();
            if (float.IsNaN(yundigao))
            {
                yundigao = -999.0f;
            }
            // AOD 气溶胶光学厚度
            float aod = float.IsNaN(proResult.AOD) ? -999.0f : proResult.AOD;
            // 信噪比
            for (int i = 0; i < proResult.CHASNR.Length; i++) { if (float.IsNaN(proResult.CHASNR[i])) { proResult.CHASNR[i] = -999.0f; } }
            for (int i = 0; i < proResult.CHBSNR.Length; i++) { if (float.IsNaN(proResult.CHBSNR[i])) { proResult.CHBSNR[i] = -999.0f; } }

            // The JSON object mixes raw fields of the record with arrays from proResult. Only PBL,
            // cloud base, AOD and the two signal-to-noise arrays have NaN replaced; every other
            // array goes out as computed.
            var jsonData = new PMTLidarJsonDataModel
            {
                siteid = "PMTLidarSite",
                dataTime = data.AcquiredAt.ToString("yyyy-MM-dd HH:mm:ss"),             // 测量时间， yyyy-MM-dd HH:mm:ss
                longitude = data.Location.Longitude, // 经度
                latitude = data.Location.Latitude,   // 纬度
                heading = data.Heading,       // 航向
                pitch = data.Pitch,       // 俯仰角
                height = height,          // 高度
                a = data.A,// A率道数据
                b = data.B,// B率道数据
                xiaoguang = proResult.ExtAerosol,      //消
                tuipian = proResult.DPR,
                pm25 = proResult.PM2Dot5,      //pm2.5
                pm10 = proResult.PM10,       //pm10
                snr = proResult.CHASNR,          //信噪比
                prrch1 = proResult.CHAPR2,        //P*R2 - Lidar Raw Signal
                prrch2 = proResult.CHBPR2,        //P*R2 - Lidar Raw Signal
                houxiangsanshexishu = proResult.BackScattering, // 后向散射系数
                qirongjiaolizixiaoguang = proResult.ExtAerosol, // 气溶胶粒子消光系数
                shachenlizixiaoguang = proResult.ExtDust,     // 沙尘粒子消光系数
                shuiqilizixiaoguang = proResult.ExtSpherical, // 水汽粒子消光系数
                bingjinglizixiaoguang = proResult.ExtIce,   // 冰晶粒子消光系数
                AOD = aod,               // 气溶胶光学厚度
                PBL = pbl,               // 抬升高度
                yundigao = yundigao,               // 云底高
                visibility = proResult.Visibility      // 能见度
            };
            try
            {
                // Formatting.None writes the whole object on one line.
                string jsonString = JsonConvert.SerializeObject(jsonData, Formatting.None);

                // FileMode.Create overwrites a file of the same name, so exporting the same range
                // twice replaces the earlier files.
                var fileF = string.Format(@"{0}\{1}", pathname, fileName);
                using (FileStream fs = new FileStream(fileF, FileMode.Create, FileAccess.ReadWrite))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.WriteLine(jsonString);
                    }
                }

                // The subfolder is built from every underscore part but the last:
                // Fixed_<day>_<time>.json gives Fixed/<day>, and Scan_<scan start>_<time>.json
                // gives Scan/<scan start>, so all profiles of one scan share a folder.
                var wds = fileName.Split('_');
                string sDir = null;
                for (int i = 0; i < wds.Length - 1; i++)
                {
                    if (i == 0)
                    {
                        sDir = wds[i];
                    }
                    else
                    {
                        sDir += string.Format("/{0}", wds[i]);
                    }
                }

                // A failure in the second write is logged on its own and does not stop the closing
                // save message below.
                try
                {
                    // 创建保存文件夹
                    var sf = string.Format(@"{0}\{1}", pathname, sDir);
                    if (!Directory.Exists(sf))
                    {
                        Directory.CreateDirectory(sf);
                    }
                    using (FileStream fs = new FileStream($"{sf}\\{fileName}", FileMode.Create, FileAccess.ReadWrite))
                    {
                        using (StreamWriter sw = new StreamWriter(fs))
                        {
                            sw.WriteLine(jsonString);
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.AppendOrUpdate(string.Empty, string.Format("[{0}] 实时数据中心 - 数据发送保存失败：{1} - {2}", System.DateTime.Now.ToString(), sDir.Replace("/", "\\") + "\\" + fileName, ex.Message));
                }

                this.AppendOrUpdate(string.Empty, string.Format("[{0}] 导出操作保存：{1}", System.DateTime.Now.ToString(), sDir.Replace("/", "\\") + "\\" + fileName));
            }
            catch (Exception ex)
            {
                // A failure while serialising or during the first write skips the second write and
                // logs the file name together with the error message.
                this.AppendOrUpdate(string.Empty, string.Format("[{0}] 导出操作异常：{1}", System.DateTime.Now.ToString(), fileName));
                this.AppendOrUpdate(string.Empty, ex.Message);
            }
        }

        /// <summary>
        /// Fixed files are named after the record's day and its full acquisition time.
        /// </summary>
        private void SaveFixedDataAsJson(string pathname, LidarWare.Tools.LidarRawData data, LidarWare.Tools.AlgrithmParams algrithm)
        {
            string fileName = string.Format("Fixed_{0}_{1}.json", data.AcquiredAt.ToString("yyyyMMdd"), data.AcquiredAt.ToString("yyyyMMddHHmmss"));

            SaveEntireDataAsJson(pathname, fileName, data,algrithm);
        }

        /// <summary>
        /// Every profile of a scan carries the scan's start time in its name and so lands in the
        /// same subfolder.
        /// </summary>
        private void SaveScanDataAsJson(string pathname, LidarWare.Tools.LidarRawData data, LidarWare.Tools.Scan scan, LidarWare.Tools.AlgrithmParams algrithm)
        {
            string fileName = string.Format("Scan_{0}_{1}.json", scan.StartAt.ToString("yyyyMMddHHmmss"), data.AcquiredAt.ToString("yyyyMMddHHmmss"));
            SaveEntireDataAsJson(pathname, fileName, data, algrithm);
        }

        /// <summary>
        /// Every profile of a sailing carries the sailing's start time in its name and so lands in
        /// the same subfolder.
        /// </summary>
        private void SaveSailingDataAsJson(string pathname, LidarWare.Tools.LidarRawData data, LidarWare.Tools.Sailing sailing, LidarWare.Tools.AlgrithmParams algrithm)
        {
            string fileName = string.Format("Sailing_{0}_{1}.json", sailing.StartAt.ToString("yyyyMMddHHmmss"), data.AcquiredAt.ToString("yyyyMMddHHmmss"));
            SaveEntireDataAsJson(pathname, fileName, data, algrithm);
        }

        /// <summary>
        /// Shares its processing and its two-place writing with SaveAllDataAsJson, but takes a
        /// ready file name instead of looking up a scan or sailing for each record.
        /// </summary>
        private void SaveEntireDataAsJson(string pathname, string fileName, LidarWare.Tools.LidarRawData data, LidarWare.Tools.AlgrithmParams algrithm)
        {
            // 计算出各激光雷达数据需要的参数
            PMTProcessResult proResult = PMTProcessResult.Create(data.A.Length, false);
            // Heights again step by 15 per bin, independent of data.Resolution.
            int[] height = new int[data.A.Length];
            for (int j = 0; j < data.A.Length; j++)
            {
                height[j] = 15 * j;
            }
            DataProcesser.C0(ExtMethod.RayleighFit, PMMethod.hsrl, data.A, data.B,
                data.Resolution, data.NumberOfPhoton, data.Energy, data.Location.Altitude,
                data.Pitch, data.Temperature, data.AtomPressure, data.Humidity,
                algrithm, 0.25f, 0.06f, ref proResult, false);
            // 抬升高度
            float pbl = float.IsNaN(proResult.PBL[0]) ? -999.0f : proResult.PBL[0];
            // As in SaveAllDataAsJson, the lowest non-NaN cloud base is used, or 0 when there is
            // none.
            float[] cloudbase = proResult.Cloudbase.Where(c => !float.IsNaN(c)).ToArray();
            // 云底高
            float yundigao = cloudbase == null || cloudbase.Length == 0 ? 0.0f : cloudbase.Min();
            if (float.IsNaN(yundigao))
            {
                yundigao = -999.0f;
            }
            // AOD 气溶胶光学厚度
            float aod = float.IsNaN(proResult.AOD) ? -999.0f : proResult.AOD;
            // 信噪比
            for (int i = 0; i < proResult.CHASNR.Length; i++) { if (float.IsNaN(proResult.CHASNR[i])) { proResult.CHASNR[i] = -999.0f; } }
            for (int i = 0; i < proResult.CHBSNR.Length; i++) { if (float.IsNaN(proResult.CHBSNR[i])) { proResult.CHBSNR[i] = -999.0f; } }

            var jsonData = new PMTLidarJsonDataModel
            {
                siteid = "PMTLidarSite",
                dataTime = data.AcquiredAt.ToString("yyyy-MM-dd HH:mm:ss"),             // 测量时间， yyyy-MM-dd HH:mm:ss
                longitude = data.Location.Longitude, // 经度
                latitude = data.Location.Latitude,   // 纬度
                heading = data.Heading,       // 航向
                pitch = data.Pitch,       // 俯仰角
                height = height,          // 高度
                a = data.A,// A率道数据
                b = data.B,// B率道数据
                xiaoguang = proResult.ExtAerosol,      //消
                tuipian = proResult.DPR,
                pm25 = proResult.PM2Dot5,      //pm2.5
                pm10 = proResult.PM10,       //pm10
                snr = proResult.CHASNR,          //信噪比
                prrch1 = proResult.CHAPR2,        //P*R2 - Lidar Raw Signal
                prrch2 = proResult.CHBPR2,        //P*R2 - Lidar Raw Signal
                houxiangsanshexishu = proResult.BackScattering, // 后向散射系数
                qirongjiaolizixiaoguang = proResult.ExtAerosol, // 气溶胶粒子消光系数
                shachenlizixiaoguang = proResult.ExtDust,     // 沙尘粒子消光系数
                shuiqilizixiaoguang = proResult.ExtSpherical, // 水汽粒子消光系数
                bingjinglizixiaoguang = proResult.ExtIce,   // 冰晶粒子消光系数
                AOD = aod,               // 气溶胶光学厚度
                PBL = pbl,               // 抬升高度
                yundigao = yundigao,               // 云底高
                visibility = proResult.Visibility      // 能见度
            };

            try
            {
                string jsonString = JsonConvert.SerializeObject(jsonData, Formatting.None);

                var fileF = string.Format(@"{0}\{1}", pathname, fileName);
                using (FileStream fs = new FileStream(fileF, FileMode.Create, FileAccess.ReadWrite))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.WriteLine(jsonString);
                    }
                }

                // The subfolder name is built the same way as in SaveAllDataAsJson, from every
                // underscore part of the file name except the last.
                var wds = fileName.Split('_');
                string sDir = null;
                for (int i = 0; i < wds.Length - 1; i++)
                {
                    if (i == 0)
                    {
                        sDir = wds[i];
                    }
                    else
                    {
                        sDir += string.Format("/{0}", wds[i]);
                    }
                }

                try
                {
                    // 创建保存文件夹
                    var sf = string.Format(@"{0}\{1}", pathname, sDir);
                    if (!Directory.Exists(sf))
                    {
                        Directory.CreateDirectory(sf);
                    }
                    using (FileStream fs = new FileStream($"{sf}\\{fileName}", FileMode.Create, FileAccess.ReadWrite))
                    {
                        using (StreamWriter sw = new StreamWriter(fs))
                        {
                            sw.WriteLine(jsonString);
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.AppendOrUpdate(string.Empty, string.Format("[{0}] 实时数据中心 - 数据发送保存失败：{1} - {2}", System.DateTime.Now.ToString(), sDir.Replace("/", "\\") + "\\" + fileName, ex.Message));
                }

                this.AppendOrUpdate(string.Empty, string.Format("[{0}] 导出操作保存：{1}", System.DateTime.Now.ToString(), sDir.Replace("/", "\\") + "\\" + fileName));
            }
            catch (Exception ex)
            {
                this.AppendOrUpdate(string.Empty, string.Format("[{0}] 导出操作异常：{1}", System.DateTime.Now.ToString(), fileName));
                this.AppendOrUpdate(string.Empty, ex.Message);
            }
        }

        /// <summary>
        /// Reverses the bytes only on a little-endian machine, so the result is big-endian on any
        /// machine.
        /// </summary>
        private void ConvertToBigEndian(ref byte[] bytes)
        {
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
        }

        //Caculate Julian date from 1970/1/1 00:00:00
        private int EncodeJulianDate(DateTime dt)
        {
            // Counts whole days since midnight at the epoch in the code; a time 2 days and 12
            // hours after that epoch gives 2.
            return (dt - new DateTime(1970, 1, 1)).Days;
        }

        //Caculate thr siteID that can be recognized by the data center
        private byte[] EncodeSiteID(string siteID)
        {
            // Builds four bytes: 0x20, the ASCII code of the first character, then the rest of the
            // code as a big-endian 16-bit number. For L0110 that gives 0x20, 0x4C, 0x00, 0x6E,
            // because 0110 parses to 110.
            byte[] result = new byte[4];
            result[0] = 0x20;
            result[1] = Encoding.ASCII.GetBytes(siteID.Substring(0, 1))[0];
            // UInt16.Parse throws on non-digits or on numbers above 65535. The exception leaves
            // SaveRawBinFileForQXJ and ends the binary export in the worker's catch.
            var numID = UInt16.Parse(siteID.Substring(1, siteID.Length - 1));
            var numIDBytes = BitConverter.GetBytes(numID);
            ConvertToBigEndian(ref numIDBytes);
            Array.Copy(numIDBytes, 0, result, 2, 2);
            return result;
        }

        //Caculate seconds from 00:00:00
        private int EncodeTime(DateTime dt)
        {
            // Gives seconds since midnight with the date dropped: 01:02:03 gives 3723.
            return dt.Hour * 3600 + dt.Minute * 60 + dt.Second;
        }

        private byte[] EncodeValue(float val)
        {
            // Divides by 0.0439453125 and multiplies by 8, then the cast keeps the whole part: 45
            // gives 1024 * 8 = 8192.
            float value = val / 0.0439453125f * 8;
            return BitConverter.GetBytes((ushort)value);
        }

        /// <summary>
        /// The four data-type buttons only set Type, which ExportDataAsJson reads when the next
        /// JSON export runs.
        /// </summary>
        private void RbAll_Checked(object sender, RoutedEventArgs e)
        {
            this.Type = ExportDataType.All;
        }

        private void RbFixed_Checked(object sender, RoutedEventArgs e)
        {
            this.Type = ExportDataType.Fixed;
        }

        private void RbScan_Checked(object sender, RoutedEventArgs e)
        {
            this.Type = ExportDataType.Scan;
        }

        private void RbSailing_Checked(object sender, RoutedEventArgs e)
        {
            this.Type = ExportDataType.Sailing;
        }
    }
}
