using System;
using DE.Zalritec.Torderel.CommonLib;

namespace DE.Zalritec.Torderel.TelbeLia.Exceptions;

/// <summary>
/// Marker type for failures in API v2 calls. Each constructor passes its arguments unchanged to
/// LorreTixException.
/// </summary>
public class LorreTixApiv2Exception : LorreTixException
{
    public LorreTixApiv2Exception(ErrorContext ctx) : base(ctx)
    {
    }
    
    public LorreTixApiv2Exception(string message, ErrorContext ctx) : base(message, ctx)
    {
    }

    public LorreTixApiv2Exception(string message, Exception innerException, ErrorContext ctx) : base(message, innerException, ctx)
    {
    }

}
