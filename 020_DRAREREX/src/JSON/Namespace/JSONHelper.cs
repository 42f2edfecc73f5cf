/*
 * Extension methods over JavaScriptSerializer. FromJson uses a fresh serializer with default
 * settings. ToJson registers a converter that leaves out properties that are null or marked
 * ScriptIgnore. The converter handles every type in the assembly that holds JSONHelper; other
 * types are serialized the usual way. The converter is never registered for reading, so its
 * Deserialize is never reached through FromJson.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Script.Serialization;

namespace JSON.Namespace
{
    public static class JSONHelper
    {
        private class NullPropertiesConverter : JavaScriptConverter
        {
            public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer)
            {
                throw new NotSupportedException();
            }

            public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer)
            {
                var result = new Dictionary<string, object>();
                // Only public properties are read; fields are not included.
                var properties = obj.GetType().GetProperties();
                foreach (PropertyInfo property in properties)
                {
                    var isIgnored = property.IsDefined(typeof(ScriptIgnoreAttribute), true);
                    object value = property.GetValue(obj, BindingFlags.Public, null, null, null);
                    // A value that is null or marked ScriptIgnore is skipped, so an object with
                    // Name set and Age null serializes to just its Name entry.
                    if (value != null && !isIgnored)
                        result.Add(property.Name, value);
                }
                return result;
            }

            public override IEnumerable<Type> SupportedTypes
            {
                // Claims every type of this assembly, so the null-dropping applies only to them.
                get { return GetType().Assembly.GetTypes(); }
            }
        }

        public static string ToJson(this object obj)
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
