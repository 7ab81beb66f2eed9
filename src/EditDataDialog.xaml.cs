/*
 * Edits a SQL Server Compact data file in place: the user picks an .sdf file, which is validated,
 * and buttons then rewrite heading or pitch angles, low energy values or GPS coordinates. Each
 * action starts a new BackgroundWorker that opens the file through ImportExportDataFile and
 * requires an existing database with a DeviceInfo row. It reads its inputs from the UI through a
 * blocking Dispatcher.Invoke. Status text goes back through Dispatcher.BeginInvoke, and every
 * worker ends in Worker_RunWorkerCompleted. The path is shared in _dataFileName, which a click
 * handler sets before starting its worker.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlServerCe;
using System.Data.Linq;
using PMTracer;
using PMTracer.AutoTools.Common;

namespace RenriTor.ExportRawDataTools
{
    /// <summary>
    /// 数据编辑工具
    /// </summary>
    [SuppressMessage("ReSharper", "UseStringInterpolation")]
    public partial class EditDataDialog : UserControl
    {
        /// <summary>
        /// Path of the file to open. The browse and edit handlers write it on the UI thread just
        /// before starting a worker, and that worker reads it on its background thread. A later
        /// click can overwrite it for the next worker.
        /// </summary>
        private string _dataFileName;

        /// <summary>
        /// Each of these holds the most recent worker of its kind. Every click creates a new one,
        /// so an earlier run is not stopped and can still be running alongside it.
        /// </summary>
        private BackgroundWorker _bgwAngleLoading;
         private BackgroundWorker _bgwEnergyLoading;
         private BackgroundWorker _bgwGPSLoading;

        /// <summary>
        /// Set by the position radio buttons on the UI thread; the position worker reads it there
        /// once, when it starts.
        /// </summary>
        private bool isManualEdit = false;

         public EditDataDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// CLR wrapper over ScanTypeProperty. Setting it from the radio button handlers triggers
        /// the change callback below, and the angle worker copies its value once through
        /// Dispatcher.Invoke.
        /// </summary>
        public EditScanType ScanType
        {
            get { return (EditScanType)GetValue(ScanTypeProperty); }
            set { SetValue(ScanTypeProperty, value); }
        }
        /// <summary>
        /// Changes are routed to OnScanTypeChanged, and Heading is the default that matches the
        /// initially checked radio button.
        /// </summary>
        public static readonly DependencyProperty ScanTypeProperty =
            DependencyProperty.Register("ScanType", typeof(EditScanType), typeof(EditDataDialog),
            new UIPropertyMetadata(EditScanType.Heading, OnScanTypePropertyChanged));

        /// <summary>
        /// Static callback required by the dependency property system; it casts the sender back to
        /// this control and passes the new value to the instance method.
        /// </summary>
        private static void OnScanTypePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((EditDataDialog)sender).OnScanTypeChanged((EditScanType)args.NewValue);
        }

        private void OnScanTypeChanged(EditScanType scanType)
        {
            UpdateUIByScanType(scanType);
        }

        private void UpdateUIByScanType(EditScanType type)
        {
            switch (type)
            {
                case EditScanType.Heading:
                    break;
                case EditScanType.Pitch:
                    break;
            }
        }
        
        /// <summary>
        /// 选择扫描类型为水平扫描数据
        /// </summary>
        private void rbHeading_Checked(object sender, RoutedEventArgs e)
        {
            ScanType = EditScanType.Heading;
        }

        /// <summary>
        /// 选择扫描类型为垂直扫描数据
        /// </summary>
        private void rbPitch_Checked(object sender, RoutedEventArgs e)
        {
            ScanType = EditScanType.Pitch;
        }

        /// <summary>
        /// 打开数据文件
        /// </summary>
        private void btnFindFile_Click(object sender, RoutedEventArgs e)
        {
            // The Windows Forms dialog is used from WPF here and lists only .sdf files.
            var fileDialog = new System.Windows.Forms.OpenFileDialog
                                 {
                                     Filter = "PMTracer 数据文件|*.sdf",
                                 };

            // On Cancel or close nothing changes, and the previous path and file info stay as they
            // were.
            if (fileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

            txtFileName.Text = fileDialog.FileName;
            // The worker started by CheckDataFile reads this field, not the text box, so the field
            // has to be set before that call.
            _dataFileName = txtFileName.Text;
            CheckDataFile();
        }

        /// <summary>
        /// Checks the chosen file on a background thread and reports the first reading date and the
        /// number of days with data; it does not change the file. The browse button is disabled
        /// while the check runs. It is enabled again both at the end of DoWork and by the completed
        /// handler, so it ends up enabled even when the check throws.
        /// </summary>
        private void CheckDataFile()
        {
            // A new worker for each check; it is not kept in a field.
            var checkWork = new BackgroundWorker();
            checkWork.RunWorkerCompleted += Worker_RunWorkerCompleted;
            checkWork.DoWork += (sender, obj) =>
            {
                // UI changes from DoWork have to be marshalled. BeginInvoke queues them without
                // waiting, and they run on the UI thread in the order they were queued.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    btnOpenFile.IsEnabled = false;
                    infoBoardFromFile.Text = "验证文件 ... ";
                }));

                // Both size limits are set to 1024 here, and every worker in this control builds
                // the same connection string.
                var csBuilder = new SqlCeConnectionStringBuilder
                                    {
                                        TempFileMaxSize = 1024,
                                        MaxDatabaseSize = 1024,
                                        DataSource = _dataFileName
                                    };

                using (var connection = new SqlCeConnection(csBuilder.ConnectionString))
                {
                    using (var dataContext = new ImportExportDataFile(connection))
                    {
                        // For a path that does not hold a database, the user gets a message to
                        // pick another file and nothing else is read.
                        if (dataContext.DatabaseExists())
                        {
                            // SingleOrDefault gives null when the table is empty and throws when
                            // it has more than one row. That exception ends the worker and is
                            // shown by Worker_RunWorkerCompleted.
                            var device = dataContext.DeviceInfo.SingleOrDefault();
                            if (device != null)
                            {
                                // Counts distinct calendar dates of the readings, so dateCount is
                                // the number of days that have data. For example, readings on the
                                // 1st, 2nd and 5th give 3. A file without readings gives 0.
                                var distinctDates =
                                    dataContext.ExportedRawData
                                        .Select(data => data.AcquiredAt.Date)
                                        .Distinct()
                                        .OrderBy(date => date)
                                        .ToArray();

                                var dateCount = distinctDates.Count();
                                // With no readings, firstDate is default(DateTime), so the text
                                // shows that date next to a count of 0.
                                var firstDate = distinctDates.FirstOrDefault();

                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    // "D" is the long date pattern of the current culture.
                                    txtDataFileInfo.Text =
                                        String.Format("{0} , {1} 天", firstDate.ToString("D"), dateCount);

                                    infoBoardFromFile.Text = "验证通过，可以加载";
                                }));
                            }
                            else
                            {
                                Dispatcher.BeginInvoke(
                                    new Action(() => { infoBoardFromFile.Text = "无法找到设备信息，请重新选择文件"; }));
                            }
                        }
                        else
                        {
                            Dispatcher.BeginInvoke(
                                new Action(() => { infoBoardFromFile.Text = "不是有效的数据文件，请重新选择文件"; }));
                        }
                    }
                }

                // Reached only when nothing above threw; otherwise Worker_RunWorkerCompleted
                // enables the button.
                Dispatcher.BeginInvoke(new Action(() => { btnOpenFile.IsEnabled = true; }));
            };

            checkWork.RunWorkerAsync();
        }
        #region Edit Angle

        /// <summary>
        /// 编辑
        /// </summary>
        private void btnEditAngle_Click(object sender, RoutedEventArgs e)
        {
            // The same checks run in every edit button: an empty or missing path only sets a
            // message and starts no worker.
            if (String.IsNullOrEmpty(txtFileName.Text))
            {
                infoBoardFromFile.Text = "请选择要导入的数据文件";
                return;
            }

            if (!File.Exists(txtFileName.Text))
            {
                infoBoardFromFile.Text = "要导入的文件不存在";
                return;
            }

            // The path is taken from the text box again, so a path typed by hand is used even if
            // it was never browsed or validated.
            _dataFileName = txtFileName.Text;

            _bgwAngleLoading = new BackgroundWorker();
            // Completion goes to the shared handler, which shows any exception thrown in DoWork.
            _bgwAngleLoading.RunWorkerCompleted += Worker_RunWorkerCompleted;
            _bgwAngleLoading.DoWork += _bgwAngleLoading_DoWork;
            _bgwAngleLoading.RunWorkerAsync();
        }

        /// <summary>
        /// Overwrites either Heading or Pitch of every reading in the file with a repeating ramp
        /// built from the heading start, step and end boxes. Readings are handled in
        /// acquisition-time order, and all changes are saved with one SubmitChanges.
        /// </summary>
        private void _bgwAngleLoading_DoWork(object sender, DoWorkEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => { infoBoardFromFile.Text = "验证文件 ... "; }));

            var csBuilder = new SqlCeConnectionStringBuilder
                                {
                                    TempFileMaxSize = 1024,
                                    MaxDatabaseSize = 1024,
                                    DataSource = _dataFileName
                                };

            // The connection is disposed after the data context, also when the edit fails.
            using (var connection = new SqlCeConnection {ConnectionString = csBuilder.ConnectionString})
            using (var dataContext = new ImportExportDataFile(connection))
            {
                if (dataContext.DatabaseExists())
                {
                    var device = dataContext.DeviceInfo.SingleOrDefault();
                    if (device != null)
                    {
                        float start = 0;
                        float step = 0;
                        float end = 0;
                        EditScanType type = EditScanType.Heading;
                        // Invoke blocks until the UI thread has read the text boxes, so start,
                        // step and type hold their values before the loop. If a value cannot be
                        // parsed, the exception comes out of Invoke and ends this worker.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            infoBoardFromFile.Text = "加载数据 ... ";
                            start = float.Parse(txtHeadingStart.Text);
                            step = float.Parse(txtHeadingStep.Text);
                            end = float.Parse(txtHeadingEnd.Text);
                            type = ScanType;
                        }));

                        // Pauses the worker for one second before the readings are queried.
                        Thread.Sleep(1000);

                        // The query is deferred and runs when the foreach enumerates it. The data
                        // context tracks the returned rows, so the assignments below are written
                        // by SubmitChanges.
                        var rawData = from raw in dataContext.ExportedRawData
                                      orderby raw.AcquiredAt ascending
                                      select raw;

                        // Each reading, in AcquiredAt order, gets the running value, and the value
                        // grows by step after each assignment; once it passes end it starts again
                        // at start. For example, with start 0, step 10 and end 30 the readings get
                        // 0, 10, 20, 30, 0, 10 and so on. The sum is kept in float, so rounding
                        // builds up over long scans.
                        var angle = start;
                        // The type was copied inside the Invoke above, so switching the radio
                        // button during the run does not affect it.
                        switch(type)
                        {
                            case EditScanType.Heading:
                            {
                                foreach (var raw in rawData )
                                {
                                    raw.Heading = angle;
                                    angle = angle + step;
                                    // The wrap is tested after adding, so end itself is assigned
                                    // only when it lies on the ramp. With start 0, step 10 and end
                                    // 25 the values are 0, 10, 20, 0, 10 and so on.
                                    if (angle > end) angle = start;
                                }

                                // All changes are sent in one call after the loop; if it throws,
                                // the exception reaches the completed handler.
                                dataContext.SubmitChanges();
                                break;
                            }
                            case EditScanType.Pitch:
                            {
                                foreach (var raw in rawData)
                                {
                                    raw.Pitch = angle;
                                    angle = angle + step;
                                    if (angle > end) angle = start;
                                }

                                dataContext.SubmitChanges();
                                break;
                            }
                        }
                        // Queued only after SubmitChanges has returned.
                        Dispatcher.BeginInvoke(new Action(() => { infoBoardFromFile.Text = "修正数据完成 ... "; }));
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(
                            new Action(() => { infoBoardFromFile.Text = "无法找到设备信息，请重新选择文件"; }));
                    }
                }
                else
                {
                    Dispatcher.BeginInvoke(new Action(() => { infoBoardFromFile.Text = "不是有效的数据文件，请重新选择文件"; }));
                }
            }
        }


        #endregion

        #region Edit Energy

        private void btnEditEnergy_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(txtFileName.Text))
            {
                infoBoardFromFile.Text = "请选择要导入的数据文件";
                return;
            }

            if (!File.Exists(txtFileName.Text))
            {
                infoBoardFromFile.Text = "要导入的文件不存在";
                return;
            }

            _dataFileName = txtFileName.Text;

            _bgwEnergyLoading = new BackgroundWorker();
            _bgwEnergyLoading.RunWorkerCompleted += Worker_RunWorkerCompleted;
            _bgwEnergyLoading.DoWork += _bgwEnergyLoading_DoWork;
            _bgwEnergyLoading.RunWorkerAsync();
        }

        /// <summary>
        /// Replaces the Energy of each reading below 15 with the value from the energy box;
        /// readings at 15 or above stay unchanged. For example, 12 becomes the entered value, while
        /// 15 and 20 are kept.
        /// </summary>
        private void _bgwEnergyLoading_DoWork(object sender, DoWorkEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => { infoBoardFromFile.Text = "验证文件 ... "; }));

            var csBuilder = new SqlCeConnectionStringBuilder
                                {
                                    TempFileMaxSize = 1024,
                                    MaxDatabaseSize = 1024,
                                    DataSource = _dataFileName
                                };

            using (var connection = new SqlCeConnection {ConnectionString = csBuilder.ConnectionString})
            using (var dataContext = new ImportExportDataFile(connection))
            {
                if (dataContext.DatabaseExists())
                {
                    var device = dataContext.DeviceInfo.SingleOrDefault();
                    if (device != null)
                    {
                        float energy = 0;
                        // The rows are loaded with ToArray before the UI value is read, unlike in
                        // the angle worker.
                        var rawData = (from raw in dataContext.ExportedRawData
                                       orderby raw.AcquiredAt ascending
                                       select raw).ToArray();

                        // A parse error thrown here ends the worker before any row is changed.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            infoBoardFromFile.Text = "加载数据 ... ";
                            energy = float.Parse(txtEnergy.Text);
                        }));

                        foreach (var raw in rawData)
                        {
                            if (raw.Energy < 15)
                            {
                                raw.Energy = energy;
                            }
                        }
                        // A file with no reading below 15 still reaches SubmitChanges, which then
                        // has nothing to write.
                        dataContext.SubmitChanges();
                        Dispatcher.BeginInvoke(new Action(() => { infoBoardFromFile.Text = "修正数据完成 ... "; }));
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(
                            new Action(() => { infoBoardFromFile.Text = "无法找到设备信息，请重新选择文件"; }));
                    }
                }
                else
                {
                    Dispatcher.BeginInvoke(new Action(() => { infoBoardFromFile.Text = "不是有效的数据文件，请重新选择文件"; }));
                }
            }
        }
        #endregion


        /// <summary>
        /// These two handlers set the mode that the position worker copies. Only the handler of the
        /// button being checked runs, so the field holds the last choice.
        /// </summary>
        private void rbKeepLast_Checked(object sender, RoutedEventArgs e)
        {
            isManualEdit = false;
        }

        private void rbEditManual_Checked(object sender, RoutedEventArgs e)
        {
            isManualEdit = true;
        }

        private void btnEditGPS_Click(object sender, RoutedEventArgs e)
        {
            
            if (String.IsNullOrEmpty(txtFileName.Text))
            {
                infoBoardFromFile.Text = "请选择要导入的数据文件";
                return;
            }

            if (!File.Exists(txtFileName.Text))
            {
                infoBoardFromFile.Text = "要导入的文件不存在";
                return;
            }

            _dataFileName = txtFileName.Text;

            _bgwGPSLoading = new BackgroundWorker();
            _bgwGPSLoading.RunWorkerCompleted += Worker_RunWorkerCompleted;
            _bgwGPSLoading.DoWork += _bgwGPSLoading_DoWork;
            _bgwGPSLoading.RunWorkerAsync();
        }
        /// <summary>
        /// Fills in GPS coordinates of scans and readings. In manual mode every scan and every
        /// reading gets the typed longitude and latitude. Otherwise each row takes the coordinates
        /// of the latest row in its own table, at or before its time, whose longitude and latitude
        /// are both nonzero.
        /// </summary>
        private void _bgwGPSLoading_DoWork(object sender, DoWorkEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => { infoBoardFromFile.Text = "验证文件 ... "; }));
            var longitude = 0f;
            var latitude = 0f;
            // This local hides the field of the same name; the worker uses only the copy made
            // inside Invoke.
            var isManualEdit = false;
            // The mode and, in manual mode, the coordinates are read synchronously on the UI thread
            // before the file is opened, so the whole edit runs in one mode.
            Dispatcher.Invoke(new Action(() =>
            {
                infoBoardFromFile.Text = "加载数据 ... ";
                // Coordinates are parsed only in manual mode, so text in those boxes that cannot
                // be parsed does not matter in keep-last mode.
                isManualEdit = this.isManualEdit;
                if (isManualEdit)
                {
                    longitude = float.Parse(txtLongitude.Text);
                    latitude = float.Parse(txtLatitude.Text);
                }
            }));

            var csBuilder = new SqlCeConnectionStringBuilder
                                {
                                    TempFileMaxSize = 1024,
                                    MaxDatabaseSize = 1024,
                                    DataSource = _dataFileName
                                };

            using (var connection = new SqlCeConnection {ConnectionString = csBuilder.ConnectionString})
            using (var dataContext = new ImportExportDataFile(connection))
            {
                if (dataContext.DatabaseExists())
                {
                    var device = dataContext.DeviceInfo.SingleOrDefault();
                    if (device != null)
                    {
                        // The full, time-ordered sets; these are the rows that get updated in
                        // either mode.
                        var scanData = (from raw in dataContext.ScanInfo
                                        orderby raw.StartAt ascending
                                        select raw).ToArray();

                        var rawData = (from raw in dataContext.ExportedRawData
                                       orderby raw.AcquiredAt ascending
                                       select raw).ToArray();

                        ScanInfo[] scans = null;
                        ExportedRawData[] raws = null;
                        if (isManualEdit)
                        {
                            //手动模式不需要构建子集
                        }
                        else
                        {
                            // Only rows with both coordinates nonzero count as known positions, so
                            // a row with just one zero coordinate is treated as missing. These
                            // arrays are loaded once, before any update, and rows filled in by the
                            // loops below are not added to them.
                            scans = (from s in dataContext.ScanInfo
                                     where s.Longitude != 0 && s.Latitude != 0
                                     orderby s.StartAt ascending
                                     select s).ToArray();

                            raws = (from d in dataContext.ExportedRawData
                                    where d.Longitude != 0 && d.Latitude != 0
                                    orderby d.AcquiredAt ascending
                                    select d).ToArray();
                        }

                        foreach (var scan in scanData)
                        {
                            if (isManualEdit)
                            {
                                scan.Longitude = longitude;
                                scan.Latitude = latitude;
                            }
                            else
                            {
                                // Picks the latest known scan starting at or before this one,
                                // which for a scan that already has coordinates is usually itself.
                                // For example, take scans at 10:00 with no position, 10:05 at
                                // (120, 30) and 10:10 with no position: the first stays unchanged,
                                // and the third gets (120, 30).
                                var best = scans.Where(s => s.StartAt <= scan.StartAt).OrderByDescending(s => s.StartAt).
                                    FirstOrDefault();

                                // A row earlier than every known position finds no match and keeps
                                // its coordinates.
                                if (best != null)
                                {
                                    scan.Longitude = best.Longitude;
                                    scan.Latitude = best.Latitude;
                                }
                            }
                        }
                        // Scans are saved before the readings are processed, so if the reading
                        // pass throws, the scan changes are already written.
                        dataContext.SubmitChanges();
                        foreach (var raw in rawData)
                        {
                            if (isManualEdit)
                            {
                                raw.Longitude = longitude;
                                raw.Latitude = latitude;
                            }
                            else
                            {
                                // Readings follow the same rule using only other readings; scan
                                // positions are never used for readings.
                                var best = raws.Where(d => d.AcquiredAt <= raw.AcquiredAt).
                                    OrderByDescending(d => d.AcquiredAt).FirstOrDefault();

                                if (best != null)
                                {
                                    raw.Longitude = best.Longitude;
                                    raw.Latitude = best.Latitude;
                                }
                            }
                        }
                        dataContext.SubmitChanges();

                        Dispatcher.BeginInvoke(new Action(() => { infoBoardFromFile.Text = "修正数据完成 ... "; }));

                    }
                    else
                    {
                        Dispatcher.BeginInvoke(
                            new Action(() => { infoBoardFromFile.Text = "无法找到设备信息，请重新选择文件"; }));
                    }
                }
                else
                {
                    Dispatcher.BeginInvoke(new Action(() => { infoBoardFromFile.Text = "不是有效的数据文件，请重新选择文件"; }));
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread when a worker ends: an error that ended it is shown, and browsing
        /// is enabled again.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                infoBoardFromFile.Text = string.Format("操作异常：{0}", e.Error.Message);
            }
            // The check worker and all three edit workers share this handler, so it also runs
            // after edits, which never disable the button.
            btnOpenFile.IsEnabled = true;
        }
    }
}
