// Stand-in for the maker's cloud data service client PMTMX (the service is not available): the
// service is a folder on this machine, ServiceURL, and device N is the data file "N.sdf" in it.
// Sign-in is a plain stand-in: the user name given in LoginSetupDlg is stored on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LidarWare.Tools;
using PMTracer.AutoTools.Common;
using PMTracer.Data;

namespace PMTMX
{
    public static class MXReturnValue
    {
        public const int SUCCESSFUL = 0;
    }

    public enum AuthorizationTypes
    {
        ReadUnitData = 1,
        WriteUnitData = 2,
    }

    public enum DataAccessControlType
    {
        Full = 1,
    }

    public enum LoginResult
    {
        OK,
        NotExistingUser,
    }

    public class MXProxy
    {
        private static readonly string IdentityFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PMTMX", "identity.txt");

        /// <summary>The service folder; a relative one lies beside the program.</summary>
        public string ServiceURL { get; set; }

        /// <summary>Set by a successful Connect.</summary>
        public MXServiceClient Client { get; private set; }

        public string UserName
        {
            get { return CheckIDInfo() ? File.ReadAllText(IdentityFile) : null; }
        }

        public bool CheckIDInfo()
        {
            return File.Exists(IdentityFile);
        }

        public void SaveIDInfo(string userName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(IdentityFile));
            File.WriteAllText(IdentityFile, userName);
        }

        /// <summary>
        /// 0 when an identity is stored and the service folder exists; 1 without an identity, 2
        /// without the folder.
        /// </summary>
        public int Connect()
        {
            if (!CheckIDInfo())
                return 1;
            string folder = string.IsNullOrEmpty(ServiceURL) ? null : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ServiceURL);
            if (!Directory.Exists(folder))
                return 2;
            Client = new MXServiceClient(folder);
            return 0;
        }

        /// <summary>Ends the session; the stored identity stays.</summary>
        public void Logout()
        {
            Client = null;
        }
    }

    public class MXServiceClient
    {
        private readonly string _folder;
        private DataFileSource _device;
        private IEnumerator<LidarRawData> _records;
        private IEnumerator<Tuple<DateTime, LidarRawData[]>> _computed;
        private int _spatialResolution;

        internal MXServiceClient(string folder)
        {
            _folder = folder;
        }

        /// <summary>
        /// Opens the device's data file; null when there is none or it holds no device. Every
        /// access type is granted.
        /// </summary>
        public Guid? AccessPMTByDevName(string devName, int accessType)
        {
            string file = Path.Combine(_folder, devName + ".sdf");
            if (string.IsNullOrEmpty(devName) || !File.Exists(file))
                return null;
            _device = new DataFileSource(file);
            return _device.DeviceID;
        }

        public AlgrithmParams GetAlgrithmParam()
        {
            return _device.AlgrithmParams;
        }

        /// <summary>Starts a query of the records from start up to end.</summary>
        public void BeginQueryData(DateTime start, DateTime end)
        {
            _records = _device.Records(start, end).GetEnumerator();
        }

        /// <summary>The next record of the query, or null at its end.</summary>
        public LidarRawData GetNextData()
        {
            return _records.MoveNext() ? _records.Current : null;
        }

        public Scan[] GetScans(DateTime start, DateTime end)
        {
            return _device.Scans(start, end);
        }

        public Sailing[] GetSailing(DateTime start, DateTime end)
        {
            return _device.Sailings(start, end);
        }

        public Scan GetScanRecordByDateTime(DateTime time)
        {
            return _device.Scans(time, time).FirstOrDefault();
        }

        public Sailing GetSailingRecordByDateTime(DateTime time)
        {
            return _device.Sailings(time, time).FirstOrDefault();
        }

        /// <summary>
        /// Stand-in for the service's inversion: the results are those of the records from start
        /// up to end, one each, or one a TimeResolution window (minutes from start) of consecutive
        /// records, stamped with the window's start.
        /// </summary>
        public void Compute(DateTime start, DateTime end, AlgrithmParams algrithmParams, ComputeStatisticsConfig config)
        {
            var minutes = config.TimeResolution;
            _spatialResolution = config.SpatialResolution ?? 15;
            _computed = _device.Records(start, end)
                .Select((r, i) => new { r, window = minutes.HasValue ? (long)((r.AcquiredAt - start).TotalMinutes / minutes.Value) : i })
                .GroupBy(x => x.window, x => x.r)
                .Select(g => Tuple.Create(minutes.HasValue ? start.AddMinutes(g.Key * minutes.Value) : g.First().AcquiredAt, g.ToArray()))
                .GetEnumerator();
        }

        /// <summary>
        /// The next result, with one profile for each product in algrithm, in the enum's order:
        /// the range-corrected signal of channel A for RCS532 and of B for RCS1064, NaN for the
        /// others; AerosolIndex gives two, the AOD and the PBL. Each profile is the mean of the
        /// window's records, in bins of SpatialResolution metres (15 when null) from the records'
        /// own Resolution.
        /// </summary>
        public ComputedResult GetNextComputeData(Algrithm algrithm)
        {
            if (!_computed.MoveNext())
                return null;
            var records = _computed.Current.Item2;
            var d = records[0];
            var products = ((Algrithm[])Enum.GetValues(typeof(Algrithm))).Where(a => a != Algrithm.None && (algrithm & a) == a)
                .SelectMany(a => a == Algrithm.AerosolIndex ? new[] { Algrithm.AOD, Algrithm.PBL } : new[] { a });
            return new ComputedResult
            {
                AccquiredAt = _computed.Current.Item1,
                Heading = d.Heading,
                Pitch = d.Pitch,
                Location = d.Location,
                Energy = d.Energy,
                Temperature = d.Temperature,
                NumberOfPhoton = d.NumberOfPhoton,
                Data = products.Select(p => Helper.ToBinary(Mean(records.Select(r =>
                    Rebin(RangeCorrected(p == Algrithm.RCS532 ? r.A : p == Algrithm.RCS1064 ? r.B : null, r), r.Resolution, _spatialResolution))))).ToArray(),
            };
        }

        private static float[] RangeCorrected(int[] channel, LidarRawData d)
        {
            return Enumerable.Range(0, (channel ?? d.A).Length)
                .Select(i => channel == null ? float.NaN : channel[i] * (float)Math.Pow((i + 1) * d.Resolution, 2))
                .ToArray();
        }

        /// <summary>
        /// The profile in bins of width metres, each the mean of the bins of resolution metres
        /// that it covers, as far as the profile reaches.
        /// </summary>
        private static float[] Rebin(float[] profile, float resolution, int width)
        {
            return Enumerable.Range(0, (int)(profile.Length * resolution / width))
                .Select(j => new { from = (int)(j * width / resolution), to = (int)((j + 1) * width / resolution) })
                .Select(b => new ArraySegment<float>(profile, b.from, Math.Max(1, b.to - b.from)).Average())
                .ToArray();
        }

        /// <summary>The bin by bin mean of the profiles, as far as the shortest reaches.</summary>
        private static float[] Mean(IEnumerable<float[]> profiles)
        {
            var all = profiles.ToArray();
            return Enumerable.Range(0, all.Min(p => p.Length)).Select(i => all.Average(p => p[i])).ToArray();
        }
    }
}
