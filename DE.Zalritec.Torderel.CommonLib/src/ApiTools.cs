using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using RestSharp;

namespace DE.Zalritec.Torderel.CommonLib
{
    /// <summary>
    /// Parameter formatting and response reading for the Torderel API classes. Bodies are read
    /// with Newtonsoft, so the models' DataContract/DataMember names apply.
    /// </summary>
    public static class ApiTools
    {
        /// <summary>
        /// Collections become comma-separated lists, everything else its invariant text.
        /// </summary>
        public static string ParameterToString(object obj)
        {
            if (obj is IEnumerable collection && !(obj is string))
                return string.Join(",", collection.Cast<object>().Select(ParameterToString));
            return Convert.ToString(obj, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// One pair per element for the "multi" collection format, otherwise a single pair.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> ParameterToKeyValuePairs(string collectionFormat, string name, object value)
        {
            if (collectionFormat == "multi" && value is IEnumerable collection && !(value is string))
                return collection.Cast<object>().Select(item => new KeyValuePair<string, string>(name, ParameterToString(item))).ToList();
            return new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(name, ParameterToString(value)) };
        }

        public static T Deserialize<T>(RestResponse response)
        {
            return (T)Deserialize(response, typeof(T));
        }

        /// <summary>
        /// An empty body gives null.
        /// </summary>
        public static object Deserialize(RestResponse response, Type type)
        {
            return JsonConvert.DeserializeObject(response.Content ?? "", type);
        }
    }
}
