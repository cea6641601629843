using System.Linq;
using Landfall.TABS;
using Landfall.TABS.GameState;
using StandIn;
using Unity.Entities;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class FlyingTests : Scene
{
    /// <summary>
    /// The entity is tagged before CustomTargetType is added, and the manager and entity are
    /// returned so a test can follow HasTargetTag.Target to the GroundPosition the component
    /// writes; CustomTargetTypeDoesNothingWithoutItsReferences shows the component does nothing
    /// when this entity is absent.
    /// </summary>
    static (CustomTargetType, EntityManager, Entity) Targeting(Unit unit)
    {
        var goe = unit.gameObject.AddComponent<GameObjectEntity>();
        goe.EntityManager.AddComponentData(goe.Entity, new HasTargetTag());
        return (unit.gameObject.AddComponent<CustomTargetType>(), goe.EntityManager, goe.Entity);
    }

    [Fact]
    public void CustomTargetTypeSendsTheUnitToAGroundPointAndBack()
    {
        var unit = MakeUnit("flyer", Team.Red, Vector3.zero);
        var (targeting, entities, entity) = Targeting(unit);
        // The targeting type read after this first step is the one GoNormal is later expected to
        // restore.
        Engine.Step();
        var normal = unit.api.CurrentTargetingType;

        // GoToTarget is expected to switch the unit to StayIdle and write the point into the
        // GroundPosition of the entity named by HasTargetTag.Target.
        targeting.GoToTarget(new Vector3(1, 2, 3));
        Assert.IsType<StayIdle>(unit.api.CurrentTargetingType);
        var target = entities.GetComponentData<HasTargetTag>(entity).Target;
        Near(new Vector3(1, 2, 3), entities.GetComponentData<GroundPosition>(target).Value);

        // A second GoToTarget moves the same target entity rather than making a new one.
        targeting.GoToTarget(new Vector3(4, 5, 6));
        Assert.Equal(target, entities.GetComponentData<HasTargetTag>(entity).Target);
        Near(new Vector3(4, 5, 6), entities.GetComponentData<GroundPosition>(target).Value);

        // Each swap happens once: a second GoIdle leaves what the game set since.
        unit.api.SetTargetingType(new TargetClosestEnemy());
        targeting.GoIdle();
        Assert.IsType<TargetClosestEnemy>(unit.api.CurrentTargetingType);
        // GoIdle above found the unit already idled by GoToTarget, so it left TargetClosestEnemy
        // in place; this GoNormal still restores the type saved before GoToTarget.
        targeting.GoNormal();
        Assert.Equal(normal, unit.api.CurrentTargetingType);
        unit.api.SetTargetingType(default(StayIdle));
        targeting.GoNormal();
        Assert.IsType<StayIdle>(unit.api.CurrentTargetingType);
    }

    [Fact]
    public void CustomTargetTypeDoesNothingWithoutItsReferences()
    {
        var unit = MakeUnit("flyer", Team.Red, Vector3.zero);
        // No GameObjectEntity is added, so the component has no entity to write to.
        var targeting = unit.gameObject.AddComponent<CustomTargetType>();
        Engine.Step();
        targeting.GoToTarget(Vector3.one);
        Assert.IsType<TargetClosestEnemy>(unit.api.CurrentTargetingType);
        Assert.False(targeting.isIdle);
    }

    (DragonBehavior, Unit) Dragon(Vector3 position)
    {
        // Builds a red dragon whose FollowPath drives all of its rigs, with a 5-cell grid
        // pre-baked over 20 by 20, range 8, a 0.5 s dive cooldown and movement at multiplier 3,
        // the value the tests expect back whenever the dragon is travelling.
        var me = MakeUnit("dragon", Team.Red, position);
        var (targeting, _, _) = Targeting(me);
        var follow = me.gameObject.AddComponent<FollowPath>();
        follow.rigidbodyHolder = me.data.allRigs;
        follow.dataHandler = me.data;
        var dragon = me.gameObject.AddComponent<DragonBehavior>();
        dragon.gridResolution = 5; dragon.xPreBake = 20; dragon.yPreBake = 20; dragon.range = 8; dragon.startDiveCooldown = 0.5f;
        dragon.followPath = follow;
        dragon.movementHandler = me.gameObject.AddComponent<MovementHandler>();
        dragon.movementHandler.multiplier = 3;
        return (dragon, me);
    }

    static Unit Enemy(float x, float z)
    {
        var enemy = MakeUnit("enemy", Team.Blue, new Vector3(x, 0, z));
        enemy.unitBlueprint = new UnitBlueprint();
        return enemy;
    }

    [Fact]
    public void DragonGoesToTheDensestGroupThenCirclesAndDives()
    {
        // Three enemies within one unit of (20, 40) against a lone one at (-20, 40): the crowd
        // target is expected at the group's point, not pulled toward the lone enemy.
        var (dragon, me) = Dragon(new Vector3(0, 0, 45));
        var group = new[] { Enemy(20, 40), Enemy(21, 40), Enemy(20, 41) };
        Enemy(-20, 40);
        Engine.Step();
        GameStateManager.EnterBattleState();
        me.data.targetData = group[0].data;

        // While travelling, FollowPath stays off, movement keeps multiplier 3, and the ground
        // target entity tracks smoothTarget.
        Engine.Step();
        Near(new Vector3(20, 0, 40), dragon.GetCrowdTarget());
        Assert.False(dragon.followPath.enabled);
        Assert.Equal(3, dragon.movementHandler.multiplier);
        var goe = me.GetComponent<GameObjectEntity>();
        var target = goe.EntityManager.GetComponentData<HasTargetTag>(goe.Entity).Target;
        Near(dragon.smoothTarget, goe.EntityManager.GetComponentData<GroundPosition>(target).Value);

        // The dragon is 5 units from the smoothed target at (20, 0, 40), inside range 8, so the
        // next step starts circling: movement stops at multiplier 0 and FollowPath takes over.
        me.transform.position = new Vector3(20, 0, 45);
        dragon.smoothTarget = new Vector3(20, 0, 40);
        Engine.Step();
        Assert.Equal(0, dragon.movementHandler.multiplier);
        Assert.Equal(FollowPath.CurrentState.Circle, dragon.followPath.currentState);
        Assert.True(dragon.followPath.enabled);

        while (dragon.followPath.currentState != FollowPath.CurrentState.Dive) Engine.Step();
        // The dive heads along -z, from the dragon's z of 45 toward the group's z of 40.
        Near(new Vector3(0, 0, -1), dragon.followPath.diveDirection);
        Assert.Equal(2f, dragon.pauseTime);
        // Moved 50 units from the target, the dragon keeps FollowPath on through the first second
        // and hands back to movement by 2.1 s, just past the 2 s pauseTime.
        me.transform.position = new Vector3(20, 0, 90);
        Engine.Run(1);
        Assert.True(dragon.followPath.enabled);
        Engine.Run(1.1f);
        Assert.False(dragon.followPath.enabled);
        Assert.Equal(3, dragon.movementHandler.multiplier);
    }

    [Fact]
    public void DragonOnlyGoesIdleWhenNoEnemyScores()
    {
        var (dragon, me) = Dragon(Vector3.zero);
        // An enemy 80 units away is expected to score nothing, so the dragon goes idle, its
        // smoothed target stays at the origin and movement keeps multiplier 3.
        var enemy = Enemy(80, 0);
        Engine.Step();
        GameStateManager.EnterBattleState();
        me.data.targetData = enemy.data;
        Engine.Step();
        Assert.IsType<StayIdle>(me.api.CurrentTargetingType);
        Near(Vector3.zero, dragon.smoothTarget);
        Assert.Equal(3, dragon.movementHandler.multiplier);
    }

    [Fact]
    public void FollowPathPinsEachRigToAnAnchorOnItsPath()
    {
        var root = MakeUnit("snake", Team.Red, Vector3.zero);
        var rigs = new[] { root.data.mainRig, Obj("b", root.transform, typeof(Rigidbody)).GetComponent<Rigidbody>(), Obj("c", root.transform, typeof(Rigidbody)).GetComponent<Rigidbody>() };
        root.data.allRigs.AllRigs = rigs;
        var path = root.gameObject.AddComponent<FollowPath>();
        path.rigidbodyHolder = root.data.allRigs;
        path.dataHandler = root.data;
        // Called twice so the assertions below show that a second call leaves one spring per rig.
        path.CreateSprings();
        path.CreateSprings();
        var joints = path.springs.Values.Select(s => s.GetComponent<SpringJoint>()).ToArray();
        // Stiffness falls by 30 per rig from 250, in rig order, and each joint connects to its own
        // rig; the anchors are kinematic, so the stub's Simulate never moves them by physics.
        Assert.Equal(new[] { 250f, 220f, 190f }, joints.Select(j => j.spring));
        Assert.Equal(rigs, joints.Select(j => j.connectedBody));
        Assert.All(path.springs.Values, s => Assert.True(s.GetComponent<Rigidbody>().isKinematic));

        // In the default state a step leaves the anchor where it was.
        var before = path.springs[1].transform.position;
        Engine.Step();
        Assert.Equal(before, path.springs[1].transform.position);

        // Circling around center: after one step, anchor 1 is expected at the circle offset for
        // 27.5 and path.time at 0.5/60, to 5 decimals.
        path.currentState = FollowPath.CurrentState.Circle;
        path.center = new Vector3(0, 10, 0);
        Engine.Step();
        Near(path.center + path.GetCircleOffset(27.5f), path.springs[1].transform.position);
        Assert.Equal(0.5f / 60, path.time, 5);
        path.currentState = FollowPath.CurrentState.Dive;
        path.diveDirection = Vector3.forward;
        Engine.Step();
        Near(path.center + path.GetDiveOffset(25f + 0.5f / 60), path.springs[2].transform.position);

        // Disabling FollowPath unhooks every joint, and enabling it again reconnects each one to
        // its own rig.
        path.enabled = false;
        Assert.All(joints, j => Assert.Null(j.connectedBody));
        path.enabled = true;
        Assert.Equal(rigs, joints.Select(j => j.connectedBody));
    }

    [Fact]
    public void SmartDragonSegementFollowsItsPartOnlyInBattle()
    {
        var part = Obj("part", null, typeof(Rigidbody)).GetComponent<Rigidbody>();
        // Kinematic, so the stub's Simulate leaves the part in place and its velocities only serve
        // as values for the segment to read.
        part.isKinematic = true;
        part.transform.position = new Vector3(0, 0, 10);
        part.velocity = new Vector3(0, 0, 5);
        part.angularVelocity = new Vector3(0, 0.5f, 0);
        var go = Obj("segment", null, typeof(SmartDragonSegement));
        go.GetComponent<ConfigurableJoint>().connectedBody = part;
        var rb = go.GetComponent<Rigidbody>();
        rb.useGravity = false;
        var segment = go.GetComponent<SmartDragonSegement>();
        // In placement the segment neither moves nor loses its joint.
        GameStateManager.EnterPlacementState();
        Engine.Step(0.02f);
        Near(Vector3.zero, rb.position);
        Assert.NotNull(go.GetComponent<ConfigurableJoint>());

        GameStateManager.EnterBattleState();
        Engine.Step(0.02f);
        Assert.Null(go.GetComponent<ConfigurableJoint>());
        Assert.False(rb.useGravity);
        // 0.5 × 12 + 5 × 1.5 = 13.5, built from the part's angular speed 0.5 and its speed 5.
        Assert.Equal(0.5f * 12 + 5 * 1.5f, segment.rotationSpeed);
        // The segment advances 5 × 0.02 = 0.1 along z, the part's speed over one 0.02 s step.
        Near(new Vector3(0, 0, 0.1f), rb.position);

        // At speed 50 the same step would carry the segment 1 unit, past the part at 0.15; it is
        // expected to stop at the part instead.
        part.transform.position = new Vector3(0, 0, 0.15f);
        part.velocity = new Vector3(0, 0, 50);
        Engine.Step(0.02f);
        Near(new Vector3(0, 0, 0.15f), rb.position);
    }

    [Fact]
    public void SegmentsTrailTheirTargetAlongItsPath()
    {
        var head = new GameObject("head").transform;
        var snake = Obj("snake", null, typeof(SnakeSegment)).GetComponent<SnakeSegment>();
        var follow = Obj("follow", null, typeof(FollowSegement)).GetComponent<FollowSegement>();
        // Without a target, 0.2 s of steps leave both followers at the origin.
        Engine.Run(0.2f);
        Near(Vector3.zero, snake.transform.position);
        Near(Vector3.zero, follow.transform.position);

        snake.targetToFollow = head;
        follow.follow = head;
        // 600 steps move the head 6 units along +x, 0.01 per step; the snake is expected to trail
        // 0.7 to 1.2 behind it and the follower 2 to 4 behind.
        for (int i = 0; i < 600; i++)
        {
            head.position += new Vector3(0.01f, 0, 0);
            Engine.Step();
        }
        Assert.Equal(0, snake.transform.position.y, 3);
        Assert.InRange(head.position.x - snake.transform.position.x, 0.7f, 1.2f);
        Assert.Equal(0, follow.transform.position.z, 3);
        Assert.InRange(head.position.x - follow.transform.position.x, 2f, 4f);
    }

    [Fact]
    public void AlignAccelerateAndWingsWorkOnTheirBodies()
    {
        var tilted = Obj("tilted", null, typeof(AlignSegement));
        tilted.transform.rotation = Quaternion.Euler(0, 0, 90);
        var body = tilted.GetComponent<Rigidbody>();
        body.useGravity = false; body.angularDrag = 0;

        var pushed = Obj("pushed", null, typeof(Rigidbody), typeof(AccelerateUp));
        var rb = pushed.GetComponent<Rigidbody>();
        rb.mass = 5; rb.useGravity = false; rb.angularDrag = 0;
        var up = pushed.GetComponent<AccelerateUp>();
        up.rb = rb; up.forceVector = new Vector3(0, 10, 0); up.torqueVector = new Vector3(1, 0, 0);

        var multiplier = Obj("wings", null, typeof(WingsForceMultiplier)).GetComponent<WingsForceMultiplier>();
        multiplier.forceMultiplier = 2; multiplier.rotationMultiplier = 3;
        var wings = new[] { Obj("l", multiplier.transform, typeof(Wings)), Obj("r", multiplier.transform, typeof(Wings)) }.Select(w => w.GetComponent<Wings>()).ToArray();
        foreach (var w in wings) { w.flightForce = 10; w.rotationTorque = 1; }

        Engine.Step(0.02f);
        Near(new Vector3(0, 0, -2), body.angularVelocity);
        // 0.2 = 10 × 0.02 with mass 5 left out, which is what the stub's Change gives for
        // ForceMode.Acceleration; ForceMode.Force would give 10 × 0.02 / 5 = 0.04. The torque
        // likewise gives 1 × 0.02.
        Near(new Vector3(0, 0.2f, 0), rb.velocity);
        Near(new Vector3(0.02f, 0, 0), rb.angularVelocity);
        // 50 more steps of 0.02 s, 51 in all, give 51 × 0.2 = 10.2, and the tilted body is
        // expected to end close to upright.
        Engine.Run(1, 0.02f);
        Assert.True(Vector3.Dot(tilted.transform.up, Vector3.up) > 0.9f);
        Near(new Vector3(0, 10.2f, 0), rb.velocity);
        // The multiplier is applied once: force 10 × 2 and torque 1 × 3, not compounded over the
        // second of steps.
        Assert.All(wings, w => Assert.Equal((20f, 3f), (w.flightForce, w.rotationTorque)));
    }

    [Fact]
    public void HomeToTargetFliesAlongItsFacingAndTurnsToThePrediction()
    {
        var owner = MakeUnit("owner", Team.Red, Vector3.zero);
        owner.turnSpeed = 0.25f; owner.turnSpeedMultiplier = 2;
        Obj("movement", owner.transform, typeof(MovementHandler)).GetComponent<MovementHandler>().lerpSpeed = 3;
        var missile = Obj("missile", null, typeof(Rigidbody));
        var rb = missile.GetComponent<Rigidbody>();
        rb.useGravity = false;
        // The missile is inactive while HomeToTarget is added and wired, so its fields are set
        // before it wakes, as Unity defers Awake on inactive objects.
        missile.SetActive(false);
        var home = missile.AddComponent<HomeToTarget>();
        home.rb = rb; home.dataHandler = owner.data;
        missile.SetActive(true);

        Engine.Step();
        Near(Vector3.zero, missile.transform.position);

        var target = MakeUnit("target", Team.Blue, new Vector3(10, 0, 0));
        target.data.mainRig.velocity = new Vector3(0, 0, 2);
        owner.data.targetData = target.data;
        Engine.Step();
        // Identity rotation faces +z, so the first step moves the missile 2 × 3 / 60 = 0.1 along
        // z, not toward the target at +x.
        Near(new Vector3(0, 0, 2 * 3 / 60f), missile.transform.position);
        // The turn is expected to go 0.8 × 0.25 × 2 = 0.4 of the way from identity toward the
        // predicted point, to within 0.1°.
        var expected = Quaternion.Slerp(Quaternion.identity, Quaternion.LookRotation(new Vector3(10, 0, 1 + 1f / 60)), 0.8f * 0.25f * 2);
        Assert.True(Quaternion.Angle(expected, missile.transform.rotation) < 0.1f);
    }

    [Fact]
    public void SpawnUnitAwakeSpawnsTheUnitAfterTheCooldown()
    {
        // The template unit sits at y = -100 and is the only Unit before the spawn.
        var prefab = MakeUnit("Crab", Team.Red, new Vector3(0, -100, 0));
        var spawner = Obj("spawner", null);
        spawner.SetActive(false);
        spawner.transform.position = new Vector3(3, 0, 4);
        var spawn = spawner.AddComponent<SpawnUnitAwake>();
        spawn.blueprint = new UnitBlueprint { UnitBase = prefab.gameObject };
        spawn.team = Team.Blue;
        spawn.cooldown = 1;
        spawner.SetActive(true);

        // 0.9 s is short of the 1 s cooldown; 0.15 s more takes it to 1.05 s, past it.
        Engine.Run(0.9f);
        Assert.Single(Object.FindObjectsOfType<Unit>());
        Engine.Run(0.15f);
        var spawned = Assert.Single(Object.FindObjectsOfType<Unit>(), u => u != prefab);
        Near(new Vector3(3, 0, 4), spawned.transform.position);
        Assert.Equal(Team.Blue, spawned.Team);
    }
}
