namespace RenriTor.ExportRawDataTools
{
    /// <summary>
    /// Kinds of raw measurement data the tool can export; All covers every kind.
    /// </summary>
    public enum ExportDataType
    {
        All,
        Fixed,
        Scan,
        Sailing,
    }
    /// <summary>
    /// The angle that EditDataDialog rewrites: heading for horizontal scans, pitch for vertical ones.
    /// </summary>
    public enum EditScanType
    {
        Heading,
        Pitch,
    }
    public enum RenriTorAccessingStates
    {
        /// <summary>
        /// Negative values are local progress states; zero and above are connection outcomes.
        /// </summary>
        Idle = -2,
        Connecting = -1,
        Ok = 0,
        AccessDenied = 1,
        ServerNotReachable = 2,
        PMTDevNotExists = 3,
    }
}
