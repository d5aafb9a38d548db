using System;
using System.IO;

public static class Utils
{
    // Templates live in Templates/ under the site root (the test output folder under the tests).
    public static string LoadTemplate(String name)
    {
        return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.Combine("Templates", name)));
    }
}
