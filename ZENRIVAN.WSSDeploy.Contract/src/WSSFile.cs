/*
 * Data contract for one file sent to the service: its name and its complete contents as a byte
 * array, so the whole file travels inside a single message.
 */
using System;
using System.Runtime.Serialization;

namespace ZENRIVAN.WSSDeploy.Contract
{
    [DataContract(Namespace = "http://vendor.example/WSSDeploy"), Serializable()]
    public class WSSFile
    {
        private string _name;
        private byte[] _content;

        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [DataMember]
        public byte[] Content
        {
            get { return _content; }
            set { _content = value; }
        }
    }
}
