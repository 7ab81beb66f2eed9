// Stand-in for the maker's PMTracer.AutoTools.Common data file (a SQL Server Compact database,
// not available here): a text file at the connection's DataSource with the same four tables, one
// row a line, written as "<table>\t<row as JSON>".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Newtonsoft.Json;

namespace PMTracer.AutoTools.Common
{
    public enum ExportFileType
    {
        Txt,
        TXT = Txt,
        Csv,
        CSV = Csv,
        Sdf,
        SDF = Sdf,
        SdfByDate,
        Qxj,
        Json,
        BackgroundCorrected,
        Azimuth0Deg,
    }

    public class DeviceInfo
    {
        public Guid DeviceID { get; set; }
        public string CaculatingParameters { get; set; }
        public string Comment { get; set; }
    }

    public class ScanInfo
    {
        public DateTime StartAt { get; set; }
        public DateTime EndAt { get; set; }
        public float Latitude { get; set; }
        public float Longitude { get; set; }
        public float Altitude { get; set; }
    }

    public class SailingInfo
    {
        public DateTime StartAt { get; set; }
        public DateTime EndAt { get; set; }
        public float Latitude { get; set; }
        public float Longitude { get; set; }
        public float Altitude { get; set; }
    }

    public class ExportedRawData
    {
        public Guid AcquiredFrom { get; set; }
        public DateTime AcquiredAt { get; set; }
        public Binary A { get; set; }
        public Binary B { get; set; }
        public float Heading { get; set; }
        public float Pitch { get; set; }
        public float Latitude { get; set; }
        public float Longitude { get; set; }
        public float Altitude { get; set; }
        public float Energy { get; set; }
        public float Temperature { get; set; }
        public int CumulativeFrequency { get; set; }
        public float AtomPressure { get; set; }
        public float Humidity { get; set; }
        public float LaserTemperature { get; set; }
        public float InnerTemperature { get; set; }
        public float InnerHumidity { get; set; }
        public float? RainRate { get; set; }
        public float? WindSpeed { get; set; }
        public float? WindDirection { get; set; }
        public float? DewPoint { get; set; }
        public float Resolution { get; set; }
    }

    internal interface IDataFileTable
    {
        string Name { get; }
        Type RowType { get; }
        IList Rows { get; }
        /// <summary>How many rows of Rows are in the file.</summary>
        int Written { get; set; }
        /// <summary>Rows were handed out, and so may change, since the file was read.</summary>
        bool HandedOut { get; set; }
    }

    /// <summary>
    /// A table of the data file: queryable, and InsertOnSubmit adds a row.
    /// </summary>
    public class DataFileTable<T> : IQueryable<T>, IDataFileTable
    {
        private readonly string _name;
        private readonly List<T> _rows = new List<T>();
        private readonly IQueryable<T> _query;
        private int _written;
        private bool _handedOut;

        internal DataFileTable(string name)
        {
            _name = name;
            _query = _rows.AsQueryable();
        }

        string IDataFileTable.Name { get { return _name; } }
        Type IDataFileTable.RowType { get { return typeof(T); } }
        IList IDataFileTable.Rows { get { return _rows; } }
        int IDataFileTable.Written { get { return _written; } set { _written = value; } }
        bool IDataFileTable.HandedOut { get { return _handedOut; } set { _handedOut = value; } }

        public Type ElementType { get { return typeof(T); } }

        public Expression Expression
        {
            get { _handedOut = true; return _query.Expression; }
        }

        public IQueryProvider Provider
        {
            get { _handedOut = true; return _query.Provider; }
        }

        /// <summary>
        /// The row joins the table at once, so every later query or enumeration of the table sees
        /// it before SubmitChanges, unlike a LINQ to SQL Table, whose queries do not return a row
        /// inserted on submit until SubmitChanges has written it.
        /// </summary>
        public void InsertOnSubmit(T row)
        {
            _rows.Add(row);
        }

        public IEnumerator<T> GetEnumerator()
        {
            _handedOut = true;
            return _rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ImportExportDataFile : IDisposable
    {
        private readonly string _fileName;
        private readonly IDataFileTable[] _tables;

        /// <summary>
        /// Reads the file at the connection's DataSource when it exists.
        /// </summary>
        public ImportExportDataFile(SqlCeConnection connection)
        {
            _fileName = connection.DataSource;
            _tables = new IDataFileTable[]
            {
                DeviceInfo = new DataFileTable<DeviceInfo>("DeviceInfo"),
                ScanInfo = new DataFileTable<ScanInfo>("ScanInfo"),
                SailingInfo = new DataFileTable<SailingInfo>("SailingInfo"),
                ExportedRawData = new DataFileTable<ExportedRawData>("ExportedRawData"),
            };
            if (!DatabaseExists())
                return;
            foreach (var line in File.ReadLines(_fileName))
            {
                int tab = line.IndexOf('\t');
                var table = _tables.Single(t => t.Name == line.Substring(0, tab));
                table.Rows.Add(JsonConvert.DeserializeObject(line.Substring(tab + 1), table.RowType));
                table.Written++;
            }
        }

        public DataFileTable<DeviceInfo> DeviceInfo { get; private set; }
        public DataFileTable<ScanInfo> ScanInfo { get; private set; }
        public DataFileTable<SailingInfo> SailingInfo { get; private set; }
        public DataFileTable<ExportedRawData> ExportedRawData { get; private set; }

        public bool DatabaseExists()
        {
            return File.Exists(_fileName);
        }

        /// <summary>
        /// Writes a file with empty tables; as in LINQ to SQL, it fails when the file exists.
        /// </summary>
        public void CreateDatabase()
        {
            if (DatabaseExists())
                throw new IOException("Database '" + _fileName + "' already exists.");
            foreach (var table in _tables)
                table.Rows.Clear();
            Write(true);
        }

        /// <summary>
        /// Appends the inserted rows; the whole file is written again once rows were handed out,
        /// so that changed rows are saved too, at this and every later call.
        /// </summary>
        public void SubmitChanges()
        {
            Write(_tables.Any(t => t.HandedOut));
        }

        private void Write(bool whole)
        {
            var lines = new List<string>();
            foreach (var table in _tables)
            {
                for (int i = whole ? 0 : table.Written; i < table.Rows.Count; i++)
                    lines.Add(table.Name + "\t" + JsonConvert.SerializeObject(table.Rows[i]));
                table.Written = table.Rows.Count;
            }
            if (whole)
                File.WriteAllLines(_fileName, lines);
            else
                File.AppendAllLines(_fileName, lines);
        }

        public void Dispose()
        {
        }
    }
}
