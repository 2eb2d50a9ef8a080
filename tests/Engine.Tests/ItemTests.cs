/*
 * Loads an item database from JSON before each test. It then checks the definitions, Inventory
 * stacking and removal, and PickupItem collection through trigger overlaps.
 */
using Xunit;

namespace Engine.Tests;

public sealed class ItemTests : TestGame
{
    public ItemTests()
    {
        // The entries with a blank id or no id are expected to be skipped, and gem after them
        // still loads.
        WriteFile("items.json", """
            {"items": [{"id": "coin", "name": "Coin", "stackable": true, "maxStack": 3},
                       {"id": "sword", "name": "Sword", "icon": "sword.png"},
                       {"id": " ", "name": "Blank"}, {"name": "No id"},
                       {"id": "gem", "name": "Gem"}]}
            """);
        ItemDatabase.Load("items.json");
    }

    [Fact]
    public void DatabaseLoadsDefinitionsWithDefaults()
    {
        // Ids match ignoring case. Omitted fields give no icon, not stackable and a stack of 1.
        Assert.Equal(new ItemDefinition("coin", "Coin", "", true, 3), ItemDatabase.Get("COIN"));
        Assert.Equal(new ItemDefinition("sword", "Sword", "sword.png", false, 1), ItemDatabase.Get("sword"));
        Assert.Null(ItemDatabase.Get(" "));
        Assert.NotNull(ItemDatabase.Get("gem"));
    }

    [Fact]
    public void InventoryStacksUpToTheLimitAndRemoves()
    {
        var inventory = Spawn().AddComponent<Inventory>();

        // An add that overflows still returns true and caps the stack: 5 coins keep 3, and 2
        // swords keep 1. Adding to a full stack, or adding a count of 0, returns false.
        Assert.True(inventory.AddItem("coin", 5));
        Assert.False(inventory.AddItem("Coin", 1));
        Assert.True(inventory.AddItem("sword", 2));
        Assert.True(inventory.AddItem("gem", 4));
        Assert.False(inventory.AddItem("gem", 0));
        Assert.Equal((3, 1, 1), (inventory.GetCount("coin"), inventory.GetCount("sword"), inventory.GetCount("gem")));

        // Removing more than is held empties the stack and returns true. Removing with nothing
        // held, or removing 0, returns false.
        Assert.True(inventory.RemoveItem("coin", 10));
        Assert.False(inventory.RemoveItem("coin", 1));
        Assert.False(inventory.RemoveItem("sword", 0));
        Assert.Equal(0, inventory.GetCount("coin"));
        // Save data keys are read ignoring case.
        Assert.Equal(1, inventory.ToSaveData().GetInt("SWORD"));
    }

    [Fact]
    public void PickupsAreCollectedThroughTriggersUnlessTheStackIsFull()
    {
        var player = Spawn();
        player.AddComponent<BoxCollider2D>();
        var inventory = player.AddComponent<Inventory>();
        inventory.AddItem("coin", 2);
        // Both coin triggers overlap the player's box, but with 2 coins and a cap of 3 only one is
        // taken and destroyed. The player and the other coin remain.
        var coins = new[] { Spawn(10, 0), Spawn(-10, 0) };
        foreach (var coin in coins)
        {
            coin.AddComponent<BoxCollider2D>().IsTrigger = true;
            coin.AddComponent<PickupItem>();
        }

        RunFrames();

        Assert.Equal(3, inventory.GetCount("coin"));
        Assert.Equal(2, Scene.EntityCount);
        Assert.Single(coins, coin => coin.IsDestroyed);
    }
}
