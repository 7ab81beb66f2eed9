namespace RenriTor.ExportRawDataTools.DataExport
{
    /// <summary>
    /// The cloud export of the scan runs: ExportDataDialog opened with Json and 扫描 chosen.
    /// </summary>
    public class ExportScanAccumulatedData : ExportDataDialog
    {
        public ExportScanAccumulatedData()
        {
            rbJson.IsChecked = true;
            rbScan.IsChecked = true;
        }
    }
}
