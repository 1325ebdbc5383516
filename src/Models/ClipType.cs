namespace Ctrlvc.Models;

/// <summary>
/// Kind of a history entry. Only text is captured and stored.
/// </summary>
public enum ClipType
{
    Text
}
