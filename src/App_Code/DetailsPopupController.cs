/*
 * Drives a video details popup from nested template scopes. The root renders its content area
 * empty until Action_LoadContent stores a VideoID and refreshes it. The data binds then fill in
 * the video fields, a review summary, a paged list of videos in the same category, and either a
 * paged comments list or an add-comment form. Scope parameters carry state between steps: VideoID
 * on DetailsContent and CommentsContent, Rating and CommCount on ReviewsInfo, and StartItemIdx,
 * PageSize and ItemTotalCount on each pager. The comments list and the form hide each other by
 * setting RenderType to Empty.
 */
using System;
using System.Linq;
using AspNetDaST.Web;
using AspNetDaST;

public class DetailsPopupController : ScopeController {
  public override string ProvideTemplate() { return Utils.LoadTemplate("DetailsPopupTemplate.htm"); }

  public override void InitializeModel(ControllerModelBuilder model) {
    // The two pagers share PagerController, and each repeated VideoItem gets its own
    // VideoItemController.
    model.Select("DetailsContent", "AlikeVideosPager").SetController(new PagerController());
    model.Select("DetailsContent", "AlikeVideosRepeater", "VideoItem").SetController(new VideoItemController());
    model.Select("DetailsContent", "CommentsContent", "CommentsPager").SetController(new PagerController());
    
    model.SetDataBind(ROOT_DataBind);
    model.Select("DetailsContent").SetDataBind(DetailsContent_DataBind);
    model.Select("DetailsContent", "ReviewsInfo").SetDataBind(ReviewsInfo_DataBind);
    model.Select("DetailsContent", "AlikeVideosHeader").SetDataBind(AlikeVideosHeader_DataBind);
    model.Select("DetailsContent", "AlikeVideosRepeater").SetDataBind(AlikeVideosRepeater_DataBind);
    model.Select("DetailsContent", "CommentsContent").SetDataBind(CommentsContent_DataBind);
    model.Select("DetailsContent", "CommentsContent", "CommentsHeader").SetDataBind(CommentsHeader_DataBind);
    model.Select("DetailsContent", "CommentsContent", "CommentsRepeater").SetDataBind(CommentsRepeater_DataBind);
    model.Select("DetailsContent", "AddCommentScreen").SetDataBind(AddCommentScreen_DataBind);
    
    
    model.HandleAction("LoadContent", Action_LoadContent);
    model.HandleAction("LoadComments", Action_LoadComments);
    model.HandleAction("ShowAddCommentScreen", Action_ShowAddCommentScreen);
    model.HandleAction("SubmitComment", Action_SubmitComment);
    model.HandleAction("CancelComment", Action_CancelComment);
    // These fire when a child raises the action. By then the child has already updated its own
    // StartItemIdx or playlist state, so the handlers here only refresh.
    model.Select("DetailsContent", "AlikeVideosPager").HandleAction("NextPage", AlikeVideosPager_NextPage);
    model.Select("DetailsContent", "AlikeVideosPager").HandleAction("PrevPage", AlikeVideosPager_PrevPage);
    model.Select("DetailsContent", "AlikeVideosRepeater", "VideoItem").HandleAction("PlaylistUpdated", VideoItem_PlaylistUpdated);
    // One handler serves both comment pager directions, because either direction needs the same
    // three scopes refreshed.
    model.Select("DetailsContent", "CommentsContent", "CommentsPager").HandleAction("NextPage", CommentsPager_PrevPage_NextPage);
    model.Select("DetailsContent", "CommentsContent", "CommentsPager").HandleAction("PrevPage", CommentsPager_PrevPage_NextPage);
  }

  /// <summary>
  /// DetailsContent_DataBind reads VideoID back from this scope, so this action must run before any
  /// other action that reads VideoID.
  /// </summary>
  void Action_LoadContent(object arg) {
    String videoID = (String)arg;
    
    this.ControlPath.Fwd("DetailsContent").Scope.Refresh();
    this.ControlPath.Fwd("DetailsContent").Scope.Params.Set("VideoID", videoID);
  }
  void Action_LoadComments(object arg) {
    // VideoID is read from DetailsContent, where Action_LoadContent stored it, so the details must
    // be loaded first.
    String videoID = this.ControlPath.Fwd("DetailsContent").Scope.Params.Get<String>("VideoID");
    Object videoItem = DataLayer.GetVideoItem(videoID);
    int commCount = (int)videoItem.GetValue("CommCount");
    // With comments present, show the paged list and hide the form; with none, go straight to the
    // add-comment form.
    if (commCount > 0) {
      
      this.ControlPath.Fwd("DetailsContent", "CommentsContent").Scope.Refresh();
      this.ControlPath.Fwd("DetailsContent", "CommentsContent").Scope.Params.Set("VideoID", videoID);
      this.ControlPath.Fwd("DetailsContent", "AddCommentScreen").Scope.Refresh();
      this.ControlPath.Fwd("DetailsContent", "AddCommentScreen").Scope.RenderType = ScopeRenderType.Empty;
    } else {
      Action_ShowAddCommentScreen(null);
    }
  }
  /// <summary>
  /// Called with null from Action_LoadComments, and it ignores its argument.
  /// </summary>
  void Action_ShowAddCommentScreen(object arg) {
    
    this.ControlPath.Fwd("DetailsContent", "AddCommentScreen").Scope.Refresh();
    this.ControlPath.Fwd("DetailsContent", "CommentsContent").Scope.Refresh();
    this.ControlPath.Fwd("DetailsContent", "CommentsContent").Scope.RenderType = ScopeRenderType.Empty;
  }
  void Action_SubmitComment(object arg) {
    String videoID = this.ControlPath.Fwd("DetailsContent").Scope.Params.Get<String>("VideoID");
    // The argument is a JSON form. These casts and Trim calls run outside the try, so only the
    // four checks and the data-layer calls below are reported through ErrorDisplay.
    var commentForm = DaSTUtils.ParseJSON((String)arg);
    String name = ((String)commentForm["Name"]).Trim();
    int rated = (int)commentForm["Rated"];
    String comment = ((String)commentForm["Comment"]).Trim();
    try {
      // Limits apply to the trimmed text: a 50-character name passes and 51 fails, while a comment
      // may have up to 300 characters.
      if (String.IsNullOrEmpty(name)) { throw new Exception("Name is required"); }
      if (name.Length > 50) { throw new Exception("Name cannot exceed 50 chars"); }
      if (String.IsNullOrEmpty(comment)) { throw new Exception("Comment is required"); }
      if (comment.Length > 300) { throw new Exception("Comment cannot exceed 300 chars"); }
      DataLayer.AddNewComment(videoID, name, rated, comment);
      // The item is reloaded after the insert so that Rating and CommCount include the new
      // comment.
      Object videoItem = DataLayer.GetVideoItem(videoID);

      this.ControlPath.Fwd("DetailsContent", "ReviewsInfo").Scope.Params.Set(videoItem, new String[] { "Rating", "CommCount" }, null);
      this.ControlPath.Fwd("DetailsContent", "ReviewsInfo").Scope.Refresh();
      // ReviewsInfo2 has no data bind of its own because ReviewsInfo_DataBind fills both, so both
      // are refreshed together.
      this.ControlPath.Fwd("DetailsContent", "ReviewsInfo2").Scope.Refresh();
      this.ControlPath.Fwd("DetailsContent", "AddCommentScreen").Scope.Refresh();
      this.ControlPath.Fwd("DetailsContent", "AddCommentScreen").Scope.RenderType = ScopeRenderType.Empty;
      this.ControlPath.Fwd("DetailsContent", "CommentsContent").Scope.Refresh();
      this.ControlPath.Fwd("DetailsContent", "CommentsContent").Scope.Params.Set("VideoID", videoID);

      // Starting at the last comment makes the pager round down to the page holding it. With 7
      // comments and page size 3, StartItemIdx 6 stays 6, and the header shows 7 to 7 of 7.
      int commCount = (int) videoItem.GetValue("CommCount");
      this.ControlPath.Fwd("DetailsContent", "CommentsContent", "CommentsPager").Scope.InvokeAction("UpdatePagerValues",
        new { StartItemIdx = commCount - 1, PageSize = 3, ItemTotalCount = commCount });
    } catch (Exception ex) {
      // Only the ErrorDisplay scope is refreshed, with the exception text in {ErrorMessage}.
      // AddCommentScreen_DataBind sets that scope Empty each time the form binds.
      this.ControlPath.Fwd("DetailsContent", "AddCommentScreen", "ErrorDisplay").Scope.Binder.Replace("{ErrorMessage}", ex.Message);
      this.ControlPath.Fwd("DetailsContent", "AddCommentScreen", "ErrorDisplay").Scope.Refresh();
    }
  }
  void Action_CancelComment(object arg) {
    // Cancelling reuses the load logic: it shows the comments if there are any, and otherwise
    // reopens the add-comment form.
    this.Action_LoadComments(null);
  }
  void AlikeVideosPager_NextPage(object arg) {
    // The pager has already moved StartItemIdx, and the header, repeater and pager all read it, so
    // all three are refreshed.
    this.ControlPath.Fwd("DetailsContent", "AlikeVideosHeader").Scope.Refresh();
    this.ControlPath.Fwd("DetailsContent", "AlikeVideosRepeater").Scope.Refresh();
    this.ControlPath.Fwd("DetailsContent", "AlikeVideosPager").Scope.Refresh();
  }
  void AlikeVideosPager_PrevPage(object arg) {
    this.ControlPath.Fwd("DetailsContent", "AlikeVideosHeader").Scope.Refresh();
    this.ControlPath.Fwd("DetailsContent", "AlikeVideosRepeater").Scope.Refresh();
    this.ControlPath.Fwd("DetailsContent", "AlikeVideosPager").Scope.Refresh();
  }
  void VideoItem_PlaylistUpdated(object arg) {
    // Forwards a VideoItem's playlist change upward through this controller's own scope.
    this.ControlPath.Scope.RaiseAction("PlaylistUpdated", null);
  }
  void CommentsPager_PrevPage_NextPage(object arg) {
    this.ControlPath.Fwd("DetailsContent", "CommentsContent", "CommentsHeader").Scope.Refresh();
    this.ControlPath.Fwd("DetailsContent", "CommentsContent", "CommentsRepeater").Scope.Refresh();
    this.ControlPath.Fwd("DetailsContent", "CommentsContent", "CommentsPager").Scope.Refresh();
  }

  void ROOT_DataBind() {
    // The details area starts empty and appears only when Action_LoadContent refreshes it with a
    // VideoID.
    this.ControlPath.Fwd("DetailsContent").Scope.RenderType = ScopeRenderType.Empty;
    
    // Writes the client IDs of nested scopes into the root template so the markup can refer to
    // those scopes.
    this.CurrentPath.Scope.Binder.Replace("{DetailsContent_ScopeID}", this.CurrentPath.Fwd("DetailsContent").Scope.ScopeClientID);
    this.CurrentPath.Scope.Binder.Replace("{CommentsContent_ScopeID}", this.CurrentPath.Fwd("DetailsContent", "CommentsContent").Scope.ScopeClientID);
    this.CurrentPath.Scope.Binder.Replace("{AddCommentScreen_ScopeID}", this.CurrentPath.Fwd("DetailsContent", "AddCommentScreen").Scope.ScopeClientID);
    this.CurrentPath.Scope.Binder.Replace("{ErrorDisplay_ScopeID}", this.CurrentPath.Fwd("DetailsContent", "AddCommentScreen", "ErrorDisplay").Scope.ScopeClientID);
  }
  void DetailsContent_DataBind() {
    String videoID = this.CurrentPath.Scope.Params.Get<String>("VideoID");
    // Each load of the details hides both comments and form; Action_LoadComments or
    // Action_ShowAddCommentScreen later reveals one of them.
    this.CurrentPath.Fwd("CommentsContent").Scope.RenderType = ScopeRenderType.Empty;
    this.CurrentPath.Fwd("AddCommentScreen").Scope.RenderType = ScopeRenderType.Empty;
    
    // Blocks the request for one second before loading; CommentsContent_DataBind and
    // AddCommentScreen_DataBind do the same.
    System.Threading.Thread.Sleep(1000);
    
    Object videoItem = DataLayer.GetVideoItem(videoID);
    this.CurrentPath.Scope.Binder.Replace(videoItem, new String[] { "ID", "Name", "Category", "Description" }, "{{name}}");
    // Rating and CommCount go to ReviewsInfo as parameters, which lets Action_SubmitComment update
    // them there without rebinding DetailsContent.
    this.CurrentPath.Fwd("ReviewsInfo").Scope.Params.Set(videoItem, new String[] { "Rating", "CommCount" }, null);

    string category = (String) videoItem.GetValue("Category");
    int count = DataLayer.GetVideoItemCount(category);

    // Each new video resets the related-videos pager to its first page of 3, with the total
    // counted over the video's category.
    this.CurrentPath.Fwd("AlikeVideosPager").Scope.Params.Set("StartItemIdx", 0);
    this.CurrentPath.Fwd("AlikeVideosPager").Scope.Params.Set("PageSize", 3);
    this.CurrentPath.Fwd("AlikeVideosPager").Scope.Params.Set("ItemTotalCount", count);
    this.CurrentPath.Fwd("AlikeVideosRepeater").Scope.Params.Set("VideoCategory", category);
  }
  void ReviewsInfo_DataBind() {
    decimal rating = this.CurrentPath.Scope.Params.Get<decimal>("Rating");
    int commCount = this.CurrentPath.Scope.Params.Get<int>("CommCount");
    
    // Exactly one area is kept: comm-empty:yes when CommCount is 0 or less, comm-empty:no
    // otherwise.
    this.CurrentPath.Scope.Binder.ApplyAreaConditional("comm-empty:yes", commCount <= 0);
    this.CurrentPath.Scope.Binder.ApplyAreaConditional("comm-empty:no", commCount > 0);
    this.CurrentPath.Scope.Binder.Replace("{Rating}", rating.ToString("0.0"));
    this.CurrentPath.Scope.Binder.Replace("{CommCount}", commCount);
    
    // Rew(1) steps back to DetailsContent so that the sibling ReviewsInfo2 receives the same
    // values.
    this.CurrentPath.Rew(1).Fwd("ReviewsInfo2").Scope.Binder.ApplyAreaConditional("comm-empty:yes", commCount <= 0);
    this.CurrentPath.Rew(1).Fwd("ReviewsInfo2").Scope.Binder.ApplyAreaConditional("comm-empty:no", commCount > 0);
    this.CurrentPath.Rew(1).Fwd("ReviewsInfo2").Scope.Binder.Replace("{Rating}", rating.ToString("0.0"));
    this.CurrentPath.Rew(1).Fwd("ReviewsInfo2").Scope.Binder.Replace("{CommCount}", commCount);
  }
  void AlikeVideosHeader_DataBind() {
    // Values come from the sibling pager. For example, StartItemIdx 3, PageSize 3 and
    // ItemTotalCount 7 show 4 to 6 of 7; StartItemIdx 6 shows 7 to 7, because Math.Min caps at the
    // total.
    int startItemIdx = this.CurrentPath.Rew(1).Fwd("AlikeVideosPager").Scope.Params.Get<int>("StartItemIdx");
    int pageSize = this.CurrentPath.Rew(1).Fwd("AlikeVideosPager").Scope.Params.Get<int>("PageSize");
    int itemTotalCount = this.CurrentPath.Rew(1).Fwd("AlikeVideosPager").Scope.Params.Get<int>("ItemTotalCount");

    this.CurrentPath.Scope.Binder.Replace("{FromItemNum}", startItemIdx + 1);
    this.CurrentPath.Scope.Binder.Replace("{ToItemNum}", Math.Min(startItemIdx + pageSize, itemTotalCount));
    this.CurrentPath.Scope.Binder.Replace("{TotalItemCount}", itemTotalCount);
  }
  void AlikeVideosRepeater_DataBind() {
    string category = this.CurrentPath.Scope.Params.Get<String>("VideoCategory");
    int startItemIdx = this.CurrentPath.Rew(1).Fwd("AlikeVideosPager").Scope.Params.Get<int>("StartItemIdx");
    int pageSize = this.CurrentPath.Rew(1).Fwd("AlikeVideosPager").Scope.Params.Get<int>("PageSize");

    Object[] videoItems = DataLayer.GetVideoItems(startItemIdx, pageSize, category);

    // Each Repeat adds one copy of the item template, and Fwd(i, "VideoItem") addresses the
    // VideoItem inside copy i. ItemIndex counts across pages, so the first item on the page
    // starting at 3 gets 3. VideoItemController reads VideoItemObject as Dictionary<String,
    // Object>.
    this.CurrentPath.Scope.Binder.RestartRepeater();
    for (int i = 0; i < videoItems.Length; ++i) {
      this.CurrentPath.Scope.Binder.Repeat();
      this.CurrentPath.Fwd(i, "VideoItem").Scope.Params.Set("ItemIndex", startItemIdx + i);
      this.CurrentPath.Fwd(i, "VideoItem").Scope.Params.Set("VideoItemObject", videoItems[i]);
    }
  }
  void CommentsContent_DataBind() {
    
    System.Threading.Thread.Sleep(1000);
    
    String videoID = this.CurrentPath.Scope.Params.Get<String>("VideoID");
    Object videoItem = DataLayer.GetVideoItem(videoID);
    // Rating is shown with two decimals here, against one decimal in ReviewsInfo.
    this.CurrentPath.Scope.Binder.Replace("{Rating}", ((decimal)videoItem.GetValue("Rating")).ToString("0.00"));
    this.CurrentPath.Scope.Binder.Replace("{CommCount}", videoItem.GetValue("CommCount"));

    int commCount = (int) videoItem.GetValue("CommCount");
    // StartItemIdx uses Init while the other two values use Set. After refreshing this scope,
    // Action_SubmitComment supplies its own start index through UpdatePagerValues.
    this.CurrentPath.Fwd("CommentsPager").Scope.Params.Init("StartItemIdx", 0);
    this.CurrentPath.Fwd("CommentsPager").Scope.Params.Set("PageSize", 3);
    this.CurrentPath.Fwd("CommentsPager").Scope.Params.Set("ItemTotalCount", commCount);
    this.CurrentPath.Fwd("CommentsRepeater").Scope.Params.Set("VideoID", videoID);
  }
  void CommentsHeader_DataBind() {
    // Uses the same arithmetic as AlikeVideosHeader_DataBind, applied to the comments pager.
    int startItemIdx = this.CurrentPath.Rew(1).Fwd("CommentsPager").Scope.Params.Get<int>("StartItemIdx");
    int pageSize = this.CurrentPath.Rew(1).Fwd("CommentsPager").Scope.Params.Get<int>("PageSize");
    int itemTotalCount = this.CurrentPath.Rew(1).Fwd("CommentsPager").Scope.Params.Get<int>("ItemTotalCount");

    this.CurrentPath.Scope.Binder.Replace("{FromItemNum}", startItemIdx + 1);
    this.CurrentPath.Scope.Binder.Replace("{ToItemNum}", Math.Min(startItemIdx + pageSize, itemTotalCount));
    this.CurrentPath.Scope.Binder.Replace("{TotalItemCount}", itemTotalCount);
  }
  void CommentsRepeater_DataBind() {
    String videoID = this.CurrentPath.Scope.Params.Get<String>("VideoID");

    int startItemIdx = this.CurrentPath.Rew(1).Fwd("CommentsPager").Scope.Params.Get<int>("StartItemIdx");
    int pageSize = this.CurrentPath.Rew(1).Fwd("CommentsPager").Scope.Params.Get<int>("PageSize");

    Object[] comments = DataLayer.GetVideoComments(startItemIdx, pageSize, videoID);

    this.CurrentPath.Scope.Binder.RestartRepeater();
    for (int i = 0; i < comments.Length; ++i) {
      this.CurrentPath.Scope.Binder.Repeat();
      // {Num} is the 1-based position across all pages, so the first comment on the page starting
      // at 3 is numbered 4.
      this.CurrentPath.Scope.Binder.Replace("{Num}", startItemIdx + i + 1);
      this.CurrentPath.Scope.Binder.Replace(comments[i], new String[] { "CommID", "Date", "Author", "Rated", "Text" }, "{{name}}");
    }
  }
  void AddCommentScreen_DataBind() {
    
    System.Threading.Thread.Sleep(1000);
    
    // The error area stays hidden here and is shown only by Action_SubmitComment, when validation
    // or saving throws.
    this.ControlPath.Fwd("DetailsContent", "AddCommentScreen", "ErrorDisplay").Scope.RenderType = ScopeRenderType.Empty;
  }

}
