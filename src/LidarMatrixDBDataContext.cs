/*
 * Gives LINQ to SQL access to the lidar_matrix database and exposes five tables as typed Table<T>
 * properties. Each entity class sets its table and column mapping with attributes, and the shared
 * AttributeMappingSource reads those attributes. Queries built on these tables are turned into SQL
 * and run over the context's connection.
 */
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SqlClient;
using LidarWare.Tools;
using Newtonsoft.Json;

namespace RenriTor.ExportRawDataTools
{
	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="lidar_matrix")]
	public partial class LidarMatrixDBDataContext : System.Data.Linq.DataContext
	{
        /// <summary>
        /// This field is static, so every context created without its own mapping source reads the
        /// entity attributes through this one instance.
        /// </summary>
        private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();
		
		/// <summary>
		/// Takes its connection string from the application settings entry
		/// lidar_matrixConnectionString.
		/// </summary>
		public LidarMatrixDBDataContext() : 
				base(global::RenriTor.ExportRawDataTools.Properties.Settings.Default.lidar_matrixConnectionString, mappingSource)
		{
		}

		public LidarMatrixDBDataContext(string connection) : 
				base(connection, mappingSource)
		{
		}
		
		public LidarMatrixDBDataContext(System.Data.IDbConnection connection) : 
				base(connection, mappingSource)
		{
		}
		
		/// <summary>
		/// These overloads let a caller pass a different mapping source in place of the shared
		/// attribute-based one.
		/// </summary>
		public LidarMatrixDBDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		
		public LidarMatrixDBDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		
		public System.Data.Linq.Table<BookMark> BookMarks
		{
			get
			{
				return this.GetTable<BookMark>();
			}
		}
		
		public System.Data.Linq.Table<ScanRecord> ScanRecords
		{
			get
			{
				return this.GetTable<ScanRecord>();
			}
		}
		
		public System.Data.Linq.Table<LUC> LUCs
		{
			get
			{
				return this.GetTable<LUC>();
			}
		}
		
		public System.Data.Linq.Table<LUCAlgrithmParam> LUCAlgrithmParams
		{
			get
			{
				return this.GetTable<LUCAlgrithmParam>();
			}
		}
		
		public System.Data.Linq.Table<RawData> RawDatas
		{
			get
			{
				return this.GetTable<RawData>();
			}
		}
	}
}

#pragma warning restore 1591
