/*
 * Checks Prefab.Instantiate against JSON files. The script name picks the entity class, here the
 * nested Goblin, and each listed component is added and set from its fields. Values that are
 * absent or zero fall back to defaults.
 */
using Xunit;

namespace Engine.Tests;

public sealed class PrefabTests : TestGame
{
    /// <summary>
    /// Its class name matches the script "goblin" ignoring case.
    /// </summary>
    public sealed class Goblin : Recorder;

    [Fact]
    public void InstantiateCreatesTheScriptAndSetsEachComponentFromTheFile()
    {
        WriteFile("prefabs/goblin.json", """
            {"name": "Gob", "script": "goblin", "components": [
              {"type": "Transform", "scale": {"x": 2, "y": 1}},
              {"type": "SpriteRenderer", "texture": "gob.png", "size": {"x": 10, "y": 20}, "atlas": "chars", "sprite": "gob"},
              {"type": "Rigidbody2D", "useGravity": true, "isKinematic": true},
              {"type": "BoxCollider2D", "size": {"x": 30, "y": 40}, "offset": {"x": 5, "y": 0}, "isTrigger": true},
              {"type": "Health", "maxHealth": 50, "currentHealth": 20},
              {"type": "DamageDealer", "damage": 7, "destroyOnHit": false, "targetTag": "Player", "targetLayer": "Player"}]}
            """);

        var goblin = Assert.IsType<Goblin>(Prefab.Instantiate("prefabs/goblin.json", new Vector2(100, 100)));

        // Instantiate runs Awake but not Start.
        Assert.Equal(["Awake"], goblin.Calls);
        Assert.Equal("Gob", goblin.Name);
        Assert.Equal(new Vector2(2, 1), goblin.Transform.Scale);
        var body = goblin.GetComponent<Rigidbody2D>()!;
        Assert.True(body.UseGravity && body.IsKinematic && !body.IsStatic);
        var collider = goblin.GetComponent<BoxCollider2D>()!;
        Assert.True(collider.IsTrigger);
        // Position (100, 100) plus offset (5, 0) gives the centre (105, 100). The size 30 × 40
        // scaled by (2, 1) is 60 × 40, so the box runs from (75, 80) to (135, 120).
        Assert.Equal(new Bounds2D(new Vector2(75, 80), new Vector2(135, 120)), collider.Bounds);
        var health = goblin.GetComponent<Health>()!;
        Assert.Equal((50, 20), (health.MaxHealth, health.CurrentHealth));
        var damage = goblin.GetComponent<DamageDealer>()!;
        Assert.Equal((7, false, "Player", "Player"), (damage.Damage, damage.DestroyOnHit, damage.TargetTag, damage.TargetLayer));
        // The 10 × 20 sprite is scaled to 20 × 20 and emitted from its min corner, 100 minus 10
        // each way. It comes right after the camera line.
        Assert.Equal("sprite 90 90 20 20 \"gob.png\" \"chars\" \"gob\"", RunFrames()[1]);
    }

    [Fact]
    public void MissingValuesFallBackAndUnknownNamesAreIgnored()
    {
        WriteFile("prefabs/plain.json", """
            {"script": "NoSuchScript", "components": [
              {"type": "Transform", "position": {"x": 5, "y": 6}},
              {"type": "health"},
              {"type": "Health", "maxHealth": 0},
              {"type": "DamageDealer"}]}
            """);

        // A Transform position in the file overrides the position passed in.
        var entity = Prefab.Instantiate("prefabs/plain.json", new Vector2(100, 100));

        Assert.IsNotType<Goblin>(entity);
        Assert.Equal(new Vector2(5, 6), entity.Transform.Position);
        // The two health entries yield only one Health. A maxHealth of 0 falls back to 100 with
        // full current health, and an empty DamageDealer gets damage 10 with DestroyOnHit on.
        Assert.Single(entity.Components.OfType<Health>());
        Assert.Equal((100, 100), (entity.GetComponent<Health>()!.MaxHealth, entity.GetComponent<Health>()!.CurrentHealth));
        Assert.Equal((10, true), (entity.GetComponent<DamageDealer>()!.Damage, entity.GetComponent<DamageDealer>()!.DestroyOnHit));
    }
}
