/*
 * Keeps paging state in its own scope parameters StartItemIdx, PageSize and ItemTotalCount, which
 * parent controllers set and read. NextPage and PrevPage shift the start by one page and raise the
 * same action upward, so the parent can refresh the scopes that depend on it. Before each render,
 * ROOT_DataBind normalizes the stored values through Action_UpdatePagerValues, then computes page
 * numbers and shows either the enabled or the disabled Prev and Next parts.
 */
using System;
using System.Linq;
using AspNetDaST.Web;
using AspNetDaST;

public class PagerController : ScopeController {
  public override string ProvideTemplate() { return Utils.LoadTemplate("PagerTemplate.htm"); }

  public override void InitializeModel(ControllerModelBuilder model) {

    model.SetDataBind(ROOT_DataBind);
    
    model.HandleAction("NextPage", Action_NextPage);
    model.HandleAction("PrevPage", Action_PrevPage);
    model.HandleAction("UpdatePagerValues", Action_UpdatePagerValues);
  }

  void Action_NextPage(object arg) {
    int startItemIdx = this.ControlPath.Scope.Params.Get<int>("StartItemIdx");
    int pageSize = this.ControlPath.Scope.Params.Get<int>("PageSize");
    int itemTotalCount = this.ControlPath.Scope.Params.Get<int>("ItemTotalCount");

    // Advances while the current page's end does not pass the total. With 7 items and size 3,
    // start 3 moves to 6; start 6 stays, because 9 exceeds 7.
    if (startItemIdx + pageSize <= itemTotalCount) {
      startItemIdx += pageSize;
      this.ControlPath.Scope.Params.Set("StartItemIdx", startItemIdx);

      this.ControlPath.Scope.RaiseAction("NextPage", null);
    }
  }

  void Action_PrevPage(object arg) {
    int startItemIdx = this.ControlPath.Scope.Params.Get<int>("StartItemIdx");
    int pageSize = this.ControlPath.Scope.Params.Get<int>("PageSize");

    if (startItemIdx > 0) {
      // From a start that is not a page multiple, the result can go below zero, e.g. 1 - 3 = -2.
      // Action_UpdatePagerValues then turns it into (-2 / 3) * 3, which C# truncates to 0.
      startItemIdx -= pageSize;
      this.ControlPath.Scope.Params.Set("StartItemIdx", startItemIdx);

      this.ControlPath.Scope.RaiseAction("PrevPage", null);
    }
  }

  void Action_UpdatePagerValues(object newValues) {
    // Each value comes from the argument when it has that member, and otherwise from the stored
    // parameter with defaults 0, 1 and 0. ROOT_DataBind passes null, so all three come from
    // storage.
    int startItemIdx;
    if (DaSTUtils.HasValue(newValues, "StartItemIdx")) startItemIdx = (int)newValues.GetValue("StartItemIdx");
    else startItemIdx = this.ControlPath.Scope.Params.Get<int>("StartItemIdx", 0);
    int pageSize;
    if (DaSTUtils.HasValue(newValues, "PageSize")) pageSize = (int)newValues.GetValue("PageSize");
    else pageSize = this.ControlPath.Scope.Params.Get<int>("PageSize", 1);
    int itemTotalCount;
    if (DaSTUtils.HasValue(newValues, "ItemTotalCount")) itemTotalCount = (int)newValues.GetValue("ItemTotalCount");
    else itemTotalCount = this.ControlPath.Scope.Params.Get<int>("ItemTotalCount", 0);
    
    // Clamps the start to the last item, then rounds down to a page boundary. With size 3 and
    // total 7, start 8 becomes 6 and start 5 becomes 3. With total 0 and size 3, the start becomes
    // -1 and then 0.
    startItemIdx = Math.Min(startItemIdx, itemTotalCount - 1);
    startItemIdx = (startItemIdx / pageSize) * pageSize;
    
    this.ControlPath.Scope.Params.Set("StartItemIdx", startItemIdx);
    this.ControlPath.Scope.Params.Set("PageSize", pageSize);
    this.ControlPath.Scope.Params.Set("ItemTotalCount", itemTotalCount);
  }

  void ROOT_DataBind() {
    this.Action_UpdatePagerValues(null);
    
    int startItemIdx = this.CurrentPath.Scope.Params.Get<int>("StartItemIdx");
    int pageSize = this.CurrentPath.Scope.Params.Get<int>("PageSize");
    int itemTotalCount = this.CurrentPath.Scope.Params.Get<int>("ItemTotalCount");

    // A total of zero or less renders the whole pager empty.
    if (startItemIdx >= 0 && pageSize > 0 && itemTotalCount > 0) {
      // Both are ceiling divisions: 7 items at size 3 give 3 pages. After normalization, start 6
      // gives page index 2, shown as page 3 of 3.
      int currPageIdx = startItemIdx / pageSize + (startItemIdx % pageSize == 0 ? 0 : 1);
      int pageCount = itemTotalCount / pageSize + (itemTotalCount % pageSize == 0 ? 0 : 1);
      
      // PrevPageIdx stops at 0. NextPageIdx has no cap; instead, the Next link is excluded on the
      // last page.
      this.CurrentPath.Scope.Binder.Replace("{PrevPageIdx}", currPageIdx > 0 ? (currPageIdx - 1) : 0);
      this.CurrentPath.Scope.Binder.Replace("{NextPageIdx}", currPageIdx + 1);
      this.CurrentPath.Scope.Binder.Replace("{CurrPageNum}", currPageIdx + 1);
      this.CurrentPath.Scope.Binder.Replace("{TotalPageCount}", pageCount);
      
      this.CurrentPath.Fwd("PrevEnabled").Scope.Binder.Replace("{PrevPageIdx}", currPageIdx > 0 ? (currPageIdx - 1) : 0);
      this.CurrentPath.Fwd("NextEnabled").Scope.Binder.Replace("{NextPageIdx}", currPageIdx + 1);
      if (currPageIdx > 0) { 
        this.CurrentPath.Fwd("PrevEnabled").Scope.RenderType = ScopeRenderType.Include;
        this.CurrentPath.Fwd("PrevDisabled").Scope.RenderType = ScopeRenderType.Exclude;
      } else {
        this.CurrentPath.Fwd("PrevEnabled").Scope.RenderType = ScopeRenderType.Exclude;
        this.CurrentPath.Fwd("PrevDisabled").Scope.RenderType = ScopeRenderType.Include;
      }
      if (currPageIdx < pageCount - 1) {
        this.CurrentPath.Fwd("NextEnabled").Scope.RenderType = ScopeRenderType.Include;
        this.CurrentPath.Fwd("NextDisabled").Scope.RenderType = ScopeRenderType.Exclude;
      } else {
        this.CurrentPath.Fwd("NextEnabled").Scope.RenderType = ScopeRenderType.Exclude;
        this.CurrentPath.Fwd("NextDisabled").Scope.RenderType = ScopeRenderType.Include;
      }
    } else {
      this.CurrentPath.Scope.RenderType = ScopeRenderType.Empty;
    }
  }

}
