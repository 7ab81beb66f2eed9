/*
 * Exports lidar results computed by a remote service to files on disk from a WPF panel. On export,
 * the click handler connects through MXProxy, resolves the device named in RemoterName, and reads
 * the date range, the resolution boxes and the ticked algorithm checkboxes. It then hands the work
 * to a BackgroundWorker. The worker either writes one CSV per algorithm per calendar day
 * (ExportDataWithCSV, then MakeCSV) or one TXT pair per record plus range-wide PBL, AOD and cloud
 * files (ExportCalDataWithTXT, then MakeTXT and WriteHeader); both paths pull their records
 * through LoadComputedData. Progress reaches the bar through ReportProgress, and log lines reach
 * _txtOutput through AppendOrUpdate, which queues each change onto the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using Microsoft.Win32;

using LidarWare.Tools;

using Helper = LidarWare.Tools.Helper;

using PMTMX;
using PMTracer.AutoTools.Common;

namespace RenriTor.ExportRawDataTools
{
    public partial class ExportAvgDataEx : UserControl
    {
        /// <summary>
        /// 进度对象
        /// </summary>
        /// <param name="progress"></param>
        public delegate void ExportProgressCallback(int progress);
        /// <summary>
        /// Fixed list that fills the algorithm list box in this order; each checkbox keeps its enum
        /// value in Tag so BtnExport_Click can OR the ticked ones back together into
        /// SelectedAlgorithms.
        /// </summary>
        private static LidarWare.Tools.Algrithm[] TotalAlgorithms = new LidarWare.Tools.Algrithm[] 
        { 
            Algrithm.RCS532,//原始信号
            Algrithm.RCS1064,//原始信号
            Algrithm.PHO,//归一化光子数
            Algrithm.PHOBG,//去除本底光子数
            Algrithm.CD532,//消光系数
            Algrithm.CD1064,//消光系数
            Algrithm.T532,//光学厚度
            Algrithm.T1064,//光学厚度
            Algrithm.LDR532,//退偏比
            Algrithm.LDR1064,//退偏比
            Algrithm.IWC532,//冰水比
            Algrithm.IWC1064,//冰水比
            Algrithm.IOR532,//冰
            Algrithm.WA532,//水
            Algrithm.NP532,//气溶胶颗粒密度
            Algrithm.NP1064,//气溶胶颗粒密度
            Algrithm.PBL,//边界层高度，两个高度
            Algrithm.Cld,//云
            Algrithm.AOD,//气溶胶厚度
        };

        private static LidarWare.Tools.Algrithm[] NoneDignostic = new LidarWare.Tools.Algrithm[] 
        { 
            Algrithm.PHO,//归一化光子数
            Algrithm.PHOBG,//去除本底光子数
            Algrithm.T532,//光学厚度
            Algrithm.T1064,//光学厚度
            Algrithm.LDR532,//退偏比
            Algrithm.LDR1064,//退偏比
            Algrithm.IWC532,//冰水比
            Algrithm.IWC1064,//冰水比
            Algrithm.IOR532,//冰
            Algrithm.PBL,//边界层高度，两个高度
            Algrithm.Cld,//云
            Algrithm.AOD,//气溶胶厚度
        };

        /// <summary>
        /// Target folder, backed by SavedPathProperty so it can be bound in XAML; when it is empty
        /// at export time the folder dialog is opened before any work starts.
        /// </summary>
        public string SavedPath
        {
            get { return (string)GetValue(SavedPathProperty); }
            set { SetValue(SavedPathProperty, value); }
        }

        public static readonly DependencyProperty SavedPathProperty =
            DependencyProperty.Register("SavedPath", typeof(string), typeof(ExportAvgDataEx),
                    new UIPropertyMetadata(null));

        /// <summary>
        /// 导出备注信息
        /// </summary>
        public string Comment
        {
            get { return (string)GetValue(CommentProperty); }
            set { SetValue(CommentProperty, value); }
        }

        public static readonly DependencyProperty CommentProperty =
            DependencyProperty.Register("Comment", typeof(string), typeof(ExportAvgDataEx),
                    new UIPropertyMetadata(null));


        /// <summary>
        /// Device name that both BtnConnect_Click and BtnExport_Click look up on the service with
        /// read-unit-data access; a name the service does not resolve stops either action with a
        /// message.
        /// </summary>
        public string RemoterName
        {
            get { return (string)GetValue(RemoterNameProperty); }
            set { SetValue(RemoterNameProperty, value); }
        }

        public static readonly DependencyProperty RemoterNameProperty =
            DependencyProperty.Register("RemoterName", typeof(string), typeof(ExportAvgDataEx),
                    new UIPropertyMetadata(null));

        /// <summary>
        /// 用户选择的导出算法
        /// </summary>
        public LidarWare.Tools.Algrithm SelectedAlgorithms { get; set; }

        /// <summary>
        /// 导出文件中的表头是否需要添加原始数据
        /// </summary>
        public bool HasHeader { get; set; }

        /// <summary>
        /// 导出文件时时间是否需要格式化
        /// </summary>
        public bool FormatAcqAt { get; set; }

        /// <summary>
        /// 导出的数据是否按天整合为CSV文件
        /// </summary>
        public bool IsIntegratedFile { get; set; }

        /// <summary>
        /// Log信息
        /// </summary>
        private StringBuilder _sbLog = new StringBuilder();

        /// <summary>
        /// 算法数组
        /// </summary>
        private List<Algrithm> _algrithmArray = new List<Algrithm>();

        /// <summary>
        /// 开始日期
        /// </summary>
        private DateTime _start;

        /// <summary>
        /// 结束日期
        /// </summary>
        private DateTime _end;

        /// <summary>
        /// 调用远程服务proxy
        /// </summary>
        private MXProxy _client;

        /// <summary>
        /// 构造函数
        /// </summary>
        public ExportAvgDataEx()
        {
            InitializeComponent();

            // One proxy per control, pointed at the server URL from application settings; both
            // button handlers reuse it and call Connect on it before each use.
            _client = new MXProxy
            {
                ServiceURL = Properties.Settings.Default.Server
            };

            //添加所有可用的算法
            foreach (var n in TotalAlgorithms)
            {
                // The checkbox shows the abbreviation from ExportFileBuilderEx and carries the
                // enum value in Tag; it starts ticked only if that value shares a bit with
                // SelectedAlgorithms at construction time.
                var cb = new CheckBox 
                { 
                    Content = ExportFileBuilderEx.GetDataTypeAbbreviationName(n), 
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center, 
                    Tag = n, 
                    IsChecked = (n & SelectedAlgorithms) != 0
                };

                ltvAlgorithems.Items.Add(cb);
            }
        }

        /// <summary>
        /// 选择保存导出文件目录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSelectPath_Click(object sender, RoutedEventArgs e)
        {
            // A WinForms folder dialog; on cancel SavedPath keeps its previous value, which
            // BtnExport_Click tests again right after calling this handler.
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SavedPath = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Only tests the connection and the device lookup and reports the outcome with a message
        /// box; it stores nothing, so BtnExport_Click repeats both checks itself.
        /// </summary>
        private void BtnConnect_Click(object sender, RoutedEventArgs e)
        {
            if (_client.Connect() != MXReturnValue.SUCCESSFUL)
            {
                MessageBox.Show("需要用户信息登录云端");

                return;
            }

            // A null result means the name is not known to the service or cannot be opened with
            // this access type.
            var devID = this._client.Client.AccessPMTByDevName(RemoterName, (int)AuthorizationTypes.ReadUnitData);

            if (!devID.HasValue)
            {
                MessageBox.Show("设备名称不在列表中");

                return;
            }

            MessageBox.Show("设备连接成功");
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            //清除
            _txtOutput.Text = string.Empty;
            // The log is cleared so each export starts fresh; AppendOrUpdate later replaces text
            // inside this builder, so it should hold only this run's lines.
            _sbLog.Clear();

            // Failures found here still run on the UI thread, so they are written straight into
            // the log box and the export stops before any control is disabled.
            if (_client.Connect() != MXReturnValue.SUCCESSFUL)
            {
                _sbLog.AppendLine(string.Format("[{0}] 需要用户信息登录云端", DateTime.Now.ToString()));

                _txtOutput.Text = _sbLog.ToString();

                return;
            }

            var devID = this._client.Client.AccessPMTByDevName(RemoterName, (int)AuthorizationTypes.ReadUnitData);

            if (!devID.HasValue)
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

            // Copied into fields because MakeTXT builds the range-wide file names from _start and
            // _end rather than from its own parameters, so they must match what
            // ExportCalDataWithTXT receives.
            _start = dtpStart.SelectedDateTime.Value;
            _end = dtpEnd.SelectedDateTime.Value;

            int timeR;
            var success = int.TryParse(this.txtTimeResolution.Text, out timeR);
            // A blank or non-numeric box gives null, which is passed on unchanged in
            // ComputeStatisticsConfig; the file layouts treat a null spatial resolution as 15 m.
            // For example "30" gives 30, while "" or "abc" give null.
            int? timeRValue = !string.IsNullOrEmpty(this.txtTimeResolution.Text) && success ? timeR : (int?)null;

            int spatialR;
            success = int.TryParse(this.txtSpatialResolution.Text, out spatialR);
            int? spatialValue = !string.IsNullOrEmpty(this.txtSpatialResolution.Text) && success ? spatialR : (int?)null;

            // Fetched once on the UI thread and reused for every Compute call of this export,
            // including each daily window of the CSV path.
            var algrithmParams = this._client.Client.GetAlgrithmParam();

            #region 准备工作
            //获取后台实例
            var bgWorker = new BackgroundWorker
            {
                WorkerSupportsCancellation = true,
                WorkerReportsProgress = true,
            };
            // BackgroundWorker raises these two events on the thread that started it, so the
            // handlers can touch the controls directly.
            bgWorker.ProgressChanged += bgWorker_ProgressChanged;
            bgWorker.RunWorkerCompleted += bgWorker_RunWorkerCompleted;

            //按钮控制.
            this.btnSelectPath.IsEnabled = false;
            // Disabled for the duration of the export and re-enabled in
            // bgWorker_RunWorkerCompleted, which also runs when the folder choice is cancelled
            // below.
            this.btnExport.IsEnabled = false;
            this.txtComment.IsEnabled = false;
            this.dataTypeList.IsEnabled = false;

            //进度条控制
            this.progressBar.Maximum = 100;
            this.progressBar.Minimum = 0;
            this.progressBar.Value = 0;

            //用户选择的算法
            this.SelectedAlgorithms = Algrithm.None;
            // Rebuilt on every export: SelectedAlgorithms collects the ticked flags, then every
            // enum value sharing a bit with it is added to _algrithmArray.
            _algrithmArray.Clear();
            foreach (var n in this.ltvAlgorithems.Items)
            {
                if (((CheckBox)n).IsChecked == true)
                {
                    this.SelectedAlgorithms |= (Algrithm)((CheckBox)n).Tag;
                }
            }

            // Enum.GetValues returns values sorted by their underlying number, so _algrithmArray
            // follows that order and not the checkbox order; MakeCSV and MakeTXT pair this list
            // with each record's Data array by position.
            Algrithm[] allAlgrithms = (Algrithm[])Enum.GetValues(typeof(Algrithm));
            foreach(var n in allAlgrithms)
            {
                if ((n & this.SelectedAlgorithms) != 0)
                {
                    _algrithmArray.Add(n);
                }
            }

            //判断目标目录
            if (string.IsNullOrEmpty(SavedPath))
            {
                // The click handler ignores its arguments, so passing nulls only opens the dialog.
                BtnSelectPath_Click(null, null);
            }
            // If the folder dialog is cancelled, the export ends before it starts.
            if (string.IsNullOrEmpty(SavedPath))
            {
                // Called directly just to re-enable the controls disabled above; the handler reads
                // neither argument, so nulls are fine.
                bgWorker_RunWorkerCompleted(null, null);
                return;
            }

            //开启工作.
            var savedPath = this.SavedPath;
            #endregion

            // Runs on a thread-pool thread; every exception is caught and logged here, so
            // RunWorkerCompleted sees a normal finish and the closing line is logged either way.
            bgWorker.DoWork += (a, b) =>
            {
                AppendOrUpdate(string.Empty, string.Format("[{0}] 导出数据, 目录 \"{1}\"", DateTime.Now.ToString(), savedPath));

                try
                {
                    //导出数据
                    if (IsIntegratedFile)
                    {
                        // The callback forwards to ReportProgress, which ProgressChanged turns
                        // into the bar value on the UI thread; on this path the bar restarts from
                        // zero for each day.
                        ExportDataWithCSV(devID.Value, algrithmParams, _start, _end, timeRValue, spatialValue, savedPath, (progress) =>
                        {
                            bgWorker.ReportProgress(progress);
                        });
                    }
                    else
                    {
                        ExportCalDataWithTXT(devID.Value, algrithmParams, _start, _end, timeRValue, spatialValue, savedPath, (progress) =>
                        {
                            bgWorker.ReportProgress(progress);
                        });
                    }
                    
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

            //开启线程执行
            bgWorker.RunWorkerAsync();
        }



        /// <summary>
        /// 导出CSV格式数据
        /// </summary>
        /// <param name="unitID"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="path"></param>
        public void ExportDataWithCSV(Guid unitID, AlgrithmParams algrithmParams, DateTime start, DateTime end, int? timeR, int? spatialR, string path, ExportProgressCallback progressCallback)
        {
            // An empty Guid ends the export silently with no files and no progress.
            if (unitID == Guid.Empty)
            {
                return;
            }

            // One config is shared by every daily window, so time and spatial resolution stay the
            // same across days.
            var config = new PMTracer.Data.ComputeStatisticsConfig
            {
                AcquiredAtFormat = this.FormatAcqAt,
                SpatialResolution = spatialR,
                TimeResolution = timeR,
            };

            //循环每一天
            for (DateTime d = start; d < end; d = d.Date.AddDays(1))
            {
                DateTime dayEnd = d.Date.AddDays(1);
                // Each window runs to the following midnight, so every window is one calendar day,
                // and the last is cut at end. If end is not after start, the loop never runs and
                // nothing is written.
                if (dayEnd > end)
                {
                    // Example: a start at 18:00 and an end at 06:00 two days later gives windows
                    // 18:00 to midnight, then a full day, then midnight to 06:00; after the first
                    // pass d moves to the next midnight through d.Date.AddDays(1).
                    dayEnd = end;
                }
                //返回数据集合
                List<PMTracer.Data.ComputedResult> computedInternalResults = LoadComputedData(algrithmParams, d, dayEnd, config);
                // A day with no results writes no files at all, not even headers, and reports no
                // progress.
                if (computedInternalResults.Count > 0)
                {
                    foreach(var n in _algrithmArray)
                    {
                        // For every selected type the day's file is created or truncated and given
                        // its header before any row is written.
                        string dataTypeName = ExportFileBuilderEx.GetDataTypeAbbreviationName(n);
                        // The per-day file name comes from the window's date. MakeCSV appends to a
                        // name built from each record's own acquisition date, which is the same
                        // yyyyMMdd since a window never passes midnight.
                        string csvPath = string.Format("{0}\\{1}_{2}.{3}", path, dataTypeName, d.ToString("yyyyMMdd"), "csv");
                        switch(n)
                        {
                            case Algrithm.None:
                                break;
                            case Algrithm.RCS1064:
                            case Algrithm.RCS532:
                            case Algrithm.PHO:
                            case Algrithm.PHOBG:
                            case Algrithm.T532:
                            case Algrithm.T1064:
                            case Algrithm.CD532:
                            case Algrithm.CD1064:
                            case Algrithm.LDR532:
                            case Algrithm.LDR1064:
                            case Algrithm.IWC532:
                            case Algrithm.IWC1064:
                            case Algrithm.IOR532:
                            case Algrithm.WA532:
                            case Algrithm.NP532:
                            case Algrithm.NP1064:
                                {
                                    StringBuilder header = new StringBuilder("时间/距离(M)");
                                    // The column count is 30000 divided by the resolution, using
                                    // integer division, with labels at multiples of it: the
                                    // default 15 gives 2000 columns 15 to 30000, and 7 gives 4285
                                    // columns ending at 29995.
                                    for (int i = 0; i < 30000 / (spatialR.HasValue ? spatialR.Value : 15); i++)
                                    {
                                        header.Append(string.Format(",{0}", (i + 1) * (spatialR.HasValue ? spatialR.Value : 15)));
                                    }
                                    // Opened with append false, so an older file for the same day
                                    // is replaced; GB2312 is used here and in MakeCSV, so the
                                    // Chinese header and the appended rows share one code page.
                                    using (StreamWriter sw = new StreamWriter(csvPath, false, Encoding.GetEncoding("GB2312")))
                                    {
                                        sw.WriteLine(header.ToString());
                                    }
                                    break;
                                }
                            // Cloud, PBL and AOD headers name fixed columns; each row still gets
                            // as many values as the record's array holds.
                            case Algrithm.Cld:
                                {
                                    using (StreamWriter sw = new StreamWriter(csvPath, false, Encoding.GetEncoding("GB2312")))
                                    {
                                        sw.WriteLine("时间,Cloud1,Cloud2,Cloud3,Cloud4");
                                    }
                                    break;
                                }
                            case Algrithm.PBL:
                                {
                                    using (StreamWriter sw = new StreamWriter(csvPath, false, Encoding.GetEncoding("GB2312")))
                                    {
                                        sw.WriteLine("时间,PBL0,PBL1");
                                    }
                                    break;
                                }
                            case Algrithm.AOD:
                                {
                                    using (StreamWriter sw = new StreamWriter(csvPath, false, Encoding.GetEncoding("GB2312")))
                                    {
                                        sw.WriteLine("时间,AOD");
                                    }
                                    break;
                                }
                        }
                        
                    }
                    // Progress counts only this day's records, so the bar climbs to 100 once per
                    // day: 3 of 4 records gives (int)(0.75 * 100) = 75.
                    int index = 0;
                    foreach (var r in computedInternalResults)
                    {
                        // Fields the record does not supply are passed as NaN; MakeCSV uses only
                        // the time, the type list and Data from these arguments.
                        MakeCSV(path, r.AccquiredAt, unitID,
                            r.Heading, r.Pitch,
                            r.Location.Latitude, r.Location.Longitude, r.Location.Altitude,
                            r.Energy, r.Temperature,
                            double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, r.NumberOfPhoton,
                            float.NaN, float.NaN, float.NaN, float.NaN,
                            this._algrithmArray.ToArray(),
                            r.Data, spatialR.HasValue ? spatialR.Value : 15);
                        index++;
                        if (progressCallback != null)
                        {
                            progressCallback((int)((index / (float)computedInternalResults.Count) * 100));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Computes the whole range in one LoadComputedData call. When results exist it creates the
        /// range-wide PBL, AOD and cloud TXT files with their header line. MakeTXT then appends
        /// rows to those files and writes one raw file and one calibrated file per record.
        /// </summary>
        public void ExportCalDataWithTXT(Guid unitID, AlgrithmParams algrithmParams, DateTime start, DateTime end, int? timeR, int? spatialR, string path, ExportProgressCallback progressCallback)
        {
            if (unitID == Guid.Empty)
            {
                return;
            }

            var config = new PMTracer.Data.ComputeStatisticsConfig
            {
                AcquiredAtFormat = this.FormatAcqAt,
                SpatialResolution = spatialR,
                TimeResolution = timeR,
            };

            //返回数据集合
            List<PMTracer.Data.ComputedResult> computedInternalResults = LoadComputedData(algrithmParams, start, end, config);
            
            if(computedInternalResults.Count > 0)
            {
                // The name holds start and end to the second; MakeTXT rebuilds the same name from
                // _start and _end, so rows land under this header only while those fields equal
                // the arguments, as they do when called from BtnExport_Click.
                if (this._algrithmArray.Contains(Algrithm.PBL))
                {
                    string dataTypeName = ExportFileBuilderEx.GetDataTypeAbbreviationName(Algrithm.PBL);
                    string txtPath = string.Format("{0}\\{1}_{2}_{3}.{4}", path, dataTypeName, start.ToString("yyyyMMddHHmmss"), end.ToString("yyyyMMddHHmmss"), "txt");
                    // These files use StreamWriter's default UTF-8 encoding, unlike the GB2312
                    // CSVs; append false truncates an earlier export of the same range.
                    using (StreamWriter sw = new StreamWriter(txtPath, false))
                    {
                        sw.WriteLine("时间 PBL0 PBL1");
                    }
                }
                if (this._algrithmArray.Contains(Algrithm.AOD))
                {
                    string dataTypeName = ExportFileBuilderEx.GetDataTypeAbbreviationName(Algrithm.AOD);
                    string txtPath = string.Format("{0}\\{1}_{2}_{3}.{4}", path, dataTypeName, start.ToString("yyyyMMddHHmmss"), end.ToString("yyyyMMddHHmmss"), "txt");
                    using (StreamWriter sw = new StreamWriter(txtPath, false))
                    {
                        sw.WriteLine("时间 AOD");
                    }
                }
                if (this._algrithmArray.Contains(Algrithm.Cld))
                {
                    string dataTypeName = ExportFileBuilderEx.GetDataTypeAbbreviationName(Algrithm.Cld);
                    string txtPath = string.Format("{0}\\{1}_{2}_{3}.{4}", path, dataTypeName, start.ToString("yyyyMMddHHmmss"), end.ToString("yyyyMMddHHmmss"), "txt");
                    using (StreamWriter sw = new StreamWriter(txtPath, false))
                    {
                        sw.WriteLine("时间 Cloud1 Cloud2 Cloud3 Cloud4");
                    }
                }
            }

            // With no results the loop does nothing and the bar stays at zero.
            int index = 0;
            foreach (var r in computedInternalResults)
            {
                MakeTXT(path, r.AccquiredAt, unitID,
                    r.Heading, r.Pitch,
                    r.Location.Latitude, r.Location.Longitude, r.Location.Altitude,
                    r.Energy, r.Temperature,
                    double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, r.NumberOfPhoton,
                    float.NaN, float.NaN, float.NaN, float.NaN,
                    this._algrithmArray.ToArray(),
                    r.Data, spatialR.HasValue ? spatialR.Value : 15);
                index++;
                if (progressCallback != null)
                {
                    // The cast happens after scaling, so 1 of 3 records gives (int)33.3 = 33 and
                    // the last record gives 100.
                    progressCallback((int)(((float)index / computedInternalResults.Count) * 100));
                }
            }               

        }

        /// <summary>
        /// 将一条数据写入TXT文件
        /// </summary>
        /// <param name="path"></param>
        /// <param name="acquiredAt"></param>
        /// <param name="acquiredFrom"></param>
        /// <param name="heading"></param>
        /// <param name="pitch"></param>
        /// <param name="latitude"></param>
        /// <param name="longitude"></param>
        /// <param name="altitude"></param>
        /// <param name="temperature"></param>
        /// <param name="dataTypes"></param>
        /// <param name="datas"></param>
        private void MakeTXT(string path, DateTime acquiredAt, Guid acquiredFrom, double heading, double pitch,
            double latitude, double longitude, double altitude, double energy, double temperature, double humidity, double laserTemp, 
            double innerTemp, double innerHumidity, double atom, int photon, float rainRate, float windDirection, float windSpeed, float dewTemp, 
            Algrithm[] dataTypes, object[] datas, int spatialResolution)
        {
            // Builds two tables keyed by height: row 0 is the header, and rows 1 to n start with
            // the heights spatialResolution, 2× it, and so on up to 30000; each selected type adds
            // one column. For example, resolution 15 gives 2001 rows, the last starting with
            // 30000.
            List<string> rawStrBuilder = new List<string>();
            List<string> calStrBuilder = new List<string>();
            rawStrBuilder.Add("高度(m)");
            calStrBuilder.Add("高度(m)");

            for (int j = 0; j < 30000 / spatialResolution; j++)
            {
                calStrBuilder.Add(string.Format("{0}", (j + 1) * spatialResolution));
            }
            for (int i = 0; i < 30000 / spatialResolution; i++)
            {
                rawStrBuilder.Add(string.Format("{0}", (i + 1) * spatialResolution));
            }
            // dataTypes[i] and datas[i] are matched by position, so Data must be in the same order
            // as _algrithmArray.
            for (int i = 0; i < dataTypes.Length; i++)
            {
                //云数据、PBL数据、气溶胶数据，直接写入文件中
                if (dataTypes[i] == Algrithm.Cld || dataTypes[i] == Algrithm.PBL || dataTypes[i] == Algrithm.AOD)
                {
                    // Cloud, PBL and AOD values become one space-separated line per record, led by
                    // the acquisition time, and are appended to the range-wide file rather than to
                    // the per-record tables.
                    string content = acquiredAt.ToString("yyyy-MM-dd HH:mm:ss");
                    float[] data = Helper.ToFloatArray((System.Data.Linq.Binary)datas[i]);

                    for(int j = 0; j < data.Length; j++)
                    {
                        content += string.Format(" {0}", data[j]);
                    }

                    var txtDataTypeName = ExportFileBuilderEx.GetDataTypeAbbreviationName(dataTypes[i]);

                    // Must equal the name ExportCalDataWithTXT wrote the header to, which is why
                    // the fields _start and _end are used here.
                    string txtPath = string.Format("{0}\\{1}_{2}_{3}.{4}", path, txtDataTypeName, _start.ToString("yyyyMMddHHmmss"), _end.ToString("yyyyMMddHHmmss"), "txt");
                    if (!string.IsNullOrEmpty(content))
                    {
                        using (StreamWriter sw = new StreamWriter(txtPath, true))
                        {
                            sw.WriteLine(content);
                        }
                    }
                }
                else
                {
                    // RCS values are cast to int, which truncates the fraction, so 12.9 is written
                    // as 12; calibrated values below keep their fraction and print NaN as "-".
                    if (dataTypes[i] == Algrithm.RCS532 || dataTypes[i] == Algrithm.RCS1064)
                    {
                        float[] data = Helper.ToFloatArray((System.Data.Linq.Binary)datas[i]);
                        if (dataTypes[i] == Algrithm.RCS532)
                            rawStrBuilder[0] += " 532_P(原始信号)";
                        else
                            rawStrBuilder[0] += " 532_S(原始信号)";
                        for (int j = 0; j < data.Length; j++)
                        {
                            // Value j lands on row j + 1, whose height is (j + 1) × resolution.
                            rawStrBuilder[j + 1] += string.Format(" {0}", (int)data[j]);
                        }
                    }
                    else
                    {
                        float[] data = Helper.ToFloatArray((System.Data.Linq.Binary)datas[i]);
                        var txtDataTypeName = ExportFileBuilderEx.GetDataTypeAbbreviationName(dataTypes[i]);
                        calStrBuilder[0] += string.Format(" {0}", txtDataTypeName);

                        for (int j = 0; j < data.Length; j++)
                        {
                            calStrBuilder[j + 1] += string.Format(" {0}", float.IsNaN(data[j]) ? "-" : data[j].ToString());
                        }
                    }
                }
            }

            // One file per record, named by acquisition time to the second and opened with append
            // false.
            string rawPath = string.Format("{0}\\RawData_{1}.{2}", path, acquiredAt.ToString("yyyyMMddHHmmss"), "txt");
            // Row 1 gains a space only when some column was appended: "15" alone splits into one
            // part and the file is skipped, while "15 123" splits into two and is written. This
            // test is what skips the raw file for a record with no RCS type.
            if (rawStrBuilder[1].Split(' ').Length > 1)
            {
                using (StreamWriter sw = new StreamWriter(rawPath, false))
                {
                    // The header block is written only when the HasHeader checkbox is ticked,
                    // above the table.
                    if (this.HasHeader)
                    {
                        WriteHeader(sw, acquiredAt, acquiredFrom,
                            heading, pitch, latitude, longitude, altitude, energy, temperature, humidity, laserTemp, innerTemp, innerHumidity, atom, photon, rainRate, windDirection, windSpeed, dewTemp);
                    }
                    foreach (var v in rawStrBuilder)
                        sw.WriteLine(v);
                }
            }

            string calPath = string.Format("{0}\\CalData_{1}.{2}", path, acquiredAt.ToString("yyyyMMddHHmmss"), "txt");
            // Same test for the calibrated table, so a selection of only cloud, PBL or AOD writes
            // neither per-record file.
            if (calStrBuilder[1].Split(' ').Length > 1)
            {
                using (StreamWriter sw = new StreamWriter(calPath, false))
                {
                    if (this.HasHeader)
                    {
                        WriteHeader(sw, acquiredAt, acquiredFrom,
                            heading, pitch, latitude, longitude, altitude, energy, temperature, humidity, laserTemp, innerTemp, innerHumidity, atom, photon, rainRate, windDirection, windSpeed, dewTemp);
                    }
                    foreach (var v in calStrBuilder)
                        sw.WriteLine(v);
                }
            }
            
        }

        /// <summary>
        /// Appends one line per selected type to that type's daily CSV: the timestamp, then the
        /// values separated by commas, with NaN shown as "-". The file name is built from the
        /// record's own date, which repeats the name ExportDataWithCSV just wrote the header to.
        /// </summary>
        private void MakeCSV(string path, DateTime acquiredAt, Guid acquiredFrom, double heading, double pitch,
            double latitude, double longitude, double altitude, double energy, double temperature, double humidity, double laserTemp,
            double innerTemp, double innerHumidity, double atom, int photon, float rainRate, float windDirection, float windSpeed, float dewTemp,
            Algrithm[] dataTypes, object[] datas, int spatialResolution)
        {
            for (int i = 0; i < dataTypes.Length; i++)
            {
                string content = acquiredAt.ToString("yyyy-MM-dd HH:mm:ss");

                float[] data = Helper.ToFloatArray((System.Data.Linq.Binary)datas[i]);

                for (int j = 0; j < data.Length; j++)
                {
                    content += string.Format(",{0}", float.IsNaN(data[j]) ? "-" : data[j].ToString());
                }

                var txtDataTypeName = ExportFileBuilderEx.GetDataTypeAbbreviationName(dataTypes[i]);

                string csvPath = string.Format("{0}\\{1}_{2}.{3}", path, txtDataTypeName, acquiredAt.ToString("yyyyMMdd"), "csv");

                if (!string.IsNullOrEmpty(content))
                {
                    // Append mode keeps the header and earlier rows; the GB2312 encoding matches
                    // the header writer.
                    using (StreamWriter sw = new StreamWriter(csvPath, true, Encoding.GetEncoding("GB2312")))
                    {
                        sw.WriteLine(content);
                    }
                }
            }
        }

        /// <summary>
        /// Writes a fixed banner and a [Parameter] block ahead of the table. Humidity, pressure,
        /// rain, wind and dew print "-" when NaN, and since both export paths pass NaN for all of
        /// them, those lines always show "-" here.
        /// </summary>
        private void WriteHeader(StreamWriter wt, DateTime acquiredAt, Guid acquiredFrom,
           double heading, double pitch,
           double latitude, double longitude, double altitude, double energy, 
           double temperature, double humidity, double laserTemp, double innerTemp, double innerHumidity, 
           double atom, int photon, float rainRate, float windDirection, float windSpeed, float dewTemp)
        {
            wt.WriteLine("**************************************************************");
            wt.WriteLine("* Exported by LIDAR software                                 *");
            wt.WriteLine("*                                                            *");
            wt.WriteLine("*                                                            *");
            wt.WriteLine("*                      Lidar Data File                       *");
            wt.WriteLine("*                                                            *");
            wt.WriteLine("*                                                            *");
            wt.WriteLine("*                                           by Contoso Optics*");
            wt.WriteLine("**************************************************************");
            wt.WriteLine();
            wt.WriteLine("Manufacturer = Contoso Optics Ltd.");
            wt.WriteLine("Model = PMTracer");
            wt.WriteLine(string.Format("Device ID = {0}", acquiredFrom));
            wt.WriteLine();
            wt.WriteLine("[Parameter]");
            // acquiredAt.ToString() follows the current culture, unlike the fixed yyyy-MM-dd
            // HH:mm:ss format used in the data rows.
            wt.WriteLine(string.Format("Acquired at = {0}", acquiredAt.ToString()));
            wt.WriteLine(string.Format("Heading = {0:F1}", heading));
            wt.WriteLine(string.Format("Elevation = {0:F1}", pitch));
            wt.WriteLine(string.Format("Energy = {0:F1}", energy));
            // photon is an int, so F0 simply prints the whole number.
            wt.WriteLine(string.Format("Photon = {0:F0}", photon));
            wt.WriteLine(string.Format("Longitude = {0:F3}", longitude));
            wt.WriteLine(string.Format("Latitude = {0:F3}", latitude));
            wt.WriteLine(string.Format("Altitude = {0:F3}", altitude));
            wt.WriteLine(string.Format("Env Temp = {0:F1}", temperature));
            wt.WriteLine(string.Format("Env HR = {0}", double.IsNaN(humidity) ? "-" : humidity.ToString("F1")));
            wt.WriteLine(string.Format("BARO = {0}", double.IsNaN(atom) ? "-" : atom.ToString("F1")));
           
            wt.WriteLine(string.Format("Rain Rate = {0}", float.IsNaN(rainRate) ? "-" : rainRate.ToString("F1")));
            wt.WriteLine(string.Format("Wind Derection = {0}", float.IsNaN(windDirection) ? "-" : windDirection.ToString("F1")));
            wt.WriteLine(string.Format("Wind Speed = {0}", float.IsNaN(windSpeed) ? "-" : windSpeed.ToString("F1")));
            wt.WriteLine(string.Format("DEW = {0}", float.IsNaN(dewTemp) ? "-" : dewTemp.ToString("F1")));

            wt.WriteLine();
        }

        /// <summary>
        /// Restores the four controls disabled at export start; it is also called directly with
        /// nulls when the folder choice is cancelled, so it must not read its arguments.
        /// </summary>
        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.btnSelectPath.IsEnabled = true;
            this.btnExport.IsEnabled = true;
            this.txtComment.IsEnabled = true;
            this.dataTypeList.IsEnabled = true;
        }

        private void bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The value is the 0 to 100 percentage passed to ReportProgress by the export methods.
            this.progressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// 计算指定范围内的数据.
        /// <remarks>
        /// 在指定的时间范围内根据时空分辨率计算数据，并返回计算后的数据集合.
        /// </remarks>
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        private List<PMTracer.Data.ComputedResult> LoadComputedData(AlgrithmParams algrithmParams, DateTime start, DateTime end, PMTracer.Data.ComputeStatisticsConfig config)
        {
            //调用后台计算

            _client.Client.Compute(start, end, algrithmParams, config);

            //返回的数据集合
            List<PMTracer.Data.ComputedResult> computedInternalResults = new List<PMTracer.Data.ComputedResult>();

            //读取计算好的内容.
            string oldStr = string.Empty;

            //序号
            var index = 0;

            // Compute starts the job on the service for the window, and GetNextComputeData is then
            // drained until it returns null, using the same SelectedAlgorithms flags. The whole
            // window is held in memory before any file is written.
            PMTracer.Data.ComputedResult result;

            while ((result = this._client.Client.GetNextComputeData(this.SelectedAlgorithms)) != null)
            {
                index++;
                //结果集中添加这个
                computedInternalResults.Add(result);

                //添加数据.
                var newStr = string.Format("正在下载[{0}]数据: {1}", start.ToString("yyyy-MM-dd"), index);
                // Keeps one counter line per window: the first call has an empty oldStr and
                // appends "…: 1", and later calls replace "…: 1" with "…: 2" and so on.
                // StringBuilder.Replace changes every occurrence of oldStr.
                AppendOrUpdate(oldStr, newStr);
                oldStr = newStr;
            }

            return computedInternalResults;
        }

        /// <summary>
        /// 追加或更新输出日志内容
        /// </summary>
        /// <param name="oldStr"></param>
        /// <param name="newStr"></param>
        private void AppendOrUpdate(string oldStr, string newStr)
        {
            // Callers run on the worker thread, so the change is queued to the dispatcher; during
            // an export the log builder and text box are then changed only on the UI thread, in
            // call order.
            this.Dispatcher.BeginInvoke( (System.Action) (()  =>
            {
                if (string.IsNullOrEmpty(oldStr))
                    _sbLog.AppendLine(newStr);
                else
                    _sbLog.Replace(oldStr, newStr);
                _txtOutput.Text = _sbLog.ToString();
            }));
        }

        /// <summary>
        /// These handlers mirror the checkboxes into plain CLR properties, which the worker thread
        /// can read, unlike dependency properties such as SavedPath.
        /// </summary>
        private void ckbFormatDT_Checked(object sender, RoutedEventArgs e)
        {
            this.FormatAcqAt = true;
        }

        private void ckbFormatDT_Unchecked(object sender, RoutedEventArgs e)
        {
            this.FormatAcqAt = false;
        }

        private void ckbHasHeader_Checked(object sender, RoutedEventArgs e)
        {
            this.HasHeader = true;
        }

        private void ckbHasHeader_Unchecked(object sender, RoutedEventArgs e)
        {
            this.HasHeader = false;
        }

        private void ckbIsIntegratedFile_Checked(object sender, RoutedEventArgs e)
        {
            this.IsIntegratedFile = true;
        }

        private void ckbIsIntegratedFile_Unchecked(object sender, RoutedEventArgs e)
        {
            this.IsIntegratedFile = false;
        }
    }
}
