/*
 * Loads quest definitions from a JSON asset and tracks the progress of each quest once it has been
 * started. QuestCompleted is raised when every objective of a started quest reaches its amount.
 * LoadDatabase must run before StartQuest, because StartQuest ignores ids that have no definition.
 * Game code reports events through AddProgress with a type and a target, and this fills counters
 * keyed by objective type and item id. GetHudText and ToSaveData read those states. Definitions,
 * states and the event handlers are all static and shared, and Reset clears all three.
 */
using System.Text.Json;

namespace Engine;

public static class QuestSystem
{
    public static event Action<string>? QuestCompleted;

    private static readonly Dictionary<string, QuestDefinition> Definitions = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Holds one entry per started quest, with ids compared case-insensitively as in Definitions;
    /// an entry stays after its quest completes.
    /// </summary>
    private static readonly Dictionary<string, QuestState> States = new(StringComparer.OrdinalIgnoreCase);

    private sealed record QuestDefinition(string Id, string Title, string Description, QuestObjective[] Objectives);
    private sealed record QuestObjective(string Type, string ItemId, int Amount);
    private sealed class QuestState(string id)
    {
        public string Id { get; } = id; public bool Completed { get; set; }
        public Dictionary<string, int> Progress { get; } = new(StringComparer.OrdinalIgnoreCase);
    }
    public static void LoadDatabase(string relativePath)
    {
        // Only definitions are cleared, so started states survive a reload; a state whose id is no
        // longer defined is skipped by AddProgress and makes GetHudText return an empty string.
        Definitions.Clear();
        using var document = JsonDocument.Parse(File.ReadAllText(Project.ResolveAssetPath(relativePath)));
        foreach (var item in document.RootElement.GetProperty("quests").EnumerateArray())
        {
            // Entries without a nonblank id are skipped, and a repeated id overwrites the earlier
            // definition. A missing itemId becomes empty, while a missing objectives, type,
            // amount, title or description makes GetProperty throw.
            var id = item.TryGetProperty("id", out var idValue) ? idValue.GetString() ?? "" : ""; if (string.IsNullOrWhiteSpace(id)) continue;
            var objectives = item.GetProperty("objectives").EnumerateArray().Select(o => new QuestObjective(o.GetProperty("type").GetString() ?? "", o.TryGetProperty("itemId", out var i) ? i.GetString() ?? "" : "", o.GetProperty("amount").GetInt32())).ToArray();
            Definitions[id] = new(id, item.GetProperty("title").GetString() ?? id, item.GetProperty("description").GetString() ?? "", objectives);
        }
    }
    public static void StartQuest(string id)
    {
        // Unknown ids and quests already started are ignored, so a completed quest cannot be
        // restarted this way.
        if (!Definitions.ContainsKey(id) || States.ContainsKey(id)) return;
        States[id] = new(id);
    }
    public static void AddProgress(string type, string targetId, int amount)
    {
        if (amount <= 0) return;
        // A copy, as a QuestCompleted handler may start the next quest; that one counts from the
        // next call.
        foreach (var state in States.Values.Where(state => !state.Completed).ToArray())
        {
            if (!Definitions.TryGetValue(state.Id, out var quest)) continue;
            foreach (var objective in quest.Objectives)
            {
                if (!string.Equals(objective.Type, type, StringComparison.OrdinalIgnoreCase)) continue;
                // An empty ItemId matches any target, so an objective ("kill", "", 3) counts kills
                // of anything.
                if (!string.IsNullOrWhiteSpace(objective.ItemId) && !string.Equals(objective.ItemId, targetId, StringComparison.OrdinalIgnoreCase)) continue;
                // Objectives with the same type and item share one counter, for example
                // "collect:apple".
                var key = objective.Type + ":" + objective.ItemId;
                // Progress is capped at the objective amount: with amount 5 and progress 3, adding
                // 4 gives min(5, 7) = 5.
                state.Progress[key] = Math.Min(objective.Amount, state.Progress.GetValueOrDefault(key) + amount);
            }
            // A quest with no objectives completes on the first call with a positive amount,
            // because All over an empty array is true.
            if (quest.Objectives.All(o => state.Progress.GetValueOrDefault(o.Type + ":" + o.ItemId) >= o.Amount))
            {
                state.Completed = true;
                QuestCompleted?.Invoke(state.Id);
            }
        }
    }
    public static bool IsCompleted(string id) => States.TryGetValue(id, out var state) && state.Completed;
    public static string GetHudText()
    {
        // The HUD shows the first unfinished state the dictionary enumerates, or failing that any
        // state, so that a finished quest still reads "complete".
        var state = States.Values.FirstOrDefault(state => !state.Completed) ?? States.Values.FirstOrDefault();
        if (state == null || !Definitions.TryGetValue(state.Id, out var quest)) return "";
        // Only the first objective is shown; a quest with no objectives reads 0/0.
        var objective = quest.Objectives.FirstOrDefault() ?? new QuestObjective("", "", 0);
        var value = state.Progress.GetValueOrDefault(objective.Type + ":" + objective.ItemId);
        var suffix = state.Completed ? "complete" : $"{value}/{objective.Amount}";
        return quest.Title + ": " + suffix;
    }
    /// <summary>
    /// Only completion flags are written, under keys such as "&lt;id&gt;.completed"; progress
    /// counters are not stored.
    /// </summary>
    public static SaveData ToSaveData()
    {
        var data = new SaveData();
        foreach (var state in States.Values)
            data.SetBool(state.Id + ".completed", state.Completed);
        return data;
    }
    internal static void Reset() { Definitions.Clear(); States.Clear(); QuestCompleted = null; }
}
