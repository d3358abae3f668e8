/*
 * Runs the plug-in installer AddOpenDentalPlugin.exe and the remover RemoveOpenDentalPlugin.exe
 * under Mono against a local MySQL-protocol server, then checks the program table. Each test first
 * rebuilds the opendental database with FreshDatabase. It then lays out the folders, registry key
 * and FreeDentalConfig.xml the executable reads, through Install for adding and RemoveRun for
 * removing. After the run, Rows reads the table back as ProgDesc|PluginDllName strings. Config
 * writes a plain password and an optional hash, so tests can choose which one is right.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using Microsoft.CSharp;
using Microsoft.Win32;
using MySql.Data.MySqlClient;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 001 AddOpenDentalPlugin and 009 RemoveOpenDentalPlugin against the MariaDB that .ci/run
    /// starts (user and password from TEST_DB_USER / TEST_DB_PASSWORD, default plugin/plugin).
    /// </summary>
    public class PluginRegistrationTests
    {
        /// <summary>
        /// Falls back to plugin only when the variable is unset. An empty variable stays empty.
        /// </summary>
        static readonly string User = Environment.GetEnvironmentVariable("TEST_DB_USER") ?? "plugin";
        static readonly string Password = Environment.GetEnvironmentVariable("TEST_DB_PASSWORD") ?? "plugin";
        /// <summary>
        /// The Windows path under which Install places the plug-in files inside each test folder.
        /// </summary>
        const string Source = @"C:\Program Files (x86)\IOC Snapshot\Files\Open Dental\";

        /// <summary>
        /// Values are joined without escaping, so they must hold no XML special characters.
        /// MySQLPassHash is written only when passHash is given.
        /// </summary>
        static string Config(string password, string passHash = null, string database = "opendental") =>
            "<?xml version=\"1.0\"?><ConnectionSettings><DatabaseConnection><ComputerName>localhost</ComputerName>" +
            "<Database>" + database + "</Database><User>" + User + "</User><Password>" + password + "</Password>" +
            (passHash == null ? "" : "<MySQLPassHash>" + passHash + "</MySQLPassHash>") +
            "</DatabaseConnection></ConnectionSettings>";

        /// <summary>
        /// Base64 of the UTF-8 bytes. The tests pair this form with the host's decrypter, so a
        /// config holding it connects even beside a wrong plain password.
        /// </summary>
        static string Hash(string password) => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(password));

        /// <summary>
        /// The connection string names no database, so every query names its own, as in
        /// opendental.program.
        /// </summary>
        static MySqlConnection Open()
        {
            var connection = new MySqlConnection($"server=localhost;userid={User};password={Password}");
            connection.Open();
            return connection;
        }

        /// <summary>A fresh opendental database from the host stand-in's schema, holding the given rows.</summary>
        static void FreshDatabase(params string[] progDescs)
        {
            using (var connection = Open())
            {
                // Dropping first means each test starts from the schema script alone, whatever an
                // earlier test left.
                new MySqlCommand("DROP DATABASE IF EXISTS opendental;" + File.ReadAllText(Path.Combine(Support.Bin, "opendental.sql")), connection).ExecuteNonQuery();
                foreach (string desc in progDescs)
                {
                    // Only ProgDesc varies, passed as a parameter. The other text columns get
                    // empty strings.
                    var insert = new MySqlCommand("INSERT INTO opendental.program (ProgDesc,Path,CommandLine,Note,ButtonImage,FileTemplate) VALUES (@desc,'','','','','')", connection);
                    insert.Parameters.AddWithValue("@desc", desc);
                    insert.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Rows come back in ProgramNum order as ProgDesc|PluginDllName, for example
        /// MineMex|MineMex.dll, or Other| when the DLL name is empty.
        /// </summary>
        static List<string> Rows(string database = "opendental")
        {
            var rows = new List<string>();
            using (var connection = Open())
            using (var reader = new MySqlCommand("SELECT ProgDesc, PluginDllName FROM " + database + ".program ORDER BY ProgramNum", connection).ExecuteReader())
                while (reader.Read()) rows.Add(reader.GetString(0) + "|" + reader.GetString(1));
            return rows;
        }

        /// <summary>
        /// An install folder for 001: the registry key it reads (Mono's registry under the test's
        /// folder), a host program of the given file version, and the plug-in files to copy.
        /// </summary>
        static (string dir, string app, string registry) Install(string hostVersion, string config)
        {
            string dir = Support.NewFolder();
            // The trailing slash lets later lines append file names directly. The same string is
            // stored as INSTALLDIR.
            string app = Path.Combine(dir, "Open Dental") + "/";
            Directory.CreateDirectory(app);
            // Mono reads MONO_REGISTRY_PATH once per process, when a test's code first opens the
            // registry: test.sh sets it for the whole run, and the tests keep that one folder.
            string registry = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") ?? Path.Combine(Path.GetTempPath(), "suite-tests", "registry");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            using (var key = Registry.LocalMachine.CreateSubKey(@"Software\Wow6432Node\MakeMSI\PersistingProperties\OpenDental"))
                key.SetValue("INSTALLDIR", app);
            // A null version copies the prebuilt host program, while any other version compiles a
            // minimal one that carries that file version.
            if (hostVersion == null)
                File.Copy(Path.Combine(Support.Bin, "OpenDental.exe"), app + "OpenDental.exe");
            else
                CompileHost(app + "OpenDental.exe", hostVersion);
            File.Copy(Path.Combine(Support.Bin, "CDT.dll"), app + "CDT.dll");
            File.WriteAllText(app + "FreeDentalConfig.xml", config);
            // Each plug-in file's content is its own relative name, so a copied MineMex.dll shows
            // which build, 17.3 or 17.4, was chosen.
            foreach (string file in new[] { "DirectShowLib-2010.dll", "SharpDX.dll", "SharpDX.DirectInput.dll", @"17.3\MineMex.dll", @"17.4\MineMex.dll" })
                Support.Put(dir, Source + file, file);
            return (dir, app, registry);
        }

        /// <summary>A host program of another file version, for 001's version ranges.</summary>
        static void CompileHost(string path, string version)
        {
            var options = new CompilerParameters { GenerateExecutable = true, OutputAssembly = path };
            var result = new CSharpCodeProvider().CompileAssemblyFromSource(options,
                "[assembly: System.Reflection.AssemblyFileVersion(\"" + version + "\")] class P { static void Main() {} }");
            Assert.False(result.Errors.HasErrors, "host of version " + version + " did not compile");
        }

        [Fact]
        public void AddRegistersThePluginAndCopiesItsFilesForTheHostStandIn()
        {
            FreshDatabase();
            var (dir, app, registry) = Install(null, Config(Password));

            // The registry path goes to the Mono child, so it reads the key written in Install.
            Support.RunMono("AddOpenDentalPlugin.exe", dir, ("MONO_REGISTRY_PATH", registry));

            // Exactly one row is added, and for the prebuilt host the 17.4 build is copied.
            Assert.Equal(new[] { "MineMex|MineMex.dll" }, Rows());
            Assert.Equal(@"17.4\MineMex.dll", File.ReadAllText(app + "MineMex.dll"));
            foreach (string file in new[] { "DirectShowLib-2010.dll", "SharpDX.dll", "SharpDX.DirectInput.dll" })
                Assert.Equal(file, File.ReadAllText(app + file));
        }

        /// <summary>
        /// Hosts 16.4 and 17.3 get the 17.3 build, 17.4 and 18.0 get the 17.4 build, and 15.8 gets
        /// no MineMex.dll at all.
        /// </summary>
        [Theory]
        [InlineData("16.4.0.0", @"17.3\MineMex.dll")]
        [InlineData("17.3.0.0", @"17.3\MineMex.dll")]
        [InlineData("17.4.0.0", @"17.4\MineMex.dll")]
        [InlineData("18.0.0.0", @"17.4\MineMex.dll")]
        [InlineData("15.8.0.0", null)]
        public void AddCopiesThePluginBuildThatTheHostVersionRangesChoose(string hostVersion, string build)
        {
            FreshDatabase();
            var (dir, app, registry) = Install(hostVersion, Config(Password));

            Support.RunMono("AddOpenDentalPlugin.exe", dir, ("MONO_REGISTRY_PATH", registry));

            if (build == null) Assert.False(File.Exists(app + "MineMex.dll"));
            else Assert.Equal(build, File.ReadAllText(app + "MineMex.dll"));
        }

        [Fact]
        public void AddDecryptsAHashedPasswordWithTheHostsDecrypter()
        {
            FreshDatabase();
            // The plain password is wrong and the hash is right, so a registered row shows that
            // the hash is used.
            var (dir, _, registry) = Install(null, Config("wrong", Hash(Password)));

            Support.RunMono("AddOpenDentalPlugin.exe", dir, ("MONO_REGISTRY_PATH", registry));

            Assert.Equal(new[] { "MineMex|MineMex.dll" }, Rows());
        }

        [Fact]
        public void AddWithAWrongPasswordRegistersNothingButStillCopies()
        {
            FreshDatabase();
            var (dir, app, registry) = Install(null, Config("wrong"));

            Support.RunMono("AddOpenDentalPlugin.exe", dir, ("MONO_REGISTRY_PATH", registry));

            // Files are copied even though the connection fails and nothing is registered.
            Assert.Empty(Rows());
            Assert.True(File.Exists(app + "MineMex.dll"));
        }

        [Fact]
        public void AddAndRemoveUseTheDatabaseThatTheConfigNames()
        {
            FreshDatabase();
            // clinic2.program copies the structure of opendental.program but none of its rows.
            using (var connection = Open())
                new MySqlCommand("DROP DATABASE IF EXISTS clinic2; CREATE DATABASE clinic2; CREATE TABLE clinic2.program LIKE opendental.program;", connection).ExecuteNonQuery();
            var (dir, _, registry) = Install(null, Config(Password, database: "clinic2"));

            Support.RunMono("AddOpenDentalPlugin.exe", dir, ("MONO_REGISTRY_PATH", registry));
            Assert.Equal(new[] { "MineMex|MineMex.dll" }, Rows("clinic2"));
            // Nothing lands in opendental, so the database named in the config decides where the
            // row goes.
            Assert.Empty(Rows());

            // The remover given the same database name empties clinic2.
            RemoveRun(Config(Password, database: "clinic2"));
            Assert.Empty(Rows("clinic2"));
        }

        /// <summary>009 reads the config as c:\… (exists) and C:\… (load): both names are given.</summary>
        static string RemoveRun(string config, bool bothFolders = false)
        {
            string dir = Support.NewFolder();
            // With bothFolders the config also sits under Program Files, which gives the remover
            // two folders to process.
            foreach (string folder in bothFolders ? new[] { "Program Files (x86)", "Program Files" } : new[] { "Program Files (x86)" })
                foreach (string drive in new[] { "c:", "C:" })
                    Support.Put(dir, drive + @"\" + folder + @"\Open Dental\FreeDentalConfig.xml", config);
            return Support.RunMono("RemoveOpenDentalPlugin.exe", dir);
        }

        [Fact]
        public void RemoveDeletesOneRowOfEachPluginName()
        {
            // Passes for MineMex, IOC Snapshot and IOC SnapShot each remove the first row that
            // matches.
            FreshDatabase("MineMex", "Other", "IOC Snapshot", "MineMex", "IOC SnapShot");

            RemoveRun(Config(Password));

            // The default collation is case-insensitive: the 'IOC SnapShot' pass takes the second
            // row of that name. One row of each pass, and the second MineMex stays.
            Assert.Equal(new[] { "Other|", "MineMex|" }, Rows());
        }

        [Fact]
        public void RemoveRunsOncePerConfigFolder()
        {
            FreshDatabase("MineMex", "MineMex", "MineMex");

            RemoveRun(Config(Password), bothFolders: true);

            // Three MineMex rows with two folder runs, each removing one, leave one row.
            Assert.Equal(new[] { "MineMex|" }, Rows());
        }

        [Fact]
        public void RemoveUsesTheDecryptedHashOverThePlainPassword()
        {
            FreshDatabase("MineMex");

            RemoveRun(Config("wrong", Hash(Password)));

            // The hash beats the wrong plain password, so the row is deleted.
            Assert.Empty(Rows());
        }

        [Fact]
        public void RemoveWithAWrongPasswordDeletesNothingAndEnds()
        {
            FreshDatabase("MineMex");

            RemoveRun(Config("wrong"));

            // The remover ends without connecting, and the row stays.
            Assert.Equal(new[] { "MineMex|" }, Rows());
        }
    }
}
