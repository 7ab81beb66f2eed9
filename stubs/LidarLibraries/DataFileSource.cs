// Part of the stand-ins for the data services: reads the records, runs and parameters of one
// data file in the format of ImportExportDataFile.
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using LidarWare.Tools;

namespace PMTracer.AutoTools.Common
{
    internal class DataFileSource
    {
        private readonly ImportExportDataFile _file;

        public DataFileSource(string fileName)
        {
            _file = new ImportExportDataFile(new SqlCeConnection(new SqlCeConnectionStringBuilder { DataSource = fileName }.ConnectionString));
        }

        /// <summary>Null when the file holds no device.</summary>
        public Guid? DeviceID
        {
            get { return _file.DeviceInfo.Select(d => (Guid?)d.DeviceID).SingleOrDefault(); }
        }

        public AlgrithmParams AlgrithmParams
        {
            get { return Serializer.FromXmlString<AlgrithmParams>(_file.DeviceInfo.Single().CaculatingParameters); }
        }

        /// <summary>The records acquired from start up to end, in time order.</summary>
        public IEnumerable<LidarRawData> Records(DateTime start, DateTime end)
        {
            return _file.ExportedRawData.AsEnumerable().Where(r => r.AcquiredAt >= start && r.AcquiredAt < end).OrderBy(r => r.AcquiredAt)
                .Select(r => new LidarRawData
                {
                    AcquiredAt = r.AcquiredAt,
                    ABin = r.A,
                    BBin = r.B,
                    A = r.A.ToInt32Array(),
                    B = r.B.ToInt32Array(),
                    Heading = r.Heading,
                    Pitch = r.Pitch,
                    Location = new GeoLocation(r.Latitude, r.Longitude, r.Altitude),
                    Energy = r.Energy,
                    Temperature = r.Temperature,
                    Humidity = r.Humidity,
                    LaserTemperature = r.LaserTemperature,
                    InnerTemperature = r.InnerTemperature,
                    InnerHumidity = r.InnerHumidity,
                    AtomPressure = r.AtomPressure,
                    NumberOfPhoton = r.CumulativeFrequency,
                    RainRate = r.RainRate,
                    WindDirection = r.WindDirection,
                    WindSpeed = r.WindSpeed,
                    DewPoint = r.DewPoint,
                    Resolution = r.Resolution,
                });
        }

        /// <summary>The scans that overlap start to end.</summary>
        public Scan[] Scans(DateTime start, DateTime end)
        {
            return _file.ScanInfo.AsEnumerable().Where(s => s.StartAt <= end && s.EndAt >= start).OrderBy(s => s.StartAt)
                .Select(s => new Scan { StartAt = s.StartAt, EndAt = s.EndAt, Location = new GeoLocation(s.Latitude, s.Longitude, s.Altitude) })
                .ToArray();
        }

        /// <summary>The sailings that overlap start to end.</summary>
        public Sailing[] Sailings(DateTime start, DateTime end)
        {
            return _file.SailingInfo.AsEnumerable().Where(s => s.StartAt <= end && s.EndAt >= start).OrderBy(s => s.StartAt)
                .Select(s => new Sailing { StartAt = s.StartAt, EndAt = s.EndAt, Location = new GeoLocation(s.Latitude, s.Longitude, s.Altitude) })
                .ToArray();
        }
    }
}
