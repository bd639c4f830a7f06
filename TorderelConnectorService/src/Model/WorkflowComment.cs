/*
 * Carries one workflow comment with its timestamp as text and a person's name and mail address.
 */
namespace TorderelConnectorService.Model
{
    public class WorkflowComment
    {
        public string Timestamp { get; set; }
        public string Comment { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Mailaddress { get; set; }
    }
}
