// The host's part: plays the game and BepInEx around the plug-in. It registers the sound player and
// the content database, puts one demo bundle beside LostTerritory.dll, loads the plug-in, steps
// frames until it has started, and prints what the plug-in registered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using Landfall.TABS;
using StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

// Builds demo content, passes it to the plug-in as a bundle file, and then reads back what the
// plug-in put into the game's registries. The host and the plug-in share state through
// ContentDatabase.Instance() and the ServiceLocator's SoundPlayer, so both are set up before the
// plug-in type is loaded. The listings are printed after the stepping loop even if Instance was
// never set, and in that case the output shows "Plug-in started: False".
var dll = Path.Combine(AppContext.BaseDirectory, "LostTerritory.dll");

// The game: a sound player with a bank, and the template blueprint BundleManager clones.
var db = ContentDatabase.Instance().LandfallContentDatabase;
db.UnitBlueprints.Add(new DatabaseID(-1, 1568799567), new UnitBlueprint { name = "Template" });
ServiceLocator.Register(new SoundPlayer { soundBank = new SoundBank { Categories = new[] { new SoundBankCategory { categoryName = "Game" } } } });

// Sets the entity's GUID to (7, id) and its name, then returns the same item so the call can be
// used inline; for example, Entity(map, 5, "Demo Map") gives GUID (7, 5).
T Entity<T>(T item, int id, string name) where T : IDatabaseEntity
{
    item.Entity.GUID = new DatabaseID(7, id);
    item.Entity.Name = name;
    return item;
}

GameObject Prefab<T>(int id, string name) where T : EntityBehaviour
{
    var go = new GameObject(name);
    Entity(go.AddComponent<T>(), id, name);
    return go;
}

var prop = Prefab<PropItem>(4, "Demo Hat");
prop.AddComponent<LODGroup>();
prop.AddComponent<LodGroupMaterialIndexer>();
var mesh = new GameObject("Brim");
mesh.transform.SetParent(prop.transform);
mesh.AddComponent<MeshFilter>().mesh = new Mesh { subMeshCount = 3 };
mesh.AddComponent<MeshRenderer>().materials = new[] { new Material(Shader.Find("Standard")), new Material(Shader.Find("Standard")) };

var blueprint = new UnitBlueprint { name = "Demo Blueprint" };
var faction = new Faction { name = "Demo Faction" };
// Init copies the faction's current name into a new entity, so it has to come after the name is
// assigned; until Init runs, the faction has no entity at all.
faction.Init(new DatabaseID(7, 6));

var assets = new Dictionary<string, Object>
{
    ["demo unit"] = Prefab<Unit>(1, "Demo Unit"),
    ["demo weapon"] = Prefab<WeaponItem>(2, "Demo Sword"),
    ["demo projectile"] = Prefab<ProjectileEntity>(3, "Demo Arrow"),
    ["demo prop"] = prop,
    ["demo map"] = Entity(new MapAsset { name = "Demo Map" }, 5, "Demo Map"),
    ["demo blueprint"] = Entity(blueprint, 8, "Demo Blueprint"),
    ["demo faction"] = faction,
    ["demo sounds"] = new SoundBank { name = "Demo Sounds", Categories = new[] { new SoundBankCategory { categoryName = "Demo" } } },
};
File.WriteAllBytes(Path.Combine(AppContext.BaseDirectory, "demo.bundle"), AssetBundle.Build(assets));

// BepInEx: find the plug-in class and put it on a GameObject; then the game runs frames.
var pluginType = Assembly.LoadFrom(dll).GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
new GameObject("BepInEx_Manager").AddComponent(pluginType);
var instance = pluginType.GetProperty("Instance");
// The loop checks Instance before each step. At the default step of 1/60 s, the 100-frame limit is
// about 1.67 s of game time.
for (int frame = 0; frame < 100 && instance.GetValue(null) == null; frame++) Engine.Step();

void Print<T>(string title, IEnumerable<KeyValuePair<DatabaseID, T>> entries) where T : Object
{
    Console.WriteLine($"{title}:");
    // Prints the entity Name when the value is an IDatabaseEntity with a named entity, and the
    // Unity object's name otherwise. GameObject values take the second path, so a sword stored
    // under (7, 2) prints as "  (7, 2): Demo Sword".
    foreach (var e in entries) Console.WriteLine($"  {e.Key}: {(e.Value as IDatabaseEntity)?.Entity?.Name ?? e.Value.name}");
}

Console.WriteLine();
Console.WriteLine($"Plug-in started: {instance.GetValue(null) != null}");
Print("Unit bases", db.UnitBases);
Print("Weapons", db.Weapons);
Print("Projectiles", db.Projectiles);
Print("Character props", db.CharacterProps);
Print("Non-streamable assets", ContentDatabase.Instance().AssetLoader.NonStreamableAssets);
Print("Unit blueprints", db.UnitBlueprints);
Print("Factions", db.Factions);
Console.WriteLine("Maps: " + string.Join(", ", db.OrderedMapAssets.Select(m => m.name)));
var debugFaction = db.Factions[new DatabaseID(-1, 487454187)];
// UnitBase and RightWeapon go through Unity's object-to-bool test, so a missing or destroyed
// reference prints as "-".
Console.WriteLine("Debug faction units: " + string.Join(", ", debugFaction.Units.Select(u =>
    $"{u.Entity.Name} (base {(u.UnitBase ? u.UnitBase.name : "-")}, weapon {(u.RightWeapon ? u.RightWeapon.name : "-")}, props {u.m_props.Length})")));
Console.WriteLine("Sound categories: " + string.Join(", ", ServiceLocator.GetService<SoundPlayer>().soundBank.Categories.Select(c => c.categoryName)));
Console.WriteLine("Prop submesh areas: " + string.Join(", ", prop.GetComponent<PropItem>().SubmeshArea));
