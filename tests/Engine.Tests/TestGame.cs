/*
 * Base for every test: each instance gets its own temporary folder, sends Console output to a
 * buffer so the bridge's lines can be read back, and starts the game loop in preview mode, while
 * Dispose restores the console and deletes the folder. Recorder and Probe log lifecycle hooks into
 * one list.
 */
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
    /// <summary>
    /// Kept so Dispose can put the real console back.
    /// </summary>
    private readonly TextWriter _console = Console.Out;
    private readonly StringWriter _output = new();
    protected readonly string Root = Directory.CreateTempSubdirectory("engine-test").FullName;

    protected TestGame()
    {
        // Redirected before Start, so startup output lands in the buffer too and never on the real
        // console.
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
    /// Returns the bridge's lines written while the action runs.
    /// </summary>
    protected string[] Capture(Action action)
    {
        // Clearing first means each call returns only the lines written during its own action.
        _output.GetStringBuilder().Clear();
        action();
        // Empty entries are dropped, so an action that writes nothing yields an empty array.
        return _output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }

    protected string[] RunFrames(int count = 1) => Capture(() =>
    {
        // A fixed 1/60 s step keeps frame timings such as the profiler's 16.67 ms repeatable.
        for (var frame = 0; frame < count; frame++) GameLoop.RunFrame(1f / 60f);
    });

    protected static Plain Spawn(float x = 0, float y = 0)
    {
        var entity = new Plain();
        entity.Transform.Position = new Vector2(x, y);
        return Scene.Spawn(entity);
    }

    public void Dispose()
    {
        Console.SetOut(_console);
        Directory.Delete(Root, recursive: true);
    }
}

/// <summary>
/// An entity with no overridden hooks, used wherever plain placement is enough.
/// </summary>
public sealed class Plain : Entity;

/// <summary>
/// Records its hooks, and those of its Probe components, in call order.
/// </summary>
public class Recorder : Entity
{
    public readonly List<string> Calls = [];
    public override void Awake() => Calls.Add("Awake");
    public override void Start() => Calls.Add("Start");
    public override void Update(float deltaTime) => Calls.Add("Update");
    public override void FixedUpdate(float fixedDeltaTime) => Calls.Add("FixedUpdate");
    public override void LateUpdate(float deltaTime) => Calls.Add("LateUpdate");
    public override void OnDestroy() => Calls.Add("OnDestroy");
    public override void OnCollisionEnter(Entity other) => Calls.Add("CollisionEnter");
    public override void OnCollisionStay(Entity other) => Calls.Add("CollisionStay");
    public override void OnCollisionExit(Entity other) => Calls.Add("CollisionExit");
    public override void OnTriggerEnter(Entity other) => Calls.Add("TriggerEnter");
    public override void OnTriggerStay(Entity other) => Calls.Add("TriggerStay");
    public override void OnTriggerExit(Entity other) => Calls.Add("TriggerExit");
}

public sealed class Probe : Component
{
    /// <summary>
    /// The cast requires the owner to be a Recorder and throws otherwise, and the prefix tells
    /// component calls apart from entity calls in the shared list.
    /// </summary>
    private void Record(string hook) => ((Recorder)Entity!).Calls.Add("probe " + hook);
    public override void Awake() => Record("Awake");
    public override void Start() => Record("Start");
    public override void Update(float deltaTime) => Record("Update");
    public override void FixedUpdate(float fixedDeltaTime) => Record("FixedUpdate");
    public override void LateUpdate(float deltaTime) => Record("LateUpdate");
    public override void OnDestroy() => Record("OnDestroy");
}
