/*
 * Chat holds a message with sender, recipient and text in public fields, so XmlSerializer can
 * round-trip it. The shorter constructors take the sender from NetworkFunctions.curUserName, and
 * ToString produces bracket-replaced XML for RoundMessage to carry.
 */
using System.Xml.Serialization;
using System.Linq;

namespace LORDELIO
{
    public class Chat
    {
        public string from = "";
        public string to = "";
        public string message = "";

        public Chat() { }
        public Chat(string _message)
        //sender to all
        {
            Initialize(NetworkFunctions.curUserName, "", _message);
        }
        public Chat(string _to, string _message)
        //sender to specific all
        {
            Initialize(NetworkFunctions.curUserName, _to, _message);
        }
        public Chat(string _from, string _to, string _message)
        //specified from to specified all
        {
            Initialize(_from, _to, _message);
        }

        public void Initialize(string _from, string _to, string _message)
        {
            message = _message;
            from = _from;
            to = _to;
        }
        #region ToString()
        public override string ToString()
        {
            return XmlFunctions.XmlSerialize(this, null, true);            
        }
        /// <summary>
        /// Display form: sender "p1" with message "hi" gives "p1: hi". The recipient is not shown.
        /// </summary>
        public string ToChatMessage()
        {
            return from + ": " + message;
        }
        #endregion
    }
}
