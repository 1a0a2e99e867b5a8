/*
 * Tests translation lookup and app configuration against two shared singletons:
 * TranslationManager, with resource managers registered per language, and AppConfig, loaded once
 * from a settings folder under common application data. A static initializer writes a
 * ServiceConfig.xml into that folder before AppConfig.Instance is first read, so the migration
 * test can check what was carried over. The two in-process tests undo part of their changes to
 * this shared state in finally blocks. A third test runs the built executable from a copied
 * install folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Xml.Serialization;
using Utils.Translation;
using Xunit;

namespace Utils.Tests
{
    public class TranslationTests
    {
        /// <summary>
        /// The migration test expects AppConfig's files in this folder and deletes the whole folder
        /// afterwards.
        /// </summary>
        private static readonly string SettingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PLASMA");

        /// <summary>
        /// AppConfig reads its file once, at its first use: a ServiceConfig.xml is put in place first.
        /// </summary>
        private static readonly AppConfig Config = LoadWithServiceConfig();

        private static AppConfig LoadWithServiceConfig()
        {
            Directory.CreateDirectory(SettingsFolder);
            // Deleting any existing AppConfig file leaves ServiceConfig.xml as the only source, so
            // the migrated SharedFilesLocation can be checked.
            File.Delete(Path.Combine(SettingsFolder, Files.AppConfigFile));
            using (var stream = File.Create(Path.Combine(SettingsFolder, Files.ServiceConfigFile)))
                new XmlSerializer(typeof(ServiceConfig)).Serialize(stream, new ServiceConfig { SharedFilesLocation = "/srv/shared" });
            return AppConfig.Instance;
        }

        [Fact]
        public void TranslateFollowsCurrentLanguage()
        {
            Assert.NotNull(Config);
            var manager = TranslationManager.Instance;
            var english = new ResourceManager("Utils.Tests.Resources.English", typeof(TranslationTests).Assembly);
            var french = new ResourceManager("Utils.Tests.Resources.French", typeof(TranslationTests).Assembly);
            manager.TranslationProvider.AddManager(TranslationProviderLanguage.English, english);
            manager.TranslationProvider.AddManager(TranslationProviderLanguage.French, french);
            // Polish is backed by the English resources, so a Polish lookup returns English text.
            manager.TranslationProvider.AddManager(TranslationProviderLanguage.Polish, english);
            int changes = 0;
            EventHandler counter = (s, e) => changes++;
            manager.LanguageChanged += counter;
            try
            {
                // Switching to en-US first gives a known starting language; the event count is
                // only compared from here on, since this first switch may or may not raise it
                // depending on earlier state.
                manager.CurrentLanguage = new CultureInfo("en-US");
                Assert.Equal("Hello <<name<<", manager.Translate("Greeting"));
                int before = changes;
                manager.CurrentLanguage = new CultureInfo("fr-FR");
                // Setting the same culture twice must raise LanguageChanged only once, as asserted
                // next.
                manager.CurrentLanguage = new CultureInfo("fr-FR");
                Assert.Equal(before + 1, changes);
                Assert.Equal("Bonjour <<name<<", TranslationManager.GetString("Greeting"));
                // OnlyEnglish has no French entry, so the English text is expected, while an
                // unknown key comes back wrapped in exclamation marks.
                Assert.Equal("English only", manager.Translate("OnlyEnglish"));
                Assert.Equal("!!Missing!!", manager.Translate("Missing"));

                // Each table entry replaces the <<name<< placeholder form of its key, so Greeting
                // in French becomes Bonjour Jan.
                manager.TranslationProvider.ReplacementTable = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("name", "Jan") };
                Assert.Equal("Bonjour Jan", manager.Translate("Greeting"));
                // de-DE is expected although this test registers no German resources; sorting
                // makes the comparison independent of the order Languages returns.
                Assert.Equal(new[] { "de-DE", "en-US", "fr-FR", "pl-PL" }, manager.Languages.Select(c => c.Name).OrderBy(n => n));
            }
            finally
            {
                // The manager is a singleton, so the handler and table are removed for other
                // tests; CurrentLanguage stays fr-FR.
                manager.LanguageChanged -= counter;
                manager.TranslationProvider.ReplacementTable = null;
            }
        }

        [Fact]
        public void AppConfigMigratesServiceConfigAndSaves()
        {
            try
            {
                // The location comes from the ServiceConfig.xml written by LoadWithServiceConfig,
                // and that file is expected to be gone once migrated.
                Assert.Equal("/srv/shared", Config.SharedFilesLocation);
                Assert.False(File.Exists(Path.Combine(SettingsFolder, Files.ServiceConfigFile)));

                // Only the neutral code fr is stored, yet GetCultureInfo is expected to rebuild
                // fr-FR from it.
                Config.SetCultureInfo(new CultureInfo("fr-FR"));
                Assert.Equal("fr", Config.LanguageCode);
                Assert.Equal("fr-FR", Config.GetCultureInfo().Name);
                Config.SaveAppConfig();
                AppConfig saved;
                // Reading the file back with a fresh XmlSerializer checks what SaveAppConfig
                // wrote, not the in-memory instance.
                using (var stream = File.OpenRead(Path.Combine(SettingsFolder, Files.AppConfigFile)))
                    saved = (AppConfig)new XmlSerializer(typeof(AppConfig)).Deserialize(stream);
                Assert.Equal("fr", saved.LanguageCode);
                Assert.Equal("/srv/shared", saved.SharedFilesLocation);

                // An unparseable code yields null rather than an exception.
                Config.LanguageCode = "no such culture";
                Assert.Null(Config.GetCultureInfo());
            }
            finally
            {
                // LanguageCode is restored on the shared instance before the whole settings folder
                // is removed.
                Config.LanguageCode = "fr";
                Directory.Delete(SettingsFolder, true);
            }
        }

        [Fact]
        public void LanguageFileIsReadFromAnInstallFolderWithASpace()
        {
            // The space in the folder name checks that path handling copes with it.
            string install = Path.Combine(TestLog.NewTempDir(), "install folder"), bin = Path.Combine(install, "bin");
            Directory.CreateDirectory(bin);
            // CodeBase is a URI; LocalPath turns it into the file system path of the build output,
            // whose files are all copied to bin.
            string built = Path.GetDirectoryName(new Uri(typeof(CrashProgram).Assembly.CodeBase).LocalPath);
            foreach (string file in Directory.GetFiles(built))
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
            // The language file sits in the install folder, one level above the bin folder the
            // executable runs from.
            File.WriteAllText(Path.Combine(install, Files.UserLanguageCode), "fr");

            // Started with the argument language, the program is expected to print the code read
            // from that file; a nonzero exit fails with its error output.
            string language = TestLog.RunProgram(Path.Combine(bin, "Utils.Tests.exe"), "language", out int exitCode, out string errors);
            Assert.True(exitCode == 0, errors);
            Assert.Equal("fr", language);
            Directory.Delete(install, true);
        }
    }
}
