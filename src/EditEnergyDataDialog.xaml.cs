/*
 * A WPF user control that lets the user pick an .sdf data file, checks it in the background and
 * then rewrites low energy readings in it. Browsing stores the chosen path in _dataFileName and
 * starts CheckDataFile, which opens the file through a SQL Server CE connection wrapped in
 * ImportExportDataFile and reports the first date and the number of days. The edit button re-reads
 * the path from the text box and runs _bgwLoading_DoWork, which replaces each record's Energy
 * below 15 with the value typed in txtEnergy and saves the changes. Both workers share
 * Worker_RunWorkerCompleted, and all control updates from worker code go through the Dispatcher.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace RenriTor.ExportRawDataTools
{
    /// <summary>
    /// EditEnergyDataDialog.xaml 的交互逻辑
    /// </summary>
    public partial class EditEnergyDataDialog : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Written on the UI thread before a worker starts, then read inside DoWork on a background
        /// thread.
        /// </summary>
        string _dataFileName;
        /// <summary>
        /// A new worker is created on each edit click, and this field holds the latest one.
        /// </summary>
        BackgroundWorker _bgwLoading;

        public EditEnergyDataDialog()
        {
            InitializeComponent();
        }

        private void btnFindFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "PMTracer 数据文件|*.sdf";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                txtFileName.Text = dlg.FileName;
                // The path is copied to the field so that the worker can read it without touching
                // the text box from its own thread.
                _dataFileName = txtFileName.Text;
                CheckDataFile();
            }
        }

        private void CheckDataFile()
        {
            BackgroundWorker bgwChecker = new BackgroundWorker();
            bgwChecker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            bgwChecker.DoWork += delegate(object sender, DoWorkEventArgs obj)
            {
                // DoWork runs off the UI thread, so controls are changed only through queued
                // dispatcher calls.
                this.Dispatcher.BeginInvoke(new Action(() => {
                    btnOpenFile.IsEnabled = false;
                    infoBoardFromFile.Text = "验证文件 ... ";
                }));

                var scsb = new System.Data.SqlServerCe.SqlCeConnectionStringBuilder();
                // SQL Server CE reads both size limits in megabytes.
                scsb.TempFileMaxSize = 1024;
                scsb.MaxDatabaseSize = 1024;
                scsb.DataSource = _dataFileName;
                using (var conn = new System.Data.SqlServerCe.SqlCeConnection(scsb.ConnectionString))
                {
                    using (var pmtData = new PMTracer.AutoTools.Common.ImportExportDataFile(conn))
                    {
                        if (pmtData.DatabaseExists()) {
                            // SingleOrDefault throws when there is more than one device row; the
                            // exception ends the worker and shows up as e.Error in the completed
                            // handler.
                            var devInfo = pmtData.DeviceInfo.SingleOrDefault();
                            if (devInfo != null)
                            {
                                // The count is of distinct calendar days, not records: three
                                // records on one day count as 1, and a file without records gives 0.
                                var dates = (from data in pmtData.ExportedRawData select data.AcquiredAt.Date).Distinct().OrderBy(date => date).ToArray();
                                var dateCount = dates.Count();
                                // With no records, FirstOrDefault gives DateTime.MinValue, so the
                                // text shows that date with 0 days.
                                var firstDate = dates.FirstOrDefault();

                                this.Dispatcher.BeginInvoke(new Action(() => {
                                    txtDataFileInfo.Text = string.Format("{0} , {1} 天", firstDate.ToString("D"), dateCount);
                                    infoBoardFromFile.Text = "验证通过，可以加载";
                                }));
                            }
                            else
                            {
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    infoBoardFromFile.Text = "无法找到设备信息，请重新选择文件";
                                }));
                            }
                        }
                        else
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                infoBoardFromFile.Text = "不是有效的数据文件，请重新选择文件";
                            }));
                        }
                    }
                }

                // Reached only when no exception was thrown above; otherwise the completed handler
                // re-enables the button.
                this.Dispatcher.BeginInvoke(new Action(() => {
                    btnOpenFile.IsEnabled = true;
                }));
            };
            bgwChecker.RunWorkerAsync();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Both checks run on the UI thread, so a missing file is reported before any worker
            // starts.
            if (string.IsNullOrEmpty(txtFileName.Text))
            {
                infoBoardFromFile.Text = "请选择要导入的数据文件";
                return;
            }

            if (!File.Exists(txtFileName.Text))
            {
                infoBoardFromFile.Text = "要导入的文件不存在";
                return;
            }

            // The text box wins over an earlier browse, so a path typed by hand is the one that
            // gets edited.
            _dataFileName = txtFileName.Text;

            _bgwLoading = new System.ComponentModel.BackgroundWorker();
            _bgwLoading.RunWorkerCompleted += Worker_RunWorkerCompleted;
            _bgwLoading.DoWork += _bgwLoading_DoWork;
            _bgwLoading.RunWorkerAsync();
        }

        void _bgwLoading_DoWork(object sender, DoWorkEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() => {
                infoBoardFromFile.Text = "验证文件 ... ";
            }));

            System.Data.SqlServerCe.SqlCeConnectionStringBuilder scsb = new System.Data.SqlServerCe.SqlCeConnectionStringBuilder();
            scsb.TempFileMaxSize = 1024;
            scsb.MaxDatabaseSize = 1024;
            scsb.DataSource = _dataFileName;
            // The connection is disposed only after the data context that uses it has been
            // disposed, also when the edit fails.
            using (System.Data.SqlServerCe.SqlCeConnection conn = new System.Data.SqlServerCe.SqlCeConnection { ConnectionString = scsb.ConnectionString })
            using (var pmtData = new PMTracer.AutoTools.Common.ImportExportDataFile(conn))
            {
                if (pmtData.DatabaseExists())
                {
                    var devInfo = pmtData.DeviceInfo.SingleOrDefault();
                    if (devInfo != null)
                    {
                        float energy = 0f;
                        // The records are materialized before they are changed, so the loop works
                        // on tracked entities and not on a live query.
                        var packets = (from d in pmtData.ExportedRawData
                                       orderby d.AcquiredAt
                                       select d).ToArray();

                        // Invoke is used here and not BeginInvoke because the loop below needs the
                        // value read from txtEnergy first. If the text is not a number,
                        // float.Parse throws, the worker ends with that error and nothing is
                        // saved.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            infoBoardFromFile.Text = "加载数据 ... ";
                            energy = float.Parse(txtEnergy.Text);
                        }));
                       
                        foreach (var packet in packets)
                        {
                            // For example, with txtEnergy set to "20", a record with Energy 12
                            // becomes 20, while records at 15 or above keep their values.
                            if (packet.Energy < 15)
                                packet.Energy = energy;
                        }
                        // All modified records are written in a single call once the loop has
                        // finished.
                        pmtData.SubmitChanges();

                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            infoBoardFromFile.Text = "修正数据完成 ... ";
                        }));
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            infoBoardFromFile.Text = "无法找到设备信息，请重新选择文件";
                        }));
                    }
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        infoBoardFromFile.Text = "不是有效的数据文件，请重新选择文件";
                    }));
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread when a worker ends: an error that ended it is shown, and browsing
        /// is enabled again.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Error is set when DoWork threw, for example on a parse failure or on a file that
            // cannot be opened.
            if (e.Error != null)
            {
                infoBoardFromFile.Text = string.Format("操作异常：{0}", e.Error.Message);
            }
            btnOpenFile.IsEnabled = true;
        }
    }
}
