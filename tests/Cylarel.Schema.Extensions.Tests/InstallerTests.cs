/*
 * Checks that installutil, run on the extension copied into a fresh StandIn tree, registers the
 * mapper in devenv.exe.config, and that uninstalling reverses it. After each install the test
 * reads the file back by XPath, or compares it with the file's text or parsed XML from before the
 * install, and checks the .bak backup written beside it.
 */
using System.IO;
using Xunit;

namespace Cylarel.Schema.Extensions.Tests
{
    public class InstallerTests
    {
        /// <summary>
        /// The starts-with test followed by a trailing comma lets the assembly-qualified type carry
        /// any version, culture or key after the assembly name.
        /// </summary>
        private const string Section = "/configuration/configSections/section[@name='Cylarel.Schema.Extensions.EntityMapping.EntityMapper']"
            + "[starts-with(@type, 'Cylarel.Schema.Extensions.EntityMapping.MapperConfiguration, Cylarel.Schema.Extensions,')]";
        /// <summary>
        /// configSource is relative to the IDE configuration's folder and points the section at the
        /// extension's own .config in PrivateAssemblies.
        /// </summary>
        private const string SectionElement = "/configuration/Cylarel.Schema.Extensions.EntityMapping.EntityMapper"
            + "[@configSource='PrivateAssemblies\\Cylarel.Schema.Extensions.dll.config']";
        private const string Extension = "/configuration/system.xml.serialization/schemaImporterExtensions/add[@name='Cylarel.Schema.Extensions.EntityMapping.EntityMapper']"
            + "[starts-with(@type, 'Cylarel.Schema.Extensions.EntityMapping.EntityMapper, Cylarel.Schema.Extensions,')]";

        [Fact]
        public void InstallRegistersTheMapperAndBacksUpTheIdeConfiguration()
        {
            using (StandIn standIn = new StandIn())
            {
                string original = File.ReadAllText(standIn.IdeConfigPath);

                standIn.Install();

                Assert.Equal(1, standIn.Count(Section));
                Assert.Equal(1, standIn.Count(SectionElement));
                Assert.Equal(1, standIn.Count(Extension));
                Assert.Equal(original, File.ReadAllText(standIn.IdeConfigPath + ".bak"));
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("/elsewhere/")]
        public void InstallIsRefusedUnlessInstallDirIsThreeFoldersAboveTheAssembly(string installDir)
        {
            using (StandIn standIn = new StandIn())
            {
                // Deleting the registry values file covers the null case; otherwise an InstallDir
                // that does not match the tree is written, and in both cases the configuration
                // must stay unchanged with no backup.
                File.Delete(standIn.RegistryValuesPath);

                if (installDir != null)
                {
                    File.WriteAllText(standIn.RegistryValuesPath, "<values><value name='InstallDir' type='string'>" + installDir + "</value></values>");
                }

                string original = File.ReadAllText(standIn.IdeConfigPath);

                standIn.Install();

                Assert.Equal(original, File.ReadAllText(standIn.IdeConfigPath));
                Assert.False(File.Exists(standIn.IdeConfigPath + ".bak"));
            }
        }

        [Fact]
        public void MissingConfigSectionsIsCreatedAsTheFirstChild()
        {
            using (StandIn standIn = new StandIn(StandIn.OtherConfig))
            {
                standIn.Install();

                // The configuration system requires configSections to be the first child of
                // configuration, so the element cannot simply be appended after appSettings.
                Assert.Equal(1, standIn.Count("/configuration/*[1][self::configSections]"));
            }
        }

        [Fact]
        public void InstallingTwiceDuplicatesNothingAndKeepsTheFirstBackup()
        {
            using (StandIn standIn = new StandIn())
            {
                string original = File.ReadAllText(standIn.IdeConfigPath);

                standIn.Install();
                standIn.Install();

                // These counts carry no name filter, so a count of 1 also shows that the second
                // run added no second copy.
                Assert.Equal(1, standIn.Count("/configuration/configSections/section"));
                Assert.Equal(1, standIn.Count("/configuration/Cylarel.Schema.Extensions.EntityMapping.EntityMapper"));
                Assert.Equal(1, standIn.Count("/configuration/system.xml.serialization/schemaImporterExtensions/add"));
                // The second run must not replace the backup with the already modified file.
                Assert.Equal(original, File.ReadAllText(standIn.IdeConfigPath + ".bak"));
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData(StandIn.OtherConfig)]
        public void UninstallRemovesWhatInstallAddedAndNothingElse(string ideConfig)
        {
            using (StandIn standIn = new StandIn(ideConfig))
            {
                // Comparing parsed XML ignores layout changes from rewriting the file; with
                // OtherConfig, equality also requires the created configSections element to be
                // removed and the other product's importer entry to be kept.
                string original = StandIn.Xml(standIn.IdeConfigPath);

                standIn.Install();
                standIn.Install(uninstall: true);

                Assert.Equal(original, StandIn.Xml(standIn.IdeConfigPath));
            }
        }
    }
}
