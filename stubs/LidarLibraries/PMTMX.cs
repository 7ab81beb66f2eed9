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

    public static class CommandResult
    {
        public const int Success = 0;
    }

    public static class AccessPMTResult
    {
        public const int Success = 0;
    }

    public enum AuthorizationTypes
    {
        ReadUnitData = 1,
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

        internal MXServiceClient(string folder)
        {
            _folder = folder;
        }

        /// <summary>
        /// Opens the device's data file; null when there is none or it holds no device.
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
        /// up to end, one each.
        /// </summary>
        public void Compute(DateTime start, DateTime end, AlgrithmParams algrithmParams, ComputeStatisticsConfig config)
        {
            BeginQueryData(start, end);
        }

        /// <summary>
        /// The next result, with one profile for each product in algrithm, in the enum's order:
        /// the range-corrected signal of channel A for RCS532 and of B for RCS1064, NaN for the
        /// others.
        /// </summary>
        public ComputedResult GetNextComputeData(Algrithm algrithm)
        {
            var d = GetNextData();
            if (d == null)
                return null;
            var products = ((Algrithm[])Enum.GetValues(typeof(Algrithm))).Where(a => a != Algrithm.None && (algrithm & a) == a);
            return new ComputedResult
            {
                AccquiredAt = d.AcquiredAt,
                Heading = d.Heading,
                Pitch = d.Pitch,
                Location = d.Location,
                Energy = d.Energy,
                Temperature = d.Temperature,
                NumberOfPhoton = d.NumberOfPhoton,
                Data = products.Select(p => Helper.ToBinary(RangeCorrected(p == Algrithm.RCS532 ? d.A : p == Algrithm.RCS1064 ? d.B : null, d))).ToArray(),
            };
        }

        private static float[] RangeCorrected(int[] channel, LidarRawData d)
        {
            return Enumerable.Range(0, d.A.Length)
                .Select(i => channel == null ? float.NaN : channel[i] * (float)Math.Pow((i + 1) * d.Resolution, 2))
                .ToArray();
        }
    }
}
