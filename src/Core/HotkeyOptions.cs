/*
 * Defines the fixed set of modifier combinations offered for the V hotkey. Each option pairs a
 * stable id, a localization key and the combined modifier flags. FromId maps a stored id back to
 * an option.
 */
namespace Ctrlvc.Core;

public sealed class HotkeyOption
{
    public string Id { get; }
    public string LocKey { get; }
    public uint Modifiers { get; }

    public HotkeyOption(string id, string locKey, uint modifiers)
    {
        Id = id;
        LocKey = locKey;
        Modifiers = modifiers;
    }

    /// <summary>Localized display string for the current language.</summary>
    public string DisplayName => Loc.T(LocKey);
}

public static class HotkeyOptions
{
    /// <summary>
    /// Its id "CtrlShift" matches ConfigManager's default HotkeyModifiers value.
    /// </summary>
    public static readonly HotkeyOption CtrlShift =
        new("CtrlShift", "hotkey.ctrlShift", NativeMethods.MOD_CONTROL | NativeMethods.MOD_SHIFT);
    public static readonly HotkeyOption CtrlAlt =
        new("CtrlAlt", "hotkey.ctrlAlt", NativeMethods.MOD_CONTROL | NativeMethods.MOD_ALT);
    public static readonly HotkeyOption CtrlWin =
        new("CtrlWin", "hotkey.ctrlWin", NativeMethods.MOD_CONTROL | NativeMethods.MOD_WIN);
    public static readonly HotkeyOption AltShift =
        new("AltShift", "hotkey.altShift", NativeMethods.MOD_ALT | NativeMethods.MOD_SHIFT);
    public static readonly HotkeyOption ShiftWin =
        new("ShiftWin", "hotkey.shiftWin", NativeMethods.MOD_SHIFT | NativeMethods.MOD_WIN);
    public static readonly HotkeyOption CtrlShiftAlt =
        new("CtrlShiftAlt", "hotkey.ctrlShiftAlt", NativeMethods.MOD_CONTROL | NativeMethods.MOD_SHIFT | NativeMethods.MOD_ALT);

    /// <summary>
    /// Lists the options in the order shown here.
    /// </summary>
    public static readonly IReadOnlyList<HotkeyOption> All = new[]
    {
        CtrlShift, CtrlAlt, CtrlWin, AltShift, ShiftWin, CtrlShiftAlt
    };

    /// <summary>
    /// Case-sensitive match on Id; a null or unrecognized id falls back to CtrlShift, so callers
    /// always get an option.
    /// </summary>
    public static HotkeyOption FromId(string? id) =>
        All.FirstOrDefault(o => o.Id == id) ?? CtrlShift;
}
