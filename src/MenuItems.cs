/*
 * Builds a fixed menu tree of CommonItem nodes for the export tools and returns its root nodes.
 * Two factory methods set the shared fields: parents get HasChild true, and leaves get HasChild
 * false with Children null. GetMenuItems creates each parent first, then creates its leaves with
 * that parent as Parent, and only then fills the parent's Children list. Root nodes carry a null
 * Parent.
 */
using System.Collections.Generic;

namespace RenriTor.ExportRawDataTools
{
    public class MenuItems
    {
        /// <summary>
        /// Children is left unset here, so the caller must assign it after creating the leaves.
        /// Each leaf needs this node as its Parent before it can go into the list.
        /// </summary>
        public static CommonItem CreateParentItem(string itemName, string itemContent, CommonItem parent)
        {
            return new CommonItem { ItemContent = itemContent, ItemName = itemName, HasChild = true, Parent = parent };
        }

        /// <summary>
        /// Children is set to null explicitly, so any code walking the tree must check HasChild or
        /// null before iterating a node's children.
        /// </summary>
        public static CommonItem CreateLeafItem(string itemName, string itemContent, CommonItem parent)
        {
            return new CommonItem { ItemContent = itemContent, ItemName = itemName, HasChild = false, Parent = parent, Children = null };
        }

        /// <summary>
        /// A new tree is built on every call, so nodes are never shared between calls. The result
        /// holds five roots.
        /// </summary>
        public static List<CommonItem> GetMenuItems()
        {
            #region 数据导出

            // This root is the only one three levels deep: it holds three parent items, and each
            // of those holds its own leaves.
            CommonItem itemdataExport = CreateParentItem("DataExport", "数据导出", null);
            CommonItem itemCloudExport = CreateParentItem("Export", "云端导出", itemdataExport);

            CommonItem itemCloudExportOverlap = CreateLeafItem("ExportForOverlap", "云端导出原始数据(Overlap)", itemCloudExport);

            CommonItem itemCloudExportData = CreateLeafItem("ExportData", "云端导出数据", itemCloudExport);

            CommonItem itemCloudExportAvgData = CreateLeafItem("ExportAvgData", "云端导出均值数据", itemCloudExport);

            CommonItem itemCloudDataMigration = CreateLeafItem("DataMigration", "云端数据迁移", itemCloudExport);

            CommonItem itemCloudAODIndex = CreateLeafItem("ExportAODIndex", "云端导出AOD/PBL小时均值", itemCloudExport);

            CommonItem itemCloudSail = CreateLeafItem("ExportSailData", "云端导出走航数据", itemCloudExport);

            CommonItem itemCloudScanAccum = CreateLeafItem("ExportScanAccumulatedData", "云端导出扫描累积数据", itemCloudExport);

            // The list is filled only after all seven leaves exist. Its order is the order in
            // which the leaves appear to anyone reading Children.
            itemCloudExport.Children = new List<CommonItem>() { itemCloudExportOverlap, itemCloudExportData, itemCloudExportAvgData, itemCloudDataMigration, itemCloudAODIndex, itemCloudSail, itemCloudScanAccum };

            CommonItem itemLocalExport = CreateParentItem("LocalExport", "本地导出", itemdataExport);

            CommonItem itemLocalOverlap = CreateLeafItem("LocalExportForOverlap", "本地导出原始数据(Overlap)", itemLocalExport);

            CommonItem itemLocalExportData = CreateLeafItem("LocalExportData", "本地导出数据", itemLocalExport);

            itemLocalExport.Children = new List<CommonItem>() { itemLocalOverlap, itemLocalExportData };

            CommonItem itemMobileSystem = CreateParentItem("MobileSystem", "车载系统工具", itemdataExport);
            CommonItem itemMobileSystemImport = CreateLeafItem("ImportMobileSystem", "导入车载系统", itemMobileSystem);

            CommonItem itemUpdateDBAlgrithmParams = CreateLeafItem("UpdateDBAlgrithmParams", "车载更新解算参数", itemMobileSystem);


            itemMobileSystem.Children = new List<CommonItem>() { itemMobileSystemImport, itemUpdateDBAlgrithmParams };


            // The root's list is assigned last, after each nested parent already has its own
            // Children, so the whole branch is complete when the root is used.
            itemdataExport.Children = new List<CommonItem>() { itemCloudExport, itemLocalExport, itemMobileSystem };

            #endregion

            //数据修正

            #region 数据修正

            CommonItem itemDataEdit = CreateLeafItem("DataEdit", "数据修正", null);

            // Like DataEdit, this item has a null Parent, so it sits at the top level even though
            // it is a leaf.
            CommonItem itemEditEnergyData = CreateLeafItem("EditEnergyData", "修正能量数据", null);
            #endregion

            //数据转换
            #region 数据转换
            CommonItem itemDataTransfer = CreateParentItem("DataTransfer", "数据转换", null);

            CommonItem itemBinTransfer = CreateLeafItem("BinDataTransfer", "Bin文件转换", itemDataTransfer);

            CommonItem itemSdfTransfer = CreateLeafItem("SdfDataTransfer", "SDF文件转换", itemDataTransfer);

            itemDataTransfer.Children = new List<CommonItem>() { itemBinTransfer, itemSdfTransfer };
            #endregion

            //数据质控
            #region 数据质控

            CommonItem itemDataQC = CreateParentItem("DataQC", "数据质控", null);

            CommonItem itemDataStatistics = CreateLeafItem("DataStatistics", "数据统计", itemDataQC);

            CommonItem itemAcqTimeStatistics = CreateLeafItem("AcqTimeStatistics", "数据采集时间统计", itemDataQC);

            CommonItem itemExportQCInfo = CreateLeafItem("ExportQCInfo", "导出质控数据", itemDataQC);

            CommonItem itemLidarPosition = CreateLeafItem("LidarPositionAnalyst", "设备位置分析", itemDataQC);

            // Every leaf in this list was created with itemDataQC as Parent, which keeps the links
            // consistent in both directions.
            itemDataQC.Children = new List<CommonItem>() { itemDataStatistics, itemAcqTimeStatistics, itemExportQCInfo, itemLidarPosition };


            #endregion

            // The two data corrections are root leaves with no children, while the other three
            // roots are parents.
            return new List<CommonItem>() { itemdataExport, itemDataEdit, itemEditEnergyData, itemDataTransfer, itemDataQC };
        }
    }
}
