using System;
using System.Drawing;
using System.IO;
using System.Xml;
using QuameLor.Core.Logging;
using QuameLor.Core.Properties;

namespace QuameLor.Core {
    /** Consists of parameters for generating visual representation of signature into PDF document. */
    public class VisualSignatureParams {
        public const string FILENAME = "signature.xml";
        private const string ELEM_SIGNATURE = "signature";
        private const string ELEM_PAGE = "page";
        private const string ELEM_RECT = "rectangle";
        private const string ELEM_IMAGE = "image";
        private const string ATTR_X = "x";
        private const string ATTR_Y = "y";
        private const string ATTR_WIDTH = "width";
        private const string ATTR_HEIGHT = "height";

        /** Page number of signature. `-1` for last page. */
        public int Page;
        /** Horizontal (x) position of signature (top left corner).
         * Unit is point, 1/72 of an inch. */
        public double HorPos;
        /** Horizontal (x) size of signature.
         * Unit is point, 1/72 of an inch. */
        public double HorSize;
        /** Vertical (y) position of signature (top left corner).
         * Unit is point, 1/72 of an inch.
         * Value can be negative to represent position relative
         * to bottom of page. */
        public double VerPos;
        /** Vertical (y) size of signature.
         * Unit is point, 1/72 of an inch. */
        public double VerSize;
        /** Path of image to use as signature image. */
        public string ImagePath;

        /** True when user wants to sign to some empty place instead of image. Empty field is loaded from PDF and user has to choose one of the empty fields. */
        private bool signingEmptyField; 
        /** Name of xfa field, where user wants to sign. */
        private string emptyFieldName;
        /** Exception listing errors that occured in last load execution. May provide partial correct results anyway. */
        public Exception LoadFailure;

        /** Path of file where params are stored. */
        public string FilePath;
        /** Overriden configuration file path from command line parameter used (-c) ie. signing config is not read from application folder. */
        public bool Overriden;

        /** Initializes parameters with some default values. */
        public VisualSignatureParams() {
            // Page 1 is the first page, while -1 selects the last page.
            Page = 1;
            HorPos = HorSize = 0;
            VerPos = VerSize = 0;
        }

        /** Gets value indicating signing image to some empty field or image. */
        public bool SigningEmptyField
        {
            get { return this.signingEmptyField; }
            private set { this.signingEmptyField = value; }
        }
        /** Gets the name of empty field where user wants to sign instead of image.

         Returns null if signing image. (SigningEmptyField = false) */
        public string EmptyFieldName
        {
            get { return this.emptyFieldName; }
            private set { this.emptyFieldName = value; }
        }

        /** Verifies that stored parameters are ok (ie. visual signature
         * can really been placed into PDF document).
         * Returns concatenated string of error messages or empty string on success. */
        public string GetRectangleErrors() {
            string errMsg = "";
            // Zero counts as invalid, and so do negative values except for VerPos, so the default
            // parameters always produce four messages. Each message ends with a newline, and an
            // empty string means no errors.
            if (HorPos <= 0) {
                errMsg += string.Format(Resources.SignatureConfigFile_InvalidHorizontalPosition + "\n", HorPos);
            }
            if (HorSize <= 0) {
                errMsg += string.Format(Resources.SignatureConfigFile_InvalidHorizontalSize + "\n", HorSize);
            }
            // A negative VerPos is accepted, as the field allows it for positions
            // relative to the page bottom.
            if (VerPos == 0) {
                errMsg += string.Format(Resources.SignatureConfigFile_InvalidVerticalPosition + "\n", VerPos);
            }
            if (VerSize <= 0) {
                errMsg += string.Format(Resources.SignatureConfigFile_InvalidVerticalSize + "\n", VerSize);
            }
            return errMsg;
        }

        /** Creates new <c>Rectangle</c> object according to parameters. 
         X and Y coordinates of rectangle are not pivot point of rectangle,
         but position of bottom left corner. */
        public Rectangle GetEmptyFieldRectangle() {
            // The casts truncate toward zero, so 10.9 points becomes 10 and -3.7 becomes -3.
            return new Rectangle((int) HorPos, (int) VerPos, (int) HorSize, (int) VerSize);
        }

        /** Loads stored visual signature params from XML. 
        * Can fail if file itself doesn't exist or is invalid.
        * Even in such case it may return usable default values.
        * 
        * https://docs.microsoft.com/en-us/dotnet/api/system.xml.xmlreader          
        */
        public static VisualSignatureParams Load(string overridingConfigFile = null) {
            Logger.Indent();
            Logger.Log("Loading visual signature config (overriding configuration file: "
                    + overridingConfigFile + ")...", Logger.Verbosity.DEFAULT);
            Util.CheckInitialized();

            VisualSignatureParams instance = new VisualSignatureParams();
            try {
                // A blank or whitespace path counts as no override, and so does a path to a
                // missing file. Either way the application data file is used.
                instance.Overriden = !String.IsNullOrWhiteSpace(overridingConfigFile);
                if (instance.Overriden && !File.Exists(overridingConfigFile)) {
                    Logger.Log("Overriding configuration file doesn't exist. Back to default configuration.", Logger.Verbosity.DEFAULT);
                    instance.Overriden = false;
                }
                string loadFilePath = instance.Overriden ? overridingConfigFile : Util.GetApplicationDataFolder() + FILENAME;

                // Not overriden and application folder configuration stalled or wasn't created
                // => use config file from installation folder
                if (!instance.Overriden) {
                    DateTime userConfigFileModTime = File.Exists(loadFilePath) ? File.GetLastWriteTimeUtc(loadFilePath) : DateTime.MinValue;
                    string installDirConfigFile = Path.Combine(Common.InstallDir, FILENAME);
                    DateTime installConfigFileModTime = File.Exists(installDirConfigFile) ? File.GetLastWriteTimeUtc(installDirConfigFile) : DateTime.MinValue;

                    // Copies only when the installed file is strictly newer than the user copy. A
                    // missing file counts as DateTime.MinValue, so a missing user copy takes any
                    // installed file, and when neither exists nothing is copied and the open below
                    // throws.
                    if (installConfigFileModTime.CompareTo(userConfigFileModTime) == 1) {
                        try {
                            Logger.Log("Copying default config file to " + loadFilePath, Logger.Verbosity.DEFAULT);
                            File.Copy(installDirConfigFile, loadFilePath, overwrite: true);
                            Logger.Log("Successfully copied", Logger.Verbosity.DEFAULT);
                            // File copied succesfully. It will never be used again. Secondary try to remove.
                            try {
                                // Removing the installed file stops it from looking newer on later
                                // loads, so user edits made through Save are not overwritten
                                // again. A failed delete is ignored because the copy already
                                // succeeded.
                                File.Delete(installDirConfigFile);
                            } catch (Exception) { }
                        } catch (Exception ex) {
                            Logger.Log("Can't copy default config to user storage! " + ex.Message + " Fallback to installation folder.", Logger.Verbosity.DEFAULT);
                            // Cannot copy to user autorised folder ... fallback to not the best solution
                            loadFilePath = installDirConfigFile;
                        }
                    }

                }

                instance.FilePath = loadFilePath;

                Logger.Log("Loading config from file " + loadFilePath, Logger.Verbosity.DEFAULT);

                // Reading contect of file
                using (FileStream inputFile = File.Open(loadFilePath, FileMode.Open, FileAccess.Read))
                using (XmlReader reader = XmlReader.Create(inputFile, Util.CreateXMLInjectionPreventingSettings())) {
                    XmlDocument document = new XmlDocument();
                    // Preventing xml injection
                    // Load xml doesn't load DOCTYPE in default.
                    document.Load(reader);
                    XmlNodeList signatureElement = document.GetElementsByTagName(ELEM_SIGNATURE);

                    // With no signature element, the constructor defaults are kept: page 1 and an
                    // all-zero rectangle, which GetRectangleErrors reports as invalid.
                    if (signatureElement == null || signatureElement.Count == 0) {
                        Logger.Log("No stored rect found. Default values used.", Logger.Verbosity.DEFAULT);
                        // Returning here still runs the finally block, so the logger indent stays
                        // balanced.
                        return instance;
                    }

                    // Every child node is cast to XmlElement, so a comment or text node under the
                    // signature element throws here. The outer catch then records LoadFailure and
                    // keeps whatever values were parsed before it.
                    foreach (XmlElement element in signatureElement[0].ChildNodes) {
                        if (element.Name.Equals(ELEM_PAGE)) {
                            // invalid value can lead into using default value                       
                            int.TryParse(element.InnerText, out instance.Page);
                        } else if (element.Name.Equals(ELEM_RECT)) {
                            // The chain stops at the first value that fails to parse. That value
                            // becomes 0, and the values after it keep their defaults of 0. For
                            // example, a bad width leaves HorPos parsed, HorSize 0, and VerPos and
                            // VerSize 0. Parsing uses the current culture, the same one Save uses
                            // to write the values.
                            if (!double.TryParse(element.GetAttribute(ATTR_X), out instance.HorPos)) {
                                Logger.Log("Can't parse x: " + element.GetAttribute(ATTR_X), Logger.Verbosity.DEFAULT);
                            } else if (!double.TryParse(element.GetAttribute(ATTR_WIDTH), out instance.HorSize)) {
                                Logger.Log("Can't parse x size: " + element.GetAttribute(ATTR_WIDTH), Logger.Verbosity.DEFAULT);
                            } else if (!double.TryParse(element.GetAttribute(ATTR_Y), out instance.VerPos)) {
                                Logger.Log("Can't parse y: " + element.GetAttribute(ATTR_Y), Logger.Verbosity.DEFAULT);
                            } else if (!double.TryParse(element.GetAttribute(ATTR_HEIGHT), out instance.VerSize)) {
                                Logger.Log("Can't parse y size: " + element.GetAttribute(ATTR_HEIGHT), Logger.Verbosity.DEFAULT);
                            }
                        }
                        else if (element.Name.Equals(ELEM_IMAGE)) {
                            try {
                                // ImagePath is set before the copy is attempted, so it stays set
                                // even when the copy fails and only a warning is logged.
                                instance.ImagePath = element.InnerText;
                                Util.CreateSignatureImageCopy(element.InnerText);
                            }
                            catch (System.Exception) {
                                Logger.Log($"Warning: Getting/creating signature image copy failed on path '{element.InnerText}'. Check the path if it is correct.", Logger.Verbosity.DEFAULT);
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                Logger.Log("Error by loading visual signature params: " + ex.ToString(), Logger.Verbosity.DEFAULT);
                // The partly filled instance is still returned. Callers must check LoadFailure to
                // tell a clean load from a partial one.
                instance.LoadFailure = ex;
            } finally {
                Logger.Log("Visual signature config loaded", Logger.Verbosity.DEFAULT);
                Logger.Unindent();
            }

            return instance;
        }

        /** Stores current values of visual signature params to predefined XML file.
        *
        * https://docs.microsoft.com/en-us/dotnet/api/system.xml.xmlwriter?view=netcore-3.0
        */
        public bool Save() {
            Logger.Indent();
            Logger.Log("Saving visual signature config...", Logger.Verbosity.DEFAULT);
            Util.CheckInitialized();

            bool result = false;
            try {
                // FileMode.Create truncates an existing file, so each save replaces the whole
                // configuration.
                using (FileStream outputFile = File.Open(Util.GetApplicationDataFolder() + FILENAME, FileMode.Create, FileAccess.Write)) {
                    XmlDocument document = new XmlDocument();

                    XmlDeclaration xmldecl = document.CreateXmlDeclaration("1.0", "UTF-8", null);
                    XmlNode xmldeclAppended = document.AppendChild(xmldecl);
                    XmlElement root = document.CreateElement(ELEM_SIGNATURE);
                    XmlNode rootAppended = document.AppendChild(root);

                    XmlElement page = document.CreateElement(ELEM_PAGE);
                    XmlText pageValue = document.CreateTextNode(Page.ToString());
                    XmlNode pageAppended = page.AppendChild(pageValue);
                    XmlNode internalPageAppended = root.AppendChild(page);

                    XmlElement rect = document.CreateElement(ELEM_RECT);
                    // Values are written with the current culture, matching the culture-dependent
                    // parsing in Load.
                    rect.SetAttribute(ATTR_X, HorPos.ToString());
                    rect.SetAttribute(ATTR_WIDTH, HorSize.ToString());
                    rect.SetAttribute(ATTR_Y, VerPos.ToString());
                    rect.SetAttribute(ATTR_HEIGHT, VerSize.ToString());
                    XmlNode internaRectAppended = root.AppendChild(rect);

                    // The image element is left out when ImagePath is null or empty, so a later
                    // Load leaves ImagePath null.
                    if (!string.IsNullOrEmpty(ImagePath))
                    {
                        XmlElement image = document.CreateElement(ELEM_IMAGE);
                        image.AppendChild(document.CreateTextNode(ImagePath));
                        root.AppendChild(image);
                    }

                    document.Save(outputFile);
                    result = true;
                }
            } catch (Exception ex) {
                Logger.Log("Error by saving visual signature params: " + ex.ToString(), Logger.Verbosity.DEFAULT);
                // The exception is rethrown after logging, so callers see the failure instead of a
                // false result.
                throw;
            } finally {
                Logger.Log("Visual signature config saved", Logger.Verbosity.DEFAULT);
                Logger.Unindent();
            }

            return result;
        }

        /** Deletes file containing configuration with visual signature parameters from data storage. */
        public static bool DeleteConfigurationFile() {
            Util.CheckInitialized();
            try {
                // File.Delete does not throw for a missing file, so this returns true even when no
                // configuration existed.
                File.Delete(Util.GetApplicationDataFolder() + FILENAME);                
                return true;
            } catch (Exception ex) {
                Logger.Log("Deleting configuration file failed: " + ex.Message, Logger.Verbosity.DEFAULT);
                return false;
            }
        }
    }
}
