/*
 * MessageQue wraps a list of MessageRecord objects for XML transfer. Its ToString keeps real angle
 * brackets rather than parentheses.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace LORDELIO
{
    public class MessageQue
    {
        public List<MessageRecord> messages = new List<MessageRecord>();

        public MessageQue(){
            
        }
        
        #region To****
        public override string ToString()
        {
            return XmlFunctions.XmlSerialize(this,null,false);
        }
        #endregion
    }
}
