/*
 * Controls one document entry in the tree. It loads the hierarchy element at its Path parameter
 * and handles DeleteDocument by removing that element and raising NodeDeleted to the enclosing
 * scope. It also binds the element's name attribute and its path into the document template.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using AspNetDaST.Web;

public class DocumentNode : ScopeController
{

    public override string ProvideTemplate()
    {
        return Utils.LoadTemplate("DocumentTemplate.htm");
    }

    public override void InitializeModel(ControllerModelBuilder model)
    {
        string path = this.ControlPath.Scope.Params.Get<string>("Path");
        // The element is looked up once, during model setup, and the bind delegate captures it; if
        // it has no name attribute, reading Value throws when binding.
        XElement documentElem = DataLayer.GetHierarchyElement(path);
        
        model.HandleAction("DeleteDocument", delegate(object arg)
        {
            // delete document
            DataLayer.DeleteHierarchyElement(path);
            // raise action
            this.ControlPath.Scope.RaiseAction("NodeDeleted", null);
        });
        
        model.SetDataBind(delegate()
        {
            this.CurrentPath.Scope.Binder.Replace(
                "{DocumentName}", 
                documentElem.Attribute("name").Value);
            this.CurrentPath.Scope.Binder.Replace(
                "{XPath}", 
                path);
        });
    }
}
