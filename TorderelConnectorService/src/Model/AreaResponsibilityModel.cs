/*
 * Pairs an employee id with the names of that employee's areas of responsibility.
 */
using System.Collections.Generic;

namespace TorderelConnectorService.Model
{
    public class AreaResponsibilityModel
    {
        public string EmployeeId { get; set; }
        public IEnumerable<string> AreaOfResponsibilityNames { get; set; }
    }
}
