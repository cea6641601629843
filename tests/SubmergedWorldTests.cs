/*
 * Checks the Submerged world behaviours that act on bodies, projectiles and sound rather than on
 * unit abilities: the underwater float zone, projectile slowing and returning, the naval bomb
 * spawner, living props, rotation stabilising and the ambient sound player. Several tests
 * configure a component with its GameObject inactive and then activate it, so start-up code reads
 * the test's values. Expected numbers are worked from the settings and the step length, for
 * example drag terms multiplied by the 0.02 s step, and random outcomes are checked as ranges wide
 * enough that a chance failure is negligible.
 */
using System.Collections.Generic;
using System.Linq;
using Landfall.TABS;
using StandIn;
using SubmergedCustomScripts;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class SubmergedWorldTests : Scene
{
    /// <summary>
    /// Gravity and angular drag are off so velocity and spin change only through the behaviour
    /// under test.
    /// </summary>
    static Rigidbody Body(string name, Transform parent, Vector3 position)
    {
        var go = Obj(name, parent, typeof(Rigidbody), typeof(BoxCollider));
        go.transform.position = position;
        var rb = go.GetComponent<Rigidbody>();
        rb.useGravity = false; rb.angularDrag = 0;
        return rb;
    }

    [Fact]
    public void FloatZoneBubblesAndFloatsWhatEntersIt()
    {
        // Layer 9 is named Map so the rock placed on it counts as a map body.
        LayerMask.names[9] = "Map";
        var zone = Obj("water", null, typeof(BoxCollider), typeof(UnderwaterFloatZone)).GetComponent<UnderwaterFloatZone>();
        zone.unitBubbleEffectPrefab = new GameObject("unit bubbles");
        zone.bubbleEffectPrefab = new GameObject("bubbles");
        zone.floatStrength = 0;
        // Entry is driven by sending OnTriggerEnter directly with the body's collider.
        void Enter(Rigidbody rb) => zone.gameObject.SendMessage("OnTriggerEnter", rb.GetComponent<Collider>());
        var unit = MakeUnit("fish", Team.Red, Vector3.zero);
        unit.data.head = Obj("head", unit.transform).transform;
        unit.data.head.position = new Vector3(0, 2, 0);
        var arm = Body("arm", unit.transform, Vector3.zero);
        var leg = Body("leg", unit.transform, Vector3.zero);
        var crate = Body("crate", null, new Vector3(5, 0, 0));
        var rock = Body("rock", null, Vector3.zero);
        rock.gameObject.layer = 9;
        var anchor = Body("anchor", null, Vector3.zero);
        anchor.isKinematic = true;
        var sub = Body("sub", null, Vector3.zero);
        // The sub, carrying a DepthPressureResistChecker, gets neither bubbles nor drag in the
        // checks below.
        sub.gameObject.AddComponent<DepthPressureResistChecker>();
        Engine.Step();
        // The zone turns its collider into a trigger on its first frame.
        Assert.True(zone.GetComponent<Collider>().isTrigger);

        foreach (var rb in new[] { arm, leg, crate, rock, anchor, sub }) { rb.velocity = new Vector3(1, 0, 0); Enter(rb); }
        // Two limbs of one unit entering yield a single bubble clone, placed at the unit's head at
        // (0, 2, 0) and tied to the unit through DestroyIfUnitDied.
        var unitBubble = Assert.Single(unit.data.head.GetComponentsInChildren<SubmergedHaveBubblesBehaviour>()).transform;
        Assert.Equal(("unit bubbles(Clone)", unit), (unitBubble.name, unitBubble.GetComponent<DestroyIfUnitDied>().unit));
        Near(new Vector3(0, 2, 0), unitBubble.position);
        Assert.Single(unit.GetComponentsInChildren<SubmergedHaveBubblesBehaviour>());
        // A loose body gets its bubbles 0.25 above it, and map-layer and kinematic bodies still
        // get bubbles.
        Near(new Vector3(5, 0.25f, 0), crate.GetComponentInChildren<SubmergedHaveBubblesBehaviour>().transform.position);
        Assert.NotNull(rock.GetComponentInChildren<SubmergedHaveBubblesBehaviour>());
        Assert.NotNull(anchor.GetComponentInChildren<SubmergedHaveBubblesBehaviour>());
        Assert.Null(sub.GetComponentInChildren<SubmergedHaveBubblesBehaviour>());

        Engine.Step(0.02f);
        // With floatStrength 0 only drag acts: 1 - 0.5 × 0.02 × 10 = 0.9, minus 5 × 0.02 × 0.02 =
        // 0.002, gives 0.898 for the unit limbs and the crate, while the Map-layer rock and the
        // sub keep 1.
        float drag = (1 - 0.5f * 0.02f * 10) - 5 * 0.02f * 0.02f;
        Assert.All(new[] { arm, leg, crate }, rb => Assert.Equal(drag, rb.velocity.x, 4));
        Assert.All(new[] { rock, sub }, rb => Assert.Equal(1, rb.velocity.x));

        // After the crate leaves and the arm is destroyed, the crate's velocity no longer drops.
        zone.gameObject.SendMessage("OnTriggerExit", crate.GetComponent<Collider>());
        Object.Destroy(arm.gameObject);
        zone.floatStrength = 20;
        Engine.Step(0.02f);
        Assert.Equal(drag, crate.velocity.x, 4);
        const System.Reflection.BindingFlags hidden = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
        // phaseOffset is private and read by reflection, so the expected upward push sin(0.04 +
        // phase) × 20 × 0.02 uses this body's own phase.
        var phase = ((Dictionary<Rigidbody, float>)typeof(UnderwaterFloatZone).GetField("phaseOffset", hidden).GetValue(zone))[leg];
        Assert.Equal(Mathf.Sin(0.04f + phase) * 20 * 0.02f, leg.velocity.y, 5);
        Engine.Step(0.02f);
        // After one more step only the leg remains in the private body list: the exited crate and
        // the destroyed arm are both gone.
        var floated = typeof(UnderwaterFloatZone).GetField("bodies", hidden);
        Assert.Equal(new[] { leg }, (List<Rigidbody>)floated.GetValue(zone));
    }

    [Fact]
    public void ProjectileManagerSlowsEachProjectileOnce()
    {
        // A projectile keeps multiplier 1 for the first 0.05 s and is at 0.2 by 0.15 s; reset to 1
        // it is not slowed again, while a projectile that appears later is.
        Obj("water", null, typeof(UnderwaterProjectileManager));
        var first = Obj("arrow", null, typeof(ProjectileEntity), typeof(MoveTransform)).GetComponent<MoveTransform>();
        Engine.Run(0.05f);
        Assert.Equal(1, first.velocityMultiplier);
        Engine.Run(0.1f);
        Assert.Equal(0.2f, first.velocityMultiplier);
        first.velocityMultiplier = 1;
        var second = Obj("bolt", null, typeof(ProjectileEntity), typeof(MoveTransform)).GetComponent<MoveTransform>();
        Engine.Run(0.3f);
        Assert.Equal((1f, 0.2f), (first.velocityMultiplier, second.velocityMultiplier));
    }

    [Fact]
    public void ReturningProjectileFliesBackToItsWeapon()
    {
        // The spear's TeamHolder names this muzzle as its spawner weapon, which is where the rope
        // ends and where the spear returns.
        var bow = Obj("bow", null, typeof(RangeWeapon));
        var muzzle = Obj("muzzle", bow.transform, typeof(ShootPosition)).transform;
        muzzle.position = new Vector3(0, 1, 0);
        var spear = Obj("spear", null, typeof(MoveTransform));
        // Inactive until configured so the returning behaviour starts with its velocity, idle
        // point and indication in place.
        spear.SetActive(false);
        spear.transform.position = new Vector3(0, 1, 0);
        spear.AddComponent<TeamHolder>().spawnerWeapon = muzzle.gameObject;
        Obj("idle", spear.transform, typeof(ArrowIdlePosition)).transform.localPosition = new Vector3(0, 0, -1);
        spear.GetComponent<MoveTransform>().velocity = new Vector3(0, 0, 20);
        var returning = spear.AddComponent<ReturningProjectileBehaviour>();
        returning.returnIndication = new GameObject("indication");
        spear.SetActive(true);

        Engine.Step();
        // The first step cuts outward speed from 20 to 18.5, and a ten-point rope runs from the
        // idle point one unit behind the spear to the muzzle.
        Near(new Vector3(0, 0, 18.5f), spear.GetComponent<MoveTransform>().velocity);
        var rope = spear.GetComponent<LineRenderer>();
        Assert.Equal(10, rope.positionCount);
        Near(spear.transform.position + new Vector3(0, 0, -1), rope.GetPosition(0));
        Near(new Vector3(0, 1, 0), rope.GetPosition(9));
        var farthest = 0f;
        // Steps until the spear is gone, at most 600 frames, recording how far out it went before
        // turning back.
        for (int i = 0; i < 600 && spear; i++) { Engine.Step(); if (spear) farthest = System.Math.Max(farthest, spear.transform.position.z); }
        Assert.False(spear);
        Assert.True(farthest > 2);
        // On return the spear is destroyed, the bow's counter is set to positive infinity and two
        // indication clones exist, the second at the muzzle.
        Assert.Equal(float.PositiveInfinity, bow.GetComponent<RangeWeapon>().internalCounter);
        var indications = Object.FindObjectsOfType<TeamHolder>().Where(h => h.name == "indication(Clone)").ToArray();
        Assert.Equal(2, indications.Length);
        Assert.True(Vector3.Distance(new Vector3(0, 1, 0), indications[1].transform.position) < 0.01f);
    }

    [Fact]
    public void SlowingProjectileScalesItsVelocityEachFrame()
    {
        var go = Obj("shell", null, typeof(MoveTransform), typeof(SlowingProjectileCustom));
        go.GetComponent<MoveTransform>().velocity = new Vector3(10, 0, 0);
        Engine.Step(0.02f);
        // One 0.02 s step scales velocity by 1 - 0.02 × 4 = 0.92, so 10 becomes 9.2.
        Near(new Vector3(10 * (1 - 0.02f * 4), 0, 0), go.GetComponent<MoveTransform>().velocity);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void NavalBombSpawnerSpawnsBatchesUpToItsLimit(bool local)
    {
        var spawner = Obj("spawner", null);
        spawner.SetActive(false);
        spawner.transform.position = new Vector3(100, 0, 0);
        // Scale 2 matters only with useLocalSpace, where it doubles the 10 radius to 20.
        spawner.transform.localScale = Vector3.one * 2;
        var naval = spawner.AddComponent<NavalBombSpawner>();
        naval.prefabToSpawn = new GameObject("bomb");
        naval.spawnParent = new GameObject("bombs").transform;
        naval.spawnRadius = 10; naval.spawnInterval = 1; naval.totalSpawnLimit = 10; naval.useLocalSpace = local;
        spawner.SetActive(true);
        var counts = new List<int>();
        // Each loop is one step then 0.99 s, about one interval; batches of four give 4 then 8,
        // and the limit of 10 cuts the third batch to two.
        for (int i = 0; i < 4; i++) { Engine.Step(); counts.Add(naval.spawnParent.childCount); Engine.Run(0.99f); }
        Assert.Equal(new[] { 4, 8, 10, 10 }, counts);
        var farthest = Enumerable.Range(0, 10).Max(i => Vector3.Distance(spawner.transform.position, naval.spawnParent.GetChild(i).position));
        // Scaled by 2 in local space: ten points all within 10 of the centre would be a 1 in 8^10 chance.
        Assert.InRange(farthest, local ? 10 : 1, local ? 20 : 10);
    }

    [Fact]
    public void LivingPropWandersNearItsAnchor()
    {
        var anchor = new GameObject("anchor").transform;
        anchor.position = new Vector3(0, 0, 10);
        anchor.rotation = Quaternion.Euler(0, 90, 0);
        var go = new GameObject("kelp");
        // Inactive while configured; activation sets gravity off, drag 1 and angular drag 2 on the
        // body.
        go.SetActive(false);
        go.AddComponent<Rigidbody>();
        var prop = go.AddComponent<LivingPropBehaviour>();
        prop.anchorOverride = anchor;
        prop.rotationWobble = 0; prop.rotationReturnSpeed = 25; prop.wanderForce = 0;
        go.SetActive(true);
        var rb = go.GetComponent<Rigidbody>();
        Assert.Equal((false, 1f, 2f), (rb.useGravity, rb.drag, rb.angularDrag));

        Engine.Step(0.02f);
        // With wander and wobble off, the anchor 10 away along z pulls with 0.4 × 10 × 0.02 =
        // 0.08, and drag 1 over 0.02 s leaves 0.08 × 0.98 = 0.0784; rotation covers 25 × 0.02 =
        // 0.5 of the anchor's 90 degrees, giving 45.
        Assert.Equal(0.4f * 10 * 0.02f * (1 - 0.02f), rb.velocity.z, 4);
        Assert.Equal(45, Quaternion.Angle(Quaternion.identity, go.transform.rotation), 1);

        // A prop with no anchor gets a wander push of 0.5 × 0.02 × 0.98 = 0.0098 on its first
        // step, and the x share of its direction holds over the following second.
        var free = Obj("free", null, typeof(Rigidbody), typeof(LivingPropBehaviour)).GetComponent<LivingPropBehaviour>();
        Engine.Step(0.02f);
        var push = free.GetComponent<Rigidbody>().velocity;
        Assert.Equal(0.5f * 0.02f * (1 - 0.02f), push.magnitude, 4);
        Engine.Run(1, 0.02f);
        Assert.Equal(push.normalized.x, free.GetComponent<Rigidbody>().velocity.normalized.x, 3);
    }

    [Fact]
    public void RotationStabilizerRightsARolledBody()
    {
        var rolled = Body("ship", null, Vector3.zero);
        // The rolled body has 40 degrees of roll; the level one is pitched and yawed but not
        // rolled.
        rolled.rotation = Quaternion.Euler(0, 30, 40);
        var level = Body("level", null, Vector3.zero);
        level.rotation = Quaternion.Euler(10, 30, 0);
        foreach (var rb in new[] { rolled, level })
        {
            var stabilizer = rb.gameObject.AddComponent<RotationStabilizerBehaviour>();
            stabilizer.stabilizationStrength = 10; stabilizer.stabilizationDamping = 1;
        }
        Engine.Step(0.02f);
        // One step gives a spin of 40 degrees in radians × strength 10 × 0.02, about 0.14, around
        // the body's forward axis and none to the unrolled body; after 12 s the roll is within a
        // degree of zero and the 30 degree yaw is kept.
        Assert.Equal(40 * Mathf.Deg2Rad * 10 * 0.02f, rolled.angularVelocity.magnitude, 3);
        Assert.Equal(1, System.Math.Abs(Vector3.Dot(rolled.angularVelocity.normalized, rolled.transform.forward)), 2);
        Near(Vector3.zero, level.angularVelocity);

        Engine.Run(12, 0.02f);
        var euler = rolled.rotation.eulerAngles;
        Assert.True(euler.z < 1 || euler.z > 359, $"roll {euler.z}");
        Assert.Equal(30, euler.y, 0);
    }

    AmbientRandomPlayer Ambient(bool loop, float spatialBlend = 0, bool start = true)
    {
        // Three one-second clips, two per sequence with a 0.5 s base gap; the object is activated
        // only after every setting is in place, so playOnStart sees the chosen value.
        var go = new GameObject("ambience");
        go.SetActive(false);
        go.AddComponent<AudioSource>().spatialBlend = spatialBlend;
        var player = go.AddComponent<AmbientRandomPlayer>();
        player.audioClips = Enumerable.Range(0, 3).Select(i => new AudioClip { name = "clip" + i, length = 1 }).ToList();
        player.clipsPerSequence = 2; player.baseInterval = 0.5f;
        player.baseVolume = 0.5f; player.volumeVariance = 0.1f; player.basePitch = 1; player.pitchVariance = 0.2f;
        player.loopSequence = loop; player.playOnStart = start;
        player.enableSpatialRandomization = true; player.spatialIntensity = 0.5f; player.stereoPanRange = 1; player.spatialRadius = 4;
        go.SetActive(true);
        return player;
    }

    [Fact]
    public void AmbientPlayerPlaysRandomSequences()
    {
        var once = Ambient(false, 1);
        var source = once.GetComponent<AudioSource>();
        // The first clip's volume stays within 0.5 ± 0.1 and its pitch within 1 ± 0.2, and the
        // randomised position lies within spatialIntensity 0.5 × spatialRadius 4 = 2 of the
        // parent.
        Engine.Step();
        Assert.Single(source.played);
        Assert.InRange(source.volume, 0.4f, 0.6f);
        Assert.InRange(source.pitch, 0.8f, 1.2f);
        Assert.InRange(once.transform.localPosition.magnitude, 0.0001f, 2);
        // A non-looping sequence plays two different clips and then nothing more, and its position
        // returns to zero.
        Engine.Run(1.55f);
        Assert.Equal(2, source.played.Distinct().Count());
        Engine.Run(3);
        Assert.Equal(2, source.played.Count);
        Assert.Equal(Vector3.zero, once.transform.localPosition);

        // With playOnStart off, StartPlaying is called twice; the pan stays within intensity 0.5 ×
        // range 1 = ±0.5, three clips play in 3.1 s, and StopPlaying halts any further clips.
        var looping = Ambient(true, 0, false);
        looping.StartPlaying();
        looping.StartPlaying();
        Assert.InRange(looping.GetComponent<AudioSource>().panStereo, -0.5f, 0.5f);
        Engine.Run(3.1f);
        var sequence = looping.GetComponent<AudioSource>().played.Count;
        Assert.Equal(3, sequence);
        looping.StopPlaying();
        Engine.Run(5);
        Assert.Equal(sequence, looping.GetComponent<AudioSource>().played.Count);

        // An empty clip list plays nothing but leaves the player running, so a clip added later
        // plays on the next frame.
        var empty = Ambient(true);
        var clip = empty.audioClips[0];
        empty.audioClips.Clear();
        Engine.Run(0.5f);
        Assert.Empty(empty.GetComponent<AudioSource>().played);
        empty.audioClips.Add(clip);
        Engine.Step();
        Assert.Equal(new[] { clip }, empty.GetComponent<AudioSource>().played);
    }
}
