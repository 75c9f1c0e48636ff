/*
 * Batch of WSSFile items passed to the copy operations.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace ZENRIVAN.WSSDeploy.Contract
{
    [DataContract(Namespace = "http://vendor.example/WSSDeploy")]
    public class WSSFiles
    {
        /// <summary>
        /// DataContractSerializer skips this constructor when deserializing, so a received Files
        /// can still be null.
        /// </summary>
        public WSSFiles()
        {
            Files = new List<WSSFile>();
        }

        private List<WSSFile> _files;
        [DataMember]
        public List<WSSFile> Files
        {
            get { return _files; }
            set { _files = value; }
        }
    }

}
