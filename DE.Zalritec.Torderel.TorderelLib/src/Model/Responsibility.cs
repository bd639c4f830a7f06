using System.Runtime.Serialization;

namespace DE.Zalritec.Torderel.TorderelLib.Model
{
    /// <summary>
    /// An employee's area of responsibility for a client.
    /// </summary>
    [DataContract]
    public class Responsibility
    {
        [DataMember(Name = "employee_id", EmitDefaultValue = false)]
        public string EmployeeId { get; set; }

        [DataMember(Name = "area_of_responsibility_name", EmitDefaultValue = false)]
        public string AreaOfResponsibilityName { get; set; }
    }
}
