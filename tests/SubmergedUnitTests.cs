/*
 * Drives the Submerged unit behaviours through the shared empty scene: crab claw damage,
 * eutrophication slowing, the Hydrocore cannon, the hypersonic crab leap, the insta-spawner, the
 * two destroy listeners, MoreWeaponHandling grips and the IK leg counter. Each test builds units
 * with MakeUnit and named children, advances the engine with Step or Run, then checks unit state,
 * the sounds and particles the recorders captured, and spawned TeamHolder clones. Timings are
 * asserted as windows, one run just before and one just after the expected moment, so the checks
 * hold without pinning the exact frame.
 */
using System.Linq;
using Landfall.TABS;
using Landfall.TABS.GameState;
using StandIn;
using SubmergedCustomScripts;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class SubmergedUnitTests : Scene
{
    /// <summary>
    /// Collects every sound played during the test; entries compare as (name, volume, position,
    /// pitch) tuples and are also read by name and position.
    /// </summary>
    readonly SoundPlayer sounds = new SoundPlayer();
    /// <summary>
    /// Collects played particle effects, each read back with an id and a position.
    /// </summary>
    readonly ParticlePlayer particles = new ParticlePlayer();

    public SubmergedUnitTests()
    {
        // The Scene constructor runs first and has already cleared the locator, so these
        // registrations give each test its own new recorders.
        ServiceLocator.Register(sounds);
        ServiceLocator.Register(particles);
        ServiceLocator.Register(new ProjectilesSpawnManager());
    }

    /// <summary>
    /// The limb is an empty child of the unit; its box collider sits on a grandchild named after it
    /// plus Collider.
    /// </summary>
    static Transform Limb(Unit unit, string name)
    {
        var limb = Obj(name, unit.transform).transform;
        Obj(name + "Collider", limb, typeof(BoxCollider));
        return limb;
    }

    [Fact]
    public void ClawsHurtLivingEnemiesOnContact()
    {
        var crab = MakeUnit("crab", Team.Red, Vector3.zero);
        // Of these three limbs, the first frame gives a DamageCollisionBehaviour to LeftClaw and
        // RightHand but not to the one named hand, as the first assertion shows.
        var claw = Limb(crab, "LeftClaw");
        Limb(crab, "RightHand");
        Limb(crab, "hand");
        var effect = Obj("emp", null, typeof(EMPDisruptEffectBase)).GetComponent<EMPDisruptEffectBase>();
        var boom = new GameObject("boom");
        var claws = Obj("claws", crab.transform, typeof(ClawDamageBehaviour)).GetComponent<ClawDamageBehaviour>();
        // Volume and pitch set here reappear in the recorded sound, and the volume is also copied
        // into each created DamageCollisionBehaviour.
        claws.unitEffectBase = effect; claws.explosionToSpawn = boom; claws.volume = 0.7f; claws.pitch = 1.2f;
        var victim = MakeUnit("victim", Team.Blue, new Vector3(1, 0, 0));
        // 1000 health keeps the victim alive through the first landed hit, which the assertion
        // below allows to be 500 to 650, so the kill comes on a later, separate hit.
        victim.data.healthHandler.health = 1000;
        // Two abilities on the victim, both of which the landed hit stuns for 5.
        var abilities = new[] { "a", "b" }.Select(n => Obj(n, victim.transform, typeof(ConditionalEvent)).GetComponent<ConditionalEvent>()).ToArray();
        // The first frame builds the claw damage behaviours with 500 damage, 150 randomness, the
        // snap sound and the claw volume.
        Engine.Step();
        Assert.Equal(new[] { "LeftClaw", "RightHand" }, crab.GetComponentsInChildren<DamageCollisionBehaviour>().Select(d => d.name));
        var damage = claw.GetComponent<DamageCollisionBehaviour>();
        Assert.Equal((500f, 150f, "SubmergedEffects/CrabClawSnap", 0.7f), (damage.damage, damage.damageRandomness, damage.soundEffect, damage.volume));

        // A contact 0.1 s after setup leaves health at 1000: the claws do not hurt yet.
        Engine.Run(0.1f);
        claw.gameObject.SendMessage("OnCollisionEnter", new Collision(victim.gameObject));
        Assert.Equal(1000, victim.data.healthHandler.health);

        // By 0.3 s in, a contact lands for 500 to 650, leaving 350 to 500 health.
        Engine.Run(0.2f);
        claw.gameObject.SendMessage("OnCollisionEnter", new Collision(victim.gameObject));
        Assert.InRange(victim.data.healthHandler.health, 350, 500);
        // The landed hit credits the crab as attacker, plays one snap at the victim's position
        // with the claw's volume and pitch, spawns one Red explosion clone with the crab as
        // spawner, stuns both abilities and adds exactly one EMP effect under the victim.
        Assert.Same(crab, victim.data.healthHandler.lastAttacker);
        Assert.Equal(("SubmergedEffects/CrabClawSnap", 0.7f, new Vector3(1, 0, 0), 1.2f), sounds.played.Single());
        var spawned = Object.FindObjectsOfType<TeamHolder>().Single();
        Assert.Equal(("boom(Clone)", Team.Red, crab.gameObject), (spawned.name, spawned.team, spawned.spawner));
        Assert.All(abilities, a => Assert.Equal(5, a.stunTime));
        Assert.Single(victim.GetComponentsInChildren<EMPDisruptEffectBase>());

        // Health is kept to show that none of the next three contacts lands: an immediate repeat
        // on the victim, then, after 0.25 s, a touch on an ally and one on the crab itself; the
        // ally keeps its 100 health and no sound is added.
        float health = victim.data.healthHandler.health;
        claw.gameObject.SendMessage("OnCollisionEnter", new Collision(victim.gameObject));
        Engine.Run(0.25f);
        var ally = MakeUnit("ally", Team.Red, Vector3.one);
        claw.gameObject.SendMessage("OnCollisionEnter", new Collision(ally.gameObject));
        claw.gameObject.SendMessage("OnCollisionEnter", new Collision(crab.gameObject));
        Assert.Equal(health, victim.data.healthHandler.health);
        Assert.Equal(100, ally.data.healthHandler.health);
        Assert.Single(sounds.played);

        // With 0.25 s since the landed hit, this contact lands again, kills the victim and still
        // leaves a single EMP effect on it.
        claw.gameObject.SendMessage("OnCollisionEnter", new Collision(victim.gameObject));
        Assert.Single(victim.GetComponentsInChildren<EMPDisruptEffectBase>());
        Assert.True(victim.data.Dead);
        Engine.Run(0.25f);
        // Exactly one sound is added across the killing hit and this later contact with the dead
        // victim.
        claw.gameObject.SendMessage("OnCollisionEnter", new Collision(victim.gameObject));
        Assert.Equal(2, sounds.played.Count);
    }

    [Fact]
    public void ClawsNeedAUnit()
    {
        // The root has no Unit, so no claw damage behaviour is created, even for a child named
        // Claw holding a collider.
        var root = new GameObject("rock");
        Obj("Claw", root.transform, typeof(BoxCollider));
        Obj("claws", root.transform, typeof(ClawDamageBehaviour));
        Engine.Step();
        Assert.Empty(root.GetComponentsInChildren<DamageCollisionBehaviour>());
    }

    [Fact]
    public void EutrophicationSlowsATargetingUnit()
    {
        var unit = MakeUnit("unit", Team.Blue, Vector3.zero);
        var ranged = Obj("bow", unit.transform, typeof(RangeWeapon)).GetComponent<RangeWeapon>();
        var melee = Obj("sword", unit.transform, typeof(MeleeWeapon)).GetComponent<MeleeWeapon>();
        var condition = new EventCondition { counter = 1 };
        Obj("ability", unit.transform, typeof(ConditionalEvent)).GetComponent<ConditionalEvent>().events =
            new[] { new ConditionalEventInstance { conditions = new[] { condition } } };
        // Counters start at 1 so the 0.98 factor shows up directly.
        ranged.internalCounter = melee.internalCounter = 1;
        unit.data.mainRig.velocity = new Vector3(10, 0, 0);
        var effect = Obj("effect", unit.transform, typeof(EutrophicationEffectBase)).GetComponent<EutrophicationEffectBase>();
        // The effect is started by hand, but a 0.05 s step while the unit has no target leaves the
        // ranged counter at 1.
        effect.DoEffect();
        Engine.Step(0.05f);
        Assert.Equal(1, ranged.internalCounter);

        // Once the unit has a target, a 0.05 s step scales both weapon counters and the ability
        // condition counter from 1 to 0.98 and cuts velocity from 10 to 9; a further 0.02 s step
        // leaves the counter at 0.98.
        unit.data.targetData = MakeUnit("target", Team.Red, Vector3.one).data;
        Engine.Step(0.05f);
        Assert.Equal((0.98f, 0.98f, 0.98f), (ranged.internalCounter, melee.internalCounter, condition.counter));
        Near(new Vector3(9, 0, 0), unit.data.mainRig.velocity);
        Engine.Step(0.02f);
        Assert.Equal(0.98f, ranged.internalCounter);
    }

    [Fact]
    public void HydrocoreFiresByDistanceOnItsCooldown()
    {
        var ship = MakeUnit("ship", Team.Red, Vector3.zero);
        var muzzle = Obj("muzzle", ship.transform, typeof(ShootPosition)).transform;
        muzzle.position = new Vector3(0, 2, 0);
        ship.data.weaponHandler = ship.gameObject.AddComponent<WeaponHandler>();
        // With cooldown 1 and attack speed multiplier 2, the runs below place the first shot
        // between 0.45 s and 0.55 s, which matches 1 / 2 = 0.5 s.
        ship.data.weaponHandler.attackSpeedMultiplier = 2;
        var cannon = Obj("cannon", ship.transform, typeof(HydrocoreArmadaBehaviour)).GetComponent<HydrocoreArmadaBehaviour>();
        cannon.cooldown = 1;
        cannon.shootIndication = new GameObject("flash");
        cannon.projectileClose = Obj("close", null, typeof(Rigidbody));
        cannon.projectileClose.GetComponent<Rigidbody>().useGravity = false;
        cannon.projectileFar = new GameObject("far");
        // At 15 away the cannon picks the close projectile; moved to 15.5 further down, it picks
        // the far one, so the switch lies between those distances.
        var target = MakeUnit("target", Team.Blue, new Vector3(0, 0, 15));
        ship.data.targetData = target.data;

        Engine.Run(0.45f);
        Assert.Empty(sounds.played);
        Engine.Run(0.1f);
        // The close shot is a Red clone moving faster than 90 along z and aimed from the muzzle at
        // (0, 2, 0) toward the target at (0, 0, 15), that is along (0, -2, 15); the flash and the
        // hammer sound both sit at the muzzle.
        var close = Assert.Single(Object.FindObjectsOfType<TeamHolder>());
        Assert.Equal(("close(Clone)", Team.Red), (close.name, close.team));
        Assert.True(close.GetComponent<Rigidbody>().velocity.z > 90);
        Assert.True(Vector3.Dot(close.transform.forward, new Vector3(0, -2, 15).normalized) > 0.999f);
        Near(new Vector3(0, 2, 0), Object.FindObjectsOfType<Transform>().Single(t => t.name == "flash(Clone)").position);
        Assert.Equal(("Effects/HammerExplosion", new Vector3(0, 2, 0)), (sounds.played[0].name, sounds.played[0].position));

        target.transform.position = new Vector3(0, 0, 15.5f);
        Engine.Run(0.5f);
        Assert.Contains(Object.FindObjectsOfType<TeamHolder>(), h => h.name == "far(Clone)");
    }

    [Fact]
    public void HypersonicLeapsTheCrabOntoTheTarget()
    {
        var diver = MakeUnit("diver", Team.Red, Vector3.zero);
        diver.data.weaponHandler = diver.gameObject.AddComponent<WeaponHandler>();
        var crab = MakeUnit("crab", Team.Red, new Vector3(0, 0, -3));
        Obj("link", diver.transform, typeof(SubJaegerConnectBehaviour)).GetComponent<SubJaegerConnectBehaviour>().theCrab = crab;
        var radar = Obj("radar", diver.transform, typeof(HypersonicRadarMovement)).GetComponent<HypersonicRadarMovement>();
        // With cooldown 1 the delay event fires between 0.95 s and 1.05 s.
        radar.cooldown = 1; radar.yOffset = 2; radar.movementDuration = 0.5f;
        radar.explosion = new GameObject("blast");
        radar.delayEvent = Obj("delay", diver.transform, typeof(DelayEvent)).GetComponent<DelayEvent>();
        int fired = 0;
        radar.delayEvent.delayedEvent.AddListener(() => fired++);
        var target = MakeUnit("target", Team.Blue, new Vector3(0, 0, 8));
        diver.data.targetData = target.data;

        Engine.Run(0.95f);
        Assert.Equal(0, fired);
        Engine.Run(0.1f);
        Assert.Equal(1, fired);
        // Firing plays particle 0 at the diver and the sonar ping at the target, and by 1.05 s the
        // crab is at (0, 16, 4), with z half the target's 8.
        Assert.Equal((0, Vector3.zero), (particles.played.Single().id, particles.played.Single().position));
        Assert.Equal(("SubmergedEffects/SonarPing", new Vector3(0, 0, 8)), (sounds.played.Single().name, sounds.played.Single().position));
        Near(new Vector3(0, 16, 4), crab.transform.position);

        // The landing point is fixed when the leap fires: with the target moved to 12, the crab
        // still lands at 8 once the 0.5 s movement ends, the Red blast is spawned there, and no
        // second delay event has fired yet.
        target.transform.position = new Vector3(0, 0, 12);
        Engine.Run(0.55f);
        Near(new Vector3(0, 0, 8), crab.transform.position);
        var blast = Assert.Single(Object.FindObjectsOfType<TeamHolder>());
        Assert.Equal(("blast(Clone)", Team.Red), (blast.name, blast.team));
        Near(new Vector3(0, 0, 8), blast.transform.position);
        Assert.Equal(1, fired);

        // A second delay event follows within the next 0.5 s; after the diver is marked dead the
        // crab still moves over the next second, ending at z 6, half the target's new 12.
        Engine.Run(0.5f);
        Assert.Equal(2, fired);
        diver.data.Dead = true;
        Engine.Run(1);
        Near(new Vector3(0, 20, 6), crab.transform.position);
    }

    [Fact]
    public void InstaSpawnerLinksSpawnedDiversToTheirCrab()
    {
        // The blueprint unit is Red and far below, so the Blue team and the (1, 0, 3) position of
        // the clones come from the crab and the offset, not from the blueprint.
        var diver = MakeUnit("Diver", Team.Red, new Vector3(0, -100, 0));
        var crab = MakeUnit("crab", Team.Blue, new Vector3(1, 0, 0));
        var spawner = Obj("spawner", crab.transform);
        // Inactive while its fields are set, so the spawner's activation work sees the blueprint,
        // count and offset.
        spawner.SetActive(false);
        var insta = spawner.AddComponent<SubmergedCustomUnitInstaSpawner>();
        insta.unitBlueprint = new UnitBlueprint { UnitBase = diver.gameObject };
        insta.amountToSpawn = 2;
        insta.offset = new Vector3(0, 0, 3);
        spawner.SetActive(true);
        Engine.Step();

        var spawned = Object.FindObjectsOfType<Unit>().Where(u => u.name == "Diver(Clone)").ToArray();
        Assert.Equal(2, spawned.Length);
        var link = crab.GetComponent<SubJaegerConnectBehaviour>();
        // The crab gets its own link whose diver is the second unit found, while each clone links
        // to the crab and to itself and gets a DestroyIfUnitNullGameListener watching the crab.
        Assert.Equal((crab, spawned[1]), (link.theCrab, link.theDiver));
        Assert.All(spawned, u =>
        {
            Near(new Vector3(1, 0, 3), u.transform.position);
            Assert.Equal(Team.Blue, u.Team);
            Assert.Equal((crab, u), (u.GetComponent<SubJaegerConnectBehaviour>().theCrab, u.GetComponent<SubJaegerConnectBehaviour>().theDiver));
            Assert.Same(crab, u.GetComponent<DestroyIfUnitNullGameListener>().unit);
        });
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void DestroyIfUnitNullWatchesOnlyDuringPlacement(bool battle)
    {
        var unit = MakeUnit("unit", Team.Red, Vector3.zero);
        var bubble = Obj("bubble", null, typeof(DestroyIfUnitNullGameListener));
        bubble.GetComponent<DestroyIfUnitNullGameListener>().unit = unit;
        // In placement the bubble is destroyed within 0.05 s of its unit being destroyed; entering
        // battle removes the listener component instead, so the bubble then outlives its unit.
        GameStateManager.EnterPlacementState();
        Engine.Step();
        if (battle) GameStateManager.EnterBattleState();
        Engine.Step();
        Assert.True(bubble);
        Assert.Equal(battle, !bubble.GetComponent<DestroyIfUnitNullGameListener>());
        Object.Destroy(unit.gameObject);
        Engine.Run(0.05f);
        Assert.Equal(battle, (bool)bubble);
    }

    [Fact]
    public void DestroyIfUnitDiedWaitsForTheDeath()
    {
        var unit = MakeUnit("unit", Team.Red, Vector3.zero);
        var bubble = Obj("bubble", null, typeof(DestroyIfUnitDied));
        bubble.GetComponent<DestroyIfUnitDied>().unit = unit;
        // The bubble survives while the unit lives and is gone one frame after the unit is marked
        // dead.
        Engine.Run(0.5f);
        Assert.True(bubble);
        unit.data.Dead = true;
        Engine.Step();
        Assert.False(bubble);
    }

    [Fact]
    public void MoreWeaponHandlingPutsTheHandsOnTheGrips()
    {
        var unit = MakeUnit("unit", Team.Red, Vector3.zero);
        Rigidbody Hand(string name)
        {
            var hand = Obj(name, unit.transform, typeof(Rigidbody)).GetComponent<Rigidbody>();
            hand.useGravity = false;
            hand.position = new Vector3(5, 5, 5);
            return hand;
        }
        var left = Hand("left"); var right = Hand("right");
        unit.data.leftHand = left.transform; unit.data.rightHand = right.transform;
        MoreWeaponHandling Weapon(params System.Type[] kinds)
        {
            var weapon = Obj("weapon", unit.transform, kinds.Append(typeof(Rigidbody)).Append(typeof(Holdable)).Append(typeof(MoreWeaponHandling)).ToArray());
            weapon.GetComponent<Rigidbody>().useGravity = false;
            return weapon.GetComponent<MoreWeaponHandling>();
        }
        // RangeWeapon with MeleeWeapon reads as Hybrid, RangeWeapon alone as Ranged, and neither
        // as Melee.
        var hybrid = Weapon(typeof(RangeWeapon), typeof(MeleeWeapon));
        var ranged = Weapon(typeof(RangeWeapon));
        var bare = Weapon();
        Engine.Step();
        Assert.Equal((MoreWeaponHandling.WeaponType.Hybrid, MoreWeaponHandling.WeaponType.Ranged, MoreWeaponHandling.WeaponType.Melee),
            (hybrid.weaponType, ranged.weaponType, bare.weaponType));
        // Without a grip on the Holdable, the hand stays at (5, 5, 5).
        Near(new Vector3(5, 5, 5), left.position);

        var grip = Obj("grip", hybrid.transform).transform;
        grip.position = new Vector3(1, 2, 3);
        // A left grip moves only the left hand onto it; the right hand has no grip and stays put.
        hybrid.GetComponent<Holdable>().holdableData.leftHand = grip;
        hybrid.GetComponent<Rigidbody>().isKinematic = true;
        Engine.Step();
        Near(new Vector3(1, 2, 3), left.position);
        Near(new Vector3(5, 5, 5), right.position);

        // Once the unit is dead, moving the grip no longer moves the hand.
        unit.data.Dead = true;
        grip.position = new Vector3(9, 9, 9);
        Engine.Step();
        Near(new Vector3(1, 2, 3), left.position);
    }

    [Fact]
    public void MoreWeaponHandlingMovesTheOneHandOfAOneHandedUnit()
    {
        // A unit with only a right hand still has that hand placed on the weapon's right grip.
        var unit = MakeUnit("unit", Team.Red, Vector3.zero);
        var right = Obj("right", unit.transform, typeof(Rigidbody)).GetComponent<Rigidbody>();
        right.useGravity = false;
        unit.data.rightHand = right.transform;
        var weapon = Obj("weapon", unit.transform, typeof(Rigidbody), typeof(Holdable), typeof(MoreWeaponHandling));
        weapon.GetComponent<Rigidbody>().isKinematic = true;
        var grip = Obj("grip", weapon.transform).transform;
        grip.position = new Vector3(1, 2, 3);
        weapon.GetComponent<Holdable>().holdableData.rightHand = grip;
        Engine.Step();
        Near(new Vector3(1, 2, 3), right.position);
    }

    [Fact]
    public void IKLegCountsOnlyWhileNotStepping()
    {
        var leg = Obj("leg", null, typeof(IKLeg)).GetComponent<IKLeg>();
        // The counter gains the 0.5 s of run time only while the leg is not stepping, then holds
        // at 0.5.
        Engine.Run(0.5f);
        Assert.Equal(0.5f, leg.counter, 3);
        leg.stepping = true;
        Engine.Run(0.5f);
        Assert.Equal(0.5f, leg.counter, 3);
    }
}
