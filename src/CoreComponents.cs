/*
 * Gameplay components for collecting items and dealing damage. A PickupItem hands its item to the
 * touching entity's Inventory. The Inventory caps each count by the item's definition, reports the
 * amount gained to the quest system and can export its counts as save data. The pickup is removed
 * only when the count rose. DamageDealer reacts to both collisions and triggers, filters targets
 * by tag and collider layer, and lowers Health, whose TakeDamage floors it at zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine;

public sealed class Inventory : Component
{
    /// <summary>
    /// Item ids match ignoring case, so "Coin" and "coin" share one count.
    /// </summary>
    private readonly Dictionary<string, int> _items = new(StringComparer.OrdinalIgnoreCase);

    public bool AddItem(string itemId, int amount)
    {
        if (amount <= 0) return false;
        var definition = ItemDatabase.Get(itemId);
        var before = GetCount(itemId);
        // An unknown id or a non-stackable item caps at one. For example, with MaxStack 99, 95
        // held and 10 added, after is 99, the gain of 4 goes to quests, and the method returns
        // true.
        var max = definition?.Stackable == true ? definition.MaxStack : 1;
        var after = Math.Min(max, before + amount);
        _items[itemId] = after;
        // Only the actual gain is reported, so adding to a full stack reports zero progress.
        QuestSystem.AddProgress("collect", itemId, after - before);
        return after > before;
    }

    public bool RemoveItem(string itemId, int amount)
    {
        // A missing id fails. Removing more than is held still succeeds and drops the entry.
        if (amount <= 0 || !_items.TryGetValue(itemId, out var count)) return false;
        var remaining = Math.Max(0, count - amount);
        if (remaining == 0) _items.Remove(itemId); else _items[itemId] = remaining;
        return true;
    }

    public int GetCount(string itemId) => _items.TryGetValue(itemId, out var count) ? count : 0;

    public SaveData ToSaveData()
    {
        var data = new SaveData();
        // Writes one integer per held item, keyed by its id.
        foreach (var (id, count) in _items) data.SetInt(id, count);
        return data;
    }
}

public sealed class PickupItem : Component
{
    public string ItemId { get; set; } = "coin";
    public int Amount { get; set; } = 1;
    public bool DestroyOnPickup { get; set; } = true;

    public override void OnTriggerEnter(Entity other)
    {
        var inventory = other.GetComponent<Inventory>();
        // A false AddItem, such as for a full stack or a held non-stackable item, leaves the
        // pickup in the scene.
        if (inventory == null || !inventory.AddItem(ItemId, Amount)) return;
        if (DestroyOnPickup && Entity != null) Scene.Destroy(Entity);
    }
}

public sealed record ItemDefinition(string Id, string Name, string Icon, bool Stackable, int MaxStack);

public sealed class Health : Component
{
    public int MaxHealth { get; set; } = 100;
    public int CurrentHealth { get; set; } = 100;

    public void TakeDamage(int amount) => CurrentHealth = Math.Max(0, CurrentHealth - amount);
}

public sealed class DamageDealer : Component
{
    public int Damage { get; set; } = 10;
    public bool DestroyOnHit { get; set; }
    public string TargetTag { get; set; } = "";
    public string TargetLayer { get; set; } = "";

    public override void OnCollisionEnter(Entity other) => Hit(other);
    public override void OnTriggerEnter(Entity other) => Hit(other);

    /// <summary>
    /// A blank tag or layer filter matches anything; both compare ignoring case. Only an entity
    /// with Health is hit, and only a hit destroys this one.
    /// </summary>
    private void Hit(Entity other)
    {
        if (!string.IsNullOrWhiteSpace(TargetTag) && !string.Equals(TargetTag, other.Tag, StringComparison.OrdinalIgnoreCase)) return;
        // The layer is compared as the text of the collider's Layer. An entity with no
        // BoxCollider2D is rejected whenever a layer filter is set.
        if (!string.IsNullOrWhiteSpace(TargetLayer) && !string.Equals(TargetLayer, other.GetComponent<BoxCollider2D>()?.Layer.ToString(), StringComparison.OrdinalIgnoreCase)) return;
        var health = other.GetComponent<Health>();
        if (health == null) return;
        health.TakeDamage(Damage);
        if (DestroyOnHit) Entity?.Destroy();
    }
}
