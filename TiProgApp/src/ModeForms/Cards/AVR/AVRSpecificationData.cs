/*
 * Extends the shared card specification with internal EEPROM settings: a write flag, a read flag
 * and a file path for each direction. Each property setter stores a new value and calls
 * OnDataChange only when the value differs, so assigning the same value again does not signal a
 * change. Saving adds an IntEE element to the base class's Write and Read sections after the base
 * content. Parsing reads those same elements back after the base parsing has run.
 */
namespace TiProgApp.ModeForms.Cards.AVR
{
    using System.Diagnostics;
    using System.Xml;
    using Brivovo.HW.Shared.CommonLib;

    public class AVRSpecificationData : CardsSpecificationData
    {
        /// <summary>
        /// These flags turn the internal EEPROM step on for writing and for reading; each is saved
        /// as the enabled attribute of its own IntEE element.
        /// </summary>
        private bool m_writeIntEE;
        private bool m_readIntEE;

        /// <summary>
        /// The paths start as empty strings rather than null, so the save methods always have a
        /// string to write, even when no file was ever chosen.
        /// </summary>
        private string m_writeFilePath_IntEE = "";
        private string m_readFilePath_IntEE = "";

        public AVRSpecificationData()
        {
        }

        public AVRSpecificationData(ModeSelector.ModeSelectorNodeKey modeKey, string projectFilePath, XmlNode specificationNode)
            : base( modeKey, projectFilePath, specificationNode )
        {
        }

        public bool WriteIntEE
        {
            [DebuggerStepThrough]
            get { return m_writeIntEE; }
            set
            {
                // The comparison stops a repeated assignment of the same value, such as one made
                // while parsing, from raising OnDataChange.
                if (m_writeIntEE != value)
                {
                    m_writeIntEE = value;
                    OnDataChange();
                }
            }
        }

        public bool ReadIntEE
        {
            [DebuggerStepThrough]
            get { return m_readIntEE; }
            set
            {
                if (m_readIntEE != value)
                {
                    m_readIntEE = value;
                    OnDataChange();
                }
            }
        }

        public string WriteFilePath_IntEE
        {
            [DebuggerStepThrough]
            get { return m_writeFilePath_IntEE; }
            set
            {
                if (m_writeFilePath_IntEE != value)
                {
                    m_writeFilePath_IntEE = value;
                    OnDataChange();
                }
            }
        }

        public string ReadFilePath_IntEE
        {
            [DebuggerStepThrough]
            get { return m_readFilePath_IntEE; }
            set
            {
                if (m_readFilePath_IntEE != value)
                {
                    m_readFilePath_IntEE = value;
                    OnDataChange();
                }
            }
        }

        /// <summary>
        /// This writes an IntEE element with enabled="True" or "False" (from bool.ToString),
        /// followed by AbsFilePath and RelFilePath children, after whatever the base class wrote.
        /// The path is stored in both forms, and the relative one is computed against
        /// ProjectFolderPath.
        /// </summary>
        protected override void SaveXmlSection_Write(XmlWriter writer)
        {
            base.SaveXmlSection_Write(writer);

            // internal EE
            writer.WriteStartElement("IntEE");
            {
                writer.WriteAttributeString("enabled", WriteIntEE.ToString());
                writer.WriteStartElement("AbsFilePath");
                writer.WriteString(GetAbsolutePath(WriteFilePath_IntEE));
                writer.WriteEndElement();
                writer.WriteStartElement("RelFilePath");
                writer.WriteString(PathUtilz.GetRelativeFilePath(ProjectFolderPath, WriteFilePath_IntEE));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// This does the same as the write section, but for the read settings. It uses the same
        /// element names, so ParseXMLSpecification can read both sections with one helper.
        /// </summary>
        protected override void SaveXmlSection_Read(XmlWriter writer)
        {
            base.SaveXmlSection_Read(writer);

            // internal EE
            writer.WriteStartElement("IntEE");
            {
                writer.WriteAttributeString("enabled", ReadIntEE.ToString());
                writer.WriteStartElement("AbsFilePath");
                writer.WriteString(GetAbsolutePath(ReadFilePath_IntEE));
                writer.WriteEndElement();
                writer.WriteStartElement("RelFilePath");
                writer.WriteString(PathUtilz.GetRelativeFilePath(ProjectFolderPath, ReadFilePath_IntEE));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        protected override void ParseXMLSpecification(XmlNode specificationNode)
        {
            base.ParseXMLSpecification(specificationNode);
            // One flag serves both sections. ParseFilePath receives it by reference, and the value
            // left in it after each call becomes the matching enabled property.
            bool enabled = false;

            // section: Write
            {
                XmlNode writeNode = specificationNode.SelectSingleNode("Write");
                // When the specification has no Write node (and likewise no Read node below), the
                // matching properties keep their current values and are not reset.
                if (writeNode != null)
                {
                    // internal EE
                    WriteFilePath_IntEE = ParseFilePath(writeNode.SelectSingleNode("IntEE"), true, ref enabled);
                    WriteIntEE = enabled;
                }
            }
            // section: Read
            {
                XmlNode readNode = specificationNode.SelectSingleNode("Read");
                if (readNode != null)
                {
                    // internal EE
                    ReadFilePath_IntEE = ParseFilePath(readNode.SelectSingleNode("IntEE"), false, ref enabled);
                    ReadIntEE = enabled;
                }
            }
        }

    }
}
