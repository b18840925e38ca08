using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TACLibrary.ARR
{
    // Reads the Command Console sample file (.ARR) beside a data file.
    public class ARRFileReader
    {
        #region Attributes

        // Each UserAttribute's Name with its Value text, and the first PhysicalArray's ProbeArrayType as the chip type;
        // null (and a null chip type) when there is no sample file.
        public Dictionary<string, string> GetAttributes(string file, string sketch, out string chipType)
        {
            chipType = null;

            string arrFile = ARRFileReader.FindARRFile(file);
            if (arrFile == null)
            {
                return null;
            }

            XDocument document = XDocument.Load(arrFile);

            XElement physicalArray = document.Descendants().FirstOrDefault(e => e.Name.LocalName == "PhysicalArray");
            if (physicalArray != null)
            {
                chipType = (string)physicalArray.Attribute("ProbeArrayType");
            }

            var attributes = new Dictionary<string, string>();
            foreach (XElement userAttribute in document.Descendants().Where(e => e.Name.LocalName == "UserAttribute"))
            {
                string name = (string)userAttribute.Attribute("Name");
                XElement value = userAttribute.Elements().FirstOrDefault(e => e.Name.LocalName == "Value");
                if (!string.IsNullOrEmpty(name) && value != null)
                {
                    attributes[name] = value.Value;
                }
            }
            return attributes;
        }

        #endregion

        #region Helpers

        private static string FindARRFile(string file)
        {
            foreach (string extension in new[] { ".ARR", ".arr" })
            {
                string arrFile = Path.ChangeExtension(file, extension);
                if (File.Exists(arrFile))
                {
                    return arrFile;
                }
            }
            return null;
        }

        #endregion
    }
}
