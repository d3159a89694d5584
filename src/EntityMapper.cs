/*
 * Substitutes existing CLR types for XML schema types during serialization code generation.
 * ImportSchemaType searches the configured mapper items, adds each match's assembly references and
 * namespace imports to the generated code, and returns the type name to use. Settings loads
 * configuration lazily and caches it on the instance, and LogMessage appends timestamped lines to
 * the file that GetLogPath picks.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.Serialization.Advanced;

namespace Cylarel.Schema.Extensions.EntityMapping
{
    public class EntityMapper : SchemaImporterExtension
    {
        #region Fields

        /// <summary>
        /// Filled on first Settings access and reused for this instance afterwards.
        /// </summary>
        private MapperConfiguration _configuration;

        #endregion

        /// <summary>
        /// Items are checked in configuration order, and the first whose name and namespace both
        /// match exactly wins. Returning a name makes the importer use that type instead of
        /// generating one; otherwise the base call returns null and default generation proceeds.
        /// </summary>
        public override string ImportSchemaType(string name, string ns, XmlSchemaObject context, XmlSchemas schemas, XmlSchemaImporter importer, CodeCompileUnit compileUnit, CodeNamespace mainNamespace, CodeGenerationOptions options, CodeDomProvider codeProvider)
        {
            try
            {
                foreach (MapperItem item in Settings.MapperItems)
                {
                    if (item.XmlName == name &&
                        item.XmlNamespace == ns)
                    {
                        // Success messages require logging to be on and not restricted to
                        // failures; the same test guards each message below.
                        if (Settings.EnableLogging && !Settings.LogFailedAttemptsOnly)
                        {
                            LogAttempt(true, name, ns);
                        }

                        foreach (AssemblyDependency dependency in item.AssemblyDependencies)
                        {
                            if (Settings.EnableLogging && !Settings.LogFailedAttemptsOnly)
                            {
                                LogMessage(string.Format("Imported assembly {0}", dependency.AssemblyName));
                            }

                            compileUnit.ReferencedAssemblies.Add(dependency.AssemblyName);
                        }

                        foreach (NamespaceDependency dependency in item.NamespaceDependencies)
                        {
                            if (Settings.EnableLogging && !Settings.LogFailedAttemptsOnly)
                            {
                                LogMessage(string.Format("Imported namespace {0}", dependency.Namespace));
                            }

                            mainNamespace.Imports.Add(new CodeNamespaceImport(dependency.Namespace));
                        }

                        string mapped = item.MapToType;

                        // Example: an item with xmlName "Order" and no mapToType returns "Order"
                        // unchanged.
                        if (string.IsNullOrEmpty(mapped))
                        {
                            mapped = item.XmlName;
                        }

                        if (Settings.EnableLogging && !Settings.LogFailedAttemptsOnly)
                        {
                            LogMessage(string.Format("Mapped entity {0} to {1}", name, mapped) + Environment.NewLine);
                        }

                        return mapped;
                    }
                }

                // Reached only when no item matched; failures are logged whenever logging is
                // enabled.
                if (Settings.EnableLogging)
                {
                    LogAttempt(false, name, ns);
                }
            }
            catch (Exception exception)
            {
                // Written regardless of EnableLogging; control then falls through to the base
                // implementation.
                LogMessage("Error encountered:" + Environment.NewLine + exception.ToString() + Environment.NewLine);
            }

            return base.ImportSchemaType(name, ns, context, schemas, importer, compileUnit, mainNamespace, options, codeProvider);
        }

        private void LogAttempt(bool mappingFound, string name, string xmlNamespace)
        {
            string message = string.Empty;

            if (mappingFound)
            {
                message = "Entity mapping found - {0} - {1}";
            }
            else
            {
                message = "Entity not mapping found - {0} - {1}" + Environment.NewLine;
            }

            LogMessage(string.Format(message, name, xmlNamespace));
        }

        /// <summary>
        /// Any exception is swallowed, so a logging failure never interrupts code generation.
        /// </summary>
        private void LogMessage(string message)
        {
            try
            {
                string logPath = GetLogPath();

                message = DateTime.Now.ToString() + " - " + message + Environment.NewLine;

                File.AppendAllText(logPath, message);
            }
            catch
            {
            }
        }

        private string GetLogPath()
        {
            string logPath = string.Empty;

            // Guarded so that a configuration error still yields the default path.
            try
            {
                logPath = Settings.LogPath;
            }
            catch
            {
            }

            if (!string.IsNullOrEmpty(logPath))
            {
                return logPath;
            }

            string currentLocation = Assembly.GetExecutingAssembly().Location;

            string directoryPath = Path.GetDirectoryName(currentLocation);

            // Default: this object's runtime type full name plus ".log", in the executing
            // assembly's directory.
            logPath = Path.Combine(directoryPath, GetType().FullName + ".log");

            return logPath;
        }

        private MapperConfiguration Settings
        {
            get
            {
                if (_configuration != null)
                {
                    return _configuration;
                }

                // The section name is EntityMapper's full type name, the same name InstallerTasks
                // registers. Without that section, a default instance with no items and logging
                // off is used.
                _configuration = ConfigurationManager.GetSection(typeof(EntityMapper).FullName) as MapperConfiguration;

                if (_configuration == null)
                {
                    _configuration = new MapperConfiguration();
                }

                return _configuration;
            }
        }
    }
}
