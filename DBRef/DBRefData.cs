/*
 * Maps three tables of the reference database for LINQ to SQL and builds the context's connection
 * from a provider named in configuration. Manifest rows tie Application and Assembly rows together
 * by pairing an ApplicationId with an AssemblyId for a Release, with an IsActive flag. Each table
 * also carries the same created and updated audit columns.
 */
namespace DBRef
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;

	/// <summary>The LINQ to SQL data context over the reference database</summary>
	public partial class DBRefDataDataContext : DataContext
	{
		/// <summary>Opens the connection through the ADO.NET provider that the running program's
		/// "DBRefProvider" appSetting names (SqlClient when there is none)</summary>
		public DBRefDataDataContext(string connection) : base(CreateConnection(connection))
		{
		}

		static System.Data.Common.DbConnection CreateConnection(string connection)
		{
			// ConfigurationManager.AppSettings reads the running program's own config, not a
			// mapped file. A provider name that is not registered under DbProviderFactories makes
			// GetFactory throw.
			string provider = System.Configuration.ConfigurationManager.AppSettings["DBRefProvider"] ?? "System.Data.SqlClient";
			System.Data.Common.DbConnection con = System.Data.Common.DbProviderFactories.GetFactory(provider).CreateConnection();
			// The connection is only created and given its string here; DataContext opens it
			// itself when it runs a command.
			con.ConnectionString = connection;
			return con;
		}

		public Table<Application> Applications { get { return GetTable<Application>(); } }
		public Table<Assembly> Assemblies { get { return GetTable<Assembly>(); } }
		public Table<Manifest> Manifests { get { return GetTable<Manifest>(); } }
	}

	[Table]
	public partial class Application
	{
		[Column(IsPrimaryKey = true)] public System.Guid Id;
		[Column] public string Name;
		[Column] public string CreatedBy;
		[Column] public System.DateTime CreatedDate;
		[Column] public string CreatedOnMachine;
		[Column] public string UpdatedBy;
		[Column] public System.Nullable<System.DateTime> UpdatedDate;
		[Column] public string UpdatedOnMachine;
	}

	[Table]
	public partial class Assembly
	{
		[Column(IsPrimaryKey = true)] public System.Guid Id;
		[Column] public string Filename;
		[Column] public byte[] Data;
		[Column] public string Version;
		[Column] public string Name;
		[Column] public string CreatedBy;
		[Column] public System.DateTime CreatedDate;
		[Column] public string CreatedOnMachine;
		[Column] public string UpdatedBy;
		[Column] public System.Nullable<System.DateTime> UpdatedDate;
		[Column] public string UpdatedOnMachine;
	}

	[Table]
	public partial class Manifest
	{
		[Column(IsPrimaryKey = true)] public System.Guid Id;
		/// <summary>
		/// These are plain Guid columns with no association mapping, so a query must join Manifests
		/// to Applications and Assemblies by hand.
		/// </summary>
		[Column] public System.Guid ApplicationId;
		[Column] public System.Guid AssemblyId;
		[Column] public string Release;
		[Column] public bool IsActive;
		[Column] public string CreatedBy;
		[Column] public System.DateTime CreatedDate;
		[Column] public string CreatedOnMachine;
		[Column] public string UpdatedBy;
		[Column] public System.Nullable<System.DateTime> UpdatedDate;
		[Column] public string UpdatedOnMachine;
	}
}
