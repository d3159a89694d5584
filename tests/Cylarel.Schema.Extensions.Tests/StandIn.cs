/*
 * Builds a separate tree for each test under a random temporary folder, puts the freshly built
 * extension and its configuration in PrivateAssemblies, and runs installutil and devenv.exe
 * against it through Mono. Tests call Map to write the mapper's section, then Install, then
 * Generate or the XPath helpers; Dispose removes the whole tree. Every child process is pointed at
 * the tree's registry folder, so the installer reads its registry values from RegistryValuesPath.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Cylarel.Schema.Extensions.EntityMapping;

namespace Cylarel.Schema.Extensions.Tests
{
    /// <summary>
    /// A temporary Visual Studio 2005 stand-in tree laid out by stubs/vs2005/setup.sh, with the
    /// built extension in PrivateAssemblies, and the hosts its users run there: installutil and
    /// the stand-in devenv.exe.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        /// <summary>
        /// Order references Customer, Address and Item through Buyer, ShipTo and Line, which is
        /// where the tests look for mapped or generated types.
        /// </summary>
        public const string Schema = @"<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='urn:shop' xmlns='urn:shop' elementFormDefault='qualified'>
  <xs:complexType name='Customer'><xs:sequence><xs:element name='Name' type='xs:string'/></xs:sequence></xs:complexType>
  <xs:complexType name='Address'><xs:sequence><xs:element name='Street' type='xs:string'/></xs:sequence></xs:complexType>
  <xs:complexType name='Item'><xs:sequence><xs:element name='Sku' type='xs:string'/></xs:sequence></xs:complexType>
  <xs:complexType name='Order'><xs:sequence>
    <xs:element name='Buyer' type='Customer'/><xs:element name='ShipTo' type='Address'/><xs:element name='Line' type='Item'/>
  </xs:sequence></xs:complexType>
  <xs:element name='Order' type='Order'/>
</xs:schema>";

        /// <summary>An IDE configuration with no configSections and entries of other products.</summary>
        public const string OtherConfig = "<configuration><appSettings /><system.xml.serialization><schemaImporterExtensions>"
            + "<add name='Other' type='Other.Importer, Other' /></schemaImporterExtensions></system.xml.serialization></configuration>";

        public const string CustomerItem = @"<MapperItem key='customer' xmlName='Customer' xmlNamespace='urn:shop' mapToType='Shop.Domain.Customer'>
  <AssemblyDependencies><AssemblyDependency assemblyName='Shop.Domain.dll' /></AssemblyDependencies>
  <NamespaceDependencies><NamespaceDependency namespace='Shop.Domain' /></NamespaceDependencies>
</MapperItem>";

        /// <summary>
        /// Root is a field initializer, so it is set before the constructor passes it to setup.sh,
        /// and its random name keeps concurrent instances apart.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public StandIn(string ideConfig = null)
        {
            string repository = AppDomain.CurrentDomain.BaseDirectory;

            // Walks up from the test output folder until it reaches the folder holding the setup
            // script, which is taken as the repository root.
            while (!File.Exists(Path.Combine(repository, "stubs", "vs2005", "setup.sh")))
            {
                repository = Path.GetDirectoryName(repository);
            }

            Run("bash", string.Format("stubs/vs2005/setup.sh \"{0}\"", Root), repository);

            string assembly = typeof(EntityMapper).Assembly.Location;

            // The assembly is copied from where the test run loaded it, so each install uses the
            // current build; its .config becomes the section file that Map later overwrites.
            File.Copy(assembly, Path.Combine(PrivateAssemblies, Path.GetFileName(assembly)));
            File.Copy(assembly + ".config", ExtensionConfigPath);

            if (ideConfig != null)
            {
                File.WriteAllText(IdeConfigPath, ideConfig);
            }
        }

        public string PrivateAssemblies => Path.Combine(Root, "Common7", "IDE", "PrivateAssemblies");

        public string IdeConfigPath => Path.Combine(Root, "Common7", "IDE", "devenv.exe.config");

        public string ExtensionConfigPath => Path.Combine(PrivateAssemblies, "Cylarel.Schema.Extensions.dll.config");

        public string DefaultLogPath => Path.Combine(PrivateAssemblies, typeof(EntityMapper).FullName + ".log");

        public string RegistryValuesPath => Path.Combine(Root, "registry", "LocalMachine", "software", "microsoft", "visualstudio", "8.0", "values.xml");

        /// <summary>Writes the mapper's section with these attributes and mapping items.</summary>
        public void Map(string attributes, string items)
        {
            // For example, Map("enableLogging='true'", items) writes an element named by
            // EntityMapper's full type name, with that attribute and a MapperItems child holding
            // the items.
            File.WriteAllText(ExtensionConfigPath, string.Format("<{0} {1}><MapperItems>{2}</MapperItems></{0}>", typeof(EntityMapper).FullName, attributes, items));
        }

        public void Install(bool uninstall = false)
        {
            // Runs in PrivateAssemblies so that the bare assembly name resolves to the copy there;
            // /u makes installutil uninstall, and the process output is discarded.
            Run("mono", "/usr/lib/mono/4.5/installutil.exe " + (uninstall ? "/u " : string.Empty) + "Cylarel.Schema.Extensions.dll", PrivateAssemblies);
        }

        /// <summary>Generates classes from <see cref="Schema"/> with the stand-in devenv.exe and returns the code.</summary>
        public string Generate()
        {
            File.WriteAllText(Path.Combine(Root, "shop.xsd"), Schema);
            // /o:. writes the generated code into Root, where it is expected as shop.cs.
            string output = Run("mono", "Common7/IDE/devenv.exe shop.xsd /classes /o:.", Root);
            string code = Path.Combine(Root, "shop.cs");

            // Returning the process output instead of throwing lets a failed generation show up in
            // the message of the assertion that follows.
            return File.Exists(code) ? File.ReadAllText(code) : "not generated: " + output;
        }

        /// <summary>The file as the configuration system sees it, without insignificant white space.</summary>
        public static string Xml(string path) => Load(path).OuterXml;

        /// <summary>
        /// The file is reloaded on every call, so the count reflects what the last installutil run
        /// wrote.
        /// </summary>
        public int Count(string xpath) => Load(IdeConfigPath).SelectNodes(xpath).Count;

        private static XmlDocument Load(string path)
        {
            XmlDocument document = new XmlDocument();
            document.Load(path);

            return document;
        }

        private string Run(string fileName, string arguments, string directory)
        {
            ProcessStartInfo start = new ProcessStartInfo(fileName, arguments)
            {
                WorkingDirectory = directory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // MONO_IOMAP=all lets Mono resolve the Windows-style paths and casing used by the
            // tools, and MONO_REGISTRY_PATH points Mono's registry emulation at the tree.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");

            using (Process process = Process.Start(start))
            {
                // Standard error is read asynchronously while standard output is read, so neither
                // pipe can fill up and stall the child process.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                return output + error.Result;
            }
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
