// Stand-in for the ASP.NET DaST framework: the helpers its controllers call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Script.Serialization;

namespace AspNetDaST {
  public static class DaSTUtils {
    public static Dictionary<String, Object> ParseJSON(String json) {
      return new JavaScriptSerializer().Deserialize<Dictionary<String, Object>>(json);
    }

    public static bool HasValue(Object source, String name) {
      return source != null && source.GetValue(name) != null;
    }

    // A dictionary's key or a property, anonymous objects included.
    public static Object GetValue(this Object source, String name) {
      IDictionary dict = source as IDictionary;
      if (dict != null) return dict[name];
      PropertyInfo prop = source.GetType().GetProperty(name);
      return prop == null ? null : prop.GetValue(source, null);
    }

    // The key a member is copied under: format "{{name}}" gives "{ID}" for member ID; a null format keeps the name.
    internal static String Key(String format, String name) {
      return format == null ? name : String.Format(format.Replace("name", name));
    }
  }
}
