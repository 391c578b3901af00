namespace DBRef.Configuration {
    using System.Configuration;

    /// <summary>Defines a configuration settings for DBRef</summary>
    public class DBRefSection : ConfigurationSection {

        /// <summary>Creates a new instance of DBRefSection</summary>
        public DBRefSection() { }

        /// <summary>The name of the application accessing the reference database</summary>
        [ConfigurationProperty("ApplicationName", IsRequired=true)]
        public string ApplicationName {
            // Because the attribute is required, the section fails to load when it is absent. The
            // key must match the attribute name.
            get { return this["ApplicationName"] as string; }
            set { this["ApplicationName"] = value; }
        }

        /// <summary>The expected DB version for this code release</summary>
        [ConfigurationProperty("ReleaseVersion", IsRequired=true)]
        public string ReleaseVersion {
            get { return this["ReleaseVersion"] as string; }
            set { this["ReleaseVersion"] = value; }
        }

        /// <summary>The name of the connectionStrings entry of the reference database</summary>
        [ConfigurationProperty("DatabaseConnection", IsRequired=true)]
        public string DatabaseConnection {
            get { return this["DatabaseConnection"] as string; }
            set { this["DatabaseConnection"] = value; }
        }

        /// <summary>Whether the release's assemblies are cached beside DBRef.dll</summary>
        [ConfigurationProperty("Cache", DefaultValue=false)]
        public bool Cache {
            get { return (bool)this["Cache"]; }
            set { this["Cache"] = value; }
        }

        /// <summary>The assemblies to scan for data reference sets</summary>
        [ConfigurationProperty("Assemblies", IsDefaultCollection=false)]
        [ConfigurationCollection(typeof(Assemblies), AddItemName="Assembly")]
        public Assemblies Assemblies {
            // Child entries in this collection are written as "Assembly" elements, not the default
            // "add". The indexer key must match the ConfigurationProperty name.
            get { return this["Assemblies"] as Assemblies; }
            set { this["Assemblies"] = value; }
        }
    }
}
