/*
 * Checks what the extension writes to its log while devenv.exe generates classes from the shop
 * schema, with CustomerItem mapping Customer and leaving Item unmapped.
 */
using System.IO;
using Xunit;

namespace Cylarel.Schema.Extensions.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void LookupsAndImportsAreLoggedToLogPath()
        {
            using (StandIn standIn = new StandIn())
            {
                string logPath = Path.Combine(standIn.Root, "mapper.log");
                // logPath moves the log away from the default location, and
                // logFailedAttemptsOnly='false' adds successful lookups, imports and mappings to
                // the failed ones.
                standIn.Map(string.Format("enableLogging='true' logFailedAttemptsOnly='false' logPath='{0}'", logPath), StandIn.CustomerItem);
                standIn.Install();

                standIn.Generate();

                string log = File.ReadAllText(logPath);
                Assert.Contains("Entity mapping found - Customer - urn:shop", log);
                Assert.Contains("Imported assembly Shop.Domain.dll", log);
                Assert.Contains("Imported namespace Shop.Domain", log);
                Assert.Contains("Mapped entity Customer to Shop.Domain.Customer", log);
                Assert.Contains("Entity not mapping found - Item - urn:shop", log);
                // With logPath set, nothing is written to the file beside the assembly.
                Assert.False(File.Exists(standIn.DefaultLogPath));
            }
        }

        [Fact]
        public void ByDefaultOnlyFailedLookupsAreLoggedBesideTheAssembly()
        {
            using (StandIn standIn = new StandIn())
            {
                // Only enableLogging is set, so the log goes to DefaultLogPath, which is named
                // after the mapper's full type name in PrivateAssemblies.
                standIn.Map("enableLogging='true'", StandIn.CustomerItem);
                standIn.Install();

                standIn.Generate();

                string log = File.ReadAllText(standIn.DefaultLogPath);
                Assert.Contains("Entity not mapping found - Item - urn:shop", log);
                Assert.DoesNotContain("Entity mapping found", log);
                Assert.DoesNotContain("Imported", log);
                Assert.DoesNotContain("Mapped entity", log);
            }
        }

        [Fact]
        public void RejectedSectionIsLoggedAndTheTypeGeneratedAsUnmapped()
        {
            using (StandIn standIn = new StandIn())
            {
                // The section does not know this attribute, so it is rejected; the error reaches
                // the default log even without enableLogging, and Customer falls back to a
                // generated class.
                standIn.Map("unknownSwitch='true'", StandIn.CustomerItem);
                standIn.Install();

                string code = standIn.Generate();

                Assert.Contains("Error encountered", File.ReadAllText(standIn.DefaultLogPath));
                Assert.Contains("public partial class Customer", code);
            }
        }
    }
}
