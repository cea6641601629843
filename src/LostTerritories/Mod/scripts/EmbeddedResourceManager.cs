/*
 * Lists and opens the resources embedded in the running assembly. A single shared instance,
 * created lazily, reads all manifest resource names once. SearchPath picks names by suffix, and
 * GetFile opens a resource stream by its full name.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace LostTerritories.Mod.scripts;

public class EmbeddedResourceManager
{
    private static EmbeddedResourceManager m_instance;

    public static EmbeddedResourceManager Instance
    {
        get
        {
            // The constructor is public, so other instances can still be made beside this shared
            // one.
            if (m_instance == null) m_instance = new EmbeddedResourceManager();
            return m_instance;
        }
    }

    public EmbeddedResourceManager()
    {
        var resources = Assembly.GetExecutingAssembly().GetManifestResourceNames();
        paths = resources;
    }

    public string[] SearchPath(string fileFormat)
    {
        var list = new List<string>();
        for (var i = 0; i < paths.Length; i++)
        {
            // The match is a plain suffix test on the full resource name, so ".png" also matches
            // "icon.old.png". With no matches, the result is an empty array.
            if (!paths[i].EndsWith(fileFormat)) continue;
            list.Add(paths[i]);
        }

        return list.ToArray();
    }

    public Stream GetFile(string filePath)
    {
        // The name must be the full manifest name, as returned by SearchPath. An unknown name
        // gives null, and the caller must dispose the stream.
        var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(filePath);
        return stream;
    }

    public string[] paths;
}
