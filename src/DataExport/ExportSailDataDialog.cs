namespace RenriTor.ExportRawDataTools.DataExport
{
    /// <summary>
    /// The cloud export of the sailing runs: ExportDataDialog opened with Json and 走航 chosen.
    /// </summary>
    public class ExportSailDataDialog : ExportDataDialog
    {
        public ExportSailDataDialog()
        {
            rbJson.IsChecked = true;
            rbSailing.IsChecked = true;
        }
    }
}
