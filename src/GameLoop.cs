namespace Engine;

/// <summary>
/// The start the host calls: Start once, then RunFrame each frame after feeding Input with
/// SetPressedKeys and SetMouseState.
/// </summary>
public static class GameLoop
{
    public static void Start(string rootPath, bool previewMode)
    {
        Project.RootPath = System.IO.Path.GetFullPath(rootPath);
        Project.PreviewMode = previewMode;
        Scene.Reset();
    }

    /// <summary>
    /// One frame: start pending entities, update, physics (with its fixed updates), late update,
    /// render, then remove the entities destroyed during the frame.
    /// </summary>
    public static void RunFrame(float deltaTime)
    {
        Scene.StartPending();
        var section = Profiler.StartSection();
        Scene.UpdateEntities(deltaTime);
        Profiler.SetUpdateMs(Profiler.EndSectionMs(section));
        section = Profiler.StartSection();
        Physics2D.AccumulateAndStep(deltaTime);
        Profiler.SetPhysicsMs(Profiler.EndSectionMs(section));
        Scene.LateUpdateEntities(deltaTime);
        section = Profiler.StartSection();
        Scene.RenderEntities();
        Profiler.SetRenderMs(Profiler.EndSectionMs(section));
        Scene.DestroyQueuedEntities();
        Profiler.EndFrame(deltaTime);
    }
}
