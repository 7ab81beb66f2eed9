// Stand-in for the maker's local data service client PMTracerRemoter (the device's service is not
// available): URLString names one data file on this machine, in the format of ImportExportDataFile.
using System;
using System.Collections.Generic;
using System.IO;
using LidarWare.Tools;
using PMTracer.AutoTools.Common;

namespace PMTracerRemoter
{
    public class DataServiceProxy
    {
        private DataFileSource _source;
        private IEnumerator<LidarRawData> _records;

        public string URLString { get; set; }

        /// <summary>The device of the data file, set by Connect.</summary>
        public Guid ID { get; private set; }

        public AlgrithmParams AlgrithmParams { get; private set; }

        public XError Connect()
        {
            if (string.IsNullOrEmpty(URLString) || !File.Exists(URLString))
                return XError.ConnectFailed;
            _source = new DataFileSource(URLString);
            Guid? id = _source.DeviceID;
            if (!id.HasValue)
                return XError.ConnectFailed;
            ID = id.Value;
            AlgrithmParams = _source.AlgrithmParams;
            return XError.Success;
        }

        /// <summary>Starts reading the records from start up to end.</summary>
        public void BeginLoadData(DateTime start, DateTime end)
        {
            _records = _source.Records(start, end).GetEnumerator();
        }

        /// <summary>The next record, or null at the end.</summary>
        public LidarRawData ReadNext()
        {
            return _records.MoveNext() ? _records.Current : null;
        }

        public Scan[] LoadScanSamples(DateTime start, DateTime end)
        {
            return _source.Scans(start, end);
        }
    }
}
