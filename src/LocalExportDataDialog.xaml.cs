/*
 * Exports lidar raw data that a remote device recorded between two chosen times, either as TXT or
 * CSV files in a folder or as one SQL Server Compact database file. The file type radio buttons
 * set FileType, and its change callback reshapes the form and clears the chosen folder. The export
 * button checks the destination, connects Proxy.Instance to the device named in RemoterName,
 * checks both times, disables the inputs and starts a BackgroundWorker that runs
 * ExportRawDataWithTXT or ExportRawData. Those methods log through AppendOrUpdate, which moves
 * onto the UI thread and writes into the shared _sbLog, and they report write progress; the
 * worker's completion re-enables the inputs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlServerCe;
using System.Data.Linq;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LidarWare.Controls.WPF;
using LidarWare.Tools;
using System.IO;
using PMTracer.AutoTools.Common;


namespace RenriTor.ExportRawDataTools
{
    public partial class LocalExportDataDialog : UserControl
    {
        /// <summary>
        /// Backing dependency properties for the wrapper properties below. Only FileType has a
        /// non-null default, which is TXT, and only FileType has a change callback.
        /// </summary>
        public static readonly DependencyProperty SavedPathProperty = DependencyProperty.Register("SavedPath", typeof(string), typeof(LocalExportDataDialog), new UIPropertyMetadata(null));
        public static readonly DependencyProperty SavedFileProperty = DependencyProperty.Register("SavedFile", typeof(string), typeof(LocalExportDataDialog), new UIPropertyMetadata(null));
        public static readonly DependencyProperty CommentProperty = DependencyProperty.Register("Comment", typeof(string), typeof(LocalExportDataDialog), new UIPropertyMetadata(null));
        public static readonly DependencyProperty RemoterNameProperty = DependencyProperty.Register("RemoterName", typeof(string), typeof(LocalExportDataDialog), new UIPropertyMetadata(null));
        /// <summary>
        /// The callback fires only when the value changes, so the initial TXT default does not run
        /// it; the constructor calls UpdateUIByFileType itself for that reason.
        /// </summary>
        public static readonly DependencyProperty FileTypeProperty = DependencyProperty.Register("FileType", typeof(ExportFileType), typeof(LocalExportDataDialog), new UIPropertyMetadata(ExportFileType.TXT, OnFileTypePropertyChanged));

        /// <summary>
        /// Log text shown in _txtOutput. It is changed only on the UI thread: directly in
        /// btnExport_Click, or through work queued by AppendOrUpdate from the worker thread.
        /// </summary>
        private StringBuilder _sbLog = new StringBuilder();

        private static Algrithm[] TotalAlgorithms = (Algrithm[])Enum.GetValues(typeof(Algrithm));
        private static Algrithm[] NoneDignostic = new Algrithm[]
        {
            Algrithm.A, 
            Algrithm.B, 
            Algrithm.ATM, 
            Algrithm.CIRRUS, 
            Algrithm.CLD1, 
            Algrithm.CLD2,
			Algrithm.MCUB,
            Algrithm.MMIXI,
            Algrithm.OCCULT,
            Algrithm.OD,
            Algrithm.PBL, 
        };
        private static Algrithm[] NoneDignosticWithScan = new Algrithm[]
        {
            Algrithm.A, 
            Algrithm.B, 
            Algrithm.ATM, 
            Algrithm.CIRRUS, 
            Algrithm.CLD1, 
            Algrithm.CLD2,
			Algrithm.MCUB,
            Algrithm.MMIXI,
        };

        /// <summary>
        /// Plain field behind SelectedAlgorithms, not a dependency property, so changing it
        /// notifies no bindings. It is zero until btnExport_Click rebuilds it from the check boxes.
        /// </summary>
        Algrithm _selectedAlgorithms;

        public LocalExportDataDialog()
        {
            InitializeComponent();
            // Each check box keeps its Algrithm flag in Tag, and btnExport_Click ORs these flags
            // together. SelectedAlgorithms is still zero here, so both boxes start unchecked.
            var ndaCheckBox = new CheckBox();
            ndaCheckBox.Content = ExportFileBuilderEx.GetDataTypeAbbreviationName(Algrithm.NDA);
            ndaCheckBox.HorizontalContentAlignment = HorizontalAlignment.Center;
            ndaCheckBox.Tag = Algrithm.NDA;
            ndaCheckBox.IsChecked = (Algrithm.NDA & SelectedAlgorithms) != 0;
            ltvAlgorithems.Items.Add(ndaCheckBox);
            var ndbCheckBox = new CheckBox();
            ndbCheckBox.Content = ExportFileBuilderEx.GetDataTypeAbbreviationName(Algrithm.NDB);
            ndbCheckBox.HorizontalContentAlignment = HorizontalAlignment.Center;
            ndbCheckBox.Tag = Algrithm.NDB;
            ndbCheckBox.IsChecked = (Algrithm.NDB & SelectedAlgorithms) != 0;
            ltvAlgorithems.Items.Add(ndbCheckBox);

            // Puts the controls into the layout for the default file type, because the property
            // callback has not fired for that default.
            UpdateUIByFileType(FileType);
        }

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

        /// <summary>
        /// A bit set of Algrithm flags. Only the NDA and NDB bits are read when exporting.
        /// </summary>
        public Algrithm SelectedAlgorithms
        {
            get { return _selectedAlgorithms; }
            set { _selectedAlgorithms = value; }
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

        public ExportFileType FileType
        {
            get { return (ExportFileType)GetValue(FileTypeProperty); }
            set { SetValue(FileTypeProperty, value); }
        }

        /// <summary>
        /// Static hook required by DependencyProperty.Register; it forwards the new value to the
        /// instance whose property changed.
        /// </summary>
        static void OnFileTypePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as LocalExportDataDialog).OnFileTypeChanged((ExportFileType)args.NewValue);
        }

        void OnFileTypeChanged(ExportFileType fileType)
        {
            UpdateUIByFileType(fileType);
        }

        /// <summary>
        /// Every case clears SavedPath and the path text, so a folder picked under one type is not
        /// reused under another. SavedFile is not cleared, so a file picked earlier for SDF is
        /// still used after switching away and back. TXT and CSV show the data type list and the
        /// folder box. SDF shows the comment panel and the file name box instead.
        /// </summary>
        private void UpdateUIByFileType(ExportFileType fileType)
        {
            switch (fileType)
            {
                case ExportFileType.TXT:
                case ExportFileType.CSV:
                    SavedPath = null;
                    txtPath.Text = null;
                    txtLocation.Text = "导出到目录";
                    dataTypeList.Visibility = Visibility.Visible;
                    commentPanel.Visibility = Visibility.Collapsed;
                    txtPath.Visibility = Visibility.Visible;
                    // Hidden keeps the box's layout space, so the row does not shift when the path
                    // box and file name box swap.
                    txtFileName.Visibility = Visibility.Hidden;
                    break;
                case ExportFileType.SDF:
                    SavedPath = null;
                    txtPath.Text = null;
                    txtLocation.Text = "导出到文件";
                    dataTypeList.Visibility = Visibility.Collapsed;
                    commentPanel.Visibility = Visibility.Visible;
                    txtPath.Visibility = Visibility.Hidden;
                    txtFileName.Visibility = Visibility.Visible;
                    break;
            }
        }

        private void rbTXT_Checked(object sender, RoutedEventArgs e)
        {
            FileType = ExportFileType.TXT;
        }

        private void rbCSV_Checked(object sender, RoutedEventArgs e)
        {
            FileType = ExportFileType.CSV;
        }

        private void rbSDF_Checked(object sender, RoutedEventArgs e)
        {
            FileType = ExportFileType.SDF;
        }

        /// <summary>
        /// Opens a folder picker for TXT and CSV or a save dialog for SDF. If the user cancels, the
        /// property keeps its old value. btnExport_Click also calls this with null arguments to
        /// prompt for a missing destination.
        /// </summary>
        private void btnSelectPath_Click(object sender, RoutedEventArgs e)
        {
            switch (FileType)
            {
                case ExportFileType.TXT:
                case ExportFileType.CSV:
                    var folderDlg = new System.Windows.Forms.FolderBrowserDialog();
                    if (folderDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        SavedPath = folderDlg.SelectedPath;
                    }
                    break;
                case ExportFileType.SDF:
                    var fileDlg = new System.Windows.Forms.SaveFileDialog();
                    fileDlg.AddExtension = true;
                    fileDlg.DefaultExt = "pmd";
                    fileDlg.Filter = "PMTracer 数据文件|*.sdf";
                    if (fileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        SavedFile = fileDlg.FileName;
                    }
                    break;
            }
        }

        /// <summary>
        /// Tries the connection on its own so the user can check the device name before exporting.
        /// Any result other than XError.Success shows the same failure message.
        /// </summary>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            Proxy.Instance.URLString = RemoterName;
            var error = Proxy.Instance.Connect();
            if (error != XError.Success)
            {
                MessageBox.Show("设备名称不在列表中");
            }
            else
            {
                MessageBox.Show("设备连接成功");
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // Each export starts with an empty log, so no earlier count line is left to replace.
            _sbLog.Clear();
            // If no destination is set, the user is prompted once. If they cancel the prompt, the
            // export stops before anything is connected or disabled.
            switch (FileType)
            {
                case ExportFileType.TXT:
                case ExportFileType.CSV:
                    if (string.IsNullOrEmpty(SavedPath))
                    {
                        btnSelectPath_Click(null, null);
                    }
                    if (string.IsNullOrEmpty(SavedPath))
                    {
                        return;
                    }
                    break;
                case ExportFileType.SDF:
                    if (string.IsNullOrEmpty(SavedFile))
                    {
                        btnSelectPath_Click(null, null);
                    }
                    if (string.IsNullOrEmpty(SavedFile))
                    {
                        return;
                    }
                    break;
            }

            // The device name is applied and a connection made on every export, so a name edited
            // after an earlier connection still takes effect.
            Proxy.Instance.URLString = RemoterName;
            var error = Proxy.Instance.Connect();
            if (error != XError.Success)
            {
                _sbLog.AppendLine(string.Format("[{0}] 设备名称不在列表中", DateTime.Now.ToString()));
                this._txtOutput.Text = _sbLog.ToString();
                return;
            }

            // Both pickers must hold a value. No check is made that start comes before end.
            if (!dtpStart.SelectedDateTime.HasValue || !dtpEnd.SelectedDateTime.HasValue)
            {
                _sbLog.AppendLine(string.Format("[{0}] 开始时间或结束时间为空", DateTime.Now.ToString()));
                this._txtOutput.Text = _sbLog.ToString();
                return;
            }
            DateTime start = dtpStart.SelectedDateTime.Value;
            DateTime end = dtpEnd.SelectedDateTime.Value;

            // Read on the UI thread before the worker starts, so the worker gets this snapshot
            // instead of reading the proxy property itself.
            var algrithmParams = Proxy.Instance.AlgrithmParams;

            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.WorkerReportsProgress = true;
            // BackgroundWorker raises ProgressChanged and RunWorkerCompleted on the thread that
            // called RunWorkerAsync, here the UI thread, so those handlers can touch controls
            // directly.
            bgWorker.ProgressChanged += bgWorker_ProgressChanged;
            bgWorker.RunWorkerCompleted += bgWorker_RunWorkerCompleted;

            // Locks the inputs for the length of the export. bgWorker_RunWorkerCompleted
            // re-enables this same set of controls.
            this.btnSelectPath.IsEnabled = false;
            this.btnExport.IsEnabled = false;
            this.rbTXT.IsEnabled = false;
            this.rbCSV.IsEnabled = false;
            this.rbSDF.IsEnabled = false;
            this.txtComment.IsEnabled = false;

            this.dataTypeList.IsEnabled = false;

            this.progressBar.Maximum = 100.0;
            this.progressBar.Minimum = 0;
            this.progressBar.Value = 0;

            // Rebuilds the flag set from the check boxes the constructor added. For example, with
            // both boxes checked the value becomes NDA | NDB, and with neither checked it stays
            // zero. The cast expects every list item to be a CheckBox.
            SelectedAlgorithms = 0;
            foreach (var item in this.ltvAlgorithems.Items)
            {
                var cb = item as CheckBox;
                if (cb.IsChecked == true) SelectedAlgorithms |= (Algrithm)cb.Tag;
            }

            switch (FileType)
            {
                case ExportFileType.TXT:
                case ExportFileType.CSV:
                    if (string.IsNullOrEmpty(SavedPath))
                    {
                        btnSelectPath_Click(null, null);
                    }
                    if (string.IsNullOrEmpty(SavedPath))
                    {
                        return;
                    }
                    // Dependency properties can only be read on the thread that owns the control,
                    // so their values are copied into locals here for the DoWork lambda to
                    // capture.
                    var fileType = FileType;
                    var savedPath = SavedPath;
                    var selectedAlgorithms = SelectedAlgorithms;
                    // DoWork runs on a pool thread. The catch turns any export exception into log
                    // lines, so the worker always completes normally, and the finally adds the
                    // closing line in either case.
                    bgWorker.DoWork += (a, b) =>
                    {
                        AppendOrUpdate(string.Empty, string.Format("[{0}] 导出数据，文件类型：{1}，目录 \"{2}\"", DateTime.Now.ToString(), fileType.ToString(), savedPath));
                        try
                        {
                            ExportRawDataWithTXT(Proxy.Instance.ID, algrithmParams, start, end, savedPath, fileType, selectedAlgorithms, (progress) => { bgWorker.ReportProgress(progress); });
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
                    break;
                case ExportFileType.SDF:
                    if (string.IsNullOrEmpty(SavedFile))
                    {
                        btnSelectPath_Click(null, null);
                    }
                    if (string.IsNullOrEmpty(SavedFile))
                    {
                        return;
                    }
                    // Copied for the same reason as the TXT and CSV locals: the worker thread
                    // cannot read the dependency properties.
                    var savedFileName = SavedFile;
                    var comment = Comment;
                    bgWorker.DoWork += (a, b) =>
                    {
                        AppendOrUpdate(string.Empty, string.Format("[{0}] 导出数据，文件类型：二进制，文件 \"{1}\"", DateTime.Now.ToString(), savedFileName));
                        try
                        {
                            ExportRawData(Proxy.Instance.ID, algrithmParams, start, end, savedFileName, comment, (progress) => { bgWorker.ReportProgress(progress); });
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
                    break;
            }
            // Only one DoWork handler is attached, chosen by FileType.
            bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the UI thread after DoWork ends, whether it succeeded or logged an exception.
        /// The progress bar keeps its last value.
        /// </summary>
        void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.btnSelectPath.IsEnabled = true;
            this.btnExport.IsEnabled = true;
            this.rbTXT.IsEnabled = true;
            this.rbCSV.IsEnabled = true;
            this.rbSDF.IsEnabled = true;
            this.txtComment.IsEnabled = true;

            this.dataTypeList.IsEnabled = true;
        }

        /// <summary>
        /// Receives the 0 to 100 percentages that the export methods pass to their callback.
        /// </summary>
        void bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.progressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// progress is a whole percentage from 0 to 100, counted over records written, not records
        /// downloaded.
        /// </summary>
        public delegate void ExportProgressCallback(int progress);
        /// <summary>
        /// Downloads every record in the range before writing anything, so memory grows with the
        /// number of records. It writes each record through ExportFileBuilderEx with the data types
        /// of NDA and NDB that are set in selectedAlgorithms. An empty unit ID exports nothing.
        /// </summary>
        public void ExportRawDataWithTXT(Guid unitID, AlgrithmParams algrithmParams, DateTime start, DateTime end, string path, ExportFileType fileType, Algrithm selectedAlgorithms, ExportProgressCallback progressCallback)
        {
            if (unitID == Guid.Empty) return;

            // BeginLoadData starts the read over the range, and ReadNext returns one record at a
            // time until it returns null. The download phase updates only the running count in the
            // log, not the progress bar.
            Proxy.Instance.BeginLoadData(start, end);
            LidarRawData rawData = null;
            List<LidarRawData> rawDatas = new List<LidarRawData>();
            var oldStr = string.Empty;
            int ct = 0;
            while ((rawData = Proxy.Instance.ReadNext()) != null)
            {
                ct++;
                rawDatas.Add(rawData);
                var str = "正在下载数据: " + ct.ToString();
                // Passing the previous count text replaces it, so the log keeps one counter line
                // that changes in place instead of one line per record.
                AppendOrUpdate(oldStr, str);
                oldStr = str;
            }

            // Keeps the order NDA then NDB and leaves out types whose bit is clear. With only NDB
            // selected this is { NDB }; with neither, it is empty, and Make then gets empty
            // dataTypes and results.
            var dataTypes = new[] { Algrithm.NDA, Algrithm.NDB }.Where(t => (selectedAlgorithms & t) != 0).ToArray();
            int index = 0;
            foreach (var itm in rawDatas)
            {
                // Each result matches its type in dataTypes: NDA is channel A, NDB channel B. The
                // stored binary form is used when present; otherwise the values are converted.
                var results = dataTypes.Select(t => (object)(t == Algrithm.NDA ?
                    (itm.ABin == null ? itm.A.ToBinary() : itm.ABin) :
                    (itm.BBin == null ? itm.B.ToBinary() : itm.BBin))).ToArray();
                // Make is called once per record with the path and file type. Values the record
                // does not supply here are passed as NaN, and the signal level is a fixed 15.0.
                ExportFileBuilderEx.Make(path, fileType,
                    captureTime: itm.AcquiredAt,
                    instrumentCode: unitID,
                    headingAngle: itm.Heading,
                    nadirAngle: itm.Pitch,
                    latitude: itm.Location.Latitude,
                    longitude: itm.Location.Longitude,
                    altitude: itm.Location.Altitude,
                    laserEnergy: itm.Energy,
                    temperature: itm.Temperature,
                    humidity: double.NaN,
                    rainRate: double.NaN,
                    dewPoint: double.NaN,
                    windSpeed: double.NaN,
                    windDirection: double.NaN,
                    cumulativeFrequency: itm.NumberOfPhoton,
                    verticalResolution: float.NaN,
                    innerTemperature: float.NaN,
                    innerHumidity: float.NaN,
                    laserTemperature: float.NaN,
                    dataTypes: dataTypes,
                    results: results,
                    signalLevel: 15.0);

                index++;
                // Float division keeps the fraction before scaling. With 3 records the values are
                // 33, 66 and 100. With no records the loop never runs and the bar stays at 0.
                if (progressCallback!=null) progressCallback((int)((index / (float)rawDatas.Count) * 100));
            }
        }

        /// <summary>
        /// Callable from any thread. BeginInvoke queues the change on the UI thread and returns at
        /// once, and calls queued at the same priority run in the order made, so each replacement
        /// finds the text the previous one wrote.
        /// </summary>
        private void AppendOrUpdate(string oldStr, string newStr)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // An empty oldStr adds a new line. Otherwise every occurrence of oldStr in the log
                // is replaced by newStr, without adding a line break.
                if (string.IsNullOrEmpty(oldStr))
                    _sbLog.AppendLine(newStr);
                else
                    _sbLog.Replace(oldStr, newStr);
                this._txtOutput.Text = _sbLog.ToString();
            }));
        }

        public void ExportRawData(Guid unitID, AlgrithmParams algrithmParams, DateTime start, DateTime end, string file, string comment, ExportProgressCallback progressCallback)
        {
            if (unitID == Guid.Empty) return;

            SqlCeConnectionStringBuilder cb = new SqlCeConnectionStringBuilder();
            // SQL Server Compact reads both limits in megabytes, so the database and its temporary
            // file may each grow to 1024 MB.
            cb.TempFileMaxSize = 1024;
            cb.MaxDatabaseSize = 1024;
            cb.DataSource = file;
            // Removes any existing file so the export always builds a new database instead of
            // adding to an old one.
            if (System.IO.File.Exists(file)) System.IO.File.Delete(file);

            // Disposing both objects closes the database file when the method ends, including when
            // an exception goes up to the worker's catch.
            using (var con = new SqlCeConnection(cb.ConnectionString))
            {
                using (var idf = new ImportExportDataFile(con))
                {
                    idf.CreateDatabase();
                    // One device row holds the unit ID, the calculation parameters serialized to
                    // XML, and the user's comment.
                    idf.DeviceInfo.InsertOnSubmit(new DeviceInfo()
                    {
                        DeviceID = unitID,
                        CaculatingParameters = Serializer.ToXmlString(algrithmParams),
                        Comment = comment
                    });

                    // The result may be null or empty. In that case no scan rows are written and
                    // the time range is not changed.
                    var scans = Proxy.Instance.LoadScanSamples(start, end);
                    if (scans != null && scans.Length > 0)
                    {
                        foreach (var scan in scans)
                        {
                            idf.ScanInfo.InsertOnSubmit(new ScanInfo()
                            {
                                Altitude = scan.Location.Altitude,
                                Latitude = scan.Location.Latitude,
                                Longitude = scan.Location.Longitude,
                                StartAt = scan.StartAt,
                                EndAt = scan.EndAt
                            });
                        }
                    }
                    // Writes the device row and every scan row in one batch before any raw data is
                    // downloaded.
                    idf.SubmitChanges();

                    var s = start;
                    var e = end;
                    // Widens the export range so it covers every scan. For example, with a range
                    // of 10:00 to 11:00 and scans from 09:30–09:45 and 10:50–11:20, the range
                    // becomes 09:30 to 11:20. A scan inside the range changes nothing.
                    if (scans != null && scans.Length > 0)
                    {
                        // The earliest scan start comes from this ordering, the latest end from
                        // all scans.
                        var sortScans = scans.OrderBy(sc => sc.StartAt);
                        DateTime mins = sortScans.First().StartAt;
                        DateTime maxs = sortScans.Max(sc => sc.EndAt);

                        if (mins < s) s = mins;
                        if (maxs > e) e = maxs;
                    }

                    // Downloads every record in the possibly widened range into memory before
                    // writing, with the same log counter as the text export.
                    Proxy.Instance.BeginLoadData(s, e);
                    LidarRawData rawData = null;
                    List<LidarRawData> rawDatas = new List<LidarRawData>();
                    var oldStr = string.Empty;
                    int ct = 0;
                    while ((rawData = Proxy.Instance.ReadNext()) != null)
                    {
                        ct++;
                        rawDatas.Add(rawData);
                        var str = "正在下载数据: " + ct.ToString();
                        AppendOrUpdate(oldStr, str);
                        oldStr = str;
                    }

                    int index = 0;
                    foreach (var itm in rawDatas)
                    {
                        // Stored binary channel data is used when present; otherwise the values
                        // are converted. Unlike the text export, this row copies the weather and
                        // internal sensor fields from the record instead of passing NaN.
                        idf.ExportedRawData.InsertOnSubmit(new ExportedRawData()
                        {
                            A = itm.ABin == null ? itm.A.ToBinary() : itm.ABin,
                            B = itm.BBin == null ? itm.B.ToBinary() : itm.BBin,
                            AcquiredAt = itm.AcquiredAt,
                            AcquiredFrom = unitID,
                            Altitude = itm.Location.Altitude,
                            AtomPressure = itm.AtomPressure,
                            CumulativeFrequency = itm.NumberOfPhoton,
                            DewPoint = itm.DewPoint,
                            Energy = itm.Energy,
                            Heading = itm.Heading,
                            Humidity = itm.Humidity,
                            InnerHumidity = itm.InnerHumidity,
                            InnerTemperature = itm.InnerTemperature,
                            LaserTemperature = itm.LaserTemperature,
                            Latitude = itm.Location.Latitude,
                            Longitude = itm.Location.Longitude,
                            Pitch = itm.Pitch,
                            RainRate = itm.RainRate,
                            Resolution = itm.Resolution,
                            Temperature = itm.Temperature,
                            WindDirection = itm.WindDirection,
                            WindSpeed = itm.WindSpeed
                        });
                        // Each record is submitted on its own, so the rows written so far are
                        // already in the file when progress is reported or a later record fails.
                        idf.SubmitChanges();

                        ++index;
                        // Same percentage calculation as the text export: index out of the record
                        // count, times 100, truncated to an int.
                        if (progressCallback!=null) progressCallback((int)((index / (float)rawDatas.Count) * 100));
                    }
                }
            }
        }
    }
}
