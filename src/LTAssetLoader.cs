/*
 * Lazily creates one shared loader. On construction it gathers every resource matching the .bundle
 * extension and hands them to a BundleManager. Mod reaches the loader through Instance, and that
 * first access does all of the discovery.
 */
using UnityEngine;

public class LTAssetLoader
{

    private static LTAssetLoader m_instance;
    BundleManager bundleManager;
   
    
    public static LTAssetLoader Instance
    {
        get
        {
            // The constructor runs only on the first Instance read; later reads return the same
            // loader.
            if (m_instance == null)
                m_instance = new LTAssetLoader();
            return m_instance;
        }
    }
    public LTAssetLoader()
    {

        Debug.Log("Initializing BundleManager");

        //gets all resource files that match the extension
         var resources = ResourceManager.GetAllResources(".bundle");
        Debug.Log($"resources count: {resources.Count}");
        // Creates one Bundle per resource path, in the order ResourceManager returned them. No
        // resources gives an empty array.
        var bundles = new BundleManager.Bundle[resources.Count];
        for (var i = 0; i < resources.Count; i++)
        {
            bundles[i] = new BundleManager.Bundle(resources[i].path);
            Debug.Log($"bundle: {resources[i].path}");

        }
        //new bundlemanager TM
        bundleManager = new BundleManager(bundles);
        Debug.Log("create instance bundle");



    }



}
