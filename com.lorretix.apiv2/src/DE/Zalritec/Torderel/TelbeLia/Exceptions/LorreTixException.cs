using System;
using DE.Zalritec.Torderel.CommonLib;

namespace DE.Zalritec.Torderel.TelbeLia.Exceptions;

/// <summary>
/// Root of this library's exceptions. Every constructor requires an ErrorContext.
/// </summary>
public class LorreTixException : ConnectorBaseException
{
    /// <summary>
    /// Returns the base exception's message text, bypassing any override of Message in derived
    /// types such as LorreTixApiv2ErrorModelException.
    /// </summary>
    public string MessageWithoutSuffix
    {
        get
        {
            return base.Message;
        }
    }

    public LorreTixException(ErrorContext ctx) : base(ctx)
    {
    }
    
    public LorreTixException(string message, ErrorContext ctx) : base(message, ctx)
    {
    }

    public LorreTixException(string message, Exception innerException, ErrorContext ctx) : base(message, innerException, ctx)
    {
    }
}
