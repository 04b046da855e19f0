using System.Runtime.Serialization;

namespace Currencies
{
    /// <summary>
    /// A row of the currency and edit lists: the text shown and its stripe colour, held as strings.
    /// </summary>
    [DataContract]
    public class CurrencyEditItem
    {
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string backgroundColor { get; set; }
    }
}
