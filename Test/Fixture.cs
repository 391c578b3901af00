using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using DBRef;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Test
{
    /// <summary>
    ///This is a test class for the DBRef Database class and is intended
    ///to contain Database Unit Tests
    ///</summary>
    [TestClass()]
    public class Fixture
    {
        /// <summary>
        /// MSTest sets this field through the TestContext property before each test runs.
        /// </summary>
        TestContext testContextInstance;

        /// <summary>The "DBRef" connection string of this program's App.config, the folder the build puts the test in, and the sample assembly there.</summary>
        static readonly string ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DBRef"].ConnectionString;
        static readonly string Folder = Path.GetDirectoryName(typeof(Fixture).Assembly.Location);
        static readonly string Sample = Path.Combine(Folder, "Samples", "SampleAssembly.dll");
        #region Constructors

        public Fixture()
        {
        }
        #endregion
        #region Initialize & Cleanup Testing
        /// <summary>
        ///Gets or sets the test context which provides
        ///information about and functionality for the current test run.
        ///</summary>
        public TestContext TestContext
        {
            get
            {
                return testContextInstance;
            }
            set
            {
                testContextInstance = value;
            }
        }
        #endregion

        #region Database Configuration
        /// <summary>
        ///A test for Database TestConfig
        ///</summary>
        [TestMethod()]
        public void TestConfig()
        {
            // This test has no try/catch, so an exception reaches MSTest directly and is reported
            // as thrown.
            DBRef.Database target = new DBRef.Database(ConnectionString);
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            target.TestConfig();
            Console.SetOut(console);
            StringAssert.Contains(output.ToString(), "ApplicationName: ConsoleApplication1, ReleaseVersion: 1.0.0.0, DatabaseConnection: DBRef, Cache: False");
            StringAssert.Contains(output.ToString(), "Assembly: SampleAssembly");
        }

        /// <summary>
        ///A test for Database RegisterAssembly
        ///</summary>
        [TestMethod()]
        public void TestRegisterAssembly()
        {
            try
            {
                DBRef.Database target = new DBRef.Database(ConnectionString);
                List<string> dependencies = new List<string>()
                {
                    Path.Combine(Folder, "DBRef.dll"),
                    Path.Combine(Folder, "SqlServerStandIn.dll")
                };
                // The dependencies are files that the build puts beside the test.
                target.RegisterAssembly("MyApp", "1.0.0.", dependencies);
                CollectionAssert.AreEqual(GetFileStream(dependencies[1]), target.GetAssemblyStream("SqlServerStandIn.dll", "1.0.0.", "MyApp"));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Any exception becomes a test failure carrying its message. The message is also
                // written to the console so it appears in the test output.
                Assert.Fail(ex.Message);
            }
        }

        /// <summary>
        ///A test for Database CreateAssembly
        ///</summary>
        [TestMethod()]
        public void TestCreateAssembly()
        {
            try
            {
                DBRef.Database target = new DBRef.Database(ConnectionString);
                // The assembly is read from beside the test and stored under its file name.
                DBRef.Assembly asm = target.CreateAssembly(Path.Combine(Folder, "DBRef.dll"), "1.0.0.0", "MyAssembly");
                Assert.AreEqual("DBRef.dll", asm.Filename);
                CollectionAssert.AreEqual(GetFileStream(Path.Combine(Folder, "DBRef.dll")), asm.Data);

                // The same file, version and name keep one row, whose Data is replaced.
                DBRef.Assembly replaced = new DBRef.Database(ConnectionString).CreateAssembly("DBRef.dll", new byte[] { 1, 2 }, "1.0.0.0", "MyAssembly");
                Assert.AreEqual(asm.Id, replaced.Id);
                using (DBRefDataDataContext data = new DBRefDataDataContext(ConnectionString))
                    CollectionAssert.AreEqual(new byte[] { 1, 2 }, data.Assemblies.Single(a => a.Id == asm.Id).Data);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Assert.Fail(ex.Message);
            }
        }

        /// <summary>
        ///A test for Database CreateApplication
        ///</summary>
        [TestMethod()]
        public void TestCreateApplication()
        {
            try
            {
                DBRef.Database target = new DBRef.Database(ConnectionString);
                // A new application has no modified date until it is created a second time.
                string name = "MyTestApp " + Guid.NewGuid();
                DBRef.Application app = target.CreateApplication(name);
                Assert.IsNull(app.UpdatedDate);
                DBRef.Application again = new DBRef.Database(ConnectionString).CreateApplication(name);
                Assert.AreEqual(app.Id, again.Id);
                Assert.IsNotNull(again.UpdatedDate);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Assert.Fail(ex.Message);
            }
        }

        /// <summary>
        ///A test for Database CreateManifest
        ///</summary>
        [TestMethod()]
        public void TestCreateManifest()
        {
            try
            {
                DBRef.Database target = new DBRef.Database(ConnectionString);
                // The two ids are fixed, so every run asks for a manifest for the same pair at
                // version 1.0.0.0.
                Manifest manifest = target.CreateManifest(new Guid("CA1D2870-D164-4587-9A73-E63FACF68FC2"), new Guid("10216928-4975-4AC3-84A4-C962BCD2A10B"), "1.0.0.0");
                Assert.AreEqual("1.0.0.0", manifest.Release);

                // An existing manifest that was made inactive stays inactive.
                using (DBRefDataDataContext data = new DBRefDataDataContext(ConnectionString))
                {
                    data.Manifests.Single(m => m.Id == manifest.Id).IsActive = false;
                    data.SubmitChanges();
                }
                Manifest again = new DBRef.Database(ConnectionString).CreateManifest(manifest.ApplicationId, manifest.AssemblyId, "1.0.0.0");
                Assert.AreEqual(manifest.Id, again.Id);
                Assert.IsFalse(again.IsActive);
                Assert.IsNotNull(again.UpdatedDate);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Assert.Fail(ex.Message);
            }
        }
        #endregion

        #region Register, Resolve and Cache
        /// <summary>
        ///Register: DBRefCommand's Utility registers the assemblies that a config lists from the config's folder
        ///</summary>
        [TestMethod()]
        public void TestRegisterCommand()
        {
            string name = "RegisterApp " + Guid.NewGuid();
            string config = LayConfig(name, "2.0", false);
            new Utility(config).Register();
            new Utility(config).Register();
            CollectionAssert.AreEqual(GetFileStream(Sample), new DBRef.Database(ConnectionString).GetAssemblyStream("SampleAssembly.dll", "2.0", name));

            // Registering again updates the same rows.
            using (DBRefDataDataContext data = new DBRefDataDataContext(ConnectionString))
            {
                Guid appId = data.Applications.Single(a => a.Name == name).Id;
                Assert.AreEqual(1, data.Manifests.Count(m => m.ApplicationId == appId));
                Assert.AreEqual(1, data.Assemblies.Count(a => a.Filename == "SampleAssembly.dll" && a.Version == "2.0"));
            }
        }

        /// <summary>
        ///DBRefCommand.exe's argument check and its error exit
        ///</summary>
        [TestMethod()]
        public void TestCommandArguments()
        {
            Assert.AreEqual(9, RunCommand("", "Usage Information"));
            Assert.AreEqual(9, RunCommand("/x y", "Usage Information"));
            Assert.AreEqual(9, RunCommand("/config " + Path.Combine(Folder, "Missing.config"), "An error occurred."));
        }

        /// <summary>
        ///The resolver: a listed assembly from the database, null for an unlisted one, ApplicationException for a listed one with no row
        ///</summary>
        [TestMethod()]
        public void TestResolve()
        {
            DBRef.Database target = new DBRef.Database(ConnectionString);
            target.RegisterAssembly("ConsoleApplication1", "1.0.0.0", new List<string>() { Sample });
            Assert.AreEqual("Test from assembly1!", SampleMessage());
            Assert.IsNull(target.CurrentDomain_AssemblyResolve(null, new ResolveEventArgs("Unlisted, Version=1.0.0.0")));
            Assert.ThrowsException<ApplicationException>(() => target.CurrentDomain_AssemblyResolve(null, new ResolveEventArgs("NotRegistered")));

            // A Database built from another config file, as DBRefCommand's is, resolves by that file's list.
            System.Configuration.Configuration other = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(new System.Configuration.ExeConfigurationFileMap() { ExeConfigFilename = LayConfig("OtherApp", "4.0", false) }, System.Configuration.ConfigurationUserLevel.None);
            Assert.IsNull(new DBRef.Database(other.GetSection("DBRefSection") as DBRef.Configuration.DBRefSection, other).CurrentDomain_AssemblyResolve(null, new ResolveEventArgs("NotRegistered")));
        }

        /// <summary>
        ///The assembly cache: skipped until the application has a modified date, written then, removed with Cache=false
        ///</summary>
        [TestMethod()]
        public void TestCache()
        {
            string name = "CacheApp " + Guid.NewGuid();
            string release = Path.Combine(Folder, "AssemblyCache", "3.0");
            string config = LayConfig(name, "3.0", true);
            new Utility(config).Register();
            new Utility(config).Register();
            new Utility(config);
            CollectionAssert.AreEqual(GetFileStream(Sample), GetFileStream(Path.Combine(release, "SampleAssembly.dll")));

            new Utility(LayConfig(name, "3.0", false));
            Assert.IsFalse(Directory.Exists(release));
        }
        #endregion

        #region Private Helpers
        /// <summary>
        /// Lays an application's config and the sample assembly it lists in a new folder, as a user does before registering.
        /// </summary>
        private string LayConfig(string applicationName, string release, bool cache)
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            File.Copy(Sample, Path.Combine(folder, "SampleAssembly.dll"));
            string config = Path.Combine(folder, "App.config");
            File.WriteAllText(config, string.Format(@"<configuration><configSections><section name=""DBRefSection"" type=""DBRef.Configuration.DBRefSection, DBRef""/></configSections>
<DBRefSection ApplicationName=""{0}"" ReleaseVersion=""{1}"" DatabaseConnection=""DBRef"" Cache=""{2}""><Assemblies><Assembly Name=""SampleAssembly""/></Assemblies></DBRefSection>
<connectionStrings><add name=""DBRef"" connectionString=""{3}""/></connectionStrings></configuration>", applicationName, release, cache, ConnectionString));
            return config;
        }

        /// <summary>
        /// Runs DBRefCommand.exe under mono and returns its exit code.
        /// </summary>
        private int RunCommand(string arguments, string expected)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Folder, "DBRefCommand.exe") + "\" " + arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process command = Process.Start(info))
            {
                StringAssert.Contains(command.StandardOutput.ReadToEnd(), expected);
                command.WaitForExit();
                return command.ExitCode;
            }
        }

        /// <summary>
        /// Not inlined, so SampleAssembly is loaded, through the resolver, only when this runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string SampleMessage()
        {
            return new SampleAssembly.Class1().TestMessage1();
        }

        /// <summary>
        /// Gets the file stream.
        /// </summary>
        /// <param name="filepath">The filepath.</param>
        /// <returns></returns>
        private byte[] GetFileStream(string filepath)
        {
            byte[] byteArray = null;

            // Open the file stream
            using (FileStream fstream = new FileStream(filepath, FileMode.Open))
            {
                //Read the whole file
                byteArray = new byte[fstream.Length];
                // The array is sized to the file length, and the length is cast to int, so the
                // file must be small enough for its length to fit in an int.
                fstream.Read(byteArray, 0, (int)fstream.Length);
                fstream.Close();
            }
            return byteArray;
        }
        #endregion
    }
}
