/*
 * Copies an exception into the shared CurrentContext. It clears earlier errors and stores the
 * message. It adds the correlation token for API v2 error exceptions and the error context for
 * connector exceptions; the two type checks are independent.
 */
using DE.Zalritec.Torderel.ConnectorUI;
using DE.Zalritec.Torderel.TelbeLia.Exceptions;
using System;
using TorderelConnectorService.Login;
using TorderelConnectorService;
using DE.Zalritec.Torderel.Configuration;
using DE.Zalritec.Torderel.CommonLib;

namespace DE.Zalritec.Torderel.ConnectorUI
{
    public static class ContextHelper
    {

        public static void PopulateCurrentContext(Exception e)
        {
            CurrentContext.ClearErrors();
            CurrentContext.LastError = e.Message;

            if (e is LorreTixApiv2ErrorModelException lorreTixApiv2ErrorModelException)
            {
                // Error may be null, and then the stored correlation token is null too.
                CurrentContext.CorrelationToken = lorreTixApiv2ErrorModelException.Error?.CorrelationToken;
            }
            if(e is ConnectorBaseException connectorBaseException)
            {
                CurrentContext.ErrorContext = connectorBaseException.ErrorContext;
            }
        }
    }
}
