/*
 * Integration tests run the command-line utility with dotnet from a temporary copy of the test
 * output and check its printed lines, the config files it rewrites and the SQLite database it
 * migrates into. InstalledFolder is an xUnit class fixture, so every test here shares one folder
 * and one database.db, and tests that need a fresh database delete it first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ElmeRex.Configuration;
using ElmeRex.Context;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace ElmeRex.Tests
{
    /// <summary>
    /// The utility and the server as they are installed: both in one folder, a copy of this test's
    /// output, with stubs/ (cmd.exe) on PATH.
    /// </summary>
    public class InstalledFolder
    {
        /// <summary>
        /// Every file under the output directory is copied with its subfolders, so the utility
        /// finds its dependencies beside it.
        /// </summary>
        public InstalledFolder()
        {
            Folder = Directory.CreateTempSubdirectory("elmerex-installed-").FullName;
            var output = AppContext.BaseDirectory;
            foreach (var file in Directory.GetFiles(output, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(Folder, Path.GetRelativePath(output, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        public string Folder { get; }

        /// <summary>
        /// The utility runs as a child process and only its standard output is returned. Standard
        /// error is not captured and the exit code is not checked.
        /// </summary>
        public string Run(params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            start.ArgumentList.Add(Path.Combine(Folder, "ElmeRex.Server.CmdUtil.dll"));
            foreach (var arg in args)
                start.ArgumentList.Add(arg);
            // Five levels up from an output folder such as
            // tests/ElmeRex.Tests/bin/Debug/<framework>/ is the repository root.
            var stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs"));
            // The colon is the Unix PATH separator, and prepending puts the stubs folder ahead of
            // any system command of the same name.
            start.Environment["PATH"] = stubs + ":" + Environment.GetEnvironmentVariable("PATH");
            using var process = Process.Start(start);
            var text = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return text;
        }

        public ElmeRexContext Database() => new ElmeRexContext(new DbContextOptionsBuilder()
            .UseSqlite($"Data Source={Path.Combine(Folder, "database.db")}").Options);
    }

    public class CmdUtilTests : IClassFixture<InstalledFolder>
    {
        private const string ServiceVerbLine = "PiranOS: Windows services are not available";
        private readonly InstalledFolder _installed;

        public CmdUtilTests(InstalledFolder installed)
        {
            _installed = installed;
        }

        [Fact]
        public void HelpPrintsTheManualAndUnknownCommandsAreNamed()
        {
            Assert.Contains("migration", _installed.Run("help"));
            var noArgument = _installed.Run();
            Assert.StartsWith("Неверное число параметров", noArgument);
            Assert.Contains("Список команд:", noArgument);
            Assert.Equal("Команда не распознана", _installed.Run("deploy").Trim());
        }

        [Fact]
        public void ServiceCommandsReachTheServersServiceVerbs()
        {
            Assert.Contains("install " + ServiceVerbLine, _installed.Run("install"));
            // Restart prints two lines, stop first and then start, so the order is checked by line
            // index.
            var restart = _installed.Run("restart").Split('\n');
            Assert.StartsWith("stop " + ServiceVerbLine, restart[0]);
            Assert.StartsWith("start " + ServiceVerbLine, restart[1]);
        }

        [Fact]
        public void ResetStopsTheServiceWritesTheDefaultsAndStartsIt()
        {
            // Non-default values are written first, so the assertions below can only pass if reset
            // overwrites them.
            File.WriteAllText(Path.Combine(_installed.Folder, "host-ext-config.json"), "{\"Port\":5123}");
            File.WriteAllText(Path.Combine(_installed.Folder, "app-ext-config.json"),
                "{\"Security\":{\"AdminPasswordHash\":\"00\"},\"Hardware\":{\"Network\":{\"ResponseTimeout\":900}}}");

            var output = _installed.Run("reset").Split('\n');

            Assert.StartsWith("stop " + ServiceVerbLine, output[0]);
            Assert.StartsWith("start " + ServiceVerbLine, output[1]);
            // 5000 and 500 are the defaults reset is expected to write, replacing the 5123 and 900
            // written above.
            Assert.Equal(5000, new HostConfigHelper(Path.Combine(_installed.Folder, "host-ext-config.json")).GetConfig().Port);
            var appConfig = new AppConfigHelper(Path.Combine(_installed.Folder, "app-ext-config.json")).GetConfig();
            Assert.Equal("8fbec1e44d3e52c221e902323868ec57", appConfig.Security.AdminPasswordHash);
            Assert.Equal(500, appConfig.Hardware.Network.ResponseTimeout);
        }

        [Fact]
        public void MigrationAddsTheVersion1SitesAndUnitsWithTheirLinks()
        {
            var v1 = Directory.CreateTempSubdirectory("elmerex-v1-").FullName;
            Assert.Contains("Не удалось найти папку с данными", _installed.Run("migration", v1));
            Directory.CreateDirectory(Path.Combine(v1, "data"));
            // The empty last line leaves a trailing new line after the join, and the count of 2
            // below shows it is not read as a record.
            WriteV1File(v1, "observable_objects.dat", "7\tСклад", "9\tПроходная", "");
            WriteV1File(v1, "video_complexes.dat", "3\tП-1\t127.0.0.20\t127.0.0.21\t9\t127.0.0.1\t255.0.0.0");
            WriteV1File(v1, "bsp_complexes.dat", "4\tБ-1\t127.0.0.31\t7", "5\tБ-2\t127.0.0.32\t9");

            File.Delete(Path.Combine(_installed.Folder, "database.db"));
            // With database.db deleted the migration fails, yet the output still holds the start
            // line, so the service is started again after a failure.
            var failed = _installed.Run("migration", v1);
            Assert.Contains("Не удалось произвести миграцию", failed);
            Assert.Contains("start " + ServiceVerbLine, failed);

            File.Delete(Path.Combine(_installed.Folder, "database.db"));
            using (var db = _installed.Database())
                db.Database.Migrate();
            // There are two observable objects, and three units: one from the video complex record
            // and two from the bsp records.
            Assert.Contains("Мигрировано 2 объектов наблюдения и 3 видеокомплексов", _installed.Run("migration", v1));

            using var check = _installed.Database();
            var units = check.VideoComplexes.Include(unit => unit.SecureObject).OrderBy(unit => unit.Name).ToList();
            // The fifth field of the video record and the fourth field of each bsp record link a
            // unit to an object by that object's first field. For example, 9 makes П-1 belong to
            // Проходная and 7 makes Б-1 belong to Склад.
            Assert.Equal(new[] { "Б-1 Склад", "Б-2 Проходная", "П-1 Проходная" }, units.Select(unit => unit.Name + " " + unit.SecureObject.Name));
            Assert.Equal("255.0.0.0", check.PiranVideoComplexes.Single().ControllerNetMask);
        }

        /// <summary>
        /// The version-1 format: UTF-8 text, one record a line, DES-CBC with the utility's key and IV.
        /// </summary>
        private static void WriteV1File(string v1, string name, params string[] lines)
        {
            using var des = DES.Create();
            des.Key = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            des.IV = new byte[] { 8, 7, 6, 5, 4, 3, 2, 1 };
            // DES.Create defaults to CBC with PKCS7 padding, so the plaintext needs no manual
            // padding to the 8-byte block.
            var plain = Encoding.UTF8.GetBytes(string.Join("\n", lines));
            File.WriteAllBytes(Path.Combine(v1, "data", name), des.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
        }
    }
}
