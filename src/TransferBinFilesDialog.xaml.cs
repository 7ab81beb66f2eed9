/*
 * Converts a folder of fixed-layout .bin lidar files into one CSV file or SQL Server Compact
 * database. The user picks the source folder, output format and target file. btnTransfer_Click
 * then copies those inputs on the UI thread, disables the controls and runs ProcessBinFile on a
 * BackgroundWorker. ProcessBinFile decodes each .bin file with DecodeBinFile, reports progress per
 * file, and passes the collected records to ExportData, which picks ExportCSV or ExportSDF. Log
 * lines from the worker go through AppendOrUpdate, which queues them onto the UI thread, and
 * RunWorkerCompleted re-enables the controls.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Windows;
using System.Windows.Controls;
using AQAS.DB;

using PMTracer.AutoTools.Common;
using LidarWare.Tools;
using System.Data.SqlServerCe;
using System.Text;
using System.ComponentModel;

namespace RenriTor.ExportRawDataTools
{
    /// <summary>
    /// Interaction logic for TransferBinFilesDialog.xaml
    /// </summary>
    public partial class TransferBinFilesDialog : UserControl
    {

        public TransferBinFilesDialog()
        {
            InitializeComponent();
            
        }

        public static readonly DependencyProperty SourcePathProperty = DependencyProperty.Register(
            "SourcePath", typeof (string), typeof (TransferBinFilesDialog), new UIPropertyMetadata(null));

        public static readonly DependencyProperty SavedFileProperty = DependencyProperty.Register(
            "SavedFile", typeof (string), typeof (TransferBinFilesDialog), new UIPropertyMetadata(null));

        public static readonly DependencyProperty CommentProperty = DependencyProperty.Register(
            "Comment", typeof (string), typeof (TransferBinFilesDialog), new UIPropertyMetadata(null));

        /// <summary>
        /// Defaults to Azimuth0Deg, which neither btnSelectDesFile_Click nor ExportData handles;
        /// only the CSV and SDF radio buttons set a value those switches act on.
        /// </summary>
        public static readonly DependencyProperty FileTypeProperty = DependencyProperty.Register(
            "FileType", typeof (ExportFileType), typeof (TransferBinFilesDialog), new UIPropertyMetadata(ExportFileType.Azimuth0Deg));

        /// <summary>
        /// Log text shown in _txtOutput; apart from the Clear at the start of each transfer it is
        /// only changed inside AppendOrUpdate's dispatcher callback, so all access stays on the UI
        /// thread.
        /// </summary>
        private StringBuilder _sbLog = new StringBuilder();
        public string SourcePath
        {
            get { return (string) GetValue(SourcePathProperty); }
            set { SetValue(SourcePathProperty, value); }
        }

        public string SavedFile
        {
            get { return (string) GetValue(SavedFileProperty); }
            set { SetValue(SavedFileProperty, value); }
        }

        public string Comment
        {
            get { return (string) GetValue(CommentProperty); }
            set { SetValue(CommentProperty, value); }
        }

        public ExportFileType FileType
        {
            get { return (ExportFileType)GetValue(FileTypeProperty); }
            set { SetValue(FileTypeProperty, value); }
        }

        private void rbCSV_Checked(object sender, RoutedEventArgs e)
        {
            FileType = ExportFileType.CSV;
        }

        private void rbSDF_Checked(object sender, RoutedEventArgs e)
        {
            FileType = ExportFileType.SDF;
        }

        private void btnSelectSourcePath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fbDlg =
                new System.Windows.Forms.FolderBrowserDialog();
            if (fbDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SourcePath = fbDlg.SelectedPath;
            }
        }

        private void btnSelectDesFile_Click(object sender, RoutedEventArgs e)
        {
            // Opens a save dialog for the current format; cancelling leaves SavedFile unchanged,
            // and any other format value opens nothing.
            switch (FileType)
            {
                case ExportFileType.CSV:
                    System.Windows.Forms.SaveFileDialog sfCsvDlg = new System.Windows.Forms.SaveFileDialog();
                    sfCsvDlg.AddExtension = true;
                    sfCsvDlg.DefaultExt = "csv";
                    sfCsvDlg.Filter = "Excel CSV文件|*.csv";
                    if (sfCsvDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        SavedFile = sfCsvDlg.FileName;
                    }
                    break;
                case ExportFileType.SDF:
                    System.Windows.Forms.SaveFileDialog sfSdfDlg = new System.Windows.Forms.SaveFileDialog();
                    sfSdfDlg.AddExtension = true;
                    sfSdfDlg.DefaultExt = "pmd";
                    sfSdfDlg.Filter = "PMTracer 数据文件|*.sdf";
                    if (sfSdfDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        SavedFile = sfSdfDlg.FileName;
                    }
                    break;
            }
        }

        private void btnTransfer_Click(object sender, RoutedEventArgs e)
        {
            _sbLog.Clear();
            _txtOutput.Text = string.Empty;
            // With no target set, the save dialog is offered once; if the user cancels, SavedFile
            // is still empty and the transfer stops before any control is disabled.
            if (string.IsNullOrEmpty(SavedFile))
            {
                btnSelectDesFile_Click(null, null);
            }
            if(string.IsNullOrEmpty(SavedFile))
                return;
            string fileFullName = txtDesFileName.Text;
            string comment = txtComment.Text;
            
            
            // Dependency properties can only be read on the UI thread, so SourcePath and FileType
            // are copied into locals that the worker closure captures.
            string path = SourcePath;
            ExportFileType type = FileType;

            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.WorkerReportsProgress = true;
            bgWorker.ProgressChanged += bgWorker_ProgressChanged;
            bgWorker.RunWorkerCompleted += bgWorker_RunWorkerCompleted;

            // Inputs are locked for the run; bgWorker_RunWorkerCompleted turns these controls back
            // on.
            btnSelectSourcePath.IsEnabled = false;
            btnSelectDesFile.IsEnabled = false;
            rbCSV.IsEnabled = false;
            rbSDF.IsEnabled = false;
            btnTransfer.IsEnabled = false;
            txtComment.IsEnabled = false;
            progressBar.Maximum = 100;
            progressBar.Minimum = 0;
            progressBar.Value = 0;

            bgWorker.DoWork +=
                (s, _e) =>
                    {
                        // Every exception is caught and logged here, so RunWorkerCompleted sees no
                        // Error, and the closing line in finally is logged whether the run
                        // succeeded or not.
                        try
                        {
                            // ReportProgress raises ProgressChanged on the thread that started the
                            // worker, which lets bgWorker_ProgressChanged touch the progress bar.
                            ProcessBinFile(path, fileFullName, type, comment,
                               (progress) => bgWorker.ReportProgress(progress));
                        }
                        catch(Exception ex)
                        {
                            AppendOrUpdate(string.Empty, string.Format("[{0}] 转换操作异常：", DateTime.Now.ToString()));
                            AppendOrUpdate(string.Empty, ex.Message);
                        }
                        finally
                        {
                            AppendOrUpdate(string.Empty, string.Format("[{0}] -------- 转换操作完成 --------", DateTime.Now.ToString()));
                        }
                    };
            bgWorker.RunWorkerAsync();
            
        }

        private void ProcessBinFile(string path, string fileFullName, ExportFileType type, string comment, ProcessProgressCallback progressCallback)
        {
            // Lists only the folder's top level; a null, empty or missing path makes GetFiles
            // throw, which the DoWork handler logs.
            string[] filePaths = Directory.GetFiles(path);
            AppendOrUpdate(string.Empty, 
                string.Format("源文件夹中包含{0}个文件", filePaths.Length));

            List<LidarRawData> rawDataSet = new List<LidarRawData>();

            int processedCounter = 0;
            foreach (string filePath in filePaths)
            {
                string extension = Path.GetExtension(filePath);
                // The comparison is exact and case-sensitive, so a file ending in .BIN counts
                // toward progress but is not decoded.
                if (extension == ".bin")
                {
                    string fileName = Path.GetFileNameWithoutExtension(filePath);
                    
                    AppendOrUpdate(string.Empty, string.Format("开始解析bin文件[{0}]... ", fileName));
                    LidarRawData data = null;
                    // An IOException, including the EndOfStreamException from a file shorter than
                    // DecodeBinFile's layout, leaves data null and the file is skipped; other
                    // exceptions end the whole run.
                    try
                    {
                        data = DecodeBinFile(filePath);
                    }
                    catch (IOException)
                    {
                    }
                    if (data == null)
                    {
                        AppendOrUpdate(string.Empty, string.Format("解析bin文件[{0}]失败... 跳过此文件, 请检查此数据文件", fileName));
                    }
                    else
                    {
                        rawDataSet.Add(data);
                        AppendOrUpdate(string.Empty, string.Format("完成文件[{0}]解析... ", fileName));
                    }
                }
                // Every file, .bin or not, advances progress: after 3 of 8 files, 3/8*100 = 37.5
                // is truncated to 37. An empty folder never enters the loop, so there is no
                // division by zero and no progress report.
                processedCounter++;
                if (progressCallback != null)
                    progressCallback((int)((float)processedCounter / filePaths.Length * 100));
            }
            AppendOrUpdate(string.Empty,
                string.Format("源文件夹中包含{0}个符合要求的bin文件", rawDataSet.Count));
            AppendOrUpdate(string.Empty,
                string.Format("开始导出转换后的数据... "));
            // Runs even when nothing decoded, so the export can receive an empty list.
            ExportData(rawDataSet, type, fileFullName, comment);
            AppendOrUpdate(string.Empty,
                string.Format("完成转换后的数据导出... "));
        }

        private LidarRawData DecodeBinFile(string filePath)
        {
            

            LidarRawData data = new LidarRawData();

            // Disposing the BinaryReader at the end of the using block also closes this stream.
            FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            using (BinaryReader reader = new BinaryReader(fs))
            {
                // Fields are read little-endian at fixed offsets. The header ends at byte 310
                // after the 224-byte skip. Channel A then takes 2000 floats (8000 bytes), 24000
                // bytes are skipped, and channel B takes another 8000. A file shorter than 40310
                // bytes therefore makes a later ReadSingle throw EndOfStreamException.
                reader.ReadBytes(22);
                ushort lat = reader.ReadUInt16();
                ushort lon = reader.ReadUInt16();
                ushort alt = reader.ReadUInt16();
                reader.ReadBytes(4);
                uint beginTime = reader.ReadUInt32();
                uint endTime = reader.ReadUInt32();
                ushort date = reader.ReadUInt16();
                ushort pitch = reader.ReadUInt16();
                ushort head = reader.ReadUInt16();
                reader.ReadBytes(8);
                reader.ReadBytes(6);
                ushort resolution = reader.ReadUInt16();
                ushort laserPulseFrequency = reader.ReadUInt16();
                uint cumlatedPulseNumber = reader.ReadUInt32();
                uint channelLen = reader.ReadUInt16();
                reader.ReadBytes(6);
                ushort aInnerTemperature = reader.ReadUInt16();
                ushort bInnerHumidity = reader.ReadUInt16();
                uint atomPressure = reader.ReadUInt32();
                uint pmtTemperature = reader.ReadUInt16();
                reader.ReadBytes(224);
                int[] a = new int[2000];
                for (int i = 0; i < 2000; i++)
                {
                    // Each sample is read as a 32-bit float and truncated toward zero, so 12.9
                    // becomes 12.
                    a[i] = (int)reader.ReadSingle();
                }
                reader.ReadBytes(24000);
                int[] b = new int[2000];
                for (int i = 0; i < 2000; i++)
                {
                    b[i] = (int)reader.ReadSingle();
                }

                // Latitude, longitude, pitch and heading share the scaling raw/8*0.043945312: a
                // raw 8192 gives 1024*0.043945312 ≈ 45.0. Altitude keeps its raw value.
                data.Location = new GeoLocation((float) lat/8*0.043945312f, (float) lon/8*0.043945312f, alt);
                // date counts days from 1970-01-01 and beginTime adds seconds, so date 1 with
                // beginTime 3600 gives 1970-01-02 01:00, with DateTimeKind Unspecified.
                data.AcquiredAt = new DateTime(1970, 1, 1).AddDays(date).AddSeconds(beginTime);
                data.Pitch = (float)pitch / 8 * 0.043945312f;
                data.Heading = (float)head / 8 * 0.043945312f;
                // Raw resolution is in hundredths, so 750 becomes 7.5.
                data.Resolution = (float)resolution / 100;
                data.A = a;
                data.B = b;
                // A 60 difference between endTime and beginTime yields 150000; Energy and
                // AtomPressure below are constants, not file values.
                data.NumberOfPhoton = (int)(endTime - beginTime) * 2500;
                data.Energy = 20;
                data.AtomPressure = 1014;
            }
            return data;
        }

        private void ExportData(List<LidarRawData> rawDatas, ExportFileType type, string fileFullName, string comment)
        {
            switch (type)
            {
                case ExportFileType.CSV:
                    ExportCSV(rawDatas, fileFullName);
                    break;
                case ExportFileType.SDF:
                    // SDF exports use this fixed device Guid and the default algorithm parameters;
                    // any type other than CSV or SDF exports nothing.
                    ExportSDF(rawDatas, new Guid(0x034E5779, 0x44FA, 0x750A,0xAE, 0xA2, 0x61, 0x7E,0x52, 0xEC, 0x77, 0xAF),
                        AlgrithmParams.Default, fileFullName, comment);
                    break;
            }
        }

        private void ExportSDF(List<LidarRawData> rawDatas, Guid id, AlgrithmParams algrithmParams, string file, string comment)
        {
            SqlCeConnectionStringBuilder cb = new SqlCeConnectionStringBuilder();
            cb.TempFileMaxSize = 1024;
            cb.MaxDatabaseSize = 1024;
            cb.DataSource = file;

            // Deleting first lets CreateDatabase build a new database at this path instead of
            // meeting an existing file.
            if(File.Exists(file)) File.Delete(file);
            
            using(var cn = new SqlCeConnection(cb.ConnectionString))
            {
                using(var context = new ImportExportDataFile(cn))
                {
                    context.CreateDatabase();

                    // The single DeviceInfo row is submitted before the data rows, which point to
                    // it through AcquiredFrom = id.
                    context.DeviceInfo.InsertOnSubmit(new DeviceInfo()
                    {
                        DeviceID = id,
                        CaculatingParameters = Serializer.ToXmlString(algrithmParams),
                        Comment = comment
                    });
                    context.SubmitChanges();

                    foreach(var data in rawDatas)
                    {
                        // Uses the stored binary form of each channel when present, otherwise
                        // converts the int array with Helper.ToBinary.
                        context.ExportedRawData.InsertOnSubmit(new ExportedRawData()
                        {
                            A = data.ABin != null? data.ABin: Helper.ToBinary(data.A),
                            B = data.BBin != null? data.BBin: Helper.ToBinary(data.B),
                            AcquiredAt = data.AcquiredAt,
                            AcquiredFrom = id,
                            Altitude = data.Location.Altitude,
                            AtomPressure = data.AtomPressure,
                            CumulativeFrequency = data.NumberOfPhoton,
                            DewPoint = data.DewPoint,
                            Energy = data.Energy,
                            Heading = data.Heading,
                            Humidity = data.Humidity,
                            InnerHumidity = data.InnerHumidity,
                            InnerTemperature = data.InnerTemperature,
                            LaserTemperature = data.LaserTemperature,
                            Latitude = data.Location.Latitude,
                            Longitude = data.Location.Longitude,
                            Pitch = data.Pitch,
                            RainRate = data.RainRate,
                            Resolution = data.Resolution,
                            Temperature = data.Temperature,
                            WindDirection = data.WindDirection,
                            WindSpeed = data.WindSpeed
                        });
                        // Submitting per record writes rows one by one; an exception partway
                        // leaves the earlier rows in the file.
                        context.SubmitChanges();
                    }
                }
            }
        }

        private void ExportCSV(List<LidarRawData> rawDatas, string file)
        {
            bool firstRow = true;
            foreach (var rawData in rawDatas)
            {
                // The header comes from the first record only: one column per A sample at
                // (i+1)*Resolution, so Resolution 7.5 gives 7.5,15,22.5,…; later records are not
                // checked against it.
                if (firstRow)
                {
                    StringBuilder sb = new StringBuilder("时间/高度(m),数据类型,");
                    for (int i = 0; i < rawData.A.Length; i++)
                    {
                        sb.Append(((i + 1) * rawData.Resolution));
                        sb.Append(",");
                    }
                    string copy = sb.ToString();
                    copy = copy.Substring(0, copy.Length - 1);
                    // Opening with append false truncates any existing file so the header is the
                    // first line; an empty list never gets here, leaving an existing file
                    // untouched.
                    using (StreamWriter sw = new StreamWriter(file, false, Encoding.GetEncoding("GB2312")))
                    {
                        sw.WriteLine(copy);
                    }
                    firstRow = false;
                }

                // Each record appends two rows, channel A then channel B, both stamped with
                // AcquiredAt to the second.
                using (StreamWriter sw = new StreamWriter(file, true, Encoding.GetEncoding("GB2312")))
                {
                    sw.WriteLine(string.Format("{0},{1},{2}", rawData.AcquiredAt.ToString("yyyy-MM-dd HH:mm:ss"), "A通道原始信号", string.Join(",",rawData.A)));
                    sw.WriteLine(string.Format("{0},{1},{2}", rawData.AcquiredAt.ToString("yyyy-MM-dd HH:mm:ss"), "B通道原始信号", string.Join(",", rawData.B)));
                }
            }
        }

        private void bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs on the UI thread after DoWork returns and restores the controls disabled in
        /// btnTransfer_Click.
        /// </summary>
        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            btnSelectSourcePath.IsEnabled = true;
            btnSelectDesFile.IsEnabled = true;
            rbCSV.IsEnabled = true;
            rbSDF.IsEnabled = true;
            btnTransfer.IsEnabled = true;
            txtComment.IsEnabled = true;
        }

        
        /// <summary>
        /// Callable from any thread because BeginInvoke queues the work on the dispatcher. An empty
        /// oldStr appends newStr as a new line, as every call in this file does; otherwise each
        /// occurrence of oldStr in the log is replaced. The caret is then moved to the end and the
        /// box scrolled so the newest line shows.
        /// </summary>
        private void AppendOrUpdate(string oldStr, string newStr)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (string.IsNullOrEmpty(oldStr))
                    _sbLog.AppendLine(newStr);
                else
                    _sbLog.Replace(oldStr, newStr);
                _txtOutput.Text = _sbLog.ToString();
                _txtOutput.Focus();
                _txtOutput.SelectionStart = _txtOutput.Text.Length;
                _txtOutput.ScrollToEnd();
            }));
        }
        

        /// <summary>
        /// Receives the percentage from 0 to 100 computed in ProcessBinFile.
        /// </summary>
        public delegate void ProcessProgressCallback(int progress);
    }
}
