using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace FileInspection
{
    /// <summary>
    /// Keeps DistSettings.xml encrypted on disk. The settings element is replaced by a TripleDES
    /// EncryptedData element, the same way TextToDataTable.EncryptXML does it, and put back in
    /// place only long enough for the file to be read. A file that is already plain is left as
    /// it is on decrypt, so a file left decrypted by a failed read is still read on the next run.
    /// </summary>
    class EncryptDecryptSettings
    {
        static readonly byte[] settingsKey =
        {
            0x46, 0x49, 0x2D, 0x44, 0x69, 0x73, 0x74, 0x53, 0x65, 0x74, 0x74, 0x69,
            0x6E, 0x67, 0x73, 0x2D, 0x4B, 0x65, 0x79, 0x2D, 0x32, 0x30, 0x32, 0x36
        };

        public void SetEncryptSchedular(string filePath)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            xmldoc.Load(filePath);
            XmlElement settings = xmldoc.DocumentElement;
            if (settings == null || settings.LocalName == "EncryptedData")
                return;

            using (TripleDES tdes = new TripleDESCryptoServiceProvider { Key = settingsKey })
            {
                EncryptedXml eXml = new EncryptedXml(xmldoc);
                EncryptedData encData = new EncryptedData();
                encData.Type = EncryptedXml.XmlEncElementUrl;
                encData.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncTripleDESUrl);
                encData.CipherData = new CipherData(eXml.EncryptData(settings, tdes, false));
                EncryptedXml.ReplaceElement(settings, encData, false);
            }
            xmldoc.Save(filePath);
        }

        public void SetDecryptSchedular(string filePath)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            xmldoc.Load(filePath);
            XmlElement encryptedElement = xmldoc.GetElementsByTagName("EncryptedData")[0] as XmlElement;
            if (encryptedElement == null)
                return;

            EncryptedData edElement = new EncryptedData();
            edElement.LoadXml(encryptedElement);
            EncryptedXml exml = new EncryptedXml();
            using (TripleDES tdes = new TripleDESCryptoServiceProvider { Key = settingsKey })
            {
                exml.ReplaceData(encryptedElement, exml.DecryptData(edElement, tdes));
            }
            xmldoc.Save(filePath);
        }
    }
}
