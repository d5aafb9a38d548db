/*
 * Tests the folder tree page by driving a DaSTEngine over RootController the way DaSTPage does:
 * Render for the first request, then Action with an element id and an action name for each post.
 * xUnit creates a new instance per test, so each test gets a fresh engine and a TreeView.xml
 * rewritten by the constructor. Assertions check both the returned HTML, keyed by scope id, and
 * the file itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AspNetDaST.Web;
using Xunit;

// The folder tree page (Default.aspx), driven through the DaST engine as the page drives it.
public class TreeTests
{
    /// <summary>
    /// A client id is "dast" plus a scope path. Sub and Top are the node scopes of the root's first
    /// and second children, which are repetitions 0 and 1 of its ChildItemRepeater, in file order.
    /// </summary>
    const string Root = "dast-Selector-Node";
    const string Sub = "dast-Selector-Node-ChildItemRepeater-0-Selector-Node";
    const string Top = "dast-Selector-Node-ChildItemRepeater-1-Selector-Node";

    string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data/TreeView.xml");
    DaSTEngine page = new DaSTEngine(new RootController());

    public TreeTests()
    {
        // The root starts with two children: Sub, which holds Deep.txt, and Top.txt.
        File.WriteAllText(data, "<TreeView><Folder name=\"Root\"><Folder name=\"Sub\"><Document name=\"Deep.txt\" /></Folder>"
            + "<Document name=\"Top.txt\" /></Folder></TreeView>");
    }

    XElement RootFolder()
    {
        return XDocument.Load(data).Root.Element("Folder");
    }

    // The root opens when something is added to it.
    void OpenRoot()
    {
        page.Render();
        page.Action(Root, "SubmitFolder", "Added");
    }

    [Fact]
    public void OpenShowsTheClosedRootWithoutExpandOrDelete()
    {
        string html = page.Render();

        Assert.Contains("<b>Root</b>", html);
        Assert.DoesNotContain("<b>Sub</b>", html);
        Assert.DoesNotContain("ToggleOpen", html);
        Assert.DoesNotContain("DeleteFolder", html);
        Assert.DoesNotContain("<input", html);
    }

    [Fact]
    public void AddFolderShowsTheFormThenAddsAndShowsIt()
    {
        page.Render();
        // Action returns only refreshed scopes that are not inside another refreshed scope, so the
        // form is looked up by its own id.
        Assert.Contains("<input name=\"folder\"", page.Action(Root, "ShowAddFolder", null)[Root + "-AddFolder"]);

        // The expected "New b" is the submitted name trimmed, with its angle brackets dropped.
        string html = page.Action(Root, "SubmitFolder", " New <b>")[Root];

        Assert.Equal("New b", (string)RootFolder().Elements().Last().Attribute("name"));
        Assert.Contains("<b>New b</b>", html);
        Assert.Contains("<i>Top.txt</i>", html);
        Assert.DoesNotContain("<input", html);
    }

    [Fact]
    public void AddDocumentWithAnEmptyNameAddsNothingAndCancelHidesTheForm()
    {
        page.Render();
        Assert.Contains("<input name=\"docname\"", page.Action(Root, "ShowAddDocument", null)[Root + "-AddDocument"]);
        page.Action(Root, "SubmitDocument", "  ");
        // The count is still two, so a blank name added nothing.
        Assert.Equal(2, RootFolder().Elements().Count());

        page.Action(Root, "ShowAddDocument", null);
        Assert.DoesNotContain("<input", page.Action(Root, "CancelDocument", null)[Root + "-AddDocument"]);
        Assert.Contains("<i>Doc.txt</i>", page.Action(Root, "SubmitDocument", "Doc.txt")[Root + "-ChildItemRepeater"]);
        Assert.Equal("Document", RootFolder().Elements().Last().Name);
    }

    [Fact]
    public void ToggleOpenShowsAndHidesAFoldersChildren()
    {
        OpenRoot();

        Assert.Contains("<i>Deep.txt</i>", page.Action(Sub, "ToggleOpen", null)[Sub]);
        Assert.DoesNotContain("Deep.txt", page.Action(Sub, "ToggleOpen", null)[Sub]);
    }

    [Fact]
    public void DeleteRemovesTheNodeFromTheDataAndTheParentsList()
    {
        // After OpenRoot the root's children are Sub, Top.txt and Added, so deleting the first two
        // leaves only Added.
        OpenRoot();

        string html = page.Action(Top, "DeleteDocument", null)[Root + "-ChildItemRepeater"];
        Assert.DoesNotContain("Top.txt", html);
        Assert.Contains("<b>Sub</b>", html);

        html = page.Action(Sub, "DeleteFolder", null)[Root + "-ChildItemRepeater"];
        Assert.DoesNotContain("<b>Sub</b>", html);
        Assert.Equal(new[] { "Added" }, RootFolder().Elements().Select(node => (string)node.Attribute("name")));
    }
}
