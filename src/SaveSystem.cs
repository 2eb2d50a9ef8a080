/*
 * SaveData keeps values as JSON elements under case-insensitive keys. Its typed setters serialize
 * each value, and its getters deserialize it, returning the fallback when the key is missing or
 * the value cannot be converted. SaveSystem holds one current SaveData that its static getters and
 * setters act on. It writes or reads that data as a JSON object, one file per slot, in a folder
 * chosen by project name and preview mode. Save, and Load of any slot, replace the current data.
 */
using System.Text.Json;

namespace Engine;

public sealed class SaveData
{
    private readonly Dictionary<string, JsonElement> _values = new(StringComparer.OrdinalIgnoreCase);
    public void SetInt(string key, int value) => Set(key, value);
    public void SetFloat(string key, float value) => Set(key, value);
    public void SetBool(string key, bool value) => Set(key, value);
    public void SetString(string key, string value) => Set(key, value);
    public void SetVector2(string key, Vector2 value) => Set(key, value);
    public int GetInt(string key, int fallback = 0) => Get(key, fallback);
    public float GetFloat(string key, float fallback = 0f) => Get(key, fallback);
    public bool GetBool(string key, bool fallback = false) => Get(key, fallback);
    public string GetString(string key, string fallback = "") => Get(key, fallback);
    public Vector2 GetVector2(string key, Vector2 fallback) => Get(key, fallback);
    internal Dictionary<string, JsonElement> Values => _values;
    private void Set<T>(string key, T value) => _values[key] = JsonSerializer.SerializeToElement(value);
    private T Get<T>(string key, T fallback)
    {
        if (!_values.TryGetValue(key, out var value)) return fallback;
        // A value stored with SetString and read with GetInt fails to deserialize; the exception
        // is caught and the fallback is returned, and a JSON null string also yields the fallback.
        try { return JsonSerializer.Deserialize<T>(value.GetRawText()) ?? fallback; } catch { return fallback; }
    }
}

public static class SaveSystem
{
    private static SaveData CurrentData { get; set; } = new();
    public static string SaveFolder
    {
        get
        {
            // A blank project name falls back to the name of the project root directory.
            var gameName = string.IsNullOrWhiteSpace(Project.Name) ? new DirectoryInfo(Project.RootPath).Name : Project.Name;
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Preview saves go under the temp folder, apart from the saves kept under application
            // data.
            if (Project.PreviewMode) return System.IO.Path.Combine(System.IO.Path.GetTempPath(), "NoEditorEngine", "PreviewSaves", gameName);
            return System.IO.Path.Combine(appData, "NoEditorEngine", "Games", gameName, "Saves");
        }
    }
    public static void SetInt(string key, int value) => CurrentData.SetInt(key, value);
    public static void SetFloat(string key, float value) => CurrentData.SetFloat(key, value);
    public static void SetBool(string key, bool value) => CurrentData.SetBool(key, value);
    public static void SetString(string key, string value) => CurrentData.SetString(key, value);
    public static void SetVector2(string key, Vector2 value) => CurrentData.SetVector2(key, value);
    public static int GetInt(string key, int fallback = 0) => CurrentData.GetInt(key, fallback);
    public static float GetFloat(string key, float fallback = 0f) => CurrentData.GetFloat(key, fallback);
    public static bool GetBool(string key, bool fallback = false) => CurrentData.GetBool(key, fallback);
    public static string GetString(string key, string fallback = "") => CurrentData.GetString(key, fallback);
    public static Vector2 GetVector2(string key, Vector2 fallback) => CurrentData.GetVector2(key, fallback);

    public static void Save(string slot)
    {
        Save(slot, CurrentData);
    }

    public static void Save(string slot, SaveData data)
    {
        var path = GetSavePath(slot);
        // The slot folder is created on first save, since WriteAllText does not create
        // directories.
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(data.Values, new JsonSerializerOptions { WriteIndented = true }));
        // The saved object becomes the current data, so later static setters modify that same
        // instance.
        CurrentData = data;
    }

    public static SaveData Load(string slot)
    {
        var path = GetSavePath(slot);
        var data = new SaveData();
        // A missing file gives empty data, which also replaces any values held before.
        if (!File.Exists(path)) { CurrentData = data; return data; }
        try
        {
            var values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path));
            // Deserialize returns null when the file holds the JSON literal null, leaving the data
            // empty.
            if (values != null) foreach (var pair in values) data.Values[pair.Key] = pair.Value;
        }
        catch (Exception exception)
        {
            // A corrupt file is logged rather than thrown, and empty data becomes current, as for
            // a missing file.
            Log.Warn("Save file ignored because it is corrupt: " + exception.Message);
        }
        CurrentData = data;
        return data;
    }

    public static void Delete(string slot)
    {
        var path = GetSavePath(slot);
        // Only the file is removed; the current in-memory data is left unchanged.
        if (File.Exists(path)) File.Delete(path);
    }

    private static string GetSavePath(string slot)
    {
        // Invalid file name characters are dropped and the pieces between them joined with
        // underscores, so "a/b" becomes "a_b".
        var safeSlot = string.Join("_", slot.Split(System.IO.Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries));
        return System.IO.Path.Combine(SaveFolder, safeSlot + ".json");
    }
}
