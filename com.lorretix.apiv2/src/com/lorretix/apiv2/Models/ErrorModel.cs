using System.Collections.Generic;
using System.Runtime.Serialization;

namespace com.lorretix.apiv2.Models
{
    /// <summary>
    /// The body of an API v2 error answer: an error code (Context, e.g. "WFE00019"), a text, the
    /// token to quote to support, and the rejected fields.
    /// </summary>
    [DataContract]
    public class ErrorModel
    {
        [DataMember(Name = "context")]
        public string Context { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "correlationToken")]
        public string CorrelationToken { get; set; }

        [DataMember(Name = "violations")]
        public List<Violation> Violations { get; set; }
    }

    [DataContract]
    public class Violation
    {
        [DataMember(Name = "property")]
        public string Property { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }
    }
}
