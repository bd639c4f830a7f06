using DE.Zalritec.Torderel.CommonLib;
using System;

namespace DE.Zalritec.Torderel.ConnectorUI
{
    /// <summary>
    /// A failed processing step of a selected document; the message names the step.
    /// </summary>
    public class SelectDocumentException : ConnectorBaseException
    {
        public SelectDocumentException(string message, Exception innerException, ErrorContext errorContext)
            : base(message, innerException, errorContext)
        {
        }
    }
}
