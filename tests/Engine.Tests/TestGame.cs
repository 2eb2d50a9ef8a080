using Engine;
using Xunit;

// The runtime's state is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Engine.Tests;

/// <summary>
/// Starts the runtime on a fresh temporary folder and captures the bridge's lines.
/// </summary>
public abstract class TestGame : IDisposable
{
    private readonly TextWriter _console = Console.Out;
    private readonly StringWriter _output = new();
    protected readonly string Root = Directory.CreateTempSubdirectory("engine-test").FullName;

    protected TestGame()
    {
        Console.SetOut(_output);
        GameLoop.Start(Root, previewMode: true);
    }

    protected void WriteFile(string relativePath, string text)
    {
        var path = System.IO.Path.Combine(Root, relativePath);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
    }

    /// <summary>
    /// Runs frames at 1/60 s and returns the bridge's lines written during them.
    /// </summary>
    protected string[] RunFrames(int count = 1)
    {
        _output.GetStringBuilder().Clear();
        for (var frame = 0; frame < count; frame++) GameLoop.RunFrame(1f / 60f);
        return _output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }

    public void Dispose()
    {
        Console.SetOut(_console);
        Directory.Delete(Root, recursive: true);
    }
}

public sealed class Plain : Entity;
