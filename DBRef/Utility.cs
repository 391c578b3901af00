namespace DBRef
{
	/// <summary>Starts DBRef for an application, or registers an application's assemblies</summary>
	public class Utility
	{
		#region Variables
		
		DBRef.Configuration.DBRefSection _dbRefConfig = null;
		
		Database _database = null;
		
		string _folder = null;
		#endregion
		
		#region Constructors/Destructors
		
		/// <summary>Hooks the resolver and sets up the cache from the running application's own config</summary>
		public Utility()
		{
			_dbRefConfig = System.Configuration.ConfigurationManager.GetSection("DBRefSection") as DBRef.Configuration.DBRefSection;
			_database = new Database(_dbRefConfig, null);
		}
		
		/// <summary>Opens an application's config file; its folder holds the assemblies it lists</summary>
		public Utility(string configFilePath)
		{
			System.Configuration.ExeConfigurationFileMap map = new System.Configuration.ExeConfigurationFileMap();
			map.ExeConfigFilename = System.IO.Path.GetFullPath(configFilePath);
			System.Configuration.Configuration c = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(map, System.Configuration.ConfigurationUserLevel.None);
			_dbRefConfig = c.GetSection("DBRefSection") as DBRef.Configuration.DBRefSection;
			_folder = System.IO.Path.GetDirectoryName(map.ExeConfigFilename);
			_database = new Database(_dbRefConfig, c);
		}
		
		#endregion
		
		#region Methods
		
		/// <summary>Registers each listed assembly, &lt;Name&gt;.dll in the config file's folder, for the release</summary>
		public void Register()
		{
			System.Collections.Generic.List<string> files = new System.Collections.Generic.List<string>();
			foreach (DBRef.Configuration.Assembly asmConfig in _dbRefConfig.Assemblies)
				files.Add(System.IO.Path.Combine(_folder, asmConfig.Name + ".dll"));
			_database.RegisterAssembly(_dbRefConfig.ApplicationName, _dbRefConfig.ReleaseVersion, files);
		}
		
		#endregion
	}
}
