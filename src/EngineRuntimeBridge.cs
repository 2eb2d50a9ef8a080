using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Engine;

/// <summary>
/// The joint to the host renderer, which is not part of this project: each call writes one line to
/// standard output, the command's name first, then its values separated by spaces. Numbers use the
/// invariant culture, a colour is four numbers (r g b a), and a string is a JSON string in quotes.
/// </summary>
public static class EngineRuntimeBridge
{
    private static readonly JsonSerializerOptions StringOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static void EmitCamera(float x, float y, float zoom, float width, float height) => Write("camera", x, y, zoom, width, height);

    /// <summary>
    /// World space; x and y are the min corner.
    /// </summary>
    public static void EmitRectangle(float x, float y, float width, float height, Color color) => Write("rect", x, y, width, height, color);

    public static void EmitScreenRectangle(float x, float y, float width, float height, Color color) => Write("screenrect", x, y, width, height, color);

    public static void EmitOutline(float x, float y, float width, float height, Color color) => Write("outline", x, y, width, height, color);

    public static void EmitSprite(float x, float y, float width, float height, string texturePath, string atlas, string sprite) => Write("sprite", x, y, width, height, texturePath, atlas, sprite);

    public static void EmitText(float x, float y, string text) => Write("text", x, y, text);

    public static void EmitLog(string level, string message) => Write("log", level, message);

    private static void Write(string command, params object[] values) =>
        Console.WriteLine(string.Join(' ', values.Select(value => value switch
        {
            string text => JsonSerializer.Serialize(text, StringOptions),
            Color color => $"{color.R} {color.G} {color.B} {color.A}",
            _ => ((float)value).ToString(CultureInfo.InvariantCulture)
        }).Prepend(command)));
}
