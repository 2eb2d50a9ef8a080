/*
 * Keeps the live entity list together with indexes by id and by tag, assigning ids on Spawn. It
 * drives the frame phases of start, update, fixed update, late update and render, each run over a
 * snapshot of the list. Entities flagged IsDestroyed stay in the list until DestroyQueuedEntities
 * runs their destroy hook and removes them from the list and both indexes; in between, the phase
 * loops and tag lookups skip them. Reset clears the scene and also resets many other static
 * systems.
 */
namespace Engine;

public static class Scene
{
    private static readonly List<Entity> Entities = [];
    private static readonly Dictionary<int, Entity> EntitiesById = [];
    private static readonly Dictionary<string, HashSet<Entity>> EntitiesByTag = new(StringComparer.OrdinalIgnoreCase);
    private static int _nextId = 1;
    /// <summary>
    /// Entities flagged as destroyed but not yet removed are not counted.
    /// </summary>
    public static int EntityCount => Entities.Count(entity => !entity.IsDestroyed);

    public static T Spawn<T>(T entity) where T : Entity
    {
        // An id of 0 marks an entity that has not been spawned; ids start at 1 and are not reused
        // until Reset.
        if (entity.Id != 0) throw new InvalidOperationException("Entity has already been spawned.");
        entity.Id = _nextId++;
        Entities.Add(entity);
        EntitiesById[entity.Id] = entity;
        AddTag(entity, entity.Tag);
        // Awake runs after indexing, so the entity can already be found by id and tag.
        entity.AwakeInternal();
        return entity;
    }

    public static void Destroy(Entity entity)
    {
        entity.Destroy();
    }

    public static void DestroyAllExcept(params Entity[] keep)
    {
        var keepSet = keep.ToHashSet();
        // A copy is iterated so that the list can change during the loop.
        foreach (var entity in Entities.ToArray())
        {
            if (!keepSet.Contains(entity)) entity.Destroy();
        }
    }

    internal static IReadOnlyList<Entity> AllEntities => Entities;
    internal static IEnumerable<T> GetComponents<T>() where T : Component
    {
        foreach (var entity in Entities)
        {
            // Yields lazily over the live list, skipping destroyed or inactive entities and
            // disabled components.
            if (entity.IsDestroyed || !entity.Active) continue;
            foreach (var component in entity.Components.OfType<T>())
            {
                if (component.Enabled) yield return component;
            }
        }
    }

    internal static void Reset()
    {
        Entities.Clear();
        EntitiesById.Clear();
        EntitiesByTag.Clear();
        _nextId = 1;
        Camera.Main.Reset();
        Physics2D.Reset();
        DebugDraw.Enabled = false;
        Input.Reset();
        Input.LoadDefaultActions();
        GameState.Reset();
        Pathfinding.Reset();
        QuestSystem.Reset();
        DialogueSystem.Reset();
        Cutscene.Reset();
        Profiler.Reset();
    }

    internal static void StartPending()
    {
        // A snapshot is used, so entities spawned during Start are not visited in this pass.
        foreach (var entity in Entities.ToArray())
        {
            if (!entity.IsDestroyed && entity.Active) entity.StartInternal();
        }
    }

    internal static void UpdateEntities(float deltaTime)
    {
        foreach (var entity in Entities.ToArray())
        {
            if (!entity.IsDestroyed && entity.Active) entity.UpdateInternal(deltaTime);
        }
    }

    internal static void FixedUpdateEntities(float fixedDeltaTime)
    {
        foreach (var entity in Entities.ToArray())
        {
            if (!entity.IsDestroyed && entity.Active) entity.FixedUpdateInternal(fixedDeltaTime);
        }
    }

    internal static void LateUpdateEntities(float deltaTime)
    {
        foreach (var entity in Entities.ToArray())
        {
            if (!entity.IsDestroyed && entity.Active) entity.LateUpdateInternal(deltaTime);
        }
    }

    internal static void RenderEntities()
    {
        // The camera is emitted before any sprite, text or outline.
        EngineRuntimeBridge.EmitCamera(Camera.Main.RenderPosition.X, Camera.Main.RenderPosition.Y, Camera.Main.Zoom, Camera.Main.ViewportSize.X, Camera.Main.ViewportSize.Y);
        var sprites = 0;
        foreach (var renderer in GetComponents<SpriteRenderer>())
        {
            renderer.Render();
            sprites++;
        }
        foreach (var emitter in GetComponents<ParticleEmitter>())
            sprites += emitter.RenderParticles();
        foreach (var text in GetComponents<TextRenderer>()) text.Render();
        foreach (var collider in GetComponents<BoxCollider2D>()) collider.Emit();
        Profiler.Sprites = sprites;
        // Debug outlines are emitted after world content and before the fade overlay.
        DebugDraw.Render();
        // Simple fullscreen fade: black overlay, as opaque as FadeAlpha
        if (Camera.Main.FadeAlpha > 0f)
        {
            // FadeAlpha 0.5 gives alpha (byte)127.5, which is 127.
            EngineRuntimeBridge.EmitScreenRectangle(0, 0, Camera.Main.ViewportSize.X, Camera.Main.ViewportSize.Y, new Color(0, 0, 0, (byte)(Camera.Main.FadeAlpha * 255f)));
        }
    }

    internal static Entity? FindById(int id)
    {
        // Destroyed entities not yet removed are still returned.
        EntitiesById.TryGetValue(id, out var entity);
        return entity;
    }

    public static Entity? FindWithTag(string tag)
    {
        // The first match is whichever the hash set enumerates first, not the earliest spawned.
        return EntitiesByTag.TryGetValue(tag, out var entities)
            ? entities.FirstOrDefault(entity => !entity.IsDestroyed && entity.Active)
            : null;
    }

    public static IReadOnlyList<Entity> FindAllWithTag(string tag)
    {
        return EntitiesByTag.TryGetValue(tag, out var entities)
            ? entities.Where(entity => !entity.IsDestroyed && entity.Active).ToArray()
            : Array.Empty<Entity>();
    }

    internal static void UpdateEntityTag(Entity entity, string oldTag, string newTag)
    {
        // Blank tags are never indexed, so moving to or from an empty tag only adds or only
        // removes.
        RemoveTag(entity, oldTag);
        AddTag(entity, newTag);
    }

    internal static void DestroyQueuedEntities()
    {
        // The loop runs backwards with swap-removal, and the slot is refilled by the last entry,
        // which was already checked. For [A, B, C] with A destroyed, C moves to index 0, giving
        // [C, B]; list order is not kept.
        for (var index = Entities.Count - 1; index >= 0; index--)
        {
            if (!Entities[index].IsDestroyed) continue;
            // The destroy hook runs while the entity is still indexed by id and tag.
            Entities[index].OnDestroyInternal();
            EntitiesById.Remove(Entities[index].Id);
            RemoveTag(Entities[index], Entities[index].Tag);
            var last = Entities.Count - 1;
            Entities[index] = Entities[last];
            Entities.RemoveAt(last);
        }
    }

    private static void AddTag(Entity entity, string tag)
    {
        if (string.IsNullOrWhiteSpace(tag)) return;
        if (!EntitiesByTag.TryGetValue(tag, out var entities))
        {
            entities = [];
            EntitiesByTag[tag] = entities;
        }
        entities.Add(entity);
    }

    private static void RemoveTag(Entity entity, string tag)
    {
        if (string.IsNullOrWhiteSpace(tag)) return;
        if (!EntitiesByTag.TryGetValue(tag, out var entities)) return;
        entities.Remove(entity);
        // Empty tag sets are removed so that the dictionary does not keep unused tags.
        if (entities.Count == 0) EntitiesByTag.Remove(tag);
    }
}
