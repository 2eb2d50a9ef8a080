namespace Engine;

// Scene.Reset resets these systems with the scene; they hold no state in this runtime.

public static class GameState
{
    internal static void Reset() { }
}

public static class DialogueSystem
{
    internal static void Reset() { }
}

public static class Cutscene
{
    internal static void Reset() { }
}
