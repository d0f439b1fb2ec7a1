/*
 * XmlFunctions converts objects to and from XML text with XmlSerializer and also offers UTF-8
 * Base64 helpers. Both deserialise overloads read through one XmlReader configured to prohibit
 * DTDs and resolve nothing external. XmlSerialize can also write a file and can swap tag brackets
 * for parentheses, the transport form the message classes use. The Base64 helpers report failures
 * to GameData.console and return an empty string instead of throwing.
 */
using System.IO;
using System;
using Microsoft.Xna.Framework;
using System.Text;
using System.Xml;

namespace LORDELIO
{
    public class XmlFunctions
    {
        public static object XmlDeserialize(System.Type t, StringReader s)
        {
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(t);
            return xmlSerializer.Deserialize(CreateSafeReader(s));
        }
        public static object XmlDeserialize(System.Type t, StreamReader s)
        {
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(t);
            return xmlSerializer.Deserialize(CreateSafeReader(s));
        }
        /// <summary>
        /// With ProhibitDtd set, a document containing a DOCTYPE throws XmlException, and the null
        /// XmlResolver leaves external references unresolved.
        /// </summary>
        private static XmlReader CreateSafeReader(TextReader s)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ProhibitDtd = true;
            settings.XmlResolver = null;
            return XmlReader.Create(s, settings);
        }
        /// <summary>
        /// Serialises into memory for the return value. When filename is given, it serialises a
        /// second time directly to that file, replacing its contents. The in-memory bytes are read
        /// back as UTF-8.
        /// </summary>
        public static string XmlSerialize(object o, string filename, bool replaceXmlBrackets)
        {
            System.Xml.Serialization.XmlSerializer writer = new System.Xml.Serialization.XmlSerializer(o.GetType());

            System.IO.MemoryStream xmlStream = new System.IO.MemoryStream();
            writer.Serialize(xmlStream, o);

            if(filename!=null){
                System.IO.StreamWriter file = new System.IO.StreamWriter(filename);
                writer.Serialize(file, o);
                file.Close();
            }

            string xml = UTF8ByteArrayToString(xmlStream.ToArray());
            if (replaceXmlBrackets)
            {
                // the text's own brackets become character references, so that only the tags' turn back into < >
                xml = xml.Replace("(", "&#40;").Replace(")", "&#41;");
                xml = xml.Replace("<", "(");
                xml = xml.Replace(">", ")");
            }
            return xml;
        }

        /// <summary>
        /// Encodes the UTF-8 bytes of data, so "hi" becomes "aGk=". A null input raises an
        /// exception that is caught, and the method returns an empty string.
        /// </summary>
        public static string base64Encode(string data)
        {
            try
            {
                byte[] encData_byte = new byte[data.Length];
                encData_byte = System.Text.Encoding.UTF8.GetBytes(data);
                string encodedData = System.Convert.ToBase64String(encData_byte);
                return encodedData;
            }
            catch (Exception e)
            {
                GameData.console.AddMessage("Error in base64Encode" + e.Message);
                return "";
            }
        }
        /// <summary>
        /// A default UTF8Encoding turns invalid byte sequences into replacement characters instead
        /// of throwing.
        /// </summary>
        private static string UTF8ByteArrayToString(byte[] characters)
        {
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            string constructedString = encoding.GetString(characters,0,characters.Length);
            return constructedString;
        }

        /// <summary>
        /// Reverses base64Encode. Invalid Base64 raises FormatException, which is logged and turned
        /// into an empty string, the same result that empty input gives.
        /// </summary>
        public static string base64Decode(string data)
        {
            try
            {
                System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
                System.Text.Decoder utf8Decode = encoder.GetDecoder();

                byte[] todecode_byte = System.Convert.FromBase64String(data);
                int charCount = utf8Decode.GetCharCount(todecode_byte, 0, todecode_byte.Length);
                char[] decoded_char = new char[charCount];
                utf8Decode.GetChars(todecode_byte, 0, todecode_byte.Length, decoded_char, 0);
                string result = new String(decoded_char);
                return result;
            }
            catch (Exception e)
            {
                GameData.console.AddMessage("Error in base64Decode" + e.Message);
                return "";
            }
        }
        private static Byte[] StringToUTF8ByteArray(String pXmlString)
        {
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            Byte[] byteArray = encoding.GetBytes(pXmlString);
            return byteArray;
        }
    }
}
