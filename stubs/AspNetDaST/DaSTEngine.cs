// Stand-in for the ASP.NET DaST framework: renders a root controller's scopes and runs the actions posted to them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace AspNetDaST.Web {
  public class DaSTEngine {
    ScopeController root;
    Dictionary<String, Dictionary<String, Object>> scopeParams = new Dictionary<String, Dictionary<String, Object>>();
    Dictionary<String, Binder> binders = new Dictionary<String, Binder>();
    Dictionary<String, ScopeController> controllers = new Dictionary<String, ScopeController>();
    internal Dictionary<String, ScopeRenderType> RenderTypes = new Dictionary<String, ScopeRenderType>();
    internal List<String> Refreshed = new List<String>();

    public DaSTEngine(ScopeController root) { this.root = root; }

    // The root scope's HTML, its element's id "dast".
    public String Render() {
      Reset();
      return RenderScopes(new List<String> { "" })["dast"];
    }

    // Runs an action on the controller of the scope with that id; gives the refreshed scopes' HTML by id.
    public Dictionary<String, String> Action(String scopeID, String name, String arg) {
      Reset();
      InvokeAction(scopeID.Substring(4), name, arg);
      controllers.Clear(); // the render makes its controllers anew, on the data as the action left it
      return RenderScopes(Refreshed.FindAll(path => !Refreshed.Exists(outer => path.StartsWith(outer + "-"))));
    }

    void Reset() {
      binders.Clear();
      controllers.Clear();
      RenderTypes.Clear();
      Refreshed.Clear();
    }

    Dictionary<String, String> RenderScopes(List<String> paths) {
      Dictionary<String, String> html = new Dictionary<String, String>();
      foreach (String path in paths) Bind(path, Element(path));
      foreach (String path in paths) html["dast" + path] = Write(path, Element(path));
      return html;
    }

    void Bind(String path, TemplateNode element) {
      if (RenderTypeOf(path) != ScopeRenderType.Include) return;
      ScopeController owner = ControllerAt(path);
      ControllerModelBuilder scope = owner == null ? Owner(path, out owner) : owner.Model;
      if (scope.DataBind != null) {
        owner.CurrentPath = new ScopePath(this, path);
        scope.DataBind();
      }
      if (RenderTypeOf(path) != ScopeRenderType.Include) return;
      Binder binder = BinderOf(path);
      for (int i = 0; i < binder.Items.Count; i++) {
        foreach (TemplateNode child in Content(path, element).Parts.OfType<TemplateNode>()) {
          Bind(ChildPath(path, binder, i, child), child);
        }
      }
    }

    String Write(String path, TemplateNode element) {
      String marker = ControllerAt(path) == null ? "" : " dast:controller=\"\"";
      StringBuilder html = new StringBuilder(element.Open.Insert(element.Open.Length - 1, " id=\"dast" + path + "\"" + marker));
      if (RenderTypeOf(path) == ScopeRenderType.Include) {
        Binder binder = BinderOf(path);
        for (int i = 0; i < binder.Items.Count; i++) {
          StringBuilder text = new StringBuilder();
          List<String> children = new List<String>();
          foreach (Object part in Content(path, element).Parts) {
            TemplateNode child = part as TemplateNode;
            if (child == null) {
              text.Append(part);
            } else {
              text.Append("\x01" + children.Count + "\x01");
              children.Add(Write(ChildPath(path, binder, i, child), child));
            }
          }
          html.Append(Regex.Replace(binder.Apply(text.ToString(), i), "\x01(\\d+)\x01", m => children[int.Parse(m.Groups[1].Value)]));
        }
      }
      return html.Append(element.Close).ToString();
    }

    static String ChildPath(String path, Binder binder, int item, TemplateNode child) {
      return path + (binder.Repeater ? "-" + item : "") + "-" + child.Name;
    }

    // A controller's scope holds its template; any other scope, its own part of its owner's template.
    TemplateNode Content(String path, TemplateNode element) {
      ScopeController controller = ControllerAt(path);
      return controller == null ? element : controller.Template;
    }

    // The element of the scope in its owner's template.
    TemplateNode Element(String path) {
      String rel;
      if (path == "") return new TemplateNode { Open = "<div>", Close = "</div>" };
      TemplateNode element = Walk(path, out rel).Template;
      foreach (String name in rel.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries)) {
        element = element.Parts.OfType<TemplateNode>().First(child => child.Name == name);
      }
      return element;
    }

    // The controller whose template holds the scope's element, and the path inside it.
    ScopeController Walk(String path, out String rel) {
      ScopeController owner = Controller("", root);
      String current = "";
      rel = "";
      foreach (String segment in path.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries)) {
        if (!Char.IsDigit(segment[0])) {
          if (rel != "" && owner.Model.At(rel).Controller != null) {
            owner = Controller(current, owner.Model.At(rel).Controller);
            rel = "";
          }
          rel += "-" + segment;
        }
        current += "-" + segment;
      }
      return owner;
    }

    ControllerModelBuilder Owner(String path, out ScopeController owner) {
      String rel;
      owner = Walk(path, out rel);
      return owner.Model.At(rel);
    }

    ScopeController ControllerAt(String path) {
      ScopeController owner;
      ScopeController controller = Owner(path, out owner).Controller;
      if (path == "") return owner;
      return controller == null ? null : Controller(path, controller);
    }

    // A new controller of the registered one's type for each scope, its model initialized when first asked for.
    ScopeController Controller(String path, ScopeController registered) {
      ScopeController controller;
      if (!controllers.TryGetValue(path, out controller)) {
        controller = (ScopeController)Activator.CreateInstance(registered.GetType());
        controller.ControlPath = controller.CurrentPath = new ScopePath(this, path);
        controller.Model = new ControllerModelBuilder();
        controllers[path] = controller;
        controller.InitializeModel(controller.Model);
        controller.Template = TemplateNode.Parse(controller.ProvideTemplate());
      }
      return controller;
    }

    internal void InvokeAction(String path, String name, Object arg) {
      Run(ControllerAt(path).Model, name, arg);
    }

    // Runs the handler that the owner of the controller's scope registered for it.
    internal void RaiseAction(String path, String name, Object arg) {
      ScopeController owner;
      if (path != "") Run(Owner(path, out owner), name, arg);
    }

    static void Run(ControllerModelBuilder scope, String name, Object arg) {
      Action<Object> handler;
      if (scope.Handlers.TryGetValue(name, out handler)) handler(arg);
    }

    internal Params ParamsOf(String path) {
      if (!scopeParams.ContainsKey(path)) scopeParams[path] = new Dictionary<String, Object>();
      return new Params(scopeParams[path]);
    }

    internal Binder BinderOf(String path) {
      if (!binders.ContainsKey(path)) binders[path] = new Binder();
      return binders[path];
    }

    internal ScopeRenderType RenderTypeOf(String path) {
      ScopeRenderType type;
      return RenderTypes.TryGetValue(path, out type) ? type : ScopeRenderType.Include;
    }
  }

  // A template's scope: its element's tags, and its text with the scopes nested in it.
  class TemplateNode {
    public String Name, Open, Close;
    public List<Object> Parts = new List<Object>();

    public static TemplateNode Parse(String html) {
      TemplateNode node = new TemplateNode();
      Stack<TemplateNode> opened = new Stack<TemplateNode>();
      int at = 0;
      foreach (Match tag in Regex.Matches(html, @"<(/?)(\w+)([^>]*)>")) {
        if (tag.Groups[1].Value == "") {
          if (tag.Groups[3].Value.EndsWith("/") || Regex.IsMatch(tag.Groups[2].Value, "^(br|hr|img|input|link|meta)$", RegexOptions.IgnoreCase)) continue;
          Match scope = Regex.Match(tag.Groups[3].Value, "dast:scope=\"(\\w+)\"");
          opened.Push(scope.Success ? node : null);
          if (!scope.Success) continue;
          TemplateNode child = new TemplateNode { Name = scope.Groups[1].Value, Open = tag.Value };
          node.Parts.Add(html.Substring(at, tag.Index - at));
          node.Parts.Add(child);
          node = child;
        } else {
          TemplateNode parent = opened.Pop();
          if (parent == null) continue;
          node.Parts.Add(html.Substring(at, tag.Index - at));
          node.Close = tag.Value;
          node = parent;
        }
        at = tag.Index + tag.Length;
      }
      node.Parts.Add(html.Substring(at));
      return node;
    }
  }
}
