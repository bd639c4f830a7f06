/*
 * Reflects over a type's public properties and pairs each one with its RegistryAttribute or
 * DefaultValue, dropping those without one; GetPropertiesWithRegistryAttribute keeps just the
 * properties from the first query.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DE.Zalritec.Torderel.Configuration.Attributes
{
    public static class AttributeTools
    {
        public static IEnumerable<KeyValuePair<PropertyInfo, RegistryAttribute>> GetPropertiesAndAttributes<T>()
        {
            return typeof(T).GetProperties()
                .Select(property => new KeyValuePair<PropertyInfo, RegistryAttribute>(property, property.GetCustomAttribute<RegistryAttribute>(false)))
                .Where(pair => pair.Value != null)
                .ToList();
        }

        public static IEnumerable<KeyValuePair<PropertyInfo, DefaultValue>> GetPropertiesAndDefaultValue<T>()
        {
            // GetCustomAttribute<DefaultValue> also matches subclasses such as DefaultValueList;
            // ToList fixes the result so repeated enumeration does not reflect again.
            return typeof(T).GetProperties()
                .Select(property => new KeyValuePair<PropertyInfo, DefaultValue>(property, property.GetCustomAttribute<DefaultValue>(false)))
                .Where(pair => pair.Value != null)
                .ToList();
        }

        public static IEnumerable<PropertyInfo> GetPropertiesWithRegistryAttribute<T>()
        {
            return GetPropertiesAndAttributes<T>().Select(pair => pair.Key).ToList();
        }
    }
}
