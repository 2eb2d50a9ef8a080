/*
 * Holds project settings and resolves asset paths against RootPath into a normalized absolute
 * path. An absolute relativePath replaces the root entirely.
 */
namespace Engine;

public static class Project
{
    public static string Name { get; internal set; } = "";
    public static string RootPath { get; internal set; } = "";
    public static string StartScene { get; internal set; } = "";

    public static bool PreviewMode { get; internal set; }

    public static string ResolveAssetPath(string relativePath)
    {
        return System.IO.Path.GetFullPath(System.IO.Path.Combine(RootPath, relativePath));
    }
}
