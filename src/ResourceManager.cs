/*
 * Finds mod assets either as files beside the mod's assembly or as names listed by
 * EmbeddedResourceManager.Instance. GetAllResources returns every file in that folder, or only
 * those whose path ends with the filter, followed by the embedded names. GetResource resolves a
 * single name. Each Resource records a path and whether it is embedded, and only non-embedded ones
 * can return bytes.
 */
using LostTerritories.Mod.scripts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class ResourceManager
{
    public struct Resource
    {
        public string path;
        public bool isEmbedded;
        public byte[] GetBytes()
        {
            // Reads the whole file from disk; embedded entries log an error and return null
            // instead.
            if(!isEmbedded)
                return File.ReadAllBytes(path);
            else
            {
                Debug.LogError("Trying to access bytes from embedded resource!!");
                return null;
            }
        }
    }


    public const string modName = "LostTerritory";

    /// <summary>
    /// The folder that contains the executing assembly, recomputed on every access.
    /// </summary>
    public static string AssetPath => Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName;

    public static List<Resource> GetAllResources()
    {
        List<Resource> resources = new List<Resource>();
        string[] files = Directory.GetFiles(AssetPath);
        foreach (string file in files)
        {
            resources.Add(GetResource(Path.GetFileName(file)));
        }
        // Here the embedded name itself becomes the path.
        resources.AddRange(EmbeddedResourceManager.Instance.paths.Select(n =>
                                                                new Resource()
                                                                {
                                                                    path = n,
                                                                    isEmbedded = true
                                                                }));

        return resources;
    }

    public static List<Resource> GetAllResources(string filter)
    {
        List<Resource> resources = new List<Resource>();
        // EndsWith matches the end of the full path; for example, ".png" keeps every PNG file.
        string[] files = Directory.GetFiles(AssetPath).Where(n => n.EndsWith(filter)).ToArray();
        foreach (string file in files)
        {
            resources.Add(GetResource(Path.GetFileName(file)));
        }
        resources.AddRange(EmbeddedResourceManager.Instance.paths
            .Where(n => n.EndsWith(filter))
            .Select(n => new Resource()
            {
                path = n,
                isEmbedded = true
            }));

        return resources;
    }

    public static Resource GetResource(string assetName)
    {
        string path = GetPath(assetName);
        // Checked after the path is built; a missing folder throws DirectoryNotFoundException.
        if (!Directory.Exists(AssetPath))
        {
            Debug.LogError("what the fuck? no asset direcoty path... thats crazy");
            throw new DirectoryNotFoundException();
        }

        if (!File.Exists(path))
        {
            Debug.LogError($"hmmm? no asset path for:{path}... thats crazy... maybe its embedded?");

            // Only an exact name match counts as embedded, and the embedded name becomes the
            // path, as in GetAllResources.
            if (EmbeddedResourceManager.Instance.paths.Any(n => n == assetName))
            {
                Debug.Log("Phew... it is embedded");
                return new Resource()
                {
                    path = assetName,
                    isEmbedded = true
                };
            }
        }
        // Also reached for a name that is neither a file nor embedded, whose GetBytes would then
        // throw from File.ReadAllBytes.
        return new Resource() { path = path};
    }

    private static string GetPath(string assetName)
    {
        return Path.Combine(AssetPath, assetName);
    }
}
