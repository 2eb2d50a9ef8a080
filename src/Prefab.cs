/*
 * Builds entities from JSON prefab files. The parsed data is cached per path, and an entity class
 * is chosen by matching the prefab's script name against Entity subclasses in the loaded
 * assemblies. The listed component entries are then added and configured before the entity is
 * spawned into the scene. PrefabData and PrefabComponent are the shapes the JSON is read into.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace Engine;

public static class Prefab
{
    /// <summary>
    /// Keys are the paths as passed in, compared case-insensitively. Each cached PrefabData is
    /// shared by every later instantiation of that path.
    /// </summary>
    private static readonly Dictionary<string, PrefabData> Cache = new(StringComparer.OrdinalIgnoreCase);

    public static Entity Instantiate(string prefabPath, Vector2 position)
    {
        var data = Load(prefabPath);
        var entity = CreateEntity(data);
        entity.Name = data.Name;
        entity.Transform.Position = position;
        // Components are applied after the position is set, so a Transform entry with a Position
        // overrides the position argument.
        ApplyComponents(entity, data);
        // Spawning comes last, so the entity enters the scene already named, placed and equipped.
        return Scene.Spawn(entity);
    }

    public static PrefabData Load(string prefabPath)
    {
        if (Cache.TryGetValue(prefabPath, out var cached))
        {
            return cached;
        }
        var path = Project.ResolveAssetPath(prefabPath);
        var json = System.IO.File.ReadAllText(path);
        // Property names match case-insensitively. A JSON file holding only null deserializes to
        // null and raises the load error.
        var data = JsonSerializer.Deserialize<PrefabData>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
            ?? throw new InvalidOperationException($"Could not load prefab: {prefabPath}");
        Cache[prefabPath] = data;
        return data;
    }

    private static Entity CreateEntity(PrefabData data)
    {
        // Matches the simple class name case-insensitively and takes the first hit across
        // assemblies. If several Entity subclasses share a name, whichever is enumerated first is
        // used.
        var type = AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(SafeTypes)
            .FirstOrDefault(t => typeof(Entity).IsAssignableFrom(t) &&
                                  string.Equals(t.Name, data.Script, StringComparison.OrdinalIgnoreCase));
        // When nothing matches, including when Script is empty, the result is a private Entity
        // subclass with no members of its own.
        if (type is null)
        {
            return new PrefabEntity();
        }
        return Activator.CreateInstance(type) as Entity
            ?? throw new InvalidOperationException($"Prefab script '{data.Script}' could not be created. Use a parameterless constructor.");
    }

    private static void ApplyComponents(Entity entity, PrefabData data)
    {
        foreach (var component in data.Components)
        {
            // Type names are compared case-sensitively, and entries with an unknown type are
            // ignored without error.
            switch (component.Type)
            {
                case "Transform":
                    if (component.Position is not null) { entity.Transform.Position = component.Position.Value; }
                    if (component.Scale is not null) { entity.Transform.Scale = component.Scale.Value; }
                    break;
                case "SpriteRenderer":
                    var sprite = entity.AddComponent<SpriteRenderer>();
                    // Texture takes precedence over TexturePath. Size defaults to 64 by 64, here
                    // and for colliders.
                    sprite.TexturePath = component.Texture ?? component.TexturePath ?? "";
                    sprite.Size = component.Size ?? new Vector2(64, 64);
                    if (!string.IsNullOrWhiteSpace(component.Atlas) && !string.IsNullOrWhiteSpace(component.Sprite))
                    {
                        sprite.SetAtlasSprite(component.Atlas, component.Sprite);
                    }
                    break;
                case "Rigidbody2D":
                    var body = entity.AddComponent<Rigidbody2D>();
                    body.UseGravity = component.UseGravity;
                    body.IsKinematic = component.IsKinematic;
                    body.IsStatic = component.IsStatic;
                    break;
                case "BoxCollider2D":
                    var collider = entity.AddComponent<BoxCollider2D>();
                    collider.Size = component.Size ?? new Vector2(64, 64);
                    collider.Offset = component.Offset ?? Vector2.Zero;
                    collider.IsTrigger = component.IsTrigger;
                    break;
                case "Health":
                    var health = entity.AddComponent<Health>();
                    // Non-positive values fall back. MaxHealth 0 with CurrentHealth 0 gives 100
                    // and 100, and MaxHealth 50 with CurrentHealth 0 gives 50 and 50.
                    health.MaxHealth = component.MaxHealth > 0 ? component.MaxHealth : 100;
                    health.CurrentHealth = component.CurrentHealth <= 0 ? health.MaxHealth : component.CurrentHealth;
                    break;
                case "DamageDealer":
                    var damage = entity.AddComponent<DamageDealer>();
                    // A Damage of zero or less becomes 10.
                    damage.Damage = component.Damage > 0 ? component.Damage : 10;
                    damage.DestroyOnHit = component.DestroyOnHit;
                    damage.TargetTag = component.TargetTag ?? "";
                    damage.TargetLayer = component.TargetLayer ?? "";
                    break;
            }
        }
    }

    /// <summary>
    /// An assembly whose types cannot be loaded is skipped, and the search goes on.
    /// </summary>
    private static IEnumerable<Type> SafeTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch
        {
            return Array.Empty<Type>();
        }
    }

    private sealed class PrefabEntity : Entity;
}

public sealed class PrefabData
{
    public string Name { get; set; } = "Prefab";
    public string Script { get; set; } = "";
    public List<PrefabComponent> Components { get; set; } = new();
}

public sealed class PrefabComponent
{
    public string Type { get; set; } = "";
    public Vector2? Position { get; set; }
    public Vector2? Scale { get; set; }
    public Vector2? Size { get; set; }
    public Vector2? Offset { get; set; }
    public string? Texture { get; set; }
    public string? TexturePath { get; set; }
    public string? Atlas { get; set; }
    public string? Sprite { get; set; }
    public bool UseGravity { get; set; }
    public bool IsKinematic { get; set; }
    public bool IsStatic { get; set; }
    public bool IsTrigger { get; set; }
    public int MaxHealth { get; set; }
    public int CurrentHealth { get; set; }
    public int Damage { get; set; }
    /// <summary>
    /// Unlike the other flags, this one is true when the JSON omits it.
    /// </summary>
    public bool DestroyOnHit { get; set; } = true;
    public string? TargetTag { get; set; }
    public string? TargetLayer { get; set; }
}
