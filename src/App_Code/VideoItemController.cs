/*
 * Renders one video from the dictionary its parent stores in VideoItemObject. It shows an Add or a
 * Remove button depending on whether the playlist contains the item. Both playlist actions change
 * the playlist, refresh this scope so the button swaps, and raise PlaylistUpdated to the parent.
 */
using System;
using System.Collections.Generic;
using AspNetDaST.Web;
using AspNetDaST;

public class VideoItemController : ScopeController {
  public override string ProvideTemplate() { return Utils.LoadTemplate("VideoItemTemplate.htm"); }

  public override void InitializeModel(ControllerModelBuilder model) {

    model.SetDataBind(ROOT_DataBind);
    
    model.HandleAction("AddToPlaylist", Action_AddToPlaylist);
    model.HandleAction("RemoveFromPlaylist", Action_RemoveFromPlaylist);
  }

  void Action_AddToPlaylist(object arg) {
    string itemID = (String)arg;
    DataLayer.AddToPlaylist(itemID);
    // The refresh rebinds the item so the button matches the new membership; the raised action
    // lets the parent pass the change further up.
    this.ControlPath.Scope.Refresh();
    this.ControlPath.Scope.RaiseAction("PlaylistUpdated", null);
  }
  void Action_RemoveFromPlaylist(object arg) {
    string itemID = (String)arg;
    DataLayer.RemoveFromPlaylist(itemID);
    this.ControlPath.Scope.Refresh();
    this.ControlPath.Scope.RaiseAction("PlaylistUpdated", null);
  }

  void ROOT_DataBind() {
    // Rating goes through Convert.ToDecimal, so the stored value need not already be a decimal.
    Dictionary<String, Object> itemData = this.ControlPath.Scope.Params.Get<Dictionary<String, Object>>("VideoItemObject");
    
    this.CurrentPath.Scope.Binder.Replace("{ID}", itemData["ID"]);
    this.CurrentPath.Scope.Binder.Replace("{Name}", itemData["Name"]);
    this.CurrentPath.Scope.Binder.Replace("{Category}", itemData["Category"]);
    this.CurrentPath.Scope.Binder.Replace("{Description}", itemData["Description"]);
    this.CurrentPath.Scope.Binder.Replace("{Rating}", Convert.ToDecimal(itemData["Rating"]).ToString("0.0"));
    this.CurrentPath.Scope.Binder.Replace("{CommCount}", itemData["CommCount"]);
    
    this.CurrentPath.Fwd("AddButton").Scope.Binder.Replace("{ID}", itemData["ID"]);
    this.CurrentPath.Fwd("RemoveButton").Scope.Binder.Replace("{ID}", itemData["ID"]);
    
    // Exactly one button renders, chosen by the item's current playlist membership.
    if (DataLayer.CheckPlaylistContains((String)itemData["ID"])) {
      this.CurrentPath.Fwd("AddButton").Scope.RenderType = ScopeRenderType.Exclude;
      this.CurrentPath.Fwd("RemoveButton").Scope.RenderType = ScopeRenderType.Include;
    }
    else {
      this.CurrentPath.Fwd("AddButton").Scope.RenderType = ScopeRenderType.Include;
      this.CurrentPath.Fwd("RemoveButton").Scope.RenderType = ScopeRenderType.Exclude;
    }
  }

}
