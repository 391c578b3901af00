/*
 * Stores assembly binaries in a database through a LINQ to SQL data context, ties them to named
 * applications and releases with manifest rows, and loads them back when the runtime cannot find
 * an assembly. Each constructor hooks the AppDomain AssemblyResolve event, builds the data context
 * and creates the database if it is absent. Registration runs RegisterAssembly, then
 * CreateApplication, CreateAssembly and CreateManifest, each inserting or updating a row and
 * submitting at once. On resolve, a simple name listed in the configuration is fetched through
 * GetAssemblyStream and kept in a static table. The section-based constructor can also mirror the
 * release's binaries into a folder cache.
 */
using System.Linq;

namespace DBRef
{
	public sealed partial class Database
	{
		#region Variables
		
		/// <summary>
		/// Shared by every instance and keyed by simple assembly name, so each name is read from
		/// the database at most once per process once loaded.
		/// </summary>
		static System.Collections.Hashtable _assemblies = new System.Collections.Hashtable();

		DBRefDataDataContext _dataContext = null;
		
		DBRef.Configuration.DBRefSection _dbRefConfig = null;
		#endregion
		
		#region Constructors/Destructors
		
		Database()
		{
		}
		
		public Database(DBRef.Configuration.DBRefSection dbRefConfig, System.Configuration.Configuration c)
		{
			_dbRefConfig = dbRefConfig;
			
			// Each instance adds its own handler and none is removed here, so two instances mean
			// two handlers on the domain.
			System.AppDomain.CurrentDomain.AssemblyResolve += this.CurrentDomain_AssemblyResolve;
			
			string connectionString = string.Empty;
			// A null configuration falls back to the running application's own connection strings.
			if (c == null)
				connectionString = System.Configuration.ConfigurationManager.ConnectionStrings[_dbRefConfig.DatabaseConnection].ConnectionString;
			else
				connectionString = c.ConnectionStrings.ConnectionStrings[_dbRefConfig.DatabaseConnection].ConnectionString;
			_dataContext = new DBRefDataDataContext(connectionString);
			if (!_dataContext.DatabaseExists())
				_dataContext.CreateDatabase();
			
			// Runs only here because it reads _dbRefConfig directly, which the other constructor
			// leaves null.
			SetupCaching();
		}
		
		public Database(string connectionString)
		{
			// No section here, so no cache is set up; the resolver still reads the running
			// application's own DBRefSection.
			System.AppDomain.CurrentDomain.AssemblyResolve += this.CurrentDomain_AssemblyResolve;
			_dataContext = new DBRefDataDataContext(connectionString);
			if (!_dataContext.DatabaseExists())
				_dataContext.CreateDatabase();
		}
		
		#endregion
		
		#region Properties
		
		public string ApplicationFolder
		{
			get
			{
				// The folder holding the assembly that contains this class, not necessarily the
				// process's working directory.
				return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
			}
		}
		
		DBRef.Configuration.DBRefSection DBRefConfig
		{
			get
			{
				// The section passed to the constructor, or the running application's own DBRefSection when none was passed.
				return _dbRefConfig ?? System.Configuration.ConfigurationManager.GetSection("DBRefSection") as DBRef.Configuration.DBRefSection;
			}
		}
		
		#endregion
		
		#region Methods
		
		void SetupCaching()
		{
			string cacheFolder = string.Format("{0}\\AssemblyCache", ApplicationFolder);
			if (!System.IO.Directory.Exists(cacheFolder))
				if (_dbRefConfig.Cache)
					System.IO.Directory.CreateDirectory(cacheFolder);

			if (_dbRefConfig.Cache)
			{
				// With ApplicationFolder X and ReleaseVersion 1.2 this gives X\AssemblyCache\1.2,
				// and each file below becomes X\AssemblyCache\1.2\Name.dll.
				string versionFolder = string.Format("{0}\\{1}", cacheFolder, _dbRefConfig.ReleaseVersion);
				// Skipped until the application row named ApplicationName has an UpdatedDate. New
				// rows get only CreatedDate, so CreateApplication must have run twice for that name.
				System.Nullable<System.DateTime> dateModified = GetApplicationDateModified();
				if (!dateModified.HasValue)
					return;
				System.DateTime lastModified = dateModified.Value;
				
				if (!System.IO.Directory.Exists(versionFolder))
					System.IO.Directory.CreateDirectory(versionFolder);
				// The folder's creation time serves as the cache stamp: step 113 sets it to the
				// application's UpdatedDate, so a later start with an unchanged date skips the
				// refresh.
				System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(versionFolder);

				/* refresh the cache when its date differs from the application's */
				if (info.CreationTime != lastModified)
				{
					/* clean out the cache folder */
					foreach (string filename in System.IO.Directory.GetFiles(versionFolder))
						System.IO.File.Delete(filename);
					
					/* cache our latest assemblies */
					foreach (DBRef.Configuration.Assembly asmConfig in _dbRefConfig.Assemblies)
					{
						// GetAssemblyStream throws when no active manifest exists, which ends the
						// constructor with the stamp unset, so the next start repeats the refresh.
						SaveAssemblyToFileSystem(string.Format("{0}\\{1}.dll", versionFolder, asmConfig.Name), GetAssemblyStream(string.Format("{0}{1}", asmConfig.Name, ".dll"), _dbRefConfig.ReleaseVersion, _dbRefConfig.ApplicationName));
					}
					
					System.AppDomainSetup setup = new System.AppDomainSetup();
					setup.PrivateBinPath = versionFolder;
					
					// Done last so the stamp only marks a folder whose every file was written.
					System.IO.Directory.SetCreationTime(versionFolder, lastModified);
				}
			}
			else
			{
				/* clean out the cache directory */
				if (System.IO.Directory.Exists(cacheFolder))
					foreach (string folder in System.IO.Directory.GetDirectories(cacheFolder))
						System.IO.Directory.Delete(folder, true);
			}
		}
		
		public System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, System.ResolveEventArgs args)
		{
			try
			{
				System.Reflection.Assembly asm = null;
				string[] parts = args.Name.Split(',');
				string name = parts[0];
								
				DBRef.Configuration.DBRefSection dbRefConfig = DBRefConfig;
				
				if (_assemblies[name] != null)
					asm = _assemblies[name] as System.Reflection.Assembly;
				else
				{
					DBRef.Configuration.Assembly assemblyConfig = LoadAssemblyConfiguration(name);
					// Names absent from the configuration return null so the runtime carries on
					// with its usual failure handling.
					if (assemblyConfig == null)
						return null;
					
					// The bytes come from the database for the configured application and release,
					// requested as the simple name plus ".dll".
					asm = System.Reflection.Assembly.Load(GetAssemblyStream(name + ".dll", dbRefConfig.ReleaseVersion, dbRefConfig.ApplicationName));
					_assemblies.Add(name, asm);
				}
				return asm;
			}
			catch (System.Exception ex)
			{
				// Any failure, including no matching manifest, surfaces wrapped in this single
				// exception type.
				throw new System.ApplicationException("Failed resolving assembly", ex);
			}
		}
		
		/// <summary>
		/// Returns the first configured entry whose name matches exactly, or null when none does.
		/// </summary>
		DBRef.Configuration.Assembly LoadAssemblyConfiguration(string name)
		{
			DBRef.Configuration.Assembly asm = null;
			DBRef.Configuration.DBRefSection dbRefConfig = DBRefConfig;
			foreach (DBRef.Configuration.Assembly a in dbRefConfig.Assemblies)
			{
				if (a.Name == name)
				{
					asm = a;
					break;
				}
			}
				
			return asm;
		}

		/// <summary>
		/// Looks up by name; an existing row keeps its Id and gets the Updated fields, which are
		/// what let SetupCaching proceed for that name.
		/// </summary>
		public Application CreateApplication(string name)
		{
			Application app = null;
			var application = from a in _dataContext.Applications where a.Name == name select a;
			if (application.Count() == 0)
			{
				app = new Application() { 
					Id = System.Guid.NewGuid(), 
					Name = name,
					CreatedBy = System.Environment.UserName,
					CreatedDate = System.DateTime.Now,
					CreatedOnMachine = System.Environment.MachineName,
				};
				_dataContext.Applications.InsertOnSubmit(app);
			}
			else
			{
				app = application.First();
				app.Name = name;
				app.UpdatedBy = System.Environment.UserName;
				app.UpdatedDate = System.DateTime.Now;
				app.UpdatedOnMachine = System.Environment.MachineName;
			}

			// Both branches persist here, so the returned row is already saved.
			_dataContext.SubmitChanges();
			
			return app;
		}
		
		void SaveAssemblyToFileSystem(string fileName, byte[] assembly)
		{
			using (System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.OpenOrCreate))
			{
				fs.Write(assembly, 0, assembly.Length);
				fs.Flush();
				fs.Close();
			}
		}

		public Assembly CreateAssembly(string fileName, byte[] data, string assemblyVersion, string assemblyName)
		{
			Assembly asm = null;
			
			// All three values must match to reuse a row; a new version of the same file inserts a
			// separate row.
			var assemblies = from a in _dataContext.Assemblies where a.Filename == fileName && a.Version == assemblyVersion && a.Name == assemblyName select a;
			if (assemblies.Count() == 0)
			{
				asm = new Assembly()
				{
					Id = System.Guid.NewGuid(),
					Filename = fileName,
					Data = data,
					Version = assemblyVersion,
					Name = assemblyName,
					CreatedBy = System.Environment.UserName,
					CreatedDate = System.DateTime.Now,
					CreatedOnMachine = System.Environment.MachineName
				};
				_dataContext.Assemblies.InsertOnSubmit(asm);
			}
			else
			{
				asm = assemblies.First();
				asm.Filename = fileName;
				asm.Name = assemblyName;
				asm.Data = data;
				asm.Version = assemblyVersion;
				asm.UpdatedBy = System.Environment.UserName;
				asm.UpdatedDate = System.DateTime.Now;
				asm.UpdatedOnMachine = System.Environment.MachineName;
			}
			
			_dataContext.SubmitChanges();
			
			return asm;
		}

		
		public Manifest CreateManifest(System.Guid applicationId, System.Guid assemblyId, string release)
		{
			Manifest manifest = null;
			// An existing manifest only has its Updated fields stamped; its IsActive value is left
			// as it is.
			var manifests = from m in _dataContext.Manifests where m.ApplicationId == applicationId && m.Release == release && m.AssemblyId == assemblyId select m;
			if (manifests.Count() == 0)
			{
				manifest = new Manifest()
				{
					Id = System.Guid.NewGuid(),
					ApplicationId = applicationId,
					AssemblyId = assemblyId,
					Release = release,
					IsActive = true,
					CreatedBy = System.Environment.UserName,
					CreatedDate = System.DateTime.Now,
					CreatedOnMachine = System.Environment.MachineName
				};
				
				_dataContext.Manifests.InsertOnSubmit(manifest);
			}
			else
			{
				manifest = manifests.First();
				manifest.UpdatedBy = System.Environment.UserName;
				manifest.UpdatedDate = System.DateTime.Now;
				manifest.UpdatedOnMachine = System.Environment.MachineName;
			}
			_dataContext.SubmitChanges();
			return manifest;
		}
				
		public System.Nullable<System.DateTime> GetApplicationDateModified()
		{
			// Returns null both when no row has this name and when the row has never been updated.
			var application = from a in _dataContext.Applications where a.Name == _dbRefConfig.ApplicationName select a.UpdatedDate;
			System.Nullable<System.DateTime> dateModified = null;
			
			if (application.Count() != 0)
				dateModified = application.First();
			
			return dateModified;
		}
		
		public byte[] GetAssemblyStream(string fileName, string release, string applicationName)
		{
			// First throws when no active manifest of the release ties the file to the application.
			var data = from m in _dataContext.Manifests
				join a in _dataContext.Applications on m.ApplicationId equals a.Id
				join asm in _dataContext.Assemblies on m.AssemblyId equals asm.Id
				where a.Name == applicationName && m.Release == release && m.IsActive && asm.Filename == fileName
				select asm.Data;
			return data.First();
		}
		
		public Assembly CreateAssembly(string filePath, string assemblyVersion, string assemblyName)
		{
			// Only the bare file name is stored, so a path ending in Foo.dll matches the "Foo.dll"
			// requested by the resolver.
			return CreateAssembly(System.IO.Path.GetFileName(filePath), System.IO.File.ReadAllBytes(filePath), assemblyVersion, assemblyName);
		}
		
		/// <summary>
		/// With files containing build\Foo.dll and version 1.2, this upserts the application, an
		/// assembly named Foo with file name Foo.dll, and a manifest for release 1.2 linking them.
		/// </summary>
		public void RegisterAssembly(string applicationName, string version, System.Collections.Generic.List<string> files)
		{
			Application app = CreateApplication(applicationName);
			foreach (string file in files)
				CreateManifest(app.Id, CreateAssembly(file, version, System.IO.Path.GetFileNameWithoutExtension(file)).Id, version);
		}
		
		public void TestConfig()
		{
			// Prints whichever section DBRefConfig yields, which may be the one from the
			// application's configuration file.
			DBRef.Configuration.DBRefSection dbRefConfig = DBRefConfig;
			System.Console.WriteLine("ApplicationName: {0}, ReleaseVersion: {1}, DatabaseConnection: {2}, Cache: {3}", dbRefConfig.ApplicationName, dbRefConfig.ReleaseVersion, dbRefConfig.DatabaseConnection, dbRefConfig.Cache);
			foreach (DBRef.Configuration.Assembly a in dbRefConfig.Assemblies)
				System.Console.WriteLine("Assembly: {0}", a.Name);
		}
		#endregion
	}
}
