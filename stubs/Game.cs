// Stand-in for the game's own types that src/ uses: the service locator, sound and particle
// players, the content database, units with their data, health, team and targeting, blueprints,
// factions, maps, weapons, projectiles and props, and the game-state switch. Plain holders plus
// the small behaviour the mod's jobs rely on.
using System;
using System.Collections.Generic;
using System.Linq;
using Landfall.TABS;
using Landfall.TABS.GameState;
using Landfall.TABS.Workshop;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

public static class ServiceLocator
{
    static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
    // The host's part: the game registers its services at start.
    public static void Register<T>(T service) => services[typeof(T)] = service;
    public static void Clear() => services.Clear();
    public static T GetService<T>() => services.TryGetValue(typeof(T), out var s) ? (T)s : default;
}

[Serializable]
public class SoundBankCategory { public string categoryName; }

public class SoundBank : ScriptableObject { public SoundBankCategory[] Categories = new SoundBankCategory[0]; }

public class SoundPlayer
{
    public SoundBank soundBank;
    public readonly List<(string name, float volume, Vector3 position, float pitch)> played = new List<(string, float, Vector3, float)>();
    public void PlaySoundEffect(string name, float volume, Vector3 position, int material = 0, Transform follow = null, float pitch = 1f) =>
        played.Add((name, volume, position, pitch));
}

public class ParticlePlayer
{
    public readonly List<(int id, Vector3 position, Vector3 direction)> played = new List<(int, Vector3, Vector3)>();
    public void PlayEffect(int id, Vector3 position, Vector3 direction) => played.Add((id, position, direction));
}

public class ContentDatabase
{
    static ContentDatabase instance;
    public LandfallContentDatabase LandfallContentDatabase { get; } = new LandfallContentDatabase();
    public AssetLoader AssetLoader { get; } = new AssetLoader();
    public static ContentDatabase Instance() => instance ??= new ContentDatabase();
    public static void Reset() => instance = null;
}

public class LandfallContentDatabase
{
    Dictionary<DatabaseID, Faction> m_factions = new Dictionary<DatabaseID, Faction>();
    Dictionary<DatabaseID, UnitBlueprint> m_unitBlueprints = new Dictionary<DatabaseID, UnitBlueprint>();
    Dictionary<DatabaseID, GameObject> m_projectiles = new Dictionary<DatabaseID, GameObject>();
    Dictionary<DatabaseID, GameObject> m_weapons = new Dictionary<DatabaseID, GameObject>();
    Dictionary<DatabaseID, GameObject> m_unitBases = new Dictionary<DatabaseID, GameObject>();
    Dictionary<DatabaseID, GameObject> m_characterProps = new Dictionary<DatabaseID, GameObject>();
    MapAsset[] m_orderedMapAssets = new MapAsset[0];

    public Dictionary<DatabaseID, Faction> Factions => m_factions;
    public Dictionary<DatabaseID, UnitBlueprint> UnitBlueprints => m_unitBlueprints;
    public Dictionary<DatabaseID, GameObject> Projectiles => m_projectiles;
    public Dictionary<DatabaseID, GameObject> Weapons => m_weapons;
    public Dictionary<DatabaseID, GameObject> UnitBases => m_unitBases;
    public Dictionary<DatabaseID, GameObject> CharacterProps => m_characterProps;
    public MapAsset[] OrderedMapAssets => m_orderedMapAssets;

    public UnitBlueprint GetUnitBlueprint(DatabaseID id) => m_unitBlueprints.TryGetValue(id, out var b) ? b : null;
}

public class AssetLoader
{
    Dictionary<DatabaseID, Object> m_nonStreamableAssets = new Dictionary<DatabaseID, Object>();
    public Dictionary<DatabaseID, Object> NonStreamableAssets => m_nonStreamableAssets;
}

public interface IDatabaseEntity
{
    DatabaseEntity Entity { get; }
}

public abstract class EntityBehaviour : MonoBehaviour, IDatabaseEntity
{
    public DatabaseEntity m_entity = new DatabaseEntity(WorkshopContentType.Other);
    public DatabaseEntity Entity => m_entity;
}

public class ProjectileEntity : EntityBehaviour { }

public class UnitBlueprint : ScriptableObject, IDatabaseEntity
{
    public GameObject UnitBase, RightWeapon;
    public GameObject[] m_props = new GameObject[0];
    public float sizeMultiplier = 1f;
    DatabaseEntity m_entity = new DatabaseEntity(WorkshopContentType.UnitBlueprint);
    public DatabaseEntity Entity => m_entity;

    public Unit Spawn(Vector3 position, Quaternion rotation, Team team)
    {
        Spawn(position, rotation, team, out var unit, 1f, false, false, 0, null);
        return unit;
    }

    public void Spawn(Vector3 position, Quaternion rotation, Team team, out Unit unit, float sizeMultiplier, bool usePool, bool playSpawnEffect, int seed, UnitPoolInfo? poolInfo)
    {
        var go = Instantiate(UnitBase, position, rotation);
        unit = go.GetComponentInChildren<Unit>();
        unit.unitBlueprint = this;
        unit.data.team = team;
    }
}

public struct UnitPoolInfo { }

public class Faction : ScriptableObject, IDatabaseEntity
{
    public UnitBlueprint[] Units = new UnitBlueprint[0];
    DatabaseEntity m_entity;
    public DatabaseEntity Entity => m_entity;
    public void Init(DatabaseID id) => m_entity = new DatabaseEntity(WorkshopContentType.Faction) { GUID = id, Name = name };
}

public class MapAsset : ScriptableObject, IDatabaseEntity
{
    public DatabaseEntity m_entity = new DatabaseEntity(WorkshopContentType.Map);
    public DatabaseEntity Entity => m_entity;
}

public enum Team { Red, Blue }

public static class TeamUtlity
{
    public static Team GetOtherTeam(Team team) => team == Team.Red ? Team.Blue : Team.Red;
}

// Lists a team's live units.
public class TeamSystem
{
    public List<Unit> GetTeamUnits(Team team) =>
        Object.FindObjectsOfType<Unit>().Where(u => u.data && u.Team == team && !u.data.Dead).ToList();
}

public class TeamHolder : MonoBehaviour
{
    public Team team;
    public GameObject spawner, spawnerWeapon;

    public static void AddTeamHolder(GameObject go, Unit unit, TeamHolder source)
    {
        var holder = go.AddComponent<TeamHolder>();
        holder.team = source ? source.team : unit.Team;
        holder.spawner = source ? source.spawner : unit.gameObject;
        holder.spawnerWeapon = source ? source.spawnerWeapon : null;
    }
}

public class DataHandler : MonoBehaviour
{
    public Unit unit;
    public DataHandler targetData;
    public Rigidbody mainRig;
    public RigidbodyHolder allRigs;
    public Team team;
    public Transform head, leftHand, rightHand;
    public WeaponHandler weaponHandler;
    public HealthHandler healthHandler;
    public bool Dead;
    public Rigidbody targetMainRig => targetData ? targetData.mainRig : null;
}

public class HealthHandler : MonoBehaviour
{
    public float health = 100f;
    public Unit lastAttacker;

    public void TakeDamage(float damage, Vector3 point, Unit attacker)
    {
        health -= damage;
        lastAttacker = attacker;
        if (health <= 0) GetComponentInParent<DataHandler>().Dead = true;
    }
}

public class RigidbodyHolder : MonoBehaviour
{
    public Rigidbody[] AllRigs;
    void Awake() => AllRigs ??= GetComponentsInChildren<Rigidbody>();
}

public class MovementHandler : MonoBehaviour
{
    public float lerpSpeed = 1f, multiplier = 1f;
}

public interface ITargetingComponent { }
public struct StayIdle : ITargetingComponent { }
public struct TargetClosestEnemy : ITargetingComponent { }

public class UnitAPI : MonoBehaviour
{
    public Unit unit;
    public float predictionTime = 0.5f;
    public ITargetingComponent CurrentTargetingType = new TargetClosestEnemy();
    public void SetTargetingType(ITargetingComponent type) => CurrentTargetingType = type;
    public Vector3 GetPredictedPosition() => unit.data.mainRig.position + unit.data.mainRig.velocity * predictionTime;
}

public struct GroundPosition { public Vector3 Value; }
public struct HasTargetTag { public Unity.Entities.Entity Target; }

public class ConditionalEvent : MonoBehaviour
{
    public ConditionalEventInstance[] events = new ConditionalEventInstance[0];
    public float stunTime;
    public void StunAllOfMyMovesFor(float seconds) => stunTime = Mathf.Max(stunTime, seconds);
}

[Serializable]
public class ConditionalEventInstance { public EventCondition[] conditions = new EventCondition[0]; }

[Serializable]
public class EventCondition { public float counter; }

public class DelayEvent : MonoBehaviour
{
    public UnityEvent delayedEvent = new UnityEvent();
    public void Go() => delayedEvent.Invoke();
}

public class UnitEffectBase : MonoBehaviour
{
    public virtual void DoEffect() { }
    public virtual void Ping() { }
}

public class RangeWeapon : MonoBehaviour { public float internalCounter; }
public class MeleeWeapon : MonoBehaviour { public float internalCounter; }

[Serializable]
public class HoldableData { public Transform leftHand, rightHand; }
public class Holdable : MonoBehaviour { public HoldableData holdableData = new HoldableData(); }

public class ArrowIdlePosition : MonoBehaviour { }

public class MoveTransform : MonoBehaviour
{
    public Vector3 velocity;
    public bool rotationFollowVelocity;
    public float velocityMultiplier = 1f;
    public void UpdateVelMultiplier(float multiplier) => velocityMultiplier = multiplier;

    void Update()
    {
        transform.position += velocity * (velocityMultiplier * Time.deltaTime);
        if (rotationFollowVelocity && velocity != Vector3.zero) transform.rotation = Quaternion.LookRotation(velocity);
    }
}

public class ProjectilesSpawnManager
{
    public GameObject SpawnProjectile(GameObject projectile, Vector3 position, Quaternion rotation, Unit owner, float damageMultiplier,
        Vector3 spread, Vector3 targetPosition, Rigidbody targetRig, Vector3 velocity, ref TFBGames.Projectile spawned, bool isSpell, object weapon)
    {
        var go = Object.Instantiate(projectile, position, rotation);
        spawned = new TFBGames.Projectile();
        return go;
    }
}

public class RemoveAfterSeconds : MonoBehaviour
{
    public float seconds = 1f;
    float counter;
    public void Reset() => counter = 0;
    void Update()
    {
        counter += Time.deltaTime;
        if (counter >= seconds) Destroy(gameObject);
    }
}

public class SpawnObject : MonoBehaviour
{
    public GameObject objectToSpawn;
    Unit unit = null;

    void Start()
    {
        if (objectToSpawn && unit) TeamHolder.AddTeamHolder(Instantiate(objectToSpawn, transform.position, transform.rotation), unit, null);
    }
}

[Serializable]
public class LodMaterialContainer
{
    public int lod0Index, lod1Index, lod2Index;
    public Renderer lod0Renderer, lod1Renderer, lod2Renderer;
    public Material material;
}

public class LodGroupMaterialIndexer : MonoBehaviour
{
    List<LodMaterialContainer> indexedMaterials = new List<LodMaterialContainer>();
    public List<LodMaterialContainer> IndexedMaterials => indexedMaterials;
}

// Folds the LOD groups of its children into the one on this object.
public class LodGroupMerger : MonoBehaviour
{
    public void ConsolidateChildLodGroups()
    {
        foreach (var group in GetComponentsInChildren<LODGroup>().Where(g => g.gameObject != gameObject)) Destroy(group);
    }
}

public class Wings : MonoBehaviour { public float flightForce, rotationTorque; }

namespace Landfall.TABS
{
    public record struct DatabaseID(int modID, int id)
    {
        public override string ToString() => $"({modID}, {id})";
    }

    [Serializable]
    public class DatabaseEntity
    {
        public DatabaseEntity(WorkshopContentType type) { }
        public DatabaseID GUID;
        public string Name;
    }

    public class Unit : EntityBehaviour
    {
        public DataHandler data;
        public UnitAPI api;
        public UnitBlueprint unitBlueprint;
        public float turnSpeed = 1f, turnSpeedMultiplier = 1f;
        public Team Team => data ? data.team : default;
    }

    public class CharacterItem : EntityBehaviour { public float[] SubmeshArea; }
    public class WeaponItem : CharacterItem { }
    public class PropItem : CharacterItem { }
    public class ShootPosition : MonoBehaviour { }
    public class WeaponHandler : MonoBehaviour { public float attackSpeedMultiplier = 1f; }
}

namespace Landfall.TABS.Workshop
{
    public enum WorkshopContentType { Other, UnitBlueprint, Faction, Map }
}

namespace Landfall.TABS.GameState
{
    // The game-state switch: tells every registered listener that placement or battle begins.
    public static class GameStateManager
    {
        internal static readonly List<GameStateListener> listeners = new List<GameStateListener>();
        public static void EnterPlacementState() => Notify(l => l.OnEnterPlacementState());
        public static void EnterBattleState() => Notify(l => l.OnEnterBattleState());
        static void Notify(Action<GameStateListener> call)
        {
            listeners.RemoveAll(l => !l);
            foreach (var l in listeners.ToArray()) if (l && l.isActiveAndEnabled) call(l);
        }
    }

    public abstract class GameStateListener : MonoBehaviour
    {
        protected virtual void Awake() => GameStateManager.listeners.Add(this);
        public abstract void OnEnterPlacementState();
        public abstract void OnEnterBattleState();
    }
}

namespace TFBGames
{
    public class Projectile { }
}
