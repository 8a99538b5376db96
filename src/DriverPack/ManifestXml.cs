/*
 * Writes a driver pack manifest as XML to the path given at construction. WriteFile opens the
 * document and the root element with its schema attributes. WriteInfo then adds the title,
 * creation time, author and generator details. WriteIncludedSoftPaq lists each result whose status
 * is Ok, with its number, vendor version and inf directories. Each helper closes every element it
 * opens, so the calls must stay in this order between the root's start and end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace IXVEVO.Manageability.Core.DriverPack
{
    public class DriverPackManifestXml
    {
        private String _path;

        public DriverPackManifestXml(String path)
        {
            _path = path;
        }

        public void WriteFile(String driverPackName, List<AnalyzeResult> analyzeResultList)
        {
            // XmlTextWriter creates or overwrites the file and, with default settings, writes
            // without indentation.
            using (XmlWriter xmlWriter = new XmlTextWriter(_path, System.Text.Encoding.UTF8))
            {
                xmlWriter.WriteStartDocument();

                xmlWriter.WriteStartElement("HPDriverPack");
                xmlWriter.WriteAttributeString("schemaVersion", "1.0");
                // Declares the xsi prefix so that the next attribute, noNamespaceSchemaLocation,
                // is written in that namespace.
                xmlWriter.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                xmlWriter.WriteAttributeString("xsi", "noNamespaceSchemaLocation", null, Constants.ManifestSchemaFileName);

                WriteInfo(xmlWriter, driverPackName);
                WriteIncludedSoftPaq(xmlWriter, analyzeResultList);

                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndDocument();

                xmlWriter.Flush();
                xmlWriter.Close();
            }
        }

        private void WriteInfo(XmlWriter xmlWriter, String driverPackName)
        {
            #region Info element            
            xmlWriter.WriteStartElement("Info");
            xmlWriter.WriteStartElement("DriverPackTitle");
            xmlWriter.WriteString(driverPackName);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("CreatedTime");
            // Local time to the second with no zone offset; SpecifyKind only relabels the kind and
            // leaves the value unchanged.
            xmlWriter.WriteString(DateTime
                .SpecifyKind(DateTime.Now, DateTimeKind.Local)
                .ToString("yyyy-MM-ddTHH:mm:ss"));
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("Author");
            xmlWriter.WriteString(Constants.Author);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("GeneratedBy");
            xmlWriter.WriteStartElement("Tool");
            xmlWriter.WriteString("IXVEVO Driver Pack Builder");
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("Version");
            // The version number of the assembly running this code.
            xmlWriter.WriteString(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
            #endregion
        }

        private void WriteIncludedSoftPaq(XmlWriter xmlWriter, List<AnalyzeResult> analyzeResultList)
        {
            xmlWriter.WriteStartElement("IncludedSoftPaq");

            // Only results with status Ok are listed; all others are left out of the manifest.
            var validPaqs = analyzeResultList.Where(x => x.Status.Equals(AnalyzeStatus.Ok));
            foreach (var validPaq in validPaqs)
            {
                xmlWriter.WriteStartElement("SoftPaq");

                xmlWriter.WriteStartElement("SoftPaqNumber");
                xmlWriter.WriteString(validPaq.GetId());
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("SoftPaqTitle");
                xmlWriter.WriteString("Put CVA US Title here");
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("Version");
                // Each listed result must have a parsed Cva with a General section, because
                // VendorVersion is read directly.
                xmlWriter.WriteString(validPaq.Cva.General.VendorVersion);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("IncludedDir");
                // Writes one Dir element per inf path; an empty InfPaths still writes an empty
                // IncludedDir element.
                foreach (var includedDirPath in validPaq.InfPaths)
                {
                    xmlWriter.WriteStartElement("Dir");
                    xmlWriter.WriteString(includedDirPath);
                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();

                // Closes SoftPaq; the line above closes IncludedDir.
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }
    }
}
