/*
 * Holds one clipboard history entry with its pin and postpone flags, and builds a single-line
 * preview for lists.
 */
namespace Ctrlvc.Models;

/// <summary>
/// Single history entry.
/// </summary>
public sealed class ClipItem
{
    public required string Id { get; init; }
    public required ClipType Type { get; init; }
    public required string Payload { get; set; }
    public bool Pinned { get; set; }
    public bool Postponed { get; set; }

    /// <summary>
    /// Id must hold a decimal integer, because long.Parse throws otherwise.
    /// </summary>
    public long IdAsLong => long.Parse(Id);

    public string DisplayText()
    {
        var flat = Payload.Replace("\r\n", " ").Replace("\n", " ").Trim();
        return flat.Length <= 80 ? flat : flat[..80] + "…";
    }

    public string Icon() => "📝";
}
