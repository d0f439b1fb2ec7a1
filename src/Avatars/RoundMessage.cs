/*
 * Wraps another object as its type name plus an escaped XML payload, so it can travel as one
 * message, and Process turns the payload back into that type.
 */
using System;
using System.Xml.Serialization;
using System.IO;

namespace LORDELIO
{
    public class RoundMessage
    {
        public int packet=0;
        public int totPackets=0;
        public string type;
        public string info;

        #region Constructors
        public RoundMessage() { }
        public RoundMessage(string _type, string _info)
        {
            Initialize(_type,_info);
        }
        public RoundMessage(Object obj)
        {
            Initialize(obj);
        }
        #endregion Constructors

        #region Initialize
        public void Initialize(Object obj)
        {
            type = obj.GetType().ToString();
            totPackets = 1;
            // obj.ToString() is expected to be bracket-replaced XML. Literal % and ^ become
            // character references first, so ( and ) can then take over % and ^ on their own:
            // (a)50%(/a) ends up as %a^50&#37;%/a^.
            info = obj.ToString().Replace("%", "&#37;").Replace("^", "&#94;").Replace("(", "%").Replace(")", "^");
            packet = 1;
        }
        public void Initialize(string _type, string _info)
        {
            type = _type;
            info = _info;
            totPackets = 1;
            packet = 1;
        }
        #endregion Initialize

        #region Returns
        public override string ToString()
        {
            return XmlFunctions.XmlSerialize(this, null, true);
        }

        /// <summary>
        /// Matches the full type name recorded by Initialize, turns % and ^ back into &lt; and
        /// &gt;, and deserialises. The XML parser then turns the references back into % and ^.
        /// Other type names are ignored.
        /// </summary>
        public void Process(int _seqID, string _sender, string _time)
        {
            switch (type)
            {
                case ("LORDELIO.GameDataSave"):
                    {
                        GameDataSave data = (GameDataSave)XmlFunctions.XmlDeserialize(typeof(GameDataSave), new StringReader(info.Replace("%", "<").Replace("^", ">")));
                        break;
                    }
                case ("LORDELIO.Chat"):
                    {
                        Chat chat = (Chat)XmlFunctions.XmlDeserialize(typeof(Chat), new StringReader(info.Replace("%", "<").Replace("^", ">")));
                        break;
                    }
            }
        }
        #endregion Returns
    }
}
