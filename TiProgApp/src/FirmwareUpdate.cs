/*
 * Loads firmware from a signed XML file and exposes its version and body to the bootloader engine
 * through IFirmware. CreateFromXmlFile verifies the file's single XML signature against a public
 * key from the resources before it reads any value. It then builds a FirmwareVersion from the
 * major, minor and build nodes and keeps the trimmed body text. GetStream turns that text into a
 * new stream on each call, either as Intel hex or converted to binary.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

using Brivovo.HW.BootLoader.Engine;
using Brivovo.TiProg.Transport.Control;

namespace TiProgApp
{
    //! Firmware object kept in hex-file.
    public class FirmwareUpdate : IFirmware
    {
        //! Loads firmware data from specific file.
        static public IFirmware CreateFromXmlFile(String filePath)
        {   
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external resources referenced by the document are not fetched
            // during Load.
            xmlDoc.XmlResolver = null;
            // Whitespace must stay as written, because the signature digest covers the exact
            // document content and altered whitespace makes CheckSignature fail.
            xmlDoc.PreserveWhitespace = true;
            xmlDoc.Load(filePath);

		    //--- verify Xml Signature
		    CheckXmlSignature(xmlDoc, Resources.TiProgPublicKey);

            //--- get firmware revision
            const String firmwareVersionMajorXPath = "firmware/version/major";
		    XmlNode firmwareVersionMajorNode = xmlDoc.SelectSingleNode(firmwareVersionMajorXPath);
		    // A missing node gives a null from SelectSingleNode and throws here, and non-numeric
		    // text throws a FormatException, so a malformed file never yields a version.
		    int major = Convert.ToInt32(firmwareVersionMajorNode.InnerText);
            
		    const String firmwareVersionMinorXPath = "firmware/version/minor";
		    XmlNode firmwareVersionMinorNode = xmlDoc.SelectSingleNode(firmwareVersionMinorXPath);
		    int minor = Convert.ToInt32(firmwareVersionMinorNode.InnerText);

		    const String firmwareVersionBuildXPath = "firmware/version/build";
		    XmlNode firmwareVersionBuildNode = xmlDoc.SelectSingleNode(firmwareVersionBuildXPath);
		    int build = Convert.ToInt32(firmwareVersionBuildNode.InnerText);

		    FirmwareVersion firmwareVersion = new FirmwareVersion(major, minor, build);

		    //--- get firmware
		    const String firmwareBodyXPath = "firmware/body";
		    XmlNode firmwareBodyNode = xmlDoc.SelectSingleNode(firmwareBodyXPath);
		    // Whitespace around the body (a body on lines of its own) is no part of the firmware.
		    String hexBody = firmwareBodyNode.InnerText.Trim();
            return new FirmwareUpdate(firmwareVersion, hexBody);
        }

        //! Checks firmware file signature.
        static public void CheckXmlSignature(XmlDocument doc, byte[] publicKey)
        {
			// The key comes from a CSP blob, so ImportCspBlob needs the blob format, not XML or
			// PEM.
			RSACryptoServiceProvider rsaCryptoProvider = new RSACryptoServiceProvider();
			rsaCryptoProvider.ImportCspBlob(publicKey);

			SignedXml signedXml = new SignedXml(doc);

			XmlNodeList nodeList = doc.GetElementsByTagName("Signature");

			// Exactly one Signature element is accepted: none throws "no signature", two or more
			// throw "more than one signature".
			if (nodeList.Count <= 0)
			{
				throw new Exception(Resources.text_FirmwareNoSignature);
			}
			else if (nodeList.Count >= 2)
			{
				throw new Exception(Resources.text_FirmwareMoreThenOneSignature);
			}

			XmlElement elem = (XmlElement)nodeList[0];
		    signedXml.LoadXml(elem);
		    //---
		    bool bValid = signedXml.CheckSignature(rsaCryptoProvider);
		    if (!bValid)
		    {
			    throw new Exception(Resources.text_FirmwareNotValid);
		    }
        }

        /// <summary>
        /// Private, so every instance comes from CreateFromXmlFile and so has passed the signature
        /// check.
        /// </summary>
        FirmwareUpdate(FirmwareVersion version, String hexBody)
        {
            m_version = version;
            m_hexBody = hexBody;
        }

        //! Returns version of this firmware. 
        public virtual FirmwareVersion Version
        {
            get { return m_version; }
        }

        //! Opens stream to read firmware data
	    public virtual Stream GetStream()
	    {
		    UTF8Encoding utf8 = new UTF8Encoding();
		    // The body text is re-encoded as UTF-8 bytes on each call, so every caller gets its
		    // own stream positioned at the start.
		    Stream hexStream = new MemoryStream(utf8.GetBytes(m_hexBody));

		    // Intel hex records start with ':', so a body such as ":10000000..." is returned as
		    // hex text, and any other first character sends it to conversion.
		    if (m_hexBody[0] == ':')
		    {
			    // return hex-file stream
			    return hexStream;
		    }
		    else
		    {
			    // return bin-file stream
                using (hexStream)
                {
			        // The using block disposes the hex text stream once the conversion returns,
			        // and the caller receives the stream that the conversion produced.
			        return MiscUtils.ConvertFirmwareHexToBinary(hexStream);
                }
		    }
	    }

        //! Attributes
        private readonly FirmwareVersion m_version;
        private readonly String m_hexBody;
    }
}
