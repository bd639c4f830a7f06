/*
 * Property attribute holding a default value, which only the constructor assigns here, and a
 * separately settable ValueForAgentService for the agent service.
 */
using System;

namespace DE.Zalritec.Torderel.Configuration
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class DefaultValue : Attribute
    {
        public DefaultValue(object value)
        {
            Value = value;
        }

        public virtual object Value { get; private set; }

        public object ValueForAgentService { get; set; }
    }
}
