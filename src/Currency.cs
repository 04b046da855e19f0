/*
 * Holds one quote with every field, including its display colours, kept as a string; the
 * DataContract and DataMember attributes let data-contract serialization read and write each
 * property.
 */
using System.Runtime.Serialization;

namespace Currencies
{
    [DataContract]
    public class Currency
    {
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string price { get; set; }
        [DataMember]
        public string change { get; set; }
        [DataMember]
        public string changePer { get; set; }
        [DataMember]
        public string tradeTime { get; set; }
        [DataMember]
        public string changeColor { get; set; }
        [DataMember]
        public string backgroundColor { get; set; }
    }
}
