/*
 * Extension methods that convert any object to JSON and JSON back to T with JavaScriptSerializer.
 * ToJson registers a converter that leaves out properties that are null or marked ScriptIgnore.
 * FromJson uses the serializer's default rules.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Script.Serialization;

namespace JSON.Namespace
{
    public static class JSONHelper
    {
        public static string ToJson(this object obj)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            serializer.RegisterConverters(new[] { new NullPropertiesConverter() });
            return serializer.Serialize(obj);
        }

        public static T FromJson<T>(this string input)
        {
            var serializer = new JavaScriptSerializer();
            return serializer.Deserialize<T>(input);
        }

        /// <summary>
        /// Applies only to the types listed in SupportedTypes; objects of other types are
        /// serialized the default way.
        /// </summary>
        private class NullPropertiesConverter : JavaScriptConverter
        {
            public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer)
            {
                throw new NotSupportedException();
            }

            public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer)
            {
                Dictionary<string, object> result = new Dictionary<string, object>();
                PropertyInfo[] properties = obj.GetType().GetProperties();
                foreach (PropertyInfo property in properties)
                {
                    // The inherit flag also finds ScriptIgnore declared on base-class versions of
                    // the property.
                    bool hasIgnoreAttribute = property.IsDefined(typeof(ScriptIgnoreAttribute), true);
                    object propertyValue = property.GetValue(obj, BindingFlags.Public, null, null, null);
                    // Null-valued properties are dropped entirely instead of being written as
                    // null.
                    if (propertyValue != null && !hasIgnoreAttribute)
                    {
                        // Values are stored as objects, so the serializer processes nested values
                        // again and uses this converter for them when their type is supported.
                        result.Add(property.Name, propertyValue);
                    }
                }
                return result;
            }

            public override IEnumerable<Type> SupportedTypes
            {
                // Lists every type in the assembly that contains this converter, so those types,
                // and only those, get null properties dropped.
                get { return this.GetType().Assembly.GetTypes(); }
            }
        }
    }
}
