/*
 * Runs the main window of a tool whose panels export, import, convert, edit and analyse data, both
 * locally and through a cloud service. At start it builds a menu and a tree from
 * MenuItems.GetMenuItems and wires each leaf, by its Name, to one of the Btn..._Click handlers, so
 * a click on a menu leaf and a double-click on the matching tree leaf open the same kind of panel.
 * Each handler creates a new panel control and passes it, with a tab title, to AddDocument, which
 * hands it to Part_FlexPanel. The constructor also greets the user through an MXProxy and shows
 * the assembly version, and LoginSetup_Click runs the login dialog and updates the greeting.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PMTMX;
using System.Windows.Controls.Primitives;
using RenriTor.ExportRawDataTools.DataExport;
using RenriTor.ExportRawDataTools.DataQualityControl;

namespace RenriTor.ExportRawDataTools
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // InitializeComponent has to run before anything else here, because CreateMenu,
            // CreateTree and the text assignments below use Part_Menu, Part_Tree, _userNameBox and
            // tbxVersion, which exist only after the XAML has been loaded.
            InitializeComponent();
            CreateMenu();
            CreateTree();
            // This proxy only chooses the greeting: when CheckIDInfo returns true the box greets
            // mxClient.UserName, otherwise it says that user information is needed to log in to
            // the cloud. Its ServiceURL is not set here, unlike the proxy in LoginSetup_Click.
            MXProxy mxClient = new MXProxy();
            if (mxClient.CheckIDInfo())
                _userNameBox.Text = string.Format("你好, {0}", mxClient.UserName);
            else
                _userNameBox.Text ="需要用户信息登录云端。";
            Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            tbxVersion.Text = string.Format("V{0}.{1}.{2}", ver.Major, ver.Minor,ver.Build);
        }

        /// <summary>
        /// Every handler below builds a new panel instance on each call and passes it here with its
        /// tab title, so this is the one place where panels enter Part_FlexPanel.
        /// </summary>
        private void AddDocument(string tabHeader, FrameworkElement control)
        {
            Part_FlexPanel.AddDocument(tabHeader, control);
        }

        /// <summary>
        /// All the handlers share one shape: create the panel, pick a fixed Chinese tab title, call
        /// AddDocument. None of them reads sender or e, which is what lets the same method serve
        /// both a menu click and a tree double-click.
        /// </summary>
        private void BtnExportForOverlap_Click(object sender, RoutedEventArgs e)
        {
            ExportForOverlapDialog dialog = new ExportForOverlapDialog();
            string name = "云端导出原始数据(Overlap)";
            AddDocument(name, dialog);
        }

        private void BtnExportData_Click(object sender, RoutedEventArgs e)
        {
            ExportDataDialog dialog = new ExportDataDialog();
            string name = "云端导出数据";
            AddDocument(name, dialog);
        }

        private void BtnExportAvgData_Click(object sender, RoutedEventArgs e)
        {
            ExportAvgDataEx dialog = new ExportAvgDataEx();
            string name = "云端导出均值数据";
            AddDocument(name, dialog);
        }

        private void BtnExportSailData_Click(object sender, RoutedEventArgs e)
        {
            ExportSailDataDialog dialog = new ExportSailDataDialog();
            string name = "云端导出走航数据";
            AddDocument(name, dialog);
        }

        private void BtnExportScanAccumulatedData_Click(object sender, RoutedEventArgs e)
        {
            ExportScanAccumulatedData dialog = new ExportScanAccumulatedData();
            string name = "云端导出扫描累积数据";
            AddDocument(name, dialog);
        }

        private void BtnDataMigration_Click(object sender, RoutedEventArgs e)
        {
            DataMigrationDialog dialog = new DataMigrationDialog();
            string name = "云端数据迁移";
            AddDocument(name, dialog);
        }

        private void BtnExportAODIndex_Click(object sender, RoutedEventArgs e)
        {
            AerosolIndexExportDialog dialog = new AerosolIndexExportDialog();
            string name = "云端导出AOD/PBL小时均值";
            AddDocument(name, dialog);
        }

        private void BtnImportMobileSystem_Click(object sender, RoutedEventArgs e)
        {
            ImportDataDialog dialog = new ImportDataDialog();
            string name = "导入车载系统";
            AddDocument(name, dialog);
        }

        private void BtnUpdateDBAlgrithmParams_Click(object sender, RoutedEventArgs e)
        {
            UpdateDBAlgrithmParams dialog = new UpdateDBAlgrithmParams();
            string name = "车载更新解算参数";
            AddDocument(name, dialog);
        }

        private void BtnLocalExportForOverlap_Click(object sender, RoutedEventArgs e)
        {
            LocalExportForOverlapDialog dialog = new LocalExportForOverlapDialog();
            string name = "本地导出原始数据(Overlap)";
            AddDocument(name, dialog);
        }

        private void BtnLocalExportData_Click(object sender, RoutedEventArgs e)
        {
            LocalExportDataDialog dialog = new LocalExportDataDialog();
            string name = "本地导出数据";
            AddDocument(name, dialog);
        }

        private void BtnDataEdit_Click(object sender, RoutedEventArgs e)
        {
            EditDataDialog dialog = new EditDataDialog();
            string name = "数据修正";
            AddDocument(name, dialog);
        }
        private void BtnEditEnergyData_Click(object sender, RoutedEventArgs e)
        {
            EditEnergyDataDialog dialog = new EditEnergyDataDialog();
            string name = "修正能量数据";
            AddDocument(name, dialog);
        }
        private void BtnBinDataTransfer_Click(object sender, RoutedEventArgs e)
        {
            TransferBinFilesDialog dialog = new TransferBinFilesDialog();
            string name = "Bin文件转换";
            AddDocument(name, dialog);
        }
        private void BtnSdfDataTransfer_Click(object sender, RoutedEventArgs e)
        {
            TransferSdfFilesDialog dialog = new TransferSdfFilesDialog();
            string name = "Sdf文件转换";
            AddDocument(name, dialog);
        }

        private void BtnDataStatistics_Click(object sender, RoutedEventArgs e)
        {
            DataStatistics dialog = new DataStatistics();
            string name = "数据统计";
            AddDocument(name, dialog);
        }

        private void BtnAcqTimeStatistics_Click(object sender, RoutedEventArgs e)
        {
            AcqTimeStatistics dialog = new AcqTimeStatistics();
            string name = "数据采集时间统计";
            AddDocument(name, dialog);
        }

        private void BtnExportQCInfo_Click(object sender, RoutedEventArgs e)
        {
            ExportQCInfoPanel dialog = new ExportQCInfoPanel();
            string name = "导出质控数据";
            AddDocument(name, dialog);
        }

        private void BtnLidarPositionAnalyst_Click(object sender, RoutedEventArgs e)
        {
            LidarPositionAnalystPanel dialog = new LidarPositionAnalystPanel();
            string name = "设备位置分析";
            AddDocument(name, dialog);
        }
        /// <summary>
        /// Each root from MenuItems.GetMenuItems becomes a top-level entry of Part_Menu, and
        /// RecursiveAddMenu adds its whole subtree beneath it.
        /// </summary>
        private void CreateMenu()
        {
            List<CommonItem> roots = MenuItems.GetMenuItems();
            foreach (var item in roots)
            {
                RecursiveAddMenu(item, Part_Menu);
            }
        }

        /// <summary>
        /// Depth-first: the MenuItem is added to its parent before its children are added to it, so
        /// the menu keeps the order of the list. Items with children only open submenus; only
        /// leaves get a click handler, and a leaf's ItemName, copied into Name, is the key that
        /// AddMenuHandler matches.
        /// </summary>
        private void RecursiveAddMenu(CommonItem item, ItemsControl parent)
        {
            MenuItem menu = new MenuItem()
            {
                Name = item.ItemName,
                Header = item.ItemContent,
            };
            parent.Items.Add(menu);
            if (item.HasChild)
            {
                foreach (var child in item.Children)
                {
                    RecursiveAddMenu(child, menu);
                }
            }
            else
            {
                AddMenuHandler(menu);
            }
        }

        /// <summary>
        /// The match on Name is exact and case-sensitive; a leaf whose name has no case here is
        /// still shown but does nothing when clicked. For example, a leaf named "DataEdit" gets
        /// BtnDataEdit_Click and opens a new EditDataDialog tab. A new panel needs its name in this
        /// switch, in AddTreeHandler, and as a leaf returned by MenuItems.GetMenuItems.
        /// </summary>
        private void AddMenuHandler(MenuItem menu)
        {
            switch (menu.Name)
            {
                case "LocalExportForOverlap":
                    menu.Click += BtnLocalExportForOverlap_Click;
                    break;
                case "LocalExportData":
                    menu.Click += BtnLocalExportData_Click;
                    break;
                case "ExportForOverlap":
                    menu.Click += BtnExportForOverlap_Click;
                    break;
                case "ExportData":
                    menu.Click += BtnExportData_Click;
                    break;
                case "ExportAvgData":
                    menu.Click += BtnExportAvgData_Click;
                    break;
                case "ExportSailData":
                    menu.Click += BtnExportSailData_Click;
                    break;
                case "ExportScanAccumulatedData":
                    menu.Click += BtnExportScanAccumulatedData_Click;
                    break;
                case "DataMigration":
                    menu.Click += BtnDataMigration_Click;
                    break;
                case "ExportAODIndex":
                    menu.Click += BtnExportAODIndex_Click;
                    break;
                case "ImportMobileSystem":
                    menu.Click += BtnImportMobileSystem_Click;
                    break;
                case "UpdateDBAlgrithmParams":
                    menu.Click += BtnUpdateDBAlgrithmParams_Click;
                    break;
                case "DataEdit":
                    menu.Click += BtnDataEdit_Click;
                    break;
                case "EditEnergyData":
                    menu.Click += BtnEditEnergyData_Click;
                    break;
                case "BinDataTransfer":
                    menu.Click += BtnBinDataTransfer_Click;
                    break;
                case "SdfDataTransfer":
                    menu.Click += BtnSdfDataTransfer_Click;
                    break;
                case "DataStatistics":
                    menu.Click += BtnDataStatistics_Click;
                    break;
                case "AcqTimeStatistics":
                    menu.Click += BtnAcqTimeStatistics_Click;
                    break;
                case "ExportQCInfo":
                    menu.Click += BtnExportQCInfo_Click;
                    break;
                case "LidarPositionAnalyst":
                    menu.Click += BtnLidarPositionAnalyst_Click;
                    break;
            }
        }

        /// <summary>
        /// Builds Part_Tree from its own call to MenuItems.GetMenuItems, so the tree shows the same
        /// hierarchy as the menu as long as both calls return the same items.
        /// </summary>
        private void CreateTree()
        {
            List<CommonItem> roots = MenuItems.GetMenuItems();
            foreach (var item in roots)
            {
                RecursiveAddTree(item, Part_Tree);
            }
        }

        /// <summary>
        /// Same depth-first walk as RecursiveAddMenu, but with TreeViewItem; parent nodes only
        /// expand and collapse, and leaves are passed to AddTreeHandler.
        /// </summary>
        private void RecursiveAddTree(CommonItem item, ItemsControl parent)
        {
            TreeViewItem tree = new TreeViewItem()
            {
                Name = item.ItemName,
                Header = item.ItemContent,
            };
            parent.Items.Add(tree);
            if (item.HasChild)
            {
                foreach (var child in item.Children)
                {
                    RecursiveAddTree(child, tree);
                }
            }
            else
            {
                AddTreeHandler(tree);
            }
        }

        /// <summary>
        /// Same name-to-handler table as AddMenuHandler, bound to MouseDoubleClick instead of
        /// Click. The Click handlers can attach here because MouseDoubleClick passes
        /// MouseButtonEventArgs, which derives from RoutedEventArgs, and C# delegate contravariance
        /// accepts a method that takes the base type. A single click does not open anything.
        /// </summary>
        private void AddTreeHandler(TreeViewItem tree)
        {
            switch (tree.Name)
            {
                case "LocalExportForOverlap":
                    tree.MouseDoubleClick += BtnLocalExportForOverlap_Click;
                    break;
                case "LocalExportData":
                    tree.MouseDoubleClick += BtnLocalExportData_Click;
                    break;
                case "ExportForOverlap":
                    tree.MouseDoubleClick += BtnExportForOverlap_Click;
                    break;
                case "ExportData":
                    tree.MouseDoubleClick += BtnExportData_Click;
                    break;
                case "ExportAvgData":
                    tree.MouseDoubleClick += BtnExportAvgData_Click;
                    break;
                case "ExportSailData":
                    tree.MouseDoubleClick += BtnExportSailData_Click;
                    break;
                case "ExportScanAccumulatedData":
                    tree.MouseDoubleClick += BtnExportScanAccumulatedData_Click;
                    break;
                case "DataMigration":
                    tree.MouseDoubleClick += BtnDataMigration_Click;
                    break;
                case "ExportAODIndex":
                    tree.MouseDoubleClick += BtnExportAODIndex_Click;
                    break;
                case "ImportMobileSystem":
                    tree.MouseDoubleClick += BtnImportMobileSystem_Click;
                    break;
                case "UpdateDBAlgrithmParams":
                    tree.MouseDoubleClick += BtnUpdateDBAlgrithmParams_Click;
                    break;
                case "DataEdit":
                    tree.MouseDoubleClick += BtnDataEdit_Click;
                    break;
                case "EditEnergyData":
                    tree.MouseDoubleClick += BtnEditEnergyData_Click;
                    break;
                case "BinDataTransfer":
                    tree.MouseDoubleClick += BtnBinDataTransfer_Click;
                    break;
                case "SdfDataTransfer":
                    tree.MouseDoubleClick += BtnSdfDataTransfer_Click;
                    break;
                case "DataStatistics":
                    tree.MouseDoubleClick += BtnDataStatistics_Click;
                    break;
                case "AcqTimeStatistics":
                    tree.MouseDoubleClick += BtnAcqTimeStatistics_Click;
                    break;
                case "ExportQCInfo":
                    tree.MouseDoubleClick += BtnExportQCInfo_Click;
                    break;
                case "LidarPositionAnalyst":
                    tree.MouseDoubleClick += BtnLidarPositionAnalyst_Click;
                    break;
            }
        }

        /// <summary>
        /// A new proxy is pointed at the server from application settings and handed to
        /// LoginSetupDlg, together with InitReason: LoginResult.OK if CheckIDInfo returns true,
        /// LoginResult.NotExistingUser otherwise. ShowDialog blocks until the dialog closes.
        /// </summary>
        private void LoginSetup_Click(object sender, RoutedEventArgs e)
        {
            LoginSetupDlg dlg = new LoginSetupDlg();
            MXProxy mxClient = new MXProxy();
            mxClient.ServiceURL = Properties.Settings.Default.Server;
            dlg.MXClient = mxClient;
            dlg.InitReason = mxClient.CheckIDInfo() ? LoginResult.OK : LoginResult.NotExistingUser;
            bool? dlgRes = dlg.ShowDialog();
            // Only an explicit true result updates the greeting; false and null leave the earlier
            // text. UserName is read here, before Logout runs.
            if (dlgRes == true)
            {
                _userNameBox.Text = string.Format("欢迎，{0}", mxClient.UserName);
            }
            // Logout is called whatever the dialog returned.
            mxClient.Logout();
        }
    }
}
