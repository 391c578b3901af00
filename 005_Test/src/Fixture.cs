using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using DBRef;
using System.Security.Cryptography;
using System.IO;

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
            DBRef.Database target = new DBRef.Database("Server=devdb.example\\INSTANCE01;Database=DBREF;Trusted_Connection=yes;");
            target.TestConfig();
        }

        /// <summary>
        ///A test for Database RegisterAssembly
        ///</summary>
        [TestMethod()]
        public void TestRegisterAssembly()
        {
            try
            {
                DBRef.Database target = new DBRef.Database("Server=devdb.example\\INSTANCE01;Database=DBREF;Trusted_Connection=yes;");
                List<string> dependencies = new List<string>()
                {
                    @"C:\Projects\trunk\Non-Core\DBRef\Test\Reference\Microsoft.SqlServer.BatchParser.dll",
                    @"C:\Projects\trunk\Non-Core\DBRef\Test\Reference\Microsoft.SqlServer.Replication.dll"
                };
                // The dependency paths are absolute, so this test depends on the directory layout
                // of the machine that runs it.
                target.RegisterAssembly("MyApp", "1.0.0.", dependencies);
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
                DBRef.Database target = new DBRef.Database("Server=devdb.example\\INSTANCE01;Database=DBREF;Trusted_Connection=yes;");
                // The assembly is read from an absolute path, so it must be present there before
                // the test runs.
                target.CreateAssembly("C:\\Projects\\trunk\\Non-Core\\DBRef\\Test\\DBRef.dll", "1.0.0.0", "MyAssembly");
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
                DBRef.Database target = new DBRef.Database("Server=devdb.example\\INSTANCE01;Database=DBREF;Trusted_Connection=yes;");
                target.CreateApplication("MyTestApp");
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
                DBRef.Database target = new DBRef.Database("Server=devdb.example\\INSTANCE01;Database=DBREF;Trusted_Connection=yes;");
                // The two ids are fixed, so every run asks for a manifest for the same pair at
                // version 1.0.0.0.
                target.CreateManifest(new Guid("CA1D2870-D164-4587-9A73-E63FACF68FC2"), new Guid("10216928-4975-4AC3-84A4-C962BCD2A10B"), "1.0.0.0");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Assert.Fail(ex.Message);
            }
        }
        #endregion

        #region Private Helpers
        /// <summary>
        /// Gets the file stream.
        /// </summary>
        /// <param name="filepath">The filepath.</param>
        /// <returns></returns>
        private byte[] GetFileStream(string filepath)
        {
            string filename = string.Empty;
            byte[] byteArray = null;

            //Extract the filename
            filename = filepath.Substring(filepath.LastIndexOf("\\") + 1, filepath.Length - filepath.LastIndexOf("\\") - 1);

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
