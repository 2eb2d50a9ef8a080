/*
 * Holds keyboard and mouse state and maps named actions to inputs. Once per frame the host calls
 * SetPressedKeys and SetMouseState. Each call copies the current button set into the previous one
 * before storing the new set, so "pressed" and "released" mean a change between the last two
 * calls. Actions map a name to a list of key or mouse bindings, read from a JSON asset or from
 * built-in defaults. Axes combine four action names into a normalized 2D direction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Engine;

public static class Input
{
    /// <summary>
    /// Keys and buttons are stored as plain integer codes. Edge queries compare each current set
    /// with its previous-frame set.
    /// </summary>
    private static readonly HashSet<int> PressedKeys = new();
    private static readonly HashSet<int> PreviousKeys = new();
    private static readonly HashSet<int> PressedMouseButtons = new();
    private static readonly HashSet<int> PreviousMouseButtons = new();
    /// <summary>
    /// Action and axis names match ignoring case.
    /// </summary>
    private static readonly Dictionary<string, List<InputBinding>> Actions = new(StringComparer.OrdinalIgnoreCase);
    private static readonly Dictionary<string, AxisBinding> Axes = new(StringComparer.OrdinalIgnoreCase);

    public static Vector2 MousePosition { get; private set; } = Vector2.Zero;

    public static bool IsKeyDown(KeyCode key) => PressedKeys.Contains((int)key);
    /// <summary>
    /// True only on the first frame the key appears in the current set.
    /// </summary>
    public static bool IsKeyPressed(KeyCode key) => PressedKeys.Contains((int)key) && !PreviousKeys.Contains((int)key);
    public static bool IsKeyReleased(KeyCode key) => !PressedKeys.Contains((int)key) && PreviousKeys.Contains((int)key);

    public static bool IsMouseButtonDown(MouseButton button) => PressedMouseButtons.Contains((int)button);
    public static bool IsMouseButtonPressed(MouseButton button) => PressedMouseButtons.Contains((int)button) && !PreviousMouseButtons.Contains((int)button);
    public static bool IsMouseButtonReleased(MouseButton button) => !PressedMouseButtons.Contains((int)button) && PreviousMouseButtons.Contains((int)button);

    /// <summary>
    /// An unknown action returns false. Any one of its bindings is enough to make it true.
    /// </summary>
    public static bool GetAction(string action) => Actions.TryGetValue(action, out var bindings) && bindings.Any(IsBindingDown);
    public static bool GetActionPressed(string action) => Actions.TryGetValue(action, out var bindings) && bindings.Any(IsBindingPressed);
    public static bool GetActionReleased(string action) => Actions.TryGetValue(action, out var bindings) && bindings.Any(IsBindingReleased);

    /// <summary>
    /// Opposite directions cancel and Y grows upward. For example, holding up and right gives (1,
    /// 1), which is normalized to about (0.707, 0.707), so diagonals are no faster. An unknown axis
    /// name gives zero.
    /// </summary>
    public static Vector2 GetAxis2D(string axis)
    {
        if (!Axes.TryGetValue(axis, out var mapping))
        {
            return Vector2.Zero;
        }

        var value = Vector2.Zero;
        if (GetAction(mapping.Up)) value.Y += 1;
        if (GetAction(mapping.Down)) value.Y -= 1;
        if (GetAction(mapping.Left)) value.X -= 1;
        if (GetAction(mapping.Right)) value.X += 1;
        // Only a non-zero vector is normalized. With no input or cancelling input, zero is
        // returned directly.
        return value.Length() > 0 ? value.Normalized() : Vector2.Zero;
    }

    /// <summary>
    /// Expects an "actions" object of name-to-string-array entries and an "axes" object whose
    /// entries have "up", "down", "left" and "right" strings. The maps are cleared only after the
    /// file parses. Any exception, including one thrown partway through filling the maps, ends in
    /// the defaults, so partial maps never remain.
    /// </summary>
    public static void LoadActions(string relativePath)
    {
        try
        {
            var path = Project.ResolveAssetPath(relativePath);
            using var doc = JsonDocument.Parse(File.ReadAllText(path));
            Actions.Clear();
            Axes.Clear();

            if (doc.RootElement.TryGetProperty("actions", out var actions))
            {
                foreach (var action in actions.EnumerateObject())
                {
                    // Strings that ParseBinding cannot read become None and are dropped. A later
                    // entry whose name differs only in case replaces an earlier one.
                    Actions[action.Name] = action.Value.EnumerateArray()
                        .Select(value => ParseBinding(value.GetString() ?? ""))
                        .Where(binding => binding.Kind != InputBindingKind.None)
                        .ToList();
                }
            }

            if (doc.RootElement.TryGetProperty("axes", out var axes))
            {
                foreach (var axis in axes.EnumerateObject())
                {
                    // GetProperty throws when a direction is missing, which sends the whole load
                    // to the defaults.
                    Axes[axis.Name] = new AxisBinding(
                        axis.Value.GetProperty("up").GetString() ?? "",
                        axis.Value.GetProperty("down").GetString() ?? "",
                        axis.Value.GetProperty("left").GetString() ?? "",
                        axis.Value.GetProperty("right").GetString() ?? "");
                }
            }
        }
        catch (Exception ex)
        {
            Log.Warn($"Input map failed to load: {ex.Message}");
            LoadDefaultActions();
        }
    }

    /// <summary>
    /// Must be called once per frame. A second call in the same frame would copy the new set into
    /// the previous one and hide every "pressed" edge.
    /// </summary>
    public static void SetPressedKeys(IEnumerable<int> keyCodes)
    {
        PreviousKeys.Clear();
        foreach (var key in PressedKeys) PreviousKeys.Add(key);
        PressedKeys.Clear();
        foreach (var key in keyCodes) PressedKeys.Add(key);
    }

    /// <summary>
    /// Mouse buttons follow the same previous/current rotation as keys, using MouseButton's integer
    /// values.
    /// </summary>
    public static void SetMouseState(Vector2 position, IEnumerable<int> buttons)
    {
        MousePosition = position;
        PreviousMouseButtons.Clear();
        foreach (var button in PressedMouseButtons) PreviousMouseButtons.Add(button);
        PressedMouseButtons.Clear();
        foreach (var button in buttons) PressedMouseButtons.Add(button);
    }

    /// <summary>
    /// Clears device state only. Action and axis maps are kept.
    /// </summary>
    internal static void Reset()
    {
        PressedKeys.Clear();
        PreviousKeys.Clear();
        PressedMouseButtons.Clear();
        PreviousMouseButtons.Clear();
        MousePosition = Vector2.Zero;
    }

    /// <summary>
    /// Uses WASD plus arrow keys for movement and Space or the left mouse button for Attack. The
    /// Move axis is built from the four move actions.
    /// </summary>
    internal static void LoadDefaultActions()
    {
        Actions.Clear();
        Axes.Clear();
        Actions["MoveUp"] = [new InputBinding(InputBindingKind.Key, (int)KeyCode.W), new InputBinding(InputBindingKind.Key, (int)KeyCode.Up)];
        Actions["MoveDown"] = [new InputBinding(InputBindingKind.Key, (int)KeyCode.S), new InputBinding(InputBindingKind.Key, (int)KeyCode.Down)];
        Actions["MoveLeft"] = [new InputBinding(InputBindingKind.Key, (int)KeyCode.A), new InputBinding(InputBindingKind.Key, (int)KeyCode.Left)];
        Actions["MoveRight"] = [new InputBinding(InputBindingKind.Key, (int)KeyCode.D), new InputBinding(InputBindingKind.Key, (int)KeyCode.Right)];
        Actions["Attack"] = [new InputBinding(InputBindingKind.Key, (int)KeyCode.Space), new InputBinding(InputBindingKind.Mouse, (int)MouseButton.Left)];
        Actions["Interact"] = [new InputBinding(InputBindingKind.Key, (int)KeyCode.E)];
        Actions["Pause"] = [new InputBinding(InputBindingKind.Key, (int)KeyCode.Escape)];
        Axes["Move"] = new AxisBinding("MoveUp", "MoveDown", "MoveLeft", "MoveRight");
    }

    /// <summary>
    /// Code holds a KeyCode or a MouseButton value, depending on Kind.
    /// </summary>
    private sealed record InputBinding(InputBindingKind Kind, int Code);
    private sealed record AxisBinding(string Up, string Down, string Left, string Right);

    /// <summary>
    /// None marks a string that could not be parsed. Such bindings are filtered out at load and
    /// never match.
    /// </summary>
    private enum InputBindingKind
    {
        None,
        Key,
        Mouse
    }

    /// <summary>
    /// Mouse names and the arrow aliases are checked first. Everything else goes through KeyCode,
    /// ignoring case. "Left" therefore binds the left arrow key, not the mouse, and a numeric
    /// string such as "65" binds that code as a key.
    /// </summary>
    private static InputBinding ParseBinding(string value)
    {
        if (string.Equals(value, "MouseLeft", StringComparison.OrdinalIgnoreCase)) return new InputBinding(InputBindingKind.Mouse, (int)MouseButton.Left);
        if (string.Equals(value, "MouseRight", StringComparison.OrdinalIgnoreCase)) return new InputBinding(InputBindingKind.Mouse, (int)MouseButton.Right);
        if (string.Equals(value, "MouseMiddle", StringComparison.OrdinalIgnoreCase)) return new InputBinding(InputBindingKind.Mouse, (int)MouseButton.Middle);
        if (string.Equals(value, "UpArrow", StringComparison.OrdinalIgnoreCase)) return new InputBinding(InputBindingKind.Key, (int)KeyCode.Up);
        if (string.Equals(value, "DownArrow", StringComparison.OrdinalIgnoreCase)) return new InputBinding(InputBindingKind.Key, (int)KeyCode.Down);
        if (string.Equals(value, "LeftArrow", StringComparison.OrdinalIgnoreCase)) return new InputBinding(InputBindingKind.Key, (int)KeyCode.Left);
        if (string.Equals(value, "RightArrow", StringComparison.OrdinalIgnoreCase)) return new InputBinding(InputBindingKind.Key, (int)KeyCode.Right);
        return Enum.TryParse<KeyCode>(value, ignoreCase: true, out var key)
            ? new InputBinding(InputBindingKind.Key, (int)key)
            : new InputBinding(InputBindingKind.None, 0);
    }

    /// <summary>
    /// A None binding always returns false in this and the two helpers below.
    /// </summary>
    private static bool IsBindingDown(InputBinding binding) => binding.Kind switch
    {
        InputBindingKind.Key => PressedKeys.Contains(binding.Code),
        InputBindingKind.Mouse => PressedMouseButtons.Contains(binding.Code),
        _ => false
    };

    private static bool IsBindingPressed(InputBinding binding) => binding.Kind switch
    {
        InputBindingKind.Key => PressedKeys.Contains(binding.Code) && !PreviousKeys.Contains(binding.Code),
        InputBindingKind.Mouse => PressedMouseButtons.Contains(binding.Code) && !PreviousMouseButtons.Contains(binding.Code),
        _ => false
    };

    private static bool IsBindingReleased(InputBinding binding) => binding.Kind switch
    {
        InputBindingKind.Key => !PressedKeys.Contains(binding.Code) && PreviousKeys.Contains(binding.Code),
        InputBindingKind.Mouse => !PressedMouseButtons.Contains(binding.Code) && PreviousMouseButtons.Contains(binding.Code),
        _ => false
    };
}

/// <summary>
/// Numbered as Windows virtual-key codes, the numbers the host sends to Input.SetPressedKeys.
/// </summary>
public enum KeyCode
{
    Escape = 27,
    Space = 32,
    Left = 37,
    Up = 38,
    Right = 39,
    Down = 40,
    /// <summary>
    /// Letters count up from 65, so B is 66 and Z is 90.
    /// </summary>
    A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
}

/// <summary>
/// Left is 0, Right 1 and Middle 2. SetMouseState must receive these numbers for bindings to match.
/// </summary>
public enum MouseButton
{
    Left,
    Right,
    Middle
}
