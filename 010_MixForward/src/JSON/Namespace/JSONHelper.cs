/*
 * Turns any object into JSON text and parses JSON text back into a requested type, both through
 * JavaScriptSerializer. ToJson registers a private converter that claims every type in this
 * assembly and writes only the public properties whose value is non-null and which lack
 * ScriptIgnore. FromJson uses a plain serializer with no converter, so the converter's
 * Deserialize, which throws NotSupportedException, is never reached from here.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Reflection;

namespace JSON.Namespace
{
    public static class JSONHelper
    {
        private class NullPropertiesConverter : JavaScriptConverter
        {
            public override object Deserialize(
                IDictionary<string, object> dictionary,
                Type type,
                JavaScriptSerializer serializer)
            {
                throw new NotSupportedException();
            }

            public override IDictionary<string, object> Serialize(
                object obj,
                JavaScriptSerializer serializer)
            {
                Dictionary<string, object> result = new Dictionary<string, object>();

                foreach (PropertyInfo propInfo in obj.GetType().GetProperties())
                {
                    bool isIgnored = propInfo.IsDefined(typeof(ScriptIgnoreAttribute), true);
                    object value = propInfo.GetValue(
                        obj,
                        BindingFlags.Public,
                        null,
                        null,
                        null);
                    // A property is left out when its value is null or it carries ScriptIgnore, so
                    // an object with A = 1 and B = null serializes as {"A":1}.
                    if (value != null && !isIgnored)
                    {
                        result.Add(propInfo.Name, value);
                    }
                }

                return result;
            }

            /// <summary>
            /// Because every type in this assembly is claimed, nested objects of these types also
            /// pass through Serialize and lose their null properties; types from other assemblies
            /// keep the serializer's default handling.
            /// </summary>
            public override IEnumerable<Type> SupportedTypes
            {
                get { return this.GetType().Assembly.GetTypes(); }
            }
        }

        public static String ToJson(this Object obj)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            serializer.RegisterConverters(new JavaScriptConverter[] { new NullPropertiesConverter() });
            return serializer.Serialize(obj);
        }

        public static T FromJson<T>(this String input)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            return serializer.Deserialize<T>(input);
        }
    }
}
