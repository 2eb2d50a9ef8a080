namespace Engine;

public sealed class Transform
{
    /// <summary>
    /// The entity's centre.
    /// </summary>
    public Vector2 Position { get; set; } = Vector2.Zero;
    public Vector2 Scale { get; set; } = new(1f, 1f);
}

/// <summary>
/// Base of every scene object. Each internal hook runs the entity's own hook first, then the same
/// hook of each enabled component.
/// </summary>
public abstract class Entity
{
    private readonly List<Component> _components = [];
    private string _tag = "";
    private bool _started;

    /// <summary>
    /// 0 until Scene.Spawn gives the entity its id.
    /// </summary>
    public int Id { get; internal set; }
    public string Name { get; set; } = "";
    public bool Active { get; set; } = true;
    public bool IsDestroyed { get; private set; }
    public Transform Transform { get; } = new();
    public IReadOnlyList<Component> Components => _components;

    /// <summary>
    /// A spawned entity keeps the scene's tag index in step when its tag changes.
    /// </summary>
    public string Tag
    {
        get => _tag;
        set
        {
            var oldTag = _tag;
            _tag = value;
            if (Id != 0) Scene.UpdateEntityTag(this, oldTag, value);
        }
    }

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { Entity = this };
        _components.Add(component);
        return component;
    }

    public T? GetComponent<T>() where T : Component => _components.OfType<T>().FirstOrDefault();

    /// <summary>
    /// Only marks the entity; Scene.DestroyQueuedEntities removes it at the end of the frame.
    /// </summary>
    public void Destroy() => IsDestroyed = true;

    public virtual void Awake() { }
    public virtual void Start() { }
    public virtual void Update(float deltaTime) { }
    public virtual void FixedUpdate(float fixedDeltaTime) { }
    public virtual void LateUpdate(float deltaTime) { }
    public virtual void OnDestroy() { }
    public virtual void OnCollisionEnter(Entity other) { }
    public virtual void OnCollisionStay(Entity other) { }
    public virtual void OnCollisionExit(Entity other) { }
    public virtual void OnTriggerEnter(Entity other) { }
    public virtual void OnTriggerStay(Entity other) { }
    public virtual void OnTriggerExit(Entity other) { }

    internal void AwakeInternal() { Awake(); ForEachComponent(component => component.Awake()); }

    /// <summary>
    /// Called every frame; Start runs once for the entity and once for each component, so a
    /// component added or enabled later still starts before its first Update.
    /// </summary>
    internal void StartInternal()
    {
        if (!_started)
        {
            _started = true;
            Start();
        }
        ForEachComponent(component =>
        {
            if (component.Started) return;
            component.Started = true;
            component.Start();
        });
    }

    internal void UpdateInternal(float deltaTime) { Update(deltaTime); ForEachComponent(component => component.Update(deltaTime)); }
    internal void FixedUpdateInternal(float fixedDeltaTime) { FixedUpdate(fixedDeltaTime); ForEachComponent(component => component.FixedUpdate(fixedDeltaTime)); }
    internal void LateUpdateInternal(float deltaTime) { LateUpdate(deltaTime); ForEachComponent(component => component.LateUpdate(deltaTime)); }
    internal void OnDestroyInternal() { OnDestroy(); ForEachComponent(component => component.OnDestroy()); }
    internal void CollisionEnterInternal(Entity other) { OnCollisionEnter(other); ForEachComponent(component => component.OnCollisionEnter(other)); }
    internal void CollisionStayInternal(Entity other) { OnCollisionStay(other); ForEachComponent(component => component.OnCollisionStay(other)); }
    internal void CollisionExitInternal(Entity other) { OnCollisionExit(other); ForEachComponent(component => component.OnCollisionExit(other)); }
    internal void TriggerEnterInternal(Entity other) { OnTriggerEnter(other); ForEachComponent(component => component.OnTriggerEnter(other)); }
    internal void TriggerStayInternal(Entity other) { OnTriggerStay(other); ForEachComponent(component => component.OnTriggerStay(other)); }
    internal void TriggerExitInternal(Entity other) { OnTriggerExit(other); ForEachComponent(component => component.OnTriggerExit(other)); }

    /// <summary>
    /// Loops over a copy, so a hook may add components without breaking the loop.
    /// </summary>
    private void ForEachComponent(Action<Component> hook)
    {
        foreach (var component in _components.ToArray())
        {
            if (component.Enabled) hook(component);
        }
    }
}

public abstract class Component
{
    public Entity? Entity { get; internal set; }
    public Transform Transform => Entity!.Transform;
    public bool Enabled { get; set; } = true;
    internal bool Started { get; set; }

    public virtual void Awake() { }
    public virtual void Start() { }
    public virtual void Update(float deltaTime) { }
    public virtual void FixedUpdate(float fixedDeltaTime) { }
    public virtual void LateUpdate(float deltaTime) { }
    public virtual void OnDestroy() { }
    public virtual void OnCollisionEnter(Entity other) { }
    public virtual void OnCollisionStay(Entity other) { }
    public virtual void OnCollisionExit(Entity other) { }
    public virtual void OnTriggerEnter(Entity other) { }
    public virtual void OnTriggerStay(Entity other) { }
    public virtual void OnTriggerExit(Entity other) { }
}
