/*
 * Extension methods wrap JavaScriptSerializer: ToJson registers a converter that omits null and
 * ScriptIgnore-marked properties, while FromJson deserializes with default settings.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Script.Serialization;

namespace JSON.Namespace {

  public static class JSONHelper {
    public static string ToJson(this Object obj) {
        var jsonSerializer = new JavaScriptSerializer();
        jsonSerializer.RegisterConverters(new[] { new NullPropertiesConverter() });
        return jsonSerializer.Serialize(obj);
    }

    public static T FromJson<T>(this string input) {
      var jsonSerializer = new JavaScriptSerializer();
      return jsonSerializer.Deserialize<T>(input);
    }

    /// <summary>
    /// Applies only to types declared in its own assembly, per SupportedTypes; only ToJson
    /// registers it, so FromJson never reaches the throwing Deserialize.
    /// </summary>
    class NullPropertiesConverter : JavaScriptConverter {
      public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer) {
        throw new NotSupportedException();
      }

      public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer) {
        var result = new Dictionary<string, object>();
        var properties = obj.GetType().GetProperties();
        foreach (var property in properties) {
            var isIgnored =
                property.IsDefined(typeof(ScriptIgnoreAttribute), inherit: true);
            var value = property.GetValue(obj, BindingFlags.Public, null, null, null);
            // A property is written only when it is not marked ScriptIgnore and its value is not
            // null, so null members vanish from the output instead of appearing as null.
            if (value != null && !isIgnored) {
                result.Add(property.Name, value);
            };
        };
        return result;
      }

      public override IEnumerable<Type> SupportedTypes {
        get { return GetType().Assembly.GetTypes(); }
      }
    }
  }
}
