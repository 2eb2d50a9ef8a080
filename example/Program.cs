// The host's part for a short game: starts the runtime on the game folder, feeds input each frame,
// runs the frames and prints the quest's state at the end. The runtime prints the bridge's lines.
using Engine;

var root = args.Length > 0 ? args[0] : System.IO.Path.Combine("example", "game");
GameLoop.Start(root, previewMode: true);

ItemDatabase.Load("items.json");
QuestSystem.LoadDatabase("quests.json");
Input.LoadActions("input.json");
QuestSystem.StartQuest("coins");

var player = Prefab.Instantiate("prefabs/player.json", Vector2.Zero);
player.AddComponent<Inventory>();
for (var coin = 1; coin <= 3; coin++)
{
    Prefab.Instantiate("prefabs/coin.json", new Vector2(coin * 80, 0)).AddComponent<PickupItem>();
}

for (var frame = 0; frame < 120; frame++)
{
    // The D key (MoveRight) is held for the first second.
    Input.SetPressedKeys(frame < 60 ? [(int)KeyCode.D] : []);
    GameLoop.RunFrame(1f / 60f);
}

Console.WriteLine(QuestSystem.GetHudText());

/// <summary>
/// The player's script, named in prefabs/player.json: moves at Speed along the Move axis.
/// </summary>
public sealed class Player : Entity
{
    public float Speed { get; set; } = 300f;

    public override void Update(float deltaTime)
    {
        var body = GetComponent<Rigidbody2D>();
        if (body != null) body.Velocity = Input.GetAxis2D("Move") * Speed;
    }
}
