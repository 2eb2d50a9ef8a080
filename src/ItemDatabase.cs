/*
 * Loads item definitions from the "items" array of a JSON file into a static, id-keyed table and
 * answers lookups from it, so Get finds nothing until Load has run.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Engine;

/// <summary>
/// Static, per-process item registry loaded from a project JSON file.
/// Definitions are resolved by id from this cache.
/// </summary>
public static class ItemDatabase
{
    /// <summary>
    /// Ids are matched case-insensitively, so "Sword" and "sword" name the same entry.
    /// </summary>
    private static readonly Dictionary<string, ItemDefinition> Items = new(System.StringComparer.OrdinalIgnoreCase);

    public static void Load(string relativePath)
    {
        // Each load replaces the whole table, so ids that are missing from the new file stop
        // resolving.
        Items.Clear();
        using var document = JsonDocument.Parse(File.ReadAllText(Project.ResolveAssetPath(relativePath)));
        foreach (var item in document.RootElement.GetProperty("items").EnumerateArray())
        {
            var id = item.TryGetProperty("id", out var idValue) ? idValue.GetString() ?? "" : "";
            // An entry whose id is missing, null or blank is skipped, and the rest of the load
            // goes on.
            if (string.IsNullOrWhiteSpace(id))
            {
                continue;
            }
            // A repeated id overwrites the earlier entry. A missing optional field gives no icon,
            // not stackable and a max stack of 1.
            Items[id] = new ItemDefinition(
                id,
                item.GetProperty("name").GetString() ?? id,
                item.TryGetProperty("icon", out var icon) ? icon.GetString() ?? "" : "",
                item.TryGetProperty("stackable", out var stackable) && stackable.GetBoolean(),
                item.TryGetProperty("maxStack", out var maxStack) ? maxStack.GetInt32() : 1);
        }
    }

    public static ItemDefinition? Get(string id) => Items.TryGetValue(id, out var item) ? item : null;
}
