/*
 * Checks DamageDealer contact damage. Each case spawns a dealer with a dynamic body next to a
 * target tagged Enemy on the Enemy layer, runs frames, and then reads the target's Health and
 * whether the dealer was destroyed.
 */
using Xunit;

namespace Engine.Tests;

public sealed class DamageTests : TestGame
{
    /// <summary>
    /// The default 64-wide boxes 10 units apart overlap by 54, so they touch from the first step.
    /// Rows 300 apart keep the cases from touching each other.
    /// </summary>
    private static (DamageDealer Dealer, Health Health) Contact(float y, string targetTag, string targetLayer, bool trigger)
    {
        var dealer = Spawn(0, y).AddComponent<DamageDealer>();
        dealer.Entity!.AddComponent<BoxCollider2D>().IsTrigger = trigger;
        dealer.Entity.AddComponent<Rigidbody2D>();
        dealer.TargetTag = targetTag;
        dealer.TargetLayer = targetLayer;
        var target = Spawn(10, y);
        target.Tag = "Enemy";
        target.AddComponent<BoxCollider2D>().Layer = CollisionLayer.Enemy;
        return (dealer, target.AddComponent<Health>());
    }

    [Fact]
    public void DealersHurtTheirTargetsOnContact()
    {
        var (dealer, health) = Contact(0, "", "", trigger: false);
        dealer.Damage = 30;

        // Two frames of contact cost only one hit: 100 minus 30 leaves 70.
        RunFrames(2);

        Assert.Equal(70, health.CurrentHealth);
        Assert.False(dealer.Entity!.IsDestroyed);
    }

    [Fact]
    public void TagAndLayerFiltersDecideWhoIsHitAndHitsDestroy()
    {
        // Both filters match ignoring case, and 150 damage stops health at 0. Each failing case is
        // blocked by its one non-empty filter.
        var matching = Contact(0, "enemy", "ENEMY", trigger: true);
        matching.Dealer.Damage = 150;
        matching.Dealer.DestroyOnHit = true;
        var wrongTag = Contact(300, "Player", "", trigger: true);
        wrongTag.Dealer.DestroyOnHit = true;
        var wrongLayer = Contact(600, "", "Wall", trigger: false);

        RunFrames();

        Assert.Equal(0, matching.Health.CurrentHealth);
        Assert.True(matching.Dealer.Entity!.IsDestroyed);
        Assert.Equal(100, wrongTag.Health.CurrentHealth);
        Assert.False(wrongTag.Dealer.Entity!.IsDestroyed);
        Assert.Equal(100, wrongLayer.Health.CurrentHealth);
    }
}
