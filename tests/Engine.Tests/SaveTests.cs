/*
 * Checks save slots in preview mode: files go to a temp folder named after the test root, values
 * round-trip, and corrupt or deleted files leave empty data.
 */
using Xunit;

namespace Engine.Tests;

public sealed class SaveTests : TestGame
{
    [Fact]
    public void SlotsRoundTripInThePreviewFolderAndCorruptFilesAreIgnored()
    {
        var folder = SaveSystem.SaveFolder;
        Assert.StartsWith(System.IO.Path.GetTempPath(), folder);
        Assert.EndsWith(new DirectoryInfo(Root).Name, folder);
        try
        {
            SaveSystem.Load("slot/1");
            SaveSystem.SetInt("gold", 5);
            SaveSystem.SetVector2("spawn", new Vector2(1.5f, -2));
            SaveSystem.Save("slot/1");
            Assert.True(File.Exists(System.IO.Path.Combine(folder, "slot_1.json")));
            // Changed after saving, so the reload below shows that Load replaces in-memory values.
            SaveSystem.SetInt("gold", 9);

            SaveSystem.Load("slot/1");
            // Keys are matched case-insensitively.
            Assert.Equal(5, SaveSystem.GetInt("GOLD"));
            Assert.Equal(new Vector2(1.5f, -2), SaveSystem.GetVector2("spawn", Vector2.Zero));
            // Reading an int key as a string falls back to the default.
            Assert.Equal("none", SaveSystem.GetString("gold", "none"));

            File.WriteAllText(System.IO.Path.Combine(folder, "bad.json"), "{not json");
            var lines = Capture(() => SaveSystem.Load("bad"));
            Assert.StartsWith("log \"Warn\" \"Save file ignored because it is corrupt:", Assert.Single(lines));
            Assert.Equal(0, SaveSystem.GetInt("gold"));

            SaveSystem.Delete("slot/1");
            Assert.Equal(-1, SaveSystem.Load("slot/1").GetInt("gold", -1));
        }
        finally
        {
            // The save folder is outside Root, so Dispose would not remove it.
            Directory.Delete(folder, recursive: true);
        }
    }
}
