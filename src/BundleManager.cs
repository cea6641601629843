/*
 * Loads each given asset bundle, walks every asset in it and, by its Unity type, registers it in
 * the game's content database, writing through reflection into private collections of
 * LandfallContentDatabase, AssetLoader and the sound player. Bundle turns a path into a loaded
 * AssetBundle, from disk or else from embedded resources. BundleAsset wraps one asset, classifies
 * it, loads it lazily and reads its name and database entity. The constructor does all the work at
 * once, so the content database and the sound player service must already exist. Each asset is
 * handled in its own try block, so a failing one is logged and skipped.
 */
using DM;
using HarmonyLib;
using Landfall.TABS;
using LostTerritories.Mod.scripts;
using Milkshake;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TFBGames;
using Unity;
using UnityEngine;
using Object = UnityEngine.Object;

public class BundleManager
{
    /// <summary>
    /// Holds a bundle path and the AssetBundle loaded from it; because this is a struct, each copy
    /// carries its own cached reference.
    /// </summary>
    public struct Bundle
    {
        public string path;
        private AssetBundle assetBundle;
        /// <summary>
        /// Returns the cached bundle and loads it only on first use. A path that exists on disk is
        /// used before an embedded resource of that name. Unity's bool check also counts a
        /// destroyed bundle as absent, so such a bundle is loaded again.
        /// </summary>
        public AssetBundle GetBundle()
        {
            if (File.Exists(path))
            {
                if (!assetBundle)
                {
                    assetBundle = AssetBundle.LoadFromFile(path);
                }
            }
            else
            {


                // When the path is not a file, it is used as an embedded resource name; a missing
                // resource leaves the result null.
                if (!assetBundle)
                {
                    using (Stream bundle = EmbeddedResourceManager.Instance.GetFile(path))
                    {


                        if (bundle != null)
                        {
                            // The resource stream is copied whole into memory because
                            // AssetBundle.LoadFromMemory takes a byte array.
                            using (MemoryStream memory = new MemoryStream())
                            {
                                bundle.CopyTo(memory);
                                assetBundle = AssetBundle.LoadFromMemory(memory.ToArray());
                            }
                        }
                    }
                }
            }
            return assetBundle;
        }
        public Bundle(string path)
        {
            this.path = path;
            this.assetBundle = null;
        }
    }
    /// <summary>
    /// Collects every blueprint generated below from loose GameObject assets, so they can be
    /// reached together as one faction.
    /// </summary>
    public Faction debugFaction;
    public BundleManager(Bundle[] bundles)
    {
        Debug.Log("Bundleie:" + bundles.Length);




        debugFaction = new Faction();
        // Initialised with a fixed ID before any unit is appended to it.
        debugFaction.Init(new Landfall.TABS.DatabaseID(-1, 487454187));

        FieldInfo factionsInfo = typeof(LandfallContentDatabase).GetField("m_factions", BindingFlags.NonPublic | BindingFlags.Instance);
        var factions = factionsInfo.GetValue(ContentDatabase.Instance().LandfallContentDatabase) as Dictionary<Landfall.TABS.DatabaseID, Faction>;
        factions.Add(debugFaction.Entity.GUID, debugFaction);


        // Reflection handles to private members are looked up once here and reused for every asset
        // in every bundle.
        FieldInfo entityField = typeof(UnitBlueprint).GetField("m_entity", BindingFlags.NonPublic | BindingFlags.Instance);
        FieldInfo nonStreamableField = typeof(AssetLoader).GetField("m_nonStreamableAssets", BindingFlags.NonPublic | BindingFlags.Instance);
        FieldInfo unitBlueprintsInfo = typeof(LandfallContentDatabase).GetField("m_unitBlueprints", BindingFlags.Instance | BindingFlags.NonPublic);
        var unitBlueprintsDictionary = unitBlueprintsInfo.GetValue(ContentDatabase.Instance().LandfallContentDatabase) as Dictionary<Landfall.TABS.DatabaseID, UnitBlueprint>;
        // The blueprint with this fixed ID is the template cloned for each loose GameObject asset.
        UnitBlueprint baseBlueprint = ContentDatabase.Instance().LandfallContentDatabase.GetUnitBlueprint(new Landfall.TABS.DatabaseID(-1, 1568799567));
        foreach (var bundle in bundles)
        {
            AssetBundle assetBundle = bundle.GetBundle();
            // Each asset is loaded here only to learn its runtime type, and that type picks the
            // BundleAsset category.
            foreach (string assetName in assetBundle.GetAllAssetNames())
            {
                Debug.Log("Asset ->" + assetName);
                System.Type assetType = assetBundle.LoadAsset(assetName).GetType();
                BundleAsset ba = new BundleAsset(bundle, assetType, assetName);

                try
                {
                    if (ba.assetType == BundleAsset.AssetType.GameObject)
                    {
                        Debug.Log("GO");
                        GameObject gameObject = ba.GetAsset() as GameObject;
                        string name = ba.GetName();


                        // Only GameObjects with an IDatabaseEntity component yield an entity. For
                        // the rest GetDatabaseEntity returns null, and continue moves on to the
                        // next asset.
                        var dbId = ba.GetDatabaseEntity()?.GUID;
                        if (!dbId.HasValue)
                        {
                            continue;
                        }
                        Landfall.TABS.DatabaseID databaseId = dbId.Value;
                        string classType = gameObject.GetComponent<IDatabaseEntity>().GetType().Name;


                        LandfallContentDatabase contentDB = ContentDatabase.Instance().LandfallContentDatabase;
                        AssetLoader loader = ContentDatabase.Instance().AssetLoader;
                        var streamable = nonStreamableField.GetValue(loader) as Dictionary<Landfall.TABS.DatabaseID, UnityEngine.Object>;
                        // Registering the prefab as non-streamable lets the asset loader hand it
                        // out by ID. Dictionary.Add throws on an ID already present, so a
                        // duplicate ends this asset in the catch below before any blueprint is
                        // made.
                        streamable.Add(databaseId, gameObject);


                        // Every registered GameObject, whatever its kind, gets its own blueprint
                        // cloned from the template. The clone is cleared of weapon and props, so
                        // it only carries what the switch below assigns.
                        var newBlueprint = GameObject.Instantiate(baseBlueprint);

            
                        newBlueprint.RightWeapon = null;
                        newBlueprint.m_props = new GameObject[0];
                       
                        // The clone gets a fresh entity with the asset's name and an ID of -1 plus
                        // a random value from 0 to int.MaxValue - 1, so its ID differs on every
                        // load.
                        entityField.SetValue(newBlueprint, new Landfall.TABS.DatabaseEntity(global::Landfall.TABS.Workshop.WorkshopContentType.UnitBlueprint) { GUID = new Landfall.TABS.DatabaseID(-1, UnityEngine.Random.Range(0, int.MaxValue)), Name = name });
                        unitBlueprintsDictionary.Add(newBlueprint.Entity.GUID, newBlueprint);
                        // Harmony's AddToArray returns a new array with the blueprint appended,
                        // and that array replaces the faction's unit list.
                        debugFaction.Units = debugFaction.Units.AddToArray(newBlueprint);
                      
                        // The component's concrete class name decides which database collection
                        // gets the prefab and which blueprint slot it fills. Any other entity
                        // class gets only the blueprint made above.
                        switch (classType)
                        {
                            case "ProjectileEntity":
                                // Projectiles are only registered; their blueprint keeps no weapon
                                // and no prop.
                                FieldInfo projectilesInfo = typeof(LandfallContentDatabase).GetField("m_projectiles", BindingFlags.Instance | BindingFlags.NonPublic);
                                var projectilesDictionary = projectilesInfo.GetValue(contentDB) as Dictionary<Landfall.TABS.DatabaseID, GameObject>;
                                if (projectilesDictionary != null)
                                {
                                    projectilesDictionary.Add(databaseId, gameObject);
                                }
                                break;
                            case "WeaponItem":
                                FieldInfo weaponsInfo = typeof(LandfallContentDatabase).GetField("m_weapons", BindingFlags.Instance | BindingFlags.NonPublic);
                                var weaponsDictionary = weaponsInfo.GetValue(contentDB) as Dictionary<Landfall.TABS.DatabaseID, GameObject>;
                                if (weaponsDictionary != null)
                                {
                                    weaponsDictionary.Add(databaseId, gameObject);
                                }
                                // A weapon is placed in the new blueprint's right hand.
                                newBlueprint.RightWeapon = gameObject;
                                break;
                            case "Unit":
                                FieldInfo unitsInfo = typeof(LandfallContentDatabase).GetField("m_unitBases", BindingFlags.Instance | BindingFlags.NonPublic);
                                var unitsDictionary = unitsInfo.GetValue(contentDB) as Dictionary<Landfall.TABS.DatabaseID, GameObject>;
                                if (unitsDictionary != null)
                                {
                                    unitsDictionary.Add(databaseId, gameObject);
                                }
                                // A unit base replaces the template's base on the new blueprint.
                                newBlueprint.UnitBase = gameObject;
                                break;
                            case "PropItem":
                                FieldInfo propInfo = typeof(LandfallContentDatabase).GetField("m_characterProps", BindingFlags.Instance | BindingFlags.NonPublic);
                                var propsDictionary = propInfo.GetValue(contentDB) as Dictionary<Landfall.TABS.DatabaseID, GameObject>;
                                if (propsDictionary != null)
                                {
                                    propsDictionary.Add(databaseId, gameObject);
                                }
                                // A prop has its LOD and material indexing rebuilt first, then
                                // becomes the blueprint's only prop.
                                FixColor(gameObject);
                                newBlueprint.m_props = new GameObject[] { gameObject };
                                break;

                        }
                    }
                    // Maps are appended to the ordered map array. An array cannot grow, so a new
                    // one is built and written back into the private field.
                    if (ba.assetType == BundleAsset.AssetType.MapAsset)
                    {
                        Debug.Log("Loading map:----------------------------");
                        MapAsset map = ba.GetAsset() as MapAsset;
                        Debug.Log(map);
                        string name = ba.GetName();
                        Debug.Log(name);
                        var mapAssetField = typeof(LandfallContentDatabase).GetField("m_orderedMapAssets", BindingFlags.Instance | BindingFlags.NonPublic);
                        var maps = (mapAssetField?.GetValue(ContentDatabase.Instance().LandfallContentDatabase)) as MapAsset[];
                        maps = maps.AddToArray(map);
                        mapAssetField?.SetValue(ContentDatabase.Instance().LandfallContentDatabase, maps);
                        Debug.Log("Done map:----------------------------");
                    }

                    // A ready-made blueprint is registered under its own entity GUID and dumped to
                    // the log as JSON. Unlike loose GameObjects, it gets no generated copy and
                    // joins no faction.
                    if (ba.assetType == BundleAsset.AssetType.UnitBlueprint)
                    {
                        Debug.Log("Unit -------------------------------------");
                        UnitBlueprint unitBlueprint = ba.GetAsset() as UnitBlueprint;
                        string name = ba.GetName();
                        var unitBlueprintField = typeof(LandfallContentDatabase).GetField("m_unitBlueprints", BindingFlags.Instance | BindingFlags.NonPublic);
                        var units = (unitBlueprintField?.GetValue(ContentDatabase.Instance().LandfallContentDatabase)) as Dictionary<Landfall.TABS.DatabaseID, UnitBlueprint>;
                        units?.Add(ba.GetDatabaseEntity().GUID , unitBlueprint);
                        Debug.Log(JsonUtility.ToJson(unitBlueprint));

                    
                    }
                    // Factions are registered the same way under their own entity GUID.
                    if (ba.assetType == BundleAsset.AssetType.Faction)
                    {
                        Debug.Log("Faction ----------------------------------");
                        Faction faction = ba.GetAsset() as Faction;
                        string name = ba.GetName();
                        var factionField = typeof(LandfallContentDatabase).GetField("m_factions", BindingFlags.Instance | BindingFlags.NonPublic);
                        var factionsDictionary = (factionField?.GetValue(ContentDatabase.Instance().LandfallContentDatabase)) as Dictionary<Landfall.TABS.DatabaseID, Faction>;
                        factionsDictionary?.Add(ba.GetDatabaseEntity().GUID, faction);
                        Debug.Log(JsonUtility.ToJson(faction));
                    }
                    // A bundled sound bank is not registered itself; its categories are appended
                    // to the sound player's existing bank.
                    if (ba.assetType == BundleAsset.AssetType.SoundBank)
                    {
                        SoundBank sb = ba.GetAsset() as SoundBank;
                        SoundBank soundBank = ServiceLocator.GetService<SoundPlayer>().soundBank;
                        soundBank.Categories = soundBank.Categories.AddRangeToArray(sb.Categories);
                    }
                }
                catch (Exception e)
                {
                    // The asset's ToString gives its category and name, for example
                    // (GameObject)Sword, to identify what failed.
                    Debug.Log("Couldn't load asset: " + ba + " Due to:");
                    Debug.LogException(e);
                }
            }
        }
    }
    /// <summary>
    /// Prepares a prop prefab for recoloring. It splits the item's submesh area evenly, then
    /// collapses its LODs into a single level whose material list points at the first kept
    /// renderer.
    /// </summary>
    public void FixColor(GameObject asset)
    {

        var index = asset.GetComponentInChildren<LodGroupMaterialIndexer>();
        var mergerLods = asset.GetComponentInChildren<LodGroupMerger>();
        var lodgroup = asset.GetComponentInChildren<LODGroup>();
        // Renderers whose name contains Hand, and all particle renderers, are left out of the
        // rebuilt LOD.
        var allrend = asset
                            .GetComponentsInChildren<Renderer>()
                            .Where(n => !n.name.Contains("Hand") && !(n as ParticleSystemRenderer)).ToArray();

        var item = asset.GetComponent<Landfall.TABS.CharacterItem>();
        if (item)
        {

            // Counts submeshes on active mesh filters that have an enabled MeshRenderer, plus
            // those on enabled skinned meshes.
            var meshCountColor = item.GetComponentsInChildren<MeshFilter>()
                .Where(rend => rend && rend.gameObject.activeSelf && rend.gameObject.activeInHierarchy && rend.mesh && (rend.mesh.subMeshCount > 0) && rend.GetComponent<MeshRenderer>() && rend.GetComponent<MeshRenderer>().enabled ).Sum(rend => rend.mesh.subMeshCount) +
                              item
                                  .GetComponentsInChildren<SkinnedMeshRenderer>()
                                  .Where(rend => rend && rend.gameObject.activeSelf && rend.sharedMesh && (rend.sharedMesh.subMeshCount > 0) && rend.enabled).Sum(rend => rend.sharedMesh.subMeshCount);

            if (meshCountColor > 0)
            {

                // Each area gets an equal share, and the array holds one entry fewer than there
                // are submeshes; with 4 submeshes div is 0.25 and SubmeshArea becomes [0.25, 0.25,
                // 0.25].
                var div = 1f / meshCountColor;
                var arr = new List<float>();
                for (int i = 0; i < meshCountColor - 1; i++) arr.Add(div);
                item.SubmeshArea = arr.ToArray();


            }
        }
        // Without a LOD group, a material indexer or any kept renderer there is nothing to
        // rebuild, though SubmeshArea may already have been set above.
        if (!lodgroup || !index || allrend.Length<=0)
        {
            return;
        }

        mergerLods?.ConsolidateChildLodGroups();
        // All kept renderers go into one LOD with a transition height of zero, so that single
        // level covers every distance.
        lodgroup.SetLODs(new LOD[]
        {
                                      new LOD
                                      {
                                          renderers = allrend,
                                          fadeTransitionWidth = 0,
                                          screenRelativeTransitionHeight=0
                                      },

        });
        var mats = new List<LodMaterialContainer>();
        // Builds one container per material slot of the first kept renderer. Each uses slot i on
        // all three LOD levels and carries that renderer's main material.
        for (int i = 0; i < allrend[0].materials.Length; i++)
        {
            mats.Add(new LodMaterialContainer
            {
                lod0Index = i,
                lod1Index = i,
                lod2Index = i,
                lod0Renderer = allrend[0],
                lod1Renderer = allrend[0],
                lod2Renderer = allrend[0],
                material = allrend[0].material
            });
        }

        // The list replaces the indexer's private indexedMaterials; if the field is not found, the
        // null-conditional skips the write.
        var lodMaterialInfo = typeof(LodGroupMaterialIndexer).GetField("indexedMaterials", BindingFlags.Instance | BindingFlags.NonPublic);
        lodMaterialInfo?.SetValue(index, mats);
    }

    /// <summary>
    /// Describes one asset in a bundle: its path, its category, and lazily filled caches of the
    /// loaded object and its database entity.
    /// </summary>
    public struct BundleAsset
    {
        public enum AssetType
        {
            Other,
            GameObject,
            MapAsset,
            UnitBlueprint,
            Faction,
            SoundBank,
        }
        public Bundle bundle;
        public string path;
        public AssetType assetType;
        private string name;
        private Landfall.TABS.DatabaseEntity myDatabaseEntity;
        private object value;
        /// <summary>
        /// Classifies by runtime type name, then narrows the category. A GameObject that is null or
        /// has no Transform becomes Other. A MapAsset-tagged value that is not a MapAsset becomes
        /// Other, or SoundBank if it is one.
        /// </summary>
        public BundleAsset(Bundle bundle, Type type, string path)
        {
            this.bundle = bundle;
            switch (type.Name)
            {
                case "UnitBlueprint":
                    assetType = AssetType.UnitBlueprint;
                    break;
                case "MapAsset":
                    assetType = AssetType.MapAsset;
                    break;
                case "Faction":
                    assetType = AssetType.Faction;
                    break;
                case "GameObject":
                    assetType = AssetType.GameObject;
                    break;
                case "SoundBank":
                    assetType = AssetType.SoundBank;
                    break;
                default:
                    assetType = AssetType.Other;
                    break;

            }
            this.path = path;
            value = null;
            name = null;
            myDatabaseEntity = null;
            // The asset is loaded here so the checks below can inspect the object.
            this.GetAsset();
            if (assetType == AssetType.GameObject)
            {
                try
                {
                    var asset = value as GameObject;
                    if (!asset)
                    {
                        assetType = AssetType.Other;
                        return;
                    }
                    var comp = asset.GetComponent<Transform>();
                    if (!comp)
                    {
                        assetType = AssetType.Other;
                        return;
                    }
                }
                catch
                {
                    assetType = AssetType.Other;
                }

            }
            if (assetType == AssetType.MapAsset)
            {

                if (!(this.value is MapAsset)) assetType = AssetType.Other;
                if (this.value is SoundBank) assetType = AssetType.SoundBank;
            }
        }

        /// <summary>
        /// Prefers the name in the asset's database entity. It falls back to the Unity object name
        /// for GameObjects without an entity, for sound banks, and whenever a cast throws. Other
        /// assets are named lazy.
        /// </summary>
        public string GetName()
        {
            object asset = GetAsset();
            try
            {

                switch (assetType)
                {

                    case AssetType.GameObject:

                        GameObject gameObject = (GameObject)asset;
                        var entity = gameObject.GetComponent<IDatabaseEntity>();
                        string str = gameObject.name;
                        if (entity != null) str = entity.Entity.Name;
                        return str;



                    case AssetType.MapAsset:
                        MapAsset map = (MapAsset)asset;
                        return map.Entity?.Name;
                    case AssetType.UnitBlueprint:
                        UnitBlueprint unit = (UnitBlueprint)asset;
                        return unit.Entity?.Name;
                    case AssetType.Faction:
                        Faction faction = (Faction)asset;
                        return faction.Entity?.Name;
                    case AssetType.SoundBank:

                        return (asset as Object).name;
                    default:
                        return "lazy";
                }

            }
            catch
            {
                return (asset as Object).name;
            }
        }
        /// <summary>
        /// Reads the entity once and caches it in this value; sound banks and Other yield null. A
        /// GameObject without an IDatabaseEntity throws inside the try, so the catch returns the
        /// still-null cache.
        /// </summary>
        public Landfall.TABS.DatabaseEntity GetDatabaseEntity()
        {
            try
            {
                if (myDatabaseEntity == null)
                {
                    object asset = GetAsset();
                    switch (assetType)
                    {

                        case AssetType.GameObject:

                            GameObject gameObject = (GameObject)asset;
                            var entity = gameObject.GetComponent<IDatabaseEntity>();
                            myDatabaseEntity = entity.Entity;

                            break;

                        case AssetType.MapAsset:
                            MapAsset map = (MapAsset)asset;
                            myDatabaseEntity = map.Entity;
                            break;
                        case AssetType.UnitBlueprint:
                            UnitBlueprint unit = (UnitBlueprint)asset;
                            myDatabaseEntity = unit.Entity;
                            break;
                        case AssetType.Faction:
                            Faction faction = (Faction)asset;
                            myDatabaseEntity = faction.Entity;
                            break;
                        case AssetType.SoundBank:

                            return null;

                        default:
                            return null;
                    }
                }

                return myDatabaseEntity;
            }
            catch
            {
                return myDatabaseEntity;
            }
        }
        /// <summary>
        /// Loads by path from the bundle on the first call and keeps the result; a null result is
        /// tried again on the next call.
        /// </summary>
        public object GetAsset()
        {
            if (this.value == null)
            {
                AssetBundle bundle = this.bundle.GetBundle();
                this.value = bundle.LoadAsset(this.path);

            }
            return this.value;
        }
        public override string ToString()
        {
            // Formats as the category in parentheses followed by the name, for example
            // (Faction)Vikings.
            return string.Format("({0}){1}", this.assetType, this.GetName());
        }
    }
}
