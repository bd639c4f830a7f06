namespace TorderelConnectorService
{
    public partial class DocumentApi
    {
    }
}
