namespace DBRef.Configuration {
    using System.Configuration;

    /// <summary>An assembly that DBRef loads from the reference database</summary>
    public class Assembly : ConfigurationElement {

        /// <summary>The assembly's name, without ".dll"</summary>
        [ConfigurationProperty("Name", IsRequired=true, IsKey=true)]
        public string Name {
            get { return this["Name"] as string; }
            set { this["Name"] = value; }
        }
    }

    /// <summary>The assemblies listed in a DBRef section</summary>
    public class Assemblies : ConfigurationElementCollection {

        protected override ConfigurationElement CreateNewElement() {
            return new Assembly();
        }

        protected override object GetElementKey(ConfigurationElement element) {
            return ((Assembly)element).Name;
        }
    }
}
