/*
 * Tests the video details popup by driving a DaSTEngine over DetailsPopupController the way
 * DaSTPage does. Most actions are posted to the root scope "dast". Videos.xml is copied once to a
 * .orig file and copied back before each test, so comments and playlist flags written by one test
 * do not carry over to the next. Assertions check the HTML of the refreshed scopes and, through
 * DataLayer, what was saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using AspNetDaST;
using AspNetDaST.Web;
using Xunit;

// The video details page (Videos.aspx), driven through the DaST engine as the page drives it.
public class VideoTests {
  const String Details = "dast-DetailsContent";
  const String Comments = Details + "-CommentsContent";
  const String AddComment = Details + "-AddCommentScreen";

  static String data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data/Videos.xml");
  DaSTEngine page = new DaSTEngine(new DetailsPopupController());

  /// <summary>
  /// Runs once before any instance is created, so .orig holds the file before any test changes it.
  /// </summary>
  static VideoTests() { File.Copy(data, data + ".orig", true); }

  public VideoTests() {
    File.Copy(data + ".orig", data, true);
    // Every post follows a first render, just as a page is served by GET before its script posts.
    page.Render();
  }

  [Fact]
  public void LoadContentShowsTheVideoAndTheFirstPageOfSimilarOnes() {
    String html = page.Action("dast", "LoadContent", "v1")[Details];

    Assert.Contains("<h2>Alpine Lakes</h2>", html);
    Assert.Contains("Category: Nature", html);
    Assert.Contains("A walk around three mountain lakes.", html);
    Assert.Contains("Rated 4.0 in 4 reviews", html);
    // Five videos share the category, the shown one included, and a page holds three.
    Assert.Contains("1 - 3 of 5", html);
    Assert.Contains("<b>Coral Reef</b>", html);
    Assert.DoesNotContain("Forest Rain", html);
    Assert.Contains("page 1 of 2", html);
    Assert.Contains("'NextPage'", html);
    Assert.DoesNotContain("'PrevPage'", html);
  }

  [Fact]
  public void SimilarVideosPagerShowsTheOtherPage() {
    page.Action("dast", "LoadContent", "v1");

    // The pager's argument is the zero-based page to show. Page 1 starts at index 3, giving "4 - 5
    // of 5"; that is the last page, so no NextPage button appears.
    Dictionary<String, String> next = page.Action(Details + "-AlikeVideosPager", "NextPage", "1");
    Assert.Contains("4 - 5 of 5", next[Details + "-AlikeVideosHeader"]);
    Assert.Contains("<b>Forest Rain</b>", next[Details + "-AlikeVideosRepeater"]);
    Assert.DoesNotContain("Alpine Lakes", next[Details + "-AlikeVideosRepeater"]);
    Assert.Contains("page 2 of 2", next[Details + "-AlikeVideosPager"]);
    Assert.DoesNotContain("'NextPage'", next[Details + "-AlikeVideosPager"]);

    Dictionary<String, String> prev = page.Action(Details + "-AlikeVideosPager", "PrevPage", "0");
    Assert.Contains("1 - 3 of 5", prev[Details + "-AlikeVideosHeader"]);
    Assert.Contains("<b>Alpine Lakes</b>", prev[Details + "-AlikeVideosRepeater"]);
  }

  [Fact]
  public void PlaylistButtonsChangeTheDataAndFlip() {
    page.Action("dast", "LoadContent", "v1");
    // This is the second similar video's scope. The action refreshes just that item, and its
    // button switches to the opposite action.
    String item = Details + "-AlikeVideosRepeater-1-VideoItem";

    String html = page.Action(item, "AddToPlaylist", "v2")[item];
    Assert.True(DataLayer.CheckPlaylistContains("v2"));
    Assert.Contains("'RemoveFromPlaylist', 'v2'", html);
    Assert.DoesNotContain("AddToPlaylist", html);

    html = page.Action(item, "RemoveFromPlaylist", "v2")[item];
    Assert.False(DataLayer.CheckPlaylistContains("v2"));
    Assert.Contains("'AddToPlaylist', 'v2'", html);
  }

  [Fact]
  public void LoadCommentsShowsAndPagesThemOrTheFormWhenThereAreNone() {
    page.Action("dast", "LoadContent", "v1");
    Dictionary<String, String> shown = page.Action("dast", "LoadComments", null);
    Assert.Contains("1 - 3 of 4", shown[Comments]);
    Assert.Contains("1. Ann on 2026-01-10 rated 5: Beautiful views.", shown[Comments]);
    Assert.DoesNotContain("Dan", shown[Comments]);
    Assert.DoesNotContain("<form", shown[AddComment]);

    Dictionary<String, String> next = page.Action(Comments + "-CommentsPager", "NextPage", "1");
    // Four comments at three per page leave only the fourth comment on page 2.
    Assert.Contains("4 - 4 of 4", next[Comments + "-CommentsHeader"]);
    Assert.Contains("4. Dan", next[Comments + "-CommentsRepeater"]);

    page.Action("dast", "LoadContent", "v2");
    shown = page.Action("dast", "LoadComments", null);
    Assert.Contains("<form", shown[AddComment]);
    // v2 has no comments, so the form is shown instead of a list.
    Assert.DoesNotContain("<p", shown[Comments]);
  }

  [Fact]
  public void SubmitCommentSavesItAndUpdatesReviewsOrShowsTheError() {
    page.Action("dast", "LoadContent", "v2");
    page.Action("dast", "ShowAddCommentScreen", null);

    // A blank name is rejected with an error and nothing is saved.
    Dictionary<String, String> error = page.Action("dast", "SubmitComment", "{\"Name\": \" \", \"Rated\": 4, \"Comment\": \"Nice\"}");
    Assert.Contains("Name is required", error[AddComment + "-ErrorDisplay"]);
    Assert.Equal(0, (int)DataLayer.GetVideoItem("v2").GetValue("CommCount"));

    Dictionary<String, String> saved = page.Action("dast", "SubmitComment", "{\"Name\": \"Eve\", \"Rated\": 4, \"Comment\": \"Nice <i>\"}");
    Assert.Equal(1, (int)DataLayer.GetVideoItem("v2").GetValue("CommCount"));
    Assert.Contains("Rated 4.0 in 1 reviews", saved[Details + "-ReviewsInfo"]);
    Assert.Contains("Rated 4.0 in 1 reviews", saved[Details + "-ReviewsInfo2"]);
    Assert.Contains("1. Eve on", saved[Comments]);
    // The markup in the comment is shown encoded rather than as a tag.
    Assert.Contains("Nice &lt;i&gt;", saved[Comments]);
    Assert.DoesNotContain("<form", saved[AddComment]);

    page.Action("dast", "ShowAddCommentScreen", null);
    Assert.Contains("1. Eve on", page.Action("dast", "CancelComment", null)[Comments]);
  }

  [Fact]
  public void CommentsSubmittedAtTheSameTimeAreAllSaved() {
    DaSTEngine[] pages = new DaSTEngine[8];
    for (int i = 0; i < pages.Length; i++) {
      pages[i] = new DaSTEngine(new DetailsPopupController());
      pages[i].Render();
      pages[i].Action("dast", "LoadContent", "v3");
    }
    // Eight engines submit at once. The count of eight holds only because DataLayer keeps each
    // load-to-save under one lock; otherwise, saves made from the same loaded file would overwrite
    // each other. The exact count also requires v3 to start with no comments.
    Parallel.For(0, pages.Length, i => pages[i].Action("dast", "SubmitComment", "{\"Name\": \"Eve\", \"Rated\": 4, \"Comment\": \"Nice\"}"));
    Assert.Equal(8, (int)DataLayer.GetVideoItem("v3").GetValue("CommCount"));
  }
}
