/*
 * Checks how mapping items change the code generated from the shop schema: a mapped type is
 * referenced instead of generated, and its namespace dependencies become using directives.
 */
using System.IO;
using Xunit;

namespace Cylarel.Schema.Extensions.Tests
{
    public class MappingTests
    {
        [Fact]
        public void MappedTypesAreUsedUnderTheirMappedNamesWithTheirImports()
        {
            using (StandIn standIn = new StandIn())
            {
                // The address item has no mapToType, so ShipTo keeps the plain name Address, the
                // Address class is still left out, and Shop.Common is imported.
                standIn.Map(string.Empty, StandIn.CustomerItem + @"<MapperItem key='address' xmlName='Address' xmlNamespace='urn:shop'>
  <NamespaceDependencies><NamespaceDependency namespace='Shop.Common' /></NamespaceDependencies></MapperItem>");
                standIn.Install();

                string code = standIn.Generate();

                // Buyer uses the full mapToType name, and the Shop.Domain using comes from
                // CustomerItem's namespace dependency.
                Assert.Contains("public Shop.Domain.Customer Buyer", code);
                Assert.Contains("public Address ShipTo", code);
                Assert.Contains("using Shop.Domain;", code);
                Assert.Contains("using Shop.Common;", code);
                // Item matches no mapping item, so its class is generated as usual.
                Assert.Contains("public partial class Item", code);
                Assert.DoesNotContain("class Customer", code);
                Assert.DoesNotContain("class Address", code);
                Assert.False(File.Exists(standIn.DefaultLogPath), "no log while enableLogging is off");
            }
        }

        [Fact]
        public void MatchingRules()
        {
            using (StandIn standIn = new StandIn())
            {
                // The first item names Customer in urn:other, while the schema's target namespace
                // is urn:shop.
                standIn.Map(string.Empty, @"<MapperItem key='elsewhere' xmlName='Customer' xmlNamespace='urn:other' mapToType='Other.Customer' />
<MapperItem key='first' xmlName='Address' xmlNamespace='urn:shop' mapToType='First.Address' />
<MapperItem key='second' xmlName='Address' xmlNamespace='urn:shop' mapToType='Second.Address' />");
                standIn.Install();

                string code = standIn.Generate();

                // The namespace must match as well as the name.
                Assert.Contains("public partial class Customer", code);
                Assert.DoesNotContain("Other.Customer", code);
                // Of two items for one type, the first wins.
                Assert.Contains("public First.Address ShipTo", code);
                Assert.DoesNotContain("Second.Address", code);
            }
        }
    }
}
