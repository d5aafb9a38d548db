/*
 * Reads and edits the two XML files with LINQ to XML, loading the file from disk on every call so
 * nothing is cached between requests. Reads go through Root, which returns the root of a freshly
 * loaded document. Edits go through Change, which loads the file, passes its root to a lambda and
 * saves it, all under one lock. Tree calls find elements by an XPath the caller supplies. Video
 * calls find a video by its ID attribute and return dictionaries of its attributes, plus a rating
 * and a count derived from its Comment children.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

// The site's data: App_Data/TreeView.xml and App_Data/Videos.xml, each change saved back to its file.
public static class DataLayer
{
    /// <summary>
    /// Resolved against the app domain's base directory, so under the tests these are the files in
    /// the test output folder, which the tests overwrite.
    /// </summary>
    static String DataFile(String name)
    {
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.Combine("App_Data", name));
    }

    // Requests run at the same time: each load, and each change from its load to its save, holds this lock.
    static readonly Object fileLock = new Object();

    /// <summary>
    /// Only the load is locked. The returned element belongs to a document no other call holds, so
    /// callers read it after the lock is released, and any change made to it is never saved.
    /// </summary>
    static XElement Root(String file)
    {
        lock (fileLock)
        {
            return XDocument.Load(DataFile(file)).Root;
        }
    }

    /// <summary>
    /// Holding the lock from load to save stops two requests from loading the same content, which
    /// would let the later save drop the earlier change. If the lambda throws, as when an XPath
    /// finds nothing or no video has the ID, the save is skipped and the file stays as it was.
    /// </summary>
    static void Change(String file, Action<XElement> change)
    {
        lock (fileLock)
        {
            XDocument doc = XDocument.Load(DataFile(file));
            change(doc.Root);
            doc.Save(DataFile(file));
        }
    }

    // Tree: the XPath is evaluated against the root element <TreeView>.
    public static XElement GetHierarchyElement(String xpath)
    {
        return Root("TreeView.xml").XPathSelectElement(xpath);
    }

    public static void DeleteHierarchyElement(String xpath)
    {
        Change("TreeView.xml", root => root.XPathSelectElement(xpath).Remove());
    }

    public static void AddFolder(String parentXPath, String name)
    {
        // The new Folder is appended after the parent's existing children. Names are not checked,
        // so a duplicate name adds a second element.
        Change("TreeView.xml", root => root.XPathSelectElement(parentXPath).Add(new XElement("Folder", new XAttribute("name", name))));
    }

    public static void AddDocument(String parentXPath, String name)
    {
        Change("TreeView.xml", root => root.XPathSelectElement(parentXPath).Add(new XElement("Document", new XAttribute("name", name))));
    }

    // Videos
    static IEnumerable<XElement> Videos()
    {
        return Root("Videos.xml").Elements("Video");
    }

    static XElement Video(XElement root, String videoID)
    {
        // First throws InvalidOperationException when no video has the ID. With duplicate IDs, the
        // first in document order is used.
        return root.Elements("Video").First(video => (String)video.Attribute("ID") == videoID);
    }

    static Dictionary<String, Object> VideoItem(XElement video)
    {
        Dictionary<String, Object> item = new Dictionary<String, Object>();
        foreach (String name in new String[] { "ID", "Name", "Category", "Description" })
        {
            item[name] = (String)video.Attribute(name);
        }
        // DefaultIfEmpty(0m) gives a video with no comments a rating of 0 instead of letting
        // Average throw. Two comments rated 5 and 4 give 4.5.
        item["Rating"] = video.Elements("Comment").Select(comment => (decimal)comment.Attribute("Rated")).DefaultIfEmpty(0m).Average();
        item["CommCount"] = video.Elements("Comment").Count();
        return item;
    }

    public static Object GetVideoItem(String videoID)
    {
        return VideoItem(Video(Root("Videos.xml"), videoID));
    }

    public static int GetVideoItemCount(String category)
    {
        // The match is exact and case-sensitive. A null category counts the videos that have no
        // Category attribute.
        return Videos().Count(video => (String)video.Attribute("Category") == category);
    }

    public static Object[] GetVideoItems(int startIdx, int count, String category)
    {
        // Filtering comes before paging, so startIdx counts within the category. With five
        // matches, startIdx 3 and count 3 give the fourth and fifth videos; a startIdx past the
        // end gives an empty array.
        return Videos().Where(video => (String)video.Attribute("Category") == category)
            .Skip(startIdx).Take(count).Select(video => (Object)VideoItem(video)).ToArray();
    }

    // Oldest first.
    public static Object[] GetVideoComments(int startIdx, int count, String videoID)
    {
        return Video(Root("Videos.xml"), videoID).Elements("Comment").Skip(startIdx).Take(count)
            .Select(comment => (Object)new Dictionary<String, Object>
            {
                { "CommID", (String)comment.Attribute("CommID") },
                { "Date", (String)comment.Attribute("Date") },
                { "Author", (String)comment.Attribute("Author") },
                { "Rated", (int)comment.Attribute("Rated") },
                { "Text", comment.Value }
            }).ToArray();
    }

    public static void AddNewComment(String videoID, String name, int rated, String comment)
    {
        Change("Videos.xml", root =>
        {
            XElement video = Video(root, videoID);
            // The CommID number is the comment count plus one, read inside the lock so that
            // concurrent submits get distinct numbers. A video "x" with two comments gets "x-3".
            video.Add(new XElement("Comment",
                new XAttribute("CommID", videoID + "-" + (video.Elements("Comment").Count() + 1)),
                new XAttribute("Date", DateTime.Now.ToString("yyyy-MM-dd")),
                new XAttribute("Author", name),
                new XAttribute("Rated", rated),
                comment));
        });
    }

    // The playlist: the videos marked InPlaylist="true".
    public static void AddToPlaylist(String itemID)
    {
        Change("Videos.xml", root => Video(root, itemID).SetAttributeValue("InPlaylist", "true"));
    }

    public static void RemoveFromPlaylist(String itemID)
    {
        // A null value removes the attribute rather than storing an empty one.
        Change("Videos.xml", root => Video(root, itemID).SetAttributeValue("InPlaylist", null));
    }

    public static bool CheckPlaylistContains(String itemID)
    {
        // Only the attribute's presence is checked, so any value, not only "true", counts as being
        // in the playlist.
        return Video(Root("Videos.xml"), itemID).Attribute("InPlaylist") != null;
    }
}
