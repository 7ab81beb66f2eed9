// Stand-ins for the maker's LINQ to SQL models of the AQAS database (AQAS.DB) and of a device's
// own database (PMTracer.DB), not available: the tables and columns the program writes.
using System;
using System.Configuration;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace AQAS.DB
{
    /// <summary>Connects with the connection string "AQAS" of the application's config file.</summary>
    [Database(Name = "AQAS")]
    public class AQASDBDataContext : DataContext
    {
        private static readonly MappingSource mappingSource = new AttributeMappingSource();

        public AQASDBDataContext()
            : base(ConfigurationManager.ConnectionStrings["AQAS"].ConnectionString, mappingSource)
        {
        }

        public Table<lidar_data> lidar_datas
        {
            get { return GetTable<lidar_data>(); }
        }

        public Table<pmt_data_process_parameter> pmt_data_process_parameters
        {
            get { return GetTable<pmt_data_process_parameter>(); }
        }
    }

    [Table(Name = "dbo.lidar_data")]
    public class lidar_data
    {
        [Column(IsPrimaryKey = true)] public Guid acquiredFrom { get; set; }
        [Column(IsPrimaryKey = true)] public DateTime acquiredAt { get; set; }
        [Column(CanBeNull = false, UpdateCheck = UpdateCheck.Never)] public Binary A { get; set; }
        [Column(CanBeNull = false, UpdateCheck = UpdateCheck.Never)] public Binary B { get; set; }
        [Column] public float heading { get; set; }
        [Column] public float pitch { get; set; }
        [Column] public float latitude { get; set; }
        [Column] public float longitude { get; set; }
        [Column] public float altitude { get; set; }
        [Column] public float energy { get; set; }
        [Column] public float temperature { get; set; }
        [Column] public int cumulativeFrequency { get; set; }
        [Column] public float atomPressure { get; set; }
        [Column] public float humidity { get; set; }
        [Column] public float laserTemperature { get; set; }
        [Column] public float innerTemperature { get; set; }
        [Column] public float innerHumidity { get; set; }
        [Column] public float? rainRate { get; set; }
        [Column] public float? windSpeed { get; set; }
        [Column] public float? windDirection { get; set; }
        [Column] public float? dewPoint { get; set; }
        [Column] public float resolution { get; set; }
    }

    /// <summary>The inversion parameters, as XML.</summary>
    [Table(Name = "dbo.pmt_data_process_parameters")]
    public class pmt_data_process_parameter
    {
        [Column(IsPrimaryKey = true)] public Guid ID { get; set; }
        [Column(CanBeNull = false, UpdateCheck = UpdateCheck.Never)] public string XMLParams { get; set; }
    }
}

namespace PMTracer.DB
{
    [Database(Name = "LidarWareDB")]
    public class tbl_dataDataContext : DataContext
    {
        private static readonly MappingSource mappingSource = new AttributeMappingSource();

        public tbl_dataDataContext(string connection)
            : base(connection, mappingSource)
        {
        }

        public Table<tbl_data> tbl_data
        {
            get { return GetTable<tbl_data>(); }
        }
    }

    [Table(Name = "dbo.tbl_data")]
    public class tbl_data
    {
        [Column(IsPrimaryKey = true)] public DateTime acquiredAt { get; set; }
        [Column(CanBeNull = false, UpdateCheck = UpdateCheck.Never)] public Binary A { get; set; }
        [Column(CanBeNull = false, UpdateCheck = UpdateCheck.Never)] public Binary B { get; set; }
        [Column] public float heading { get; set; }
        [Column] public float pitch { get; set; }
        [Column] public float latitude { get; set; }
        [Column] public float longitude { get; set; }
        [Column] public float altitude { get; set; }
        [Column] public float energy { get; set; }
        [Column] public float temperature { get; set; }
        [Column] public int cumulativeFrequency { get; set; }
        [Column] public float atomPressure { get; set; }
        [Column] public float humidity { get; set; }
        [Column] public float laserTemperature { get; set; }
        [Column] public float innerTemperature { get; set; }
        [Column] public float innerHumidity { get; set; }
        [Column] public float? rainRate { get; set; }
        [Column] public float? windSpeed { get; set; }
        [Column] public float? windDirection { get; set; }
        [Column] public float? dewPoint { get; set; }
        [Column] public float resolution { get; set; }
    }
}
