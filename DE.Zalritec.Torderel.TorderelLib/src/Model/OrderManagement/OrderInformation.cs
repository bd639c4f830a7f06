/*
 * Plain holder for an order's responsible, partner and client-responsible IDs, without logic.
 */
namespace DE.Zalritec.Torderel.TorderelLib.Model.OrderManagement
{
    public class OrderInformation
    {
        public string ResponsibleId1 { get; set; }
        public string ResponsibleId2 { get; set; }
        public string PartnerId { get; set; }
        public string ClientResponsibleId { get; set; }
    }
}
