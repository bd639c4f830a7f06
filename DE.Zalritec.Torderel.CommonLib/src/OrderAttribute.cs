/*
 * Attribute that holds one integer order for a field, allowed once per field and marked as
 * inherited.
 */
using System;

namespace DE.Zalritec.Torderel.CommonLib
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class OrderAttribute : Attribute
    {
        public int Order { get; set; }

        public OrderAttribute(int order)
        {
            Order = order;
        }
    }
}
