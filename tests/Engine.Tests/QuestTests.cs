/*
 * Loads four quests, one of them without an id, and a coin item, then checks how inventory pickups
 * and direct AddProgress calls advance collect objectives, complete quests and show on the HUD.
 */
using Xunit;

namespace Engine.Tests;

public sealed class QuestTests : TestGame
{
    public QuestTests()
    {
        // WriteFile places these files under Root, where the base constructor started the runtime,
        // so the loaders' relative names find them.
        WriteFile("quests.json", """
            {"quests": [
              {"id": "coins", "title": "Coins", "description": "", "objectives": [{"type": "collect", "itemId": "coin", "amount": 2}]},
              {"id": "anything", "title": "Hoard", "description": "", "objectives": [{"type": "collect", "amount": 3}]},
              {"title": "No id", "description": "", "objectives": []},
              {"id": "empty", "title": "Empty", "description": "", "objectives": []}]}
            """);
        QuestSystem.LoadDatabase("quests.json");
        WriteFile("items.json", """{"items": [{"id": "coin", "name": "Coin", "stackable": true, "maxStack": 9}]}""");
        ItemDatabase.Load("items.json");
    }

    [Fact]
    public void CollectingProgressesAndCompletesAQuest()
    {
        var completed = new List<string>();
        QuestSystem.QuestCompleted += completed.Add;
        QuestSystem.StartQuest("coins");
        var inventory = Spawn().AddComponent<Inventory>();

        inventory.AddItem("coin", 1);
        Assert.Equal("Coins: 1/2", QuestSystem.GetHudText());
        // Five coins overshoot the one still needed, yet the quest must complete exactly once.
        inventory.AddItem("coin", 5);

        Assert.Equal(["coins"], completed);
        Assert.True(QuestSystem.IsCompleted("coins"));
        Assert.Equal("Coins: complete", QuestSystem.GetHudText());
        Assert.True(QuestSystem.ToSaveData().GetBool("coins.completed"));
    }

    [Fact]
    public void ProgressRules()
    {
        QuestSystem.StartQuest("nothing");
        Assert.Equal("", QuestSystem.GetHudText());
        QuestSystem.StartQuest("empty");
        Assert.Equal("Empty: 0/0", QuestSystem.GetHudText());
        QuestSystem.QuestCompleted += _ => QuestSystem.StartQuest("coins");
        // This quest's objective has no itemId, so gems count toward it.
        QuestSystem.StartQuest("anything");
        QuestSystem.AddProgress("collect", "gem", 2);
        // A negative amount and a different objective type are expected to change nothing: one
        // more coin later takes Hoard from 2 to 3.
        QuestSystem.AddProgress("collect", "gem", -5);
        QuestSystem.AddProgress("defeat", "gem", 5);
        // Restarting a quest already in progress keeps its progress, and the coins quest started
        // next shares the same later coin.
        QuestSystem.StartQuest("anything");
        QuestSystem.StartQuest("coins");
        Assert.Equal("Hoard: 2/3", QuestSystem.GetHudText());

        QuestSystem.AddProgress("collect", "coin", 1);
        Assert.True(QuestSystem.IsCompleted("anything"));
        Assert.Equal("Coins: 1/2", QuestSystem.GetHudText());
    }
}
