using System;
using System.Collections.Generic;
using DE.Zalritec.Torderel.TorderelLib.Model;
using RestSharp;

namespace DE.Zalritec.Torderel.TorderelLib.Api
{
    /// <summary>
    ///     Allows access to TORDEREL employees for a given organization or establishment.
    ///     If a TORDEREL account is linked to an organization, then the established
    ///     it belongs to are explicitly included. Establishments will be included as needed.
    ///     Allows creating, retrieving, updating, and deleting of TORDEREL employees.
    /// </summary>
    /// <remarks>
    ///     Scopes: spr.benutzer:basis.readonly spr.firmenname:basis.readonly
    /// </remarks>
    public class EmployeeApi
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="EmployeeApi" /> class
        ///     using Configuration parameters.
        /// </summary>
        /// <param name="connectionFactory"></param>
        /// <returns></returns>
        public EmployeeApi(TorderelConnectionFactory connectionFactory) => this.connectionFactory = connectionFactory;

        private readonly TorderelConnectionFactory connectionFactory;


        /// <summary>
        ///     Retrieves details of the employee identified by employeeId.
        /// </summary>
        /// <param name="employeeId">ID of the employee</param>
        /// <param name="select">
        ///     Optional. Allows you to return one to many standard columns plus optionally
        ///     ,custom columns. Only supported column names are returned. All values are case sensitive.
        ///     For a full list of attributes that you can query, click Supported attributes below. ...(optional)
        /// </param>
        /// <returns>Employee</returns>
        public Employee EmployeesEmployeeIdGet(string employeeId, string select = null)
        {
            // verify the required parameter 'employeeId' is set
            if (string.IsNullOrEmpty(employeeId))
                throw new ArgumentException("employeeId must not be null or empty");

            var localVarPath = "/employees/{employee-id}";

            var localVarRequest = new RestSharp.RestRequest(localVarPath, RestSharp.Method.Get);

            localVarRequest.AddHeader("Accept", "application/json; charset=utf-8");
            localVarRequest.AddUrlSegment("employee-id", employeeId);
            // A null select omits the parameter so the service returns its default columns.
            if (select != null)
                localVarRequest.AddQueryParameter("select", select);

            // make the HTTP request
            var localVarResponse = connectionFactory.GetMasterDataApiClient().Execute<object>(localVarRequest);

            TorderelResponseValidator.Validate(localVarResponse);
            return DE.Zalritec.Torderel.CommonLib.ApiTools.Deserialize<Employee>(localVarResponse);
        }

        /// <summary>
        ///     Retrieves the active employees of an organization, optionally restricted to an establishment.
        /// </summary>
        /// <param name="organizationId">ID of the organization</param>
        /// <param name="establishmentId">ID of the establishment (optional)</param>
        /// <returns>List of employees</returns>
        public List<Employee> GetEmployees(string organizationId, string establishmentId)
        {
            // verify the required parameter 'organizationId' is set
            if (string.IsNullOrEmpty(organizationId))
                throw new ArgumentException("organizationId must not be null or empty");

            var localVarPath = "/employees";

            var localVarRequest = new RestSharp.RestRequest(localVarPath, RestSharp.Method.Get);
            localVarRequest.AddHeader("Accept", "application/json; charset=utf-8");
            // Only active employees are ever returned; the organization filter is always present
            // because organizationId was checked above.
            var filter = "status eq active and organization_id eq " + organizationId;
            // An empty or null establishmentId widens the result to the whole organization rather
            // than failing.
            if (!string.IsNullOrEmpty(establishmentId))
                filter += " and establishment_id eq " + establishmentId;
            localVarRequest.AddQueryParameter("filter", filter);

            // make the HTTP request
            var localVarResponse = connectionFactory.GetMasterDataApiClient().Execute<object>(localVarRequest);

            TorderelResponseValidator.Validate(localVarResponse);

            return DE.Zalritec.Torderel.CommonLib.ApiTools.Deserialize<List<Employee>>(localVarResponse);
        }
    }
}
