// Stand-in for the ASP.NET DaST framework: scopes, addressed by their path, with their params and binder.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;

namespace AspNetDaST.Web {
  // A path is "-Name" a scope, with "-i" before the name of the i-th repetition's scope; the root's is "".
  public class ScopePath {
    DaSTEngine engine;
    internal String Path;

    internal ScopePath(DaSTEngine engine, String path) {
      this.engine = engine;
      Path = path;
    }

    public ScopePath Fwd(params Object[] segments) { return new ScopePath(engine, Path + Join(segments)); }

    public ScopePath Rew(int levels) {
      String path = Path;
      for (int i = 0; i < levels; i++) path = Regex.Replace(path, @"(-\d+)?-\w+$", "");
      return new ScopePath(engine, path);
    }

    public Scope Scope { get { return new Scope(engine, Path); } }

    internal static String Join(Object[] segments) {
      String path = "";
      foreach (Object segment in segments) path += "-" + segment;
      return path;
    }
  }

  public class Scope {
    DaSTEngine engine;
    String path;

    internal Scope(DaSTEngine engine, String path) {
      this.engine = engine;
      this.path = path;
    }

    public Params Params { get { return engine.ParamsOf(path); } }
    public Binder Binder { get { return engine.BinderOf(path); } }
    public String ScopeClientID { get { return "dast" + path; } }

    public ScopeRenderType RenderType {
      get { return engine.RenderTypeOf(path); }
      set { engine.RenderTypes[path] = value; }
    }

    public void Refresh() { if (!engine.Refreshed.Contains(path)) engine.Refreshed.Add(path); }
    public void RaiseAction(String name, Object arg) { engine.RaiseAction(path, name, arg); }
    public void InvokeAction(String name, Object arg) { engine.InvokeAction(path, name, arg); }
  }

  // Values kept for a scope across requests.
  public class Params {
    Dictionary<String, Object> values;

    internal Params(Dictionary<String, Object> values) { this.values = values; }

    public T Get<T>(String name) { return Get<T>(name, default(T)); }

    public T Get<T>(String name, T defaultValue) {
      Object value;
      return values.TryGetValue(name, out value) ? (T)value : defaultValue;
    }

    public void Set(String name, Object value) { values[name] = value; }
    public void Init(String name, Object value) { if (!values.ContainsKey(name)) values[name] = value; }

    public void Set(Object source, String[] names, String format) {
      foreach (String name in names) Set(DaSTUtils.Key(format, name), source.GetValue(name));
    }
  }

  // What one request fills into a scope's own text: placeholders and areas, once or per repetition.
  public class Binder {
    internal bool Repeater;
    internal List<Dictionary<String, String>> Items = new List<Dictionary<String, String>> { new Dictionary<String, String>() };
    Dictionary<String, bool> areas = new Dictionary<String, bool>();

    public void Replace(String placeholder, Object value) { Items[Items.Count - 1][placeholder] = Convert.ToString(value); }

    public void Replace(Object source, String[] names, String format) {
      foreach (String name in names) Replace(DaSTUtils.Key(format, name), source.GetValue(name));
    }

    public void ApplyAreaConditional(String area, bool show) { areas[area] = show; }

    public void RestartRepeater() {
      Repeater = true;
      Items.Clear();
    }

    public void Repeat() { Items.Add(new Dictionary<String, String>()); }

    internal String Apply(String text, int item) {
      foreach (KeyValuePair<String, bool> area in areas) {
        String name = Regex.Escape(area.Key);
        if (!area.Value) text = Regex.Replace(text, "<!--showfrom:" + name + "-->.*?<!--showstop:" + name + "-->", "", RegexOptions.Singleline);
      }
      foreach (KeyValuePair<String, String> value in Items[item]) text = text.Replace(value.Key, HttpUtility.HtmlEncode(value.Value));
      return text;
    }
  }
}
