using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using Landfall.TABS;
using LostTerritories.Mod.scripts;
using StandIn;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class PluginTests : Scene
{
    /// <summary>
    /// The tests register a blueprint under this ID before any loading starts.
    /// </summary>
    static readonly DatabaseID Template = new DatabaseID(-1, 1568799567);
    LandfallContentDatabase Db => ContentDatabase.Instance().LandfallContentDatabase;

    void Game()
    {
        Db.UnitBlueprints.Add(Template, new UnitBlueprint { name = "Template" });
        ServiceLocator.Register(new SoundPlayer { soundBank = new SoundBank { Categories = new[] { new SoundBankCategory { categoryName = "Game" } } } });
    }

    /// <summary>
    /// The entity gets GUID (7, id) and the object's name, which defaults to the type name; the
    /// registration tests read that name back.
    /// </summary>
    static GameObject Prefab<T>(int id, string name = null) where T : EntityBehaviour
    {
        var go = new GameObject(name ?? typeof(T).Name);
        var e = go.AddComponent<T>().Entity;
        e.GUID = new DatabaseID(7, id);
        e.Name = go.name;
        return go;
    }

    /// <summary>
    /// Bundles are saved in the asset folder, where the loaders search; the returned path is
    /// deleted afterwards.
    /// </summary>
    static string Write(string file, Dictionary<string, Object> assets)
    {
        var path = Path.Combine(ResourceManager.AssetPath, file);
        File.WriteAllBytes(path, AssetBundle.Build(assets));
        return path;
    }

    [Fact]
    public void ModWaitsForTheSoundBankThenLoadsTheBundlesBesideTheDll()
    {
        var path = Write("start.bundle", new Dictionary<string, Object> { ["sword"] = Prefab<WeaponItem>(2) });
        try
        {
            Db.UnitBlueprints.Add(Template, new UnitBlueprint());
            var player = new SoundPlayer();
            ServiceLocator.Register(player);
            new GameObject("BepInEx").AddComponent<Mod>();
            // Half a second with a SoundPlayer that has no bank: no Mod.Instance yet and no
            // weapons registered.
            Engine.Run(0.5f);
            Assert.Null(Mod.Instance);
            Assert.Empty(Db.Weapons);

            // Once the bank is set, one step is enough for the mod to start and register the sword
            // from start.bundle under (7, 2).
            player.soundBank = new SoundBank();
            Engine.Step();
            Assert.NotNull(Mod.Instance);
            Assert.Same(LTAssetLoader.Instance, Mod.Instance.AssetLoader);
            Assert.Equal("WeaponItem", Db.Weapons[new DatabaseID(7, 2)].name);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void ResourcesAreFoundByFilterAndResolvedByName()
    {
        var path = Write("lookup.bundle", new Dictionary<string, Object>());
        var names = EmbeddedResourceManager.Instance.paths;
        try
        {
            var all = ResourceManager.GetAllResources();
            // Without a filter, the list also holds the plug-in's own DLL as a file on disk.
            Assert.Contains(all, r => r.path.EndsWith("LostTerritory.dll") && !r.isEmbedded);
            Assert.Equal(new[] { path }, ResourceManager.GetAllResources(".bundle").Select(r => r.path));

            var found = ResourceManager.GetResource("lookup.bundle");
            Assert.False(found.isEmbedded);
            Assert.Equal(File.ReadAllBytes(path), found.GetBytes());

            // A name that is not found still yields a file resource: it logs "no asset path for:"
            // and fails only when its bytes are read.
            var missing = ResourceManager.GetResource("missing.bundle");
            Assert.False(missing.isEmbedded);
            Assert.Contains("no asset path for:", log.ToString());
            Assert.Throws<FileNotFoundException>(() => missing.GetBytes());

            // An embedded resource gives null bytes and logs instead of reading.
            Assert.Null(new ResourceManager.Resource { path = "x.bundle", isEmbedded = true }.GetBytes());
            Assert.Contains("Trying to access bytes from embedded resource!!", log.ToString());

            // No bundle is embedded in the plug-in today.
            Assert.Empty(EmbeddedResourceManager.Instance.SearchPath(".bundle"));
            Assert.Null(EmbeddedResourceManager.Instance.GetFile("x.bundle"));

            // Once the embedded list names inside.bundle, GetResource resolves that name as
            // embedded; the finally block restores the list.
            EmbeddedResourceManager.Instance.paths = new[] { "inside.bundle" };
            var embedded = ResourceManager.GetResource("inside.bundle");
            Assert.Equal(("inside.bundle", true), (embedded.path, embedded.isEmbedded));
        }
        finally { File.Delete(path); EmbeddedResourceManager.Instance.paths = names; }
    }

    [Fact]
    public void BundleAssetsAreRegisteredByKind()
    {
        exceptionExpected = true;
        Game();
        var faction = new Faction { name = "Sea" };
        faction.Init(new DatabaseID(7, 6));
        var blueprint = new UnitBlueprint { name = "Crab" };
        blueprint.Entity.GUID = new DatabaseID(7, 8);
        var map = new MapAsset { name = "Reef" };
        // "again" reuses the weapon's ID (7, 2), so it is the asset logged as not loaded and
        // Projectiles keeps only "projectile"; "loose" has no entity.
        var path = Write("kinds.bundle", new Dictionary<string, Object>
        {
            ["unit"] = Prefab<Unit>(1),
            ["weapon"] = Prefab<WeaponItem>(2),
            ["again"] = Prefab<ProjectileEntity>(2),
            ["projectile"] = Prefab<ProjectileEntity>(3),
            ["prop"] = Prefab<PropItem>(4),
            ["loose"] = new GameObject("no entity"),
            ["map"] = map,
            ["blueprint"] = blueprint,
            ["faction"] = faction,
            ["sounds"] = new SoundBank { Categories = new[] { new SoundBankCategory { categoryName = "Sea" } } },
        });
        try
        {
            var manager = new BundleManager(new[] { new BundleManager.Bundle(path) });
            Assert.Equal("Unit", Db.UnitBases.Single().Value.name);
            Assert.Equal("WeaponItem", Db.Weapons.Single().Value.name);
            Assert.Equal("ProjectileEntity", Db.Projectiles.Single().Value.name);
            Assert.Equal("PropItem", Db.CharacterProps.Single().Value.name);
            // The four entity prefabs that loaded (unit, weapon, projectile, prop) are the four
            // non-streamable assets.
            Assert.Equal(4, ContentDatabase.Instance().AssetLoader.NonStreamableAssets.Count);
            Assert.Contains("Couldn't load asset: (GameObject)ProjectileEntity", log.ToString());

            // The debug faction receives one blueprint per loaded entity prefab, in bundle order,
            // each registered in the database: the unit prefab becomes UnitBase, the weapon
            // RightWeapon, the prop a prop, and the projectile neither.
            var units = Db.Factions[new DatabaseID(-1, 487454187)].Units;
            Assert.Same(manager.debugFaction, Db.Factions[new DatabaseID(-1, 487454187)]);
            Assert.Equal(new[] { "Unit", "WeaponItem", "ProjectileEntity", "PropItem" }, units.Select(u => u.Entity.Name));
            Assert.All(units, u => Assert.Same(u, Db.GetUnitBlueprint(u.Entity.GUID)));
            Assert.Same(Db.UnitBases.Single().Value, units[0].UnitBase);
            Assert.Same(Db.Weapons.Single().Value, units[1].RightWeapon);
            Assert.Null(units[2].RightWeapon);
            Assert.Same(Db.CharacterProps.Single().Value, units[3].m_props.Single());

            // Maps, blueprints and factions are registered as they are, and the bundle's sound
            // categories come after the game's own.
            Assert.Same(map, Db.OrderedMapAssets.Single());
            Assert.Same(blueprint, Db.GetUnitBlueprint(new DatabaseID(7, 8)));
            Assert.Same(faction, Db.Factions[new DatabaseID(7, 6)]);
            Assert.Equal(new[] { "Game", "Sea" }, ServiceLocator.GetService<SoundPlayer>().soundBank.Categories.Select(c => c.categoryName));
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void FixColorSplitsSubmeshesAndRebuildsOneLod()
    {
        Game();
        var prop = Prefab<PropItem>(4);
        var lods = prop.AddComponent<LODGroup>();
        var indexer = prop.AddComponent<LodGroupMaterialIndexer>();
        var body = Obj("Body", prop.transform, typeof(MeshFilter), typeof(MeshRenderer));
        body.GetComponent<MeshFilter>().mesh = new Mesh { subMeshCount = 4 };
        body.GetComponent<MeshRenderer>().materials = new[] { new Material((Shader)null), new Material((Shader)null) };
        Obj("LeftHand", prop.transform, typeof(MeshRenderer));
        Obj("Sparks", prop.transform, typeof(ParticleSystemRenderer));

        // A BundleManager with no bundles is enough to call FixColor on one prefab.
        new BundleManager(new BundleManager.Bundle[0]).FixColor(prop);

        Assert.Equal(new[] { 0.25f, 0.25f, 0.25f }, prop.GetComponent<PropItem>().SubmeshArea);
        var lod = Assert.Single(lods.GetLODs());
        // The rebuilt single LOD holds only Body; the hand renderer with no mesh and the particle
        // renderer are left out.
        Assert.Equal(new Renderer[] { body.GetComponent<MeshRenderer>() }, lod.renderers);
        Assert.Equal(new[] { 0, 1 }, indexer.IndexedMaterials.Select(m => m.lod0Index));
        // The stub renderer copies each material only once, so repeated reads of material return
        // the same instance, which Assert.Same relies on.
        Assert.All(indexer.IndexedMaterials, m => Assert.Same(body.GetComponent<MeshRenderer>().material, m.material));
    }

    [Fact]
    public void PatchFillsAnUnsetSpawnObjectUnitFromTheRoot()
    {
        ServiceLocator.Register(new SoundPlayer());
        new GameObject("BepInEx").AddComponent<Mod>();
        var root = new GameObject("unit");
        var unit = root.AddComponent<Unit>();
        var unset = Obj("spawner", root.transform, typeof(SpawnObject)).GetComponent<SpawnObject>();
        var kept = Obj("kept", root.transform, typeof(SpawnObject)).GetComponent<SpawnObject>();
        var other = new GameObject("other").AddComponent<Unit>();
        // The unit field is read and written by reflection through Harmony's AccessTools.
        var field = AccessTools.Field(typeof(SpawnObject), "unit");
        field.SetValue(kept, other);

        // After one step with the mod present, the spawner left unset gets the root's Unit, and
        // the one already pointing at another unit keeps it.
        Engine.Step();
        Assert.Same(unit, field.GetValue(unset));
        Assert.Same(other, field.GetValue(kept));
    }
}
