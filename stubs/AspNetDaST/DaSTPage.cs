// Stand-in for the ASP.NET DaST framework: the page that serves a root controller and the actions its script posts.
using System;
using System.Web.Script.Serialization;
using System.Web.UI;

namespace AspNetDaST.Web {
  public abstract class DaSTPage : Page {
    // DaST.Action(element, name, arg) posts to the page's controller nearest the element; each refreshed scope's element is replaced.
    const String Script = @"var DaST = { Action: function (el, name, arg) {
  while (!el.hasAttribute('dast:controller')) el = el.parentNode;
  var req = new XMLHttpRequest();
  req.open('POST', location.href);
  req.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
  req.onload = function () {
    var html = JSON.parse(req.responseText);
    for (var id in html) { var old = document.getElementById(id); if (old) old.outerHTML = html[id]; }
  };
  req.send('scope=' + el.id + '&action=' + name + (arg == null ? '' : '&arg=' + encodeURIComponent(arg)));
} };";

    protected abstract ScopeController ProvideRootController();

    protected override void Render(HtmlTextWriter writer) {
      String key = "DaST" + Request.Path;
      if (Request.HttpMethod == "POST") {
        DaSTEngine engine = (DaSTEngine)Session[key];
        Response.ContentType = "application/json";
        writer.Write(new JavaScriptSerializer().Serialize(engine.Action(Request.Form["scope"], Request.Form["action"], Request.Form["arg"])));
      } else {
        DaSTEngine engine = new DaSTEngine(ProvideRootController());
        Session[key] = engine;
        writer.Write("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>DaST</title><script>" + Script + "</script></head><body>" + engine.Render() + "</body></html>");
      }
    }
  }
}
