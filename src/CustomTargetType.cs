/*
 * Lets other scripts steer a game unit to any ground point through the ECS targeting data. It
 * lazily creates one entity that carries a GroundPosition. On GoToTarget it writes the point into
 * that entity and points the unit's HasTargetTag at it. GoIdle and GoNormal swap the unit's
 * targeting type between StayIdle and the type captured at initialization, and isIdle makes each
 * swap happen only once.
 */
using Landfall.TABS;
using Landfall.TABS.AI.Components;
using Landfall.TABS.AI.Components.Tags;
using Unity.Entities;
using UnityEngine;

public class CustomTargetType : MonoBehaviour
{
    public Landfall.TABS.Unit unit;
    public GameObjectEntity gameObjectEntity;
    private ITargetingComponent lastTargetType;
    private EntityArchetype entityArchetype;
    private Entity targetEntity;
    private GroundPosition groundPosition;
    public bool isIdle = false;
    private bool isInitialized = false;

    private void Start()
    {
        this.unit = this.GetComponent<Landfall.TABS.Unit>();
        this.gameObjectEntity = this.GetComponent<GameObjectEntity>();
    }

    // Checks if all the required variables are initialized
    // If they are not, we can't use this component
    private bool IsInitialized()
    {
        // Setup runs only once, on the first call that finds every reference ready, not in Start;
        // later calls return at once.
        if (this.isInitialized) return true;
        if (this.unit == null ||
            this.unit.api == null ||
            this.gameObjectEntity == null ||
            this.gameObjectEntity.EntityManager == null)
        {
            return false;
        }

        // Captured once, so GoNormal always restores the targeting type the unit had when it was
        // first initialized.
        lastTargetType = this.unit.api.CurrentTargetingType;
        entityArchetype = this.gameObjectEntity.EntityManager.CreateArchetype(typeof(GroundPosition));
        // A single target entity is reused; each GoToTarget only rewrites its position.
        targetEntity = this.gameObjectEntity.EntityManager.CreateEntity(this.entityArchetype);
        groundPosition = new GroundPosition();
        this.isInitialized = true;
        return true;
    }


    public void GoToTarget(Vector3 target)
    {
        // Check if all references are valid
        if (!IsInitialized()) return;

        GoIdle();
        
        // Set ground position of target entity
        this.groundPosition.Value = target;
        this.gameObjectEntity.EntityManager.SetComponentData(this.targetEntity, this.groundPosition);

        // "Subscribe" us to that entity so we can follow it
        var entityManager = gameObjectEntity.EntityManager;
        var targetTag = new HasTargetTag
        {
            Target = targetEntity
        };
        // SetComponentData needs the unit's entity to already hold a HasTargetTag component.
        entityManager.SetComponentData(gameObjectEntity.Entity, targetTag);
    }

    public void GoIdle()
    {
        // Check if all references are valid
        if (!IsInitialized()) return;
        if (isIdle) return;
        unit.api.SetTargetingType(default(StayIdle));
        isIdle = true;
    }

    public void GoNormal()
    {
        // Check if all references are valid
        if (!IsInitialized()) return;
        if (!isIdle) return;
        this.unit.api.SetTargetingType(lastTargetType);
        isIdle = false;
    }
}
