/*
 * Plain holder for a workflow's id, status and customer identifier.
 */
namespace TorderelConnectorService.Model;

public class WorkflowInformation
{
    public string       WorkflowId         { get; set; }
    public string       Status             { get; set; }
    public string       CustomerIdentifier { get; set; }
    public WorkflowInformation()
    {
       
    }
}
