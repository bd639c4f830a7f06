/*
 * Exception that signals a missing document. It has the usual four constructors, including the
 * protected serialization constructor that goes with the Serializable attribute for runtime
 * serialization.
 */
using System.Runtime.Serialization;
using System;

namespace TorderelConnectorService.Exceptions;

[Serializable]
public class DocumentNotFoundException : Exception
{
    public DocumentNotFoundException()
    {
    }

    public DocumentNotFoundException(string message) : base(message)
    {
    }

    public DocumentNotFoundException(string message, Exception innerException) : base(message, innerException)
    {
    }

    protected DocumentNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
}
