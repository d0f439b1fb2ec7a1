/*
 * JoinRequest bundles a sender, a game pass and an action, either as bracket-replaced XML via
 * ToString or as URL-encoded form fields via ToPhpString.
 */
using System.Net;
using System.Xml.Serialization;

namespace LORDELIO
{
    public class JoinRequest
    {
        public string sender = "";
        public string gamePass = "";
        public string action = "";

        public JoinRequest() { }
        public JoinRequest(string _sender, string _gamePass, string _action)
        {
            sender = _sender;
            gamePass = _gamePass;
            action = _action;
        }

        #region To***
        /// <summary>
        /// Each value is URL-encoded and each pair starts with &amp;, so the result can be appended
        /// directly to an existing query string.
        /// </summary>
        public string ToPhpString()
        {
            return "&sender=" + WebUtility.UrlEncode(sender) + "&gamePass=" + WebUtility.UrlEncode(gamePass) + "&action=" + WebUtility.UrlEncode(action);
        }
        public override string ToString()
        {
            return XmlFunctions.XmlSerialize(this,null,true);
        }
        #endregion
    }
}
