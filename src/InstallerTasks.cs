/*
 * Installer that hooks the entity mapper into the IDE's configuration file. Before install it
 * checks that the package is going into the IDE installation directory read from the registry.
 * After install it backs up the IDE config once, registers the EntityMapper configuration section
 * (its content kept in a separate file through configSource) and the schema importer extension,
 * then opens the extension config file. Before uninstall it removes those entries and any
 * container elements they leave empty. Paths are derived from the executing assembly's location
 * and cached in fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.Xml;

namespace Cylarel.Schema.Extensions.EntityMapping
{
    [RunInstaller(true)]
    public class InstallerTasks : Installer
    {
        #region Constants

        /// <summary>
        /// Kept with a trailing separator so it can be stripped from the registry value or appended
        /// to the installation root.
        /// </summary>
        private const string IDERelativePath = @"Common7\IDE\";
        private const string IDEConfigName = "devenv.exe.config";
        /// <summary>
        /// The configuration system resolves configSource relative to the directory of the IDE
        /// config file, that is, the IDE directory.
        /// </summary>
        private const string ExtensionConfigRelativePath = @"PrivateAssemblies\Cylarel.Schema.Extensions.dll.config";
        private const string ConfigSectionsXPath = @"configSections";
        /// <summary>
        /// XPath templates filled with EntityMapper's full type name to find its section
        /// declaration and its importer extension entry.
        /// </summary>
        private const string SectionXPathFormat = "section[@name='{0}']";
        private const string SerializationXPathFormat = "add[@name='{0}']";

        #endregion

        #region Fields

        /// <summary>
        /// Caches for the path properties; a null or empty value means the path has not been
        /// computed yet.
        /// </summary>
        private string _installationPath;
        private string _extensionConfigPath;
        private string _IDEConfigPath;

        #endregion

        #region Installation

        /// <summary>
        /// Rejects installation unless the registry's InstallDir, once normalized, equals
        /// InstallationPath. Example: "D:\Tools\Common7\IDE" gains a trailing separator, then loses
        /// "Common7\IDE\", leaving "D:\Tools\". An assembly in
        /// "D:\Tools\Common7\IDE\PrivateAssemblies" also yields "D:\Tools\", so installation
        /// proceeds.
        /// </summary>
        protected override void OnBeforeInstall(IDictionary savedState)
        {
            string installationPath = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\8.0", "InstallDir", string.Empty);

            if (string.IsNullOrEmpty(installationPath))
            {
                throw new Exception("Visual Studio 2005 must be installed prior to installing this package.");
            }

            if (!installationPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                installationPath += Path.DirectorySeparatorChar;
            }

            if (installationPath.EndsWith(IDERelativePath))
            {
                installationPath = installationPath.Substring(0, installationPath.Length - IDERelativePath.Length);
            }

            // Exact, case-sensitive string comparison; a null InstallationPath never matches, so
            // installation stops here.
            if (installationPath != InstallationPath)
            {
                throw new Exception(string.Format("The path '{0}' is the installation path required. Please install this package to that location.", installationPath));
            }

            base.OnBeforeInstall(savedState);
        }

        protected override void OnAfterInstall(IDictionary savedState)
        {
            base.OnAfterInstall(savedState);

            // Runs after the base handler; the file is then opened through the shell with its
            // associated program.
            InstallIDEConfig();

            System.Diagnostics.Process.Start(ExtensionConfigPath);
        }

        protected override void OnBeforeUninstall(IDictionary savedState)
        {
            base.OnBeforeUninstall(savedState);

            // Runs after the base handler and removes the configuration entries this installer
            // added.
            UninstallIDEConfig();
        }

        private void InstallIDEConfig()
        {
            // The backup is taken only once, so reinstalling does not replace it with an already
            // edited copy.
            if (!File.Exists(IDEConfigBackupPath))
            {
                File.Copy(IDEConfigPath, IDEConfigBackupPath);
            }

            XmlDocument config = new XmlDocument();
            config.Load(IDEConfigPath);

            // Both edits change only the in-memory document, so an exception in either one leaves
            // the file on disk unchanged, because Save is never reached.
            InstallSectionConfiguration(config.DocumentElement);

            InstallSerializationConfiguration(config.DocumentElement);

            config.Save(IDEConfigPath);
        }

        /// <summary>
        /// Ensures a configSections declaration named after EntityMapper, with MapperConfiguration
        /// as its handler type, and a section element whose configSource points at the extension
        /// config file. Existing entries are reused, so repeated runs do not duplicate them.
        /// </summary>
        private void InstallSectionConfiguration(XmlNode config)
        {
            // Construct the nodes to be added to the configuration
            Type section = typeof(EntityMapper);
            Type handler = typeof(MapperConfiguration);

            XmlNode sections = config.SelectSingleNode(ConfigSectionsXPath);

            if (sections == null)
            {
                sections = AddElement(config, ConfigSectionsXPath);
                // The configuration system requires configSections to be the first child of the
                // root, so the newly appended element is moved to the front.
                config.InsertBefore(sections, config.FirstChild);
            }

            XmlNode sectionConfig = sections.SelectSingleNode(string.Format(SectionXPathFormat, section.FullName));

            // Add entity mapper section to IDE configuration
            if (sectionConfig == null)
            {
                // AddElement creates the element under the root, and AppendChild then moves it
                // into configSections.
                sectionConfig = AddElement(config, "section");
                AddAttribute(sectionConfig, "name", section.FullName);
                AddAttribute(sectionConfig, "allowDefinition", "Everywhere");

                sections.AppendChild(sectionConfig);
            }

            // Set on every run, so a reinstall updates the assembly-qualified handler name.
            AddAttribute(sectionConfig, "type", handler.AssemblyQualifiedName);

            // Add configuration to IDE configuration
            XmlNode sectionElement = config.SelectSingleNode(section.FullName);

            if (sectionElement == null)
            {
                // The element name is EntityMapper's full type name, which matches the section
                // name that EntityMapper.Settings reads.
                sectionElement = AddElement(config, section.FullName);
                AddAttribute(sectionElement, "configSource", ExtensionConfigRelativePath);

                config.AppendChild(sectionElement);
            }
        }

        /// <summary>
        /// Ensures that system.xml.serialization/schemaImporterExtensions contains an add element
        /// naming EntityMapper. Missing containers are created and existing ones reused, and the
        /// type attribute is refreshed on each run.
        /// </summary>
        private void InstallSerializationConfiguration(XmlNode config)
        {
            Type importer = typeof(EntityMapper);

            XmlNode serialization = AddElement(config, "system.xml.serialization");
            XmlNode schemaImporterExtensions = AddElement(serialization, "schemaImporterExtensions");

            XmlNode mapperItem = schemaImporterExtensions.SelectSingleNode(string.Format(SerializationXPathFormat, importer.FullName));

            if (mapperItem == null)
            {
                // A new element, as AddElement would return another extension's entry.
                mapperItem = config.OwnerDocument.CreateElement("add");
                schemaImporterExtensions.AppendChild(mapperItem);
                AddAttribute(mapperItem, "name", importer.FullName);
            }

            AddAttribute(mapperItem, "type", importer.AssemblyQualifiedName);
        }

        /// <summary>
        /// Creates the attribute only when it is absent and always overwrites its value, which
        /// keeps repeated installs idempotent.
        /// </summary>
        private void AddAttribute(XmlNode node, string name, string value)
        {
            XmlAttribute attribute = node.Attributes[name];

            // Add the attribute if it does not already exist
            if (attribute == null)
            {
                attribute = node.OwnerDocument.CreateAttribute(name);
                node.Attributes.Append(attribute);
            }

            attribute.Value = value;
        }

        /// <summary>
        /// Returns the first child matching name, or appends a new element. The name is evaluated
        /// as an XPath expression relative to parent, so it must be a plain element name.
        /// </summary>
        private XmlNode AddElement(XmlNode parent, string name)
        {
            XmlNode child = parent.SelectSingleNode(name);

            if (child != null)
            {
                return child;
            }

            child = parent.OwnerDocument.CreateElement(name);

            parent.AppendChild(child);

            return child;
        }
        #endregion

        #region Uninstallation

        /// <summary>
        /// Loads the IDE config, removes this package's entries in memory and saves once, in the
        /// same shape as InstallIDEConfig.
        /// </summary>
        private void UninstallIDEConfig()
        {
            XmlDocument config = new XmlDocument();
            config.Load(IDEConfigPath);

            UninstallSectionConfiguration(config.DocumentElement);

            UninstallSerializationConfiguration(config.DocumentElement);

            config.Save(IDEConfigPath);
        }

        /// <summary>
        /// Removes the section declaration and the section element. configSections itself is
        /// removed only when nothing else remains inside it.
        /// </summary>
        private void UninstallSectionConfiguration(XmlNode config)
        {
            Type section = typeof(EntityMapper);

            XmlNode configSections = config.SelectSingleNode(ConfigSectionsXPath);

            if (configSections != null)
            {
                XmlNode sectionConfig = configSections.SelectSingleNode(string.Format(SectionXPathFormat, section.FullName));

                // Remove item from list of section configurations
                if (sectionConfig != null)
                {
                    configSections.RemoveChild(sectionConfig);
                    sectionConfig = null;
                }

                // Remove listing if no other configurations are present
                if (!configSections.HasChildNodes)
                {
                    // HasChildNodes counts any node, so an XML comment left inside configSections
                    // keeps it in place.
                    config.RemoveChild(configSections);
                    configSections = null;
                }
            }

            XmlNode sectionElement = config.SelectSingleNode(section.FullName);

            // Remove configuration if configuration is present
            if (sectionElement != null)
            {
                config.RemoveChild(sectionElement);
                sectionElement = null;
            }
        }

        /// <summary>
        /// Removes the extension's add entry, then each enclosing element that became empty,
        /// innermost first.
        /// </summary>
        private void UninstallSerializationConfiguration(XmlNode config)
        {
            Type importer = typeof(EntityMapper);

            XmlNode serialization = config.SelectSingleNode("system.xml.serialization");

            // Remove serialization configuration
            if (serialization != null)
            {
                XmlNode schemaImporterExtensions = serialization.SelectSingleNode("schemaImporterExtensions");

                // Remove the specific extension element
                if (schemaImporterExtensions != null)
                {
                    XmlNode mapperItem = schemaImporterExtensions.SelectSingleNode(string.Format(SerializationXPathFormat, importer.FullName));

                    if (mapperItem != null)
                    {
                        schemaImporterExtensions.RemoveChild(mapperItem);
                        mapperItem = null;
                    }

                    // Remove the collection element if no other extension configurations are present
                    if (!schemaImporterExtensions.HasChildNodes)
                    {
                        serialization.RemoveChild(schemaImporterExtensions);
                        schemaImporterExtensions = null;
                    }
                }

                // Remove the system element if no other system configurations are present
                if (!serialization.HasChildNodes)
                {
                    config.RemoveChild(serialization);
                    serialization = null;
                }
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Three levels above the assembly's directory, with a trailing separator. Example:
        /// "D:\Tools\Common7\IDE\PrivateAssemblies\x.dll" gives "D:\Tools\". The value stays null
        /// when the directory has fewer than three ancestors.
        /// </summary>
        private string InstallationPath
        {
            get
            {
                if (!string.IsNullOrEmpty(_installationPath))
                {
                    return _installationPath;
                }

                string currentLocation = Assembly.GetExecutingAssembly().Location;

                DirectoryInfo currentInstallLocation = new DirectoryInfo(Path.GetDirectoryName(currentLocation));

                // The assembly is installed under Common7\IDE\PrivateAssemblies\ by default
                if (currentInstallLocation.Parent != null &&
                    currentInstallLocation.Parent.Parent != null &&
                    currentInstallLocation.Parent.Parent.Parent != null)
                {
                    currentInstallLocation = currentInstallLocation.Parent.Parent.Parent;

                    _installationPath = currentInstallLocation.FullName;

                    // Ensure the installation path has a directory separator on the end of it
                    if (!_installationPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        _installationPath += Path.DirectorySeparatorChar;
                    }
                }

                return _installationPath;
            }
        }

        /// <summary>
        /// The assembly's full path with ".config" appended; this is the file opened after install.
        /// </summary>
        public string ExtensionConfigPath
        {
            get
            {
                if (!string.IsNullOrEmpty(_extensionConfigPath))
                {
                    return _extensionConfigPath;
                }

                string executingAssemblyPath = Assembly.GetExecutingAssembly().Location;

                _extensionConfigPath = executingAssemblyPath + ".config";

                return _extensionConfigPath;
            }
        }

        /// <summary>
        /// Depends on InstallationPath; when that is null, Path.Combine throws
        /// ArgumentNullException.
        /// </summary>
        public string IDEConfigPath
        {
            get
            {
                if (!string.IsNullOrEmpty(_IDEConfigPath))
                {
                    return _IDEConfigPath;
                }

                // Construct the path to the VS IDE configuration file
                string idePath = Path.Combine(InstallationPath, IDERelativePath);

                if (!idePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    idePath += Path.DirectorySeparatorChar;
                }

                // Example: "D:\Tools\" combines to "D:\Tools\Common7\IDE\", and IDEConfigName is
                // then appended.
                idePath += IDEConfigName;

                _IDEConfigPath = idePath;

                return _IDEConfigPath;
            }
        }

        /// <summary>
        /// Not cached; it is recomputed from IDEConfigPath with ".bak" appended.
        /// </summary>
        public string IDEConfigBackupPath
        {
            get
            {
                return IDEConfigPath + ".bak";
            }
        }

        #endregion
    }
}
