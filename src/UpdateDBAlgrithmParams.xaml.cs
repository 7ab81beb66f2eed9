/*
 * Replaces the algorithm parameters stored in the database with ones loaded from a user-chosen
 * .cpf XML file. btnImport_Click reads ImportPath on the UI thread and runs Import on a
 * BackgroundWorker. Import and the completion handler report results through AppendOrUpdate, which
 * updates the log box on the UI thread.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using AQAS.DB;
using System.IO.Ports;
using PMTracer.AutoTools.Common;
using LidarWare.Tools;
using RenriTor.ExportRawDataTools;
using System.Data.Linq;
using System.ComponentModel;
namespace RenriTor.ExportRawDataTools
{
    /// <summary>
    /// 更新数据库参数
    /// </summary>
    public partial class UpdateDBAlgrithmParams : UserControl
    {
        private StringBuilder _sbLog = new StringBuilder();

        public static readonly DependencyProperty ImportPathProperty = DependencyProperty.Register(
            "ImportPath",typeof(string),typeof(UpdateDBAlgrithmParams),new UIPropertyMetadata(string.Empty));

        public UpdateDBAlgrithmParams()
        {
            InitializeComponent();
        }

        public string ImportPath
        {
            get { return (string)GetValue(ImportPathProperty); }
            set { SetValue(ImportPathProperty,value); }
        }

        private void btnSelectPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofDlg = new System.Windows.Forms.OpenFileDialog();
            ofDlg.Filter = "反演参数配置文件|*.cpf";
            if (ofDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ImportPath = ofDlg.FileName;
            }
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            // ImportPath is a dependency property, so it is read here on the UI thread and only
            // the string goes to the worker.
            string fullName = ImportPath;
            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.DoWork += (_s, _e) =>  { Import(fullName); };
            // An error that ended the import is logged.
            bgWorker.RunWorkerCompleted += (_s, _e) => { if (_e.Error != null) AppendOrUpdate(string.Empty, "更新失败：" + _e.Error.Message); };
            bgWorker.RunWorkerAsync();
        }

        private void Import(string fullName)
        {
            // A null, empty or missing path returns without any log message.
            if(!File.Exists(fullName)) return;
            
            // Any exception from loading or saving propagates out of DoWork and reaches
            // RunWorkerCompleted as _e.Error.
            var algParams = Serializer.FromXMLFile<AlgrithmParams>(fullName);
            using (var dataContext = new AQASDBDataContext())
            {
                // Every row of pmt_data_process_parameters receives the same XML, and one
                // SubmitChanges writes them together; with no rows nothing changes, but success is
                // still logged.
                foreach (var paramItem in dataContext.pmt_data_process_parameters)
                {
                    paramItem.XMLParams = Serializer.ToXmlString(algParams);
                }
                dataContext.SubmitChanges();
                AppendOrUpdate(string.Empty, "更新成功！");
            }
        }
        /// <summary>
        /// Queues onto the UI thread with BeginInvoke; an empty oldStr appends newStr as a line,
        /// otherwise each occurrence of oldStr is replaced, with no scrolling.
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
                                                     }));
        }
    }
}
