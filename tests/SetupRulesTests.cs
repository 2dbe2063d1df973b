/*
 * Tests for InstallerUi's folder and language rules and for the Copy text table, run against real
 * temporary folders. Each test instance creates its own root folder in the constructor and deletes
 * it recursively in Dispose, so files made through Folder last for one test only. InstallerUi's
 * private static rules are reached by reflection through Rule, which rethrows the inner exception
 * so that Assert.Throws sees the rule's own exception type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace PinTime.Setup.Tests
{
    public sealed class SetupRulesTests : IDisposable
    {
        /// <summary>
        /// The Guid in "N" format is 32 hex digits with no hyphens, so separate test instances
        /// never share a root.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "pintime-tests-" + Guid.NewGuid().ToString("N"));

        public SetupRulesTests() { Directory.CreateDirectory(root); }

        public void Dispose() { Directory.Delete(root, true); }

        /// <summary>
        /// Creates root/name and then each listed file, empty, first making any subfolders in its
        /// relative path; for example, "versions/1.2.0/PinTimeCore.exe" also creates versions and
        /// 1.2.0.
        /// </summary>
        private string Folder(string name, params string[] files)
        {
            string path = Path.Combine(root, name);
            Directory.CreateDirectory(path);
            foreach (string file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(path, file)));
                File.WriteAllText(Path.Combine(path, file), "");
            }
            return path;
        }

        /// <summary>Calls one of InstallerUi's private static rules, unwrapping its exception.</summary>
        private static object Rule(string name, object argument)
        {
            MethodInfo method = typeof(InstallerUi).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static);
            // Invoke wraps anything the rule throws in TargetInvocationException. Because argument
            // is typed object, an array argument is passed as the single parameter and not spread
            // into several arguments.
            try { return method.Invoke(null, new[] { argument }); }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
        }

        [Fact]
        public void BrowseKeepsAnAppFolderAndAppendsTheDefaultNameElsewhere()
        {
            string named = Folder("PinTime App", "notes.txt");
            string holding = Folder("Old", "PinTimeApp.exe", "notes.txt");
            string empty = Folder("Empty");
            string busy = Folder("Apps", "other.exe");
            // The root of the temp path's volume, for example "C:\" on Windows.
            string driveRoot = Path.GetPathRoot(root);
            Assert.Equal(named, InstallerUi.InstallFolderFor(named, "PinTimeApp.exe"));
            Assert.Equal(holding, InstallerUi.InstallFolderFor(holding, "PinTimeApp.exe"));
            Assert.Equal(empty, InstallerUi.InstallFolderFor(empty, "PinTimeApp.exe"));
            // By these expectations, a folder is kept when it already holds the app binary, is
            // empty, or has the app's own name. A folder holding other files gets "PinTime App"
            // appended, and so does a drive root.
            Assert.Equal(Path.Combine(busy, "PinTime App"), InstallerUi.InstallFolderFor(busy, "PinTimeApp.exe"));
            Assert.Equal(Path.Combine(driveRoot, "PinTime App"), InstallerUi.InstallFolderFor(driveRoot, "PinTimeApp.exe"));
        }

        [Fact]
        public void SharedFolderCheckIgnoresSetupLeftoversOnly()
        {
            string leftovers = Folder("Leftovers", "PinTimeApp.exe", "Legacy.exe", "boot-state.json",
                ".pintime-probe-1.tmp", "desktop.ini", "uninstall.exe",
                Path.Combine("versions", "1.2.0", "PinTimeCore.exe"));
            // An empty staging folder under versions also counts as a leftover.
            Directory.CreateDirectory(Path.Combine(leftovers, "versions", ".staging-1.3.0"));
            Assert.False(InstallerUi.HasForeignFiles(leftovers, "PinTimeApp.exe", "Legacy.exe"));
            // A missing folder reports no foreign files.
            Assert.False(InstallerUi.HasForeignFiles(Path.Combine(root, "Missing"), "PinTimeApp.exe", ""));
            Assert.True(InstallerUi.HasForeignFiles(Folder("Stray", "PinTimeApp.exe", "photo.jpg"), "PinTimeApp.exe", ""));
            Assert.True(InstallerUi.HasForeignFiles(Folder("StrayVersion", Path.Combine("versions", "notes.txt")), "PinTimeApp.exe", ""));
            // Legacy.exe counts as foreign here because the empty string, not Legacy.exe, is
            // passed as the second name.
            Assert.True(InstallerUi.HasForeignFiles(Folder("Legacy", "Legacy.exe"), "PinTimeApp.exe", ""));
        }

        [Fact]
        public void TextGivesEachLanguageAndThrowsOutsideTheTable()
        {
            Assert.Equal(new[] { "返回重试", "Back to setup", "戻る", "돌아가기", "返回重試" },
                new[] { 0, 1, 2, 3, 4 }.Select(language => Copy.Text("retry", language)));
            // Keys are case-sensitive: "retry" works and "Retry" does not. Languages are indexed 0
            // to 4, so 5 falls outside the table.
            Assert.Throws<KeyNotFoundException>(() => Copy.Text("Retry", 1));
            Assert.Throws<IndexOutOfRangeException>(() => Copy.Text("retry", 5));
        }

        [Theory]
        [InlineData("zh_TW", 4)]
        [InlineData("zh-Hans-CN", 0)]
        [InlineData("ja-JP", 2)]
        [InlineData("1042", 3)]
        [InlineData("fr-FR", 1)]
        public void LanguageComesFromTheLocaleOrEngineId(string locale, int index)
        {
            // The cases cover an underscore locale, a script subtag, the numeric engine id 1042,
            // and an unmatched locale that gives 1.
            Assert.Equal(index, Rule("ResolveLanguageIndex", locale));
        }

        [Fact]
        public void OptionsComeInNamedPairs()
        {
            var map = (Dictionary<string, string>)Rule("Parse", new[] { "--mode", "update", "--relaunch", "1" });
            Assert.Equal("update", map["mode"]);
            Assert.Equal("1", map["relaunch"]);
            // A name with no value, or a name without the "--" prefix, raises ArgumentException.
            Assert.Throws<ArgumentException>(() => Rule("Parse", new[] { "--mode" }));
            Assert.Throws<ArgumentException>(() => Rule("Parse", new[] { "mode", "update" }));
        }

        [Theory]
        [InlineData("webview2-microsoft", "stageWebView2Download")]
        [InlineData("files", "stageFiles")]
        [InlineData("cleanup", null)]
        public void StageLinesPickTheProgressText(string stage, string key)
        {
            // Stages with no progress text map to null.
            Assert.Equal(key, Rule("StageCopy", stage));
        }
    }
}
