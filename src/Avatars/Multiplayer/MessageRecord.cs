/*
 * MessageRecord holds one queued message with its sequence number, sender and time. ToString
 * serialises it as plain XML.
 */
using System.Net;
using System.Xml.Serialization;

namespace LORDELIO
{
    public class MessageRecord
    {
        public int seqID;
        public string sender;
        public string time;
        public string message;

        public MessageRecord(){
            
        }
        public MessageRecord(string _sender, string _message){
            sender = _sender;
            message = _message;
        }
        #region To****
        /// <summary>
        /// seqID is written as a plain number without encoding, and time is not included.
        /// </summary>
        public string ToPhpString(){
            return "&seqID=" + seqID + "&sender=" + WebUtility.UrlEncode(sender) + "&message=" + WebUtility.UrlEncode(message);
        }
        public override string ToString()
        {
            return XmlFunctions.XmlSerialize(this,null,false);
        }
        #endregion
    }
}
