/*
 * Extension methods that convert objects to and from JSON with JavaScriptSerializer. Serialization
 * registers a converter that leaves out properties that are null or marked with ScriptIgnore.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace JSON.Namespace
{

    public static class JSONHelper
    {
        public static string ToJson(this object obj)
        {
            var serializer = new JavaScriptSerializer();
            // The converter claims every type in this assembly, so any such object serialized
            // here, nested ones included, goes through it.
            serializer.RegisterConverters(new JavaScriptConverter[] { new NullPropertiesConverter() });
            return serializer.Serialize(obj);
        }

        public static T FromJson<T>(this string input)
        {
            var serializer = new JavaScriptSerializer();
            // FromJson builds its own serializer without the converter, so deserialization is not
            // affected by the NotSupportedException below.
            return serializer.Deserialize<T>(input);
        }

        private class NullPropertiesConverter : JavaScriptConverter
        {
            public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer)
            {
                throw new NotSupportedException();
            }

            public override IDictionary<String, Object> Serialize(Object obj, JavaScriptSerializer serializer)
            {
                var result = new Dictionary<string, object>();
                foreach (var property in obj.GetType().GetProperties())
                {
                    var isScriptIgnored = property.IsDefined(typeof(ScriptIgnoreAttribute), true);
                    var value = property.GetValue(obj, BindingFlags.Public, null, null, null);
                    // A property is written only when its value is non-null and it has no
                    // ScriptIgnore attribute; for example, a PostParam with date_to left null
                    // yields only date_from and with_noauth_purchase.
                    if (value != null && !isScriptIgnored)
                        result.Add(property.Name, value);
                }
                return result;
            }

            public override IEnumerable<Type> SupportedTypes
            {
                get { return GetType().Assembly.GetTypes(); }
            }
        }
    }
}
