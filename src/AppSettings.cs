using System;
using Bentley.Interop.MicroStationDGN;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Diagnostics;

namespace PavementMarkingTool
{
    /// <summary>
    /// Per-user settings saved as XML under AppData\company\product\file version, so each version
    /// of the add-in keeps its own file.
    /// </summary>
    [Serializable]
    [XmlRoot("AppSettings")]
    public class AppSettings
    {

        /// <summary>
        /// width of the pay dialog
        /// stored in the config file
        /// </summary>
        public double PayItemDialogWidth { get; set; }

        /// <summary>
        /// height of the pay dialog
        /// stored in the config file
        /// </summary>
        public double PayItemDialogHeight { get; set; }

        /// <summary>
        /// location of the pay dialog
        /// </summary>
        public double PayItemDialogLocation { get; set; }

        /// <summary>
        /// Each history list is serialized as a named element with PavementMarking children;
        /// renaming an XmlArray stops older config files from loading into that list.
        /// </summary>
        [XmlArray("StripePayItemHistory00"), XmlArrayItem("PavementMarking")]
        public List<PavementMarking> StripePayItemHistory00 { get; set; }

        [XmlArray("StripePayItemHistory01"), XmlArrayItem("PavementMarking")]
        public List<PavementMarking> StripePayItemHistory01 { get; set; }

        [XmlArray("StripePayItemHistory02"), XmlArrayItem("PavementMarking")]
        public List<PavementMarking> StripePayItemHistory02 { get; set; }

        [XmlArray("StripePayItemHistory03"), XmlArrayItem("PavementMarking")]
        public List<PavementMarking> StripePayItemHistory03 { get; set; }

        [XmlArray("StripePayItemHistory04"), XmlArrayItem("PavementMarking")]
        public List<PavementMarking> StripePayItemHistory04 { get; set; }

        [XmlArray("StripePayItemHistory05"), XmlArrayItem("PavementMarking")]
        public List<PavementMarking> StripePayItemHistory05 { get; set; }

        [XmlArray("SeperatorPayItemHistory"), XmlArrayItem("PavementMarking")]
        public List<PavementMarking> SeperatorPayItemHistory { get; set; }

        [XmlArray("ChevronPayItemHistory"), XmlArrayItem("PavementMarking")]
        public List<PavementMarking> ChevronPayItemHistory { get; set; }

        #region READONLY properties

        /// <summary>
        /// Falls back to the default name only when the assembly has no AssemblyCompany attribute;
        /// an empty attribute value is still used as it is.
        /// </summary>
        private string companyname
        {
            get
            {
                string result = "Renvoto";

                // Three statements on one line: read the attribute and, if one is present, replace
                // the default.
                var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false); var attribute = attributes.OfType<AssemblyCompanyAttribute>().FirstOrDefault(); if (attribute != null) { result = attribute.Company; }

                return result;
            }
        }

        private string productname
        {
            get
            {
                string result = "PMT";

                var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false); var attribute = attributes.OfType<AssemblyProductAttribute>().FirstOrDefault(); if (attribute != null) { result = attribute.Product; }

                return result;
            }
        }

        /// <summary>
        /// The file version is part of the config path, so a new build starts with default settings
        /// instead of reading the previous build's file.
        /// </summary>
        public string VersionName
        {
            get { return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion; }
        }

        private string AppDataFolderPath
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); }
        }

        #endregion

        /// <summary>
        /// writes the AppSettings to the config file
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                // create a serializer that converts an object to xml
                XmlSerializer SettingsSerializer = new XmlSerializer(typeof(AppSettings));

                // added serialization namespace to remove the default file headers...Just purty,that's all!
                XmlSerializerNamespaces SettingsSerializerNamespaces = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace keeps the xsi/xsd namespace
                // declarations out of the root element.
                SettingsSerializerNamespaces.Add("", "");

                // Directory.CreateDirectory builds every missing level, e.g.
                // AppData\company\product\1.2.0.0.
                string exportPath = string.Format(@"{0}\{1}\{2}\{3}", AppDataFolderPath, companyname, productname, VersionName);
                if (!Directory.Exists(exportPath))
                    Directory.CreateDirectory(exportPath);

                // create a file stream to write to the file
                // using() resoults in an auto dispose and flush when done. 
                using (StreamWriter SettingsFile = new StreamWriter(string.Format(@"{0}\{1}.config", exportPath, productname), false))
                {
                    // write the serialized AppSettings object to file
                    SettingsSerializer.Serialize(SettingsFile, this, SettingsSerializerNamespaces);
                    // The using block already disposes the writer, so this Close is redundant but
                    // does no harm.
                    SettingsFile.Close();
                }
            }
            catch ( Exception ex )
            {
                // Failures are logged and never thrown, so callers cannot tell whether the save
                // worked.
                Program.LogEx(ex);
            }
        }

        /// <summary>
        /// reads the Appsettings from the config file and updates this object's properties
        /// </summary>
        public void LoadSettings()
        {
            try
            {
                // This path must stay the same as the one built in SaveSettings, or saved settings
                // will never be found.
                string confiFile = string.Format(@"{0}\{1}\{2}\{3}\{4}.config", AppDataFolderPath, companyname, productname, VersionName, productname);
                // With no file present, every property keeps its current value, and the history
                // lists stay null unless they were set elsewhere.
                if (File.Exists(confiFile))
                {
                    // create a serializer that converts xml to an object
                    XmlSerializer SettingsFileSerializer = new XmlSerializer(typeof(AppSettings));

                    // using() resoults in an auto dispose and flush when done. 
                    using (var SettingsFileReader = new System.IO.StreamReader(confiFile))
                    {
                        // read the serialized AppSettings object from file
                        var appsettings = (AppSettings)SettingsFileSerializer.Deserialize(SettingsFileReader);
                        SettingsFileReader.Close();

                        // update local properties
                        PayItemDialogWidth = appsettings.PayItemDialogWidth;
                        // Every property is copied across; a new serialized property has to be
                        // added here as well, or it will be saved but never loaded back.
                        PayItemDialogHeight = appsettings.PayItemDialogHeight;
                        PayItemDialogLocation = appsettings.PayItemDialogLocation;
                        // The lists are taken from the deserialized object as they are; an element
                        // missing from the XML leaves the list null or empty.
                        StripePayItemHistory00 = appsettings.StripePayItemHistory00;
                        StripePayItemHistory01 = appsettings.StripePayItemHistory01;
                        StripePayItemHistory02 = appsettings.StripePayItemHistory02;
                        StripePayItemHistory03 = appsettings.StripePayItemHistory03;
                        StripePayItemHistory04 = appsettings.StripePayItemHistory04;
                        StripePayItemHistory05 = appsettings.StripePayItemHistory05;
                        SeperatorPayItemHistory = appsettings.SeperatorPayItemHistory;
                        ChevronPayItemHistory = appsettings.ChevronPayItemHistory;
                    }
                }
            }
            catch( Exception ex )
            {
                // A corrupt or unreadable file is logged and the current values are kept.
                Program.LogEx(ex);
            }
        }
    }
}
