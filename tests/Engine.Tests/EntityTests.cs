/*
 * Exercises the entity lifecycle through Scene. Awake runs at spawn, Start runs before the first
 * Update, and then Update, FixedUpdate and LateUpdate run each frame. Disabled components and
 * inactive entities are skipped, removal waits for the frame's end, and the tag index follows tag
 * changes.
 */
using Xunit;

namespace Engine.Tests;

public sealed class EntityTests : TestGame
{
    [Fact]
    public void HooksRunInFrameOrderAndDestroyTakesEffectAtFrameEnd()
    {
        var entity = new Recorder();
        entity.AddComponent<Probe>();
        entity.AddComponent<Probe>().Enabled = false;
        // Spawn runs Awake at once, while the disabled second Probe records nothing.
        Scene.Spawn(entity);
        Assert.Equal(["Awake", "probe Awake"], entity.Calls);

        RunFrames(2);
        // One FixedUpdate per frame is expected, with the entity's hook before its component's.
        string[] frame = ["Update", "probe Update", "FixedUpdate", "probe FixedUpdate", "LateUpdate", "probe LateUpdate"];
        Assert.Equal(["Awake", "probe Awake", "Start", "probe Start", .. frame, .. frame], entity.Calls);

        entity.Calls.Clear();
        entity.Destroy();
        // A destroyed entity leaves EntityCount at once but stays in AllEntities until the frame
        // ends.
        Assert.Equal(0, Scene.EntityCount);
        Assert.Contains(entity, Scene.AllEntities);
        RunFrames();
        Assert.Equal(["OnDestroy", "probe OnDestroy"], entity.Calls);
        Assert.DoesNotContain(entity, Scene.AllEntities);
    }

    [Fact]
    public void TagsAreFoundIgnoringCaseAndFollowChanges()
    {
        var first = Spawn();
        first.Tag = "Enemy";
        var second = new Plain { Tag = "enemy" };
        Scene.Spawn(second);
        var untagged = Spawn();

        // Tag lookups ignore case, and reassigning a spawned entity's tag moves it in the index.
        Assert.Equal(2, Scene.FindAllWithTag("ENEMY").Count);
        first.Tag = "Boss";
        Assert.Same(second, Scene.FindWithTag("Enemy"));
        Assert.Same(first, Scene.FindWithTag("boss"));
        Assert.Null(Scene.FindWithTag(""));

        second.Active = false;
        Assert.Null(Scene.FindWithTag("enemy"));
        // Spawning an entity that is already spawned throws.
        Assert.Throws<InvalidOperationException>(() => Scene.Spawn(second));

        Scene.DestroyAllExcept(untagged);
        Assert.Equal(1, Scene.EntityCount);
        RunFrames();
        Assert.Equal([untagged], Scene.AllEntities);
        Assert.Null(Scene.FindWithTag("boss"));
    }

    [Fact]
    public void InactiveEntitiesAreSkippedAndLateComponentsStartOnce()
    {
        var entity = Scene.Spawn(new Recorder());
        entity.Active = false;
        RunFrames();
        Assert.Equal(["Awake"], entity.Calls);

        entity.Active = true;
        RunFrames();
        // Although it is added after its entity started, the Probe still gets Start once, before
        // its first Update in that frame.
        entity.AddComponent<Probe>();
        RunFrames();
        Assert.Equal(["Awake", "Start", "Update", "FixedUpdate", "LateUpdate", "probe Start", "Update", "probe Update", "FixedUpdate", "probe FixedUpdate", "LateUpdate", "probe LateUpdate"], entity.Calls);
    }
}
