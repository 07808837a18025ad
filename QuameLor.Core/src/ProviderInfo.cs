/*
 * Keeps a process-wide list of hardware provider names and reports whether an instance's Name
 * matches one of them, ignoring case. The list is loaded lazily from an XML file in the
 * application's home folder. The first query runs ClassInitialize, which first brings that file up
 * to date from a copy embedded in the assembly. The embedded copy is written when the file is
 * missing, cannot be read, or has a lower numeric version, and any existing file is first moved to
 * a .bak backup. ClassInitialize then collects the text of every provider element, and until a
 * load succeeds the static list stays null, so each query retries it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using QuameLor.Core.ClassExtensions;

namespace QuameLor.Core
{
    public class ProviderInfo
    {
        private const string PROVIDERS_FILENAME = "HWProviders.xml";

        public string Name;
        public string DLL;
        public int Type;

        /// <summary>
        /// Shared by every instance. Null means the list has not been loaded or the last load
        /// failed, and HasNameOfKnownHardwareProvider then answers false.
        /// </summary>
        private static List<string> mNamesOfProviders;

        public ProviderInfo()
        {
            Name = null;
            DLL = null;
            Type = 0;
        }

        /// <summary>
        /// Returns at once when a list is already loaded. Any exception is swallowed and leaves the
        /// list null, whether it comes from the home folder lookup, the backup move, the copy or
        /// the parse.
        /// </summary>
        private static void ClassInitialize()
        {
            if (mNamesOfProviders != null)
            {
                return;
            }
            bool updateFile = false;
            bool fileExists = false;
            try
            {
                // copy from embedded resource -> more new -> create backup, update
                string filename = Path.Combine(new DirectoryInfo(Util.GetHomeFolder(Properties.Resources.COMP_NAME, null)).FullName, PROVIDERS_FILENAME);
                try
                {
                    fileExists = File.Exists(filename);
                    if (fileExists)
                    {
                        string fileVersion = null;
                        using (var fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                        {
                            var xmlDocument = new XmlDocument();
                            xmlDocument.Load(fileStream);
                            fileVersion = xmlDocument.GetFirstChildWithName(Properties.Resources.PROVIDERS_XML_ROOT)?.GetAttribute(Util.ATTRIBUTE_VERSION);
                        }

                        string embeddedVersion = null;
                        using (Stream stream = GetEmbeddedProvidersStream())
                        {
                            if (stream != null)
                            {
                                var xmlDocument = new XmlDocument();
                                xmlDocument.Load(stream);
                                embeddedVersion = xmlDocument.GetFirstChildWithName(Properties.Resources.PROVIDERS_XML_ROOT)?.GetAttribute(Util.ATTRIBUTE_VERSION);
                            }
                        }

                        // An update needs both versions to parse as long and the embedded one to
                        // be strictly higher. File "3" with embedded "5" updates, while "5" with
                        // "5" does not. A missing root, a missing attribute or a missing embedded
                        // resource leaves the file as it is.
                        if (long.TryParse(fileVersion, out var longFileVersion))
                        {
                            if (long.TryParse(embeddedVersion, out var longEmbeddedVersion))
                            {
                                updateFile = longEmbeddedVersion > longFileVersion;
                            }
                        }
                    }
                    else
                    {
                        updateFile = true;
                    }
                }
                catch (Exception)
                {
                    // A file that exists but cannot be opened or parsed is replaced. fileExists is
                    // already true then, so the file is backed up first.
                    updateFile = true;
                }

                if (updateFile)
                {
                    if (fileExists)
                    {
                        // Moving the old file aside first means the OpenOrCreate stream below
                        // starts on a fresh file, so no bytes of a longer older file are left
                        // after the copy.
                        Util.Move(filename, filename + ".bak", MoveOptions.ALWAYS_OVERWRITE);
                    }

                    using (Stream stream = GetEmbeddedProvidersStream())
                    {
                        // With no embedded resource nothing is written. If the old file was just
                        // moved away, the read below then throws and the list stays null.
                        if (stream != null)
                        {
                            using (var file = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.Write))
                            {
                                stream.CopyTo(file);
                                file.Flush();
                            }
                        }
                    }
                }

                // The list is assigned only after the file has been read in full, so a failure
                // part-way leaves it null and loading is retried.
                var names = new List<string>();
                using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.Load(fileStream);
                    // Every element with the provider tag counts, at any depth in the document,
                    // and its full inner text is taken as is, without trimming.
                    foreach (XmlElement element in xmlDocument.GetElementsByTagName(Properties.Resources.PROVIDERS_XML_ELEMENT))
                    {
                        names.Add(element.InnerText);
                    }
                }
                mNamesOfProviders = names;
            }
            catch (Exception)
            {
            }
        }

        private static Stream GetEmbeddedProvidersStream()
        {
            return Util.GetEmbeddedResourceStream(PROVIDERS_FILENAME);
        }

        public bool HasNameOfKnownHardwareProvider()
        {
            ClassInitialize();
            if (mNamesOfProviders == null)
            {
                return false;
            }
            // Any stops at the first match, and an empty list yields false.
            return mNamesOfProviders.Any(HasName);
        }

        private bool HasName(string possibleName)
        {
            return possibleName.EqualsIgnoreCase(Name);
        }
    }
}
