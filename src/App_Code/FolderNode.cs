/*
 * Controls one folder in the tree, using the element at its Path parameter and an IsOpen parameter
 * that starts false. Its actions toggle IsOpen, show or cancel the add-folder and add-document
 * forms, add a named child, or delete the folder. When the folder is open, the repeater binds one
 * NodeSelector per child element and gives each a positional XPath. Through NodeSelector,
 * subfolders get their own FolderNode, so the tree nests recursively.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using AspNetDaST.Web;

public class FolderNode : ScopeController
{

    public override string ProvideTemplate()
    {
        return Utils.LoadTemplate("FolderTemplate.htm");
    }

    public override void InitializeModel(ControllerModelBuilder model)
    {
        // Default values for parameters
        this.ControlPath.Scope.Params.Init("IsOpen", false);

        string path = this.ControlPath.Scope.Params.Get<string>("Path");
        // The bind delegates capture this element and read its name, parent and children each time
        // they run.
        XElement folderElem = DataLayer.GetHierarchyElement(path);

        // Child item repeater's selector setup
        model.Select("ChildItemRepeater", "Selector").SetController(new NodeSelector());

        model.Select("ChildItemRepeater", "Selector").HandleAction("NeedRepeaterRefresh", delegate(object arg)
            {
                this.ControlPath.Fwd("ChildItemRepeater").Scope.Refresh();
            });

        // Other action handlers
        model.HandleAction("ToggleOpen", delegate(object args)
        {
            // Flips the stored open state, then refreshes this folder's scope.
            bool open = !this.ControlPath.Scope.Params.Get<bool>("IsOpen");
            this.ControlPath.Scope.Params.Set("IsOpen", open);
            this.ControlPath.Scope.Refresh();
        });

        model.HandleAction("ShowAddFolder", delegate(object args)
        {
            // Both form scopes are refreshed, but only the document form is set to render nothing,
            // which leaves the folder form as the visible one.
            this.ControlPath.Fwd("AddFolder").Scope.Refresh();
            this.ControlPath.Fwd("AddDocument").Scope.Refresh();
            this.ControlPath.Fwd("AddDocument").Scope.RenderType = ScopeRenderType.None;
        });

        model.HandleAction("ShowAddDocument", delegate(object args)
        {
            // Mirrors ShowAddFolder: the folder form is hidden, which leaves the document form as
            // the visible one.
            this.ControlPath.Fwd("AddFolder").Scope.Refresh();
            this.ControlPath.Fwd("AddDocument").Scope.Refresh();
            this.ControlPath.Fwd("AddFolder").Scope.RenderType = ScopeRenderType.None;
        });

        model.HandleAction("SubmitFolder", delegate(object arg)
        {
            // The form is hidden again before the name is processed, whether or not a child gets
            // added.
            this.ControlPath.Fwd("AddFolder").Scope.Refresh();
            this.ControlPath.Fwd("AddFolder").Scope.RenderType = ScopeRenderType.None;

            // Removes <, > and line breaks, then skips names that are empty after trimming. For
            // example, "a<b>\r\n" becomes "ab", while " \n" adds nothing.
            string folderName = Regex.Replace((string)arg, @"[<>\r\n]", "", RegexOptions.Singleline);
            if (!string.IsNullOrEmpty(folderName.Trim()))
            {
                DataLayer.AddFolder(path, folderName.Trim());
            }

            // The repeater is refreshed even when no child was added.
            this.ControlPath.Fwd("ChildItemRepeater").Scope.Refresh();

            // A collapsed folder is opened so that the new child is visible. The folder scope is
            // refreshed only when IsOpen actually changes.
            if (!this.ControlPath.Scope.Params.Get<bool>("IsOpen"))
            {
                this.ControlPath.Scope.Params.Set("IsOpen", true);
                this.ControlPath.Scope.Refresh();
            }
        });

        model.HandleAction("SubmitDocument", delegate(object arg)
        {
            this.ControlPath.Fwd("AddDocument").Scope.Refresh();
            this.ControlPath.Fwd("AddDocument").Scope.RenderType = ScopeRenderType.None;

            // Uses the same cleaning and empty-name rule as SubmitFolder.
            string documentName = Regex.Replace((string)arg, @"[<>\r\n]", "", RegexOptions.Singleline);
            if (!string.IsNullOrEmpty(documentName.Trim()))
            {
                DataLayer.AddDocument(path, documentName.Trim());
            }

            this.ControlPath.Fwd("ChildItemRepeater").Scope.Refresh();

            if (!this.ControlPath.Scope.Params.Get<bool>("IsOpen"))
            {
                this.ControlPath.Scope.Params.Set("IsOpen", true);
                this.ControlPath.Scope.Refresh();
            }
        });

        model.HandleAction("CancelFolder", delegate(object arg)
        {
            this.ControlPath.Fwd("AddFolder").Scope.Refresh();
            this.ControlPath.Fwd("AddFolder").Scope.RenderType = ScopeRenderType.None;
        });

        model.HandleAction("CancelDocument", delegate(object arg)
        {
            this.ControlPath.Fwd("AddDocument").Scope.Refresh();
            this.ControlPath.Fwd("AddDocument").Scope.RenderType = ScopeRenderType.None;
        });

        model.HandleAction("DeleteFolder", delegate(object arg)
        {
            // delete folder
            DataLayer.DeleteHierarchyElement(path);
            // raise action
            this.ControlPath.Scope.RaiseAction("NodeDeleted", null);
        });

        // Data binding to template
        model.SetDataBind(delegate()
        {
            // set node's name
            this.CurrentPath.Scope.Binder.Replace(
                "{FolderName}", 
                folderElem.Attribute("name").Value);
            this.CurrentPath.Scope.Binder.Replace(
                "{XPath}", 
                path);

            // hide expansion button, if current node is root
            this.CurrentPath.Scope.Binder.ApplyAreaConditional(
                "not-root-node",
                folderElem.Parent.Name != "TreeView");

            // open/collapse toggler button
            bool open = this.ControlPath.Scope.Params.Get<bool>("IsOpen");
            // Exactly one of the two toggle areas applies, depending on IsOpen.
            this.CurrentPath.Scope.Binder.ApplyAreaConditional("state-open", open);
            this.CurrentPath.Scope.Binder.ApplyAreaConditional("state-collapsed", !open);
            
            // Both add forms are set to render nothing each time this scope binds.
            this.ControlPath.Fwd("AddFolder").Scope.RenderType = ScopeRenderType.None;
            this.ControlPath.Fwd("AddDocument").Scope.RenderType = ScopeRenderType.None;
        });

        // Child items binding
        model.Select("ChildItemRepeater").SetDataBind(delegate()
        {
            // default display mode
            bool open = this.ControlPath.Scope.Params.Get<bool>("IsOpen");

            // binding child elements
            this.CurrentPath.Scope.Binder.RestartRepeater();
            // When the folder is collapsed, the restarted repeater gets no items, so no children
            // render.
            if (open)
            {
                // Count() walks the element's children again on every iteration.
                for (int i = 0; i < folderElem.Elements().Count(); i++)
                {
                    this.CurrentPath.Scope.Binder.Repeat();
                    string childElemXPath = string.Format("{0}/*[{1}]", path, (i + 1).ToString());
                    // Each repeated item's Selector receives its child's path, which NodeSelector
                    // reads to decide between a folder and a document.
                    this.CurrentPath.Fwd(i, "Selector").Scope.Params.Set(
                        "Path", 
                        childElemXPath);
                }
            }
        });
    }
}
