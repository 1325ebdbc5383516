using System.Text;

namespace Ctrlvc.Core;

/// <summary>
/// Encodes history payloads as Base64 of their UTF-8 bytes, so a multi-line copy stays on one
/// line of history.txt.
/// </summary>
public static class TextCodec
{
    public static string Encode(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

    /// <summary>
    /// Throws FormatException on a malformed payload; the history loader drops such a line.
    /// </summary>
    public static string Decode(string encoded) => Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
}
