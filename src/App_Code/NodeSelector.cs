/*
 * Chooses a controller for its single Node scope from the name of the element at Path: FolderNode
 * for Folder and DocumentNode for Document. Any other element name throws NotSupportedException.
 * It passes the same path to Node and turns Node's NodeDeleted into NeedRepeaterRefresh for the
 * enclosing folder.
 */
using System;
using System.Data;
using System.Xml.Linq;
using AspNetDaST.Web;

public class NodeSelector : ScopeController
{
    public override string ProvideTemplate()
    {
        // The inline template holds only the Node scope that the chosen controller fills.
        return "<div dast:scope=\"Node\"></div>";
    }

    public override void InitializeModel(ControllerModelBuilder model)
    {
        string path = this.ControlPath.Scope.Params.Get<string>("Path");
        XElement nodeElem = DataLayer.GetHierarchyElement(path);

        if (nodeElem.Name == "Folder")
        {
            // Subnode setup
            model.Select("Node").SetController(new FolderNode());
            model.Select("Node").HandleAction("NodeDeleted", delegate(object arg)
            {
                this.ControlPath.Scope.RaiseAction("NeedRepeaterRefresh", null);
            });
        }
        else if (nodeElem.Name == "Document")
        {
            // Subnode setup
            model.Select("Node").SetController(new DocumentNode());
            model.Select("Node").HandleAction("NodeDeleted", delegate(object arg)
            {
                this.ControlPath.Scope.RaiseAction("NeedRepeaterRefresh", null);
            });
        }
        else
        {
            throw new NotSupportedException("Not supported type of node in TreeView definition");
        }

        this.ControlPath.Fwd("Node").Scope.Params.Set("Path", path);
    }
}
