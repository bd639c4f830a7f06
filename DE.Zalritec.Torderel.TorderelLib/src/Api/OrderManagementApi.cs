/*
 * Looks up one order by order number and creation year through the order-management REST client.
 * It checks the response, then copies the responsible, partner and client-responsible ids of the
 * single matching record into an OrderInformation. No match or several matches yield an empty
 * OrderInformation.
 */
using System.Collections.Generic;
using log4net;
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.TorderelLib.Model.OrderManagement;
using Newtonsoft.Json;
using RestSharp;

namespace DE.Zalritec.Torderel.TorderelLib.Api;

public class OrderManagementApi(TorderelConnectionFactory connectionFactory)
{
    private readonly TorderelConnectionFactory connectionFactory = connectionFactory;

    private static readonly ILog log = LogManager.GetLogger(typeof(OrderManagementApi));

    public OrderInformation GetOrder(string orderId, string year)
    {
        var localVarPath = "/orders";

        var queryParams = new List<KeyValuePair<string, string>>();

        // For orderId "4711" and year "2023" this builds "order_number eq 4711 and creation_year
        // eq 2023".
        var filterValue = "order_number eq " + orderId + " and creation_year eq " + year;
        
        queryParams.AddRange(ApiTools.ParameterToKeyValuePairs("", "filter", filterValue));
        
        var localVarRequest = new RestRequest(localVarPath, Method.Get);

        foreach (var queryParameter in queryParams)
        {
            localVarRequest.AddQueryParameter(queryParameter.Key, queryParameter.Value);
        }

        var localVarResponse = connectionFactory.GetOrderManagementClient().Execute<dynamic>(localVarRequest);

        // Validation runs before parsing, so Content is only deserialized once Validate has
        // returned.
        TorderelResponseValidator.Validate(localVarResponse);

        // Parsed as dynamic JSON, so Count and indexing below assume the body is an array.
        dynamic response = JsonConvert.DeserializeObject(localVarResponse.Content);

        if (response == null || response.Count <= 0)
        {
            log.Debug("no data returned");
            return new OrderInformation();
        }

        // Several matches are treated like no match, but logged as a warning.
        if (response.Count > 1)
        {
            log.Warn("Found more than one order for " + orderId + " and " + year);
            return new OrderInformation();
        }

        // Count is exactly one here; the ?. only covers a null element, leaving all ids null.
        return new OrderInformation
        {
            ResponsibleId1 = response[0]?.order_responsible1_id,
            ResponsibleId2 = response[0]?.order_responsible2_id,
            PartnerId = response[0]?.order_partner_id,
            ClientResponsibleId = response[0]?.client_responsible_id
        };
    }
}
