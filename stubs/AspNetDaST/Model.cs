// Stand-in for the ASP.NET DaST framework: controllers and the model they build of their scopes.
using System;
using System.Collections.Generic;

namespace AspNetDaST.Web {
  public enum ScopeRenderType { Include, Exclude, Empty, None }

  public abstract class ScopeController {
    public abstract String ProvideTemplate();
    public abstract void InitializeModel(ControllerModelBuilder model);

    // The controller's own scope, and the scope whose data bind runs now.
    public ScopePath ControlPath { get; internal set; }
    public ScopePath CurrentPath { get; internal set; }

    internal ControllerModelBuilder Model;
    internal TemplateNode Template;
  }

  // One scope of a controller's template, named by its path inside the template (repetition indexes left out).
  public class ControllerModelBuilder {
    Dictionary<String, ControllerModelBuilder> scopes;
    String path;
    internal ScopeController Controller;
    internal Action DataBind;
    internal Dictionary<String, Action<Object>> Handlers = new Dictionary<String, Action<Object>>();

    internal ControllerModelBuilder() : this(new Dictionary<String, ControllerModelBuilder>(), "") { }

    ControllerModelBuilder(Dictionary<String, ControllerModelBuilder> scopes, String path) {
      this.scopes = scopes;
      this.path = path;
      scopes[path] = this;
    }

    internal ControllerModelBuilder At(String path) {
      ControllerModelBuilder scope;
      return scopes.TryGetValue(path, out scope) ? scope : new ControllerModelBuilder(scopes, path);
    }

    public ControllerModelBuilder Select(params Object[] names) { return At(path + ScopePath.Join(names)); }
    public void SetController(ScopeController controller) { Controller = controller; }
    public void SetDataBind(Action dataBind) { DataBind = dataBind; }
    public void HandleAction(String name, Action<Object> handler) { Handlers[name] = handler; }
  }
}
