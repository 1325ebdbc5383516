/*
 * Turns launch-at-login on or off for the current user by adding or removing one named value in
 * the per-user Run key, and reports whether that value exists.
 */
using Microsoft.Win32;

namespace Ctrlvc.Core;

/// <summary>
/// Manages the autostart entry under
/// HKCU\Software\Microsoft\Windows\CurrentVersion\Run.
/// </summary>
public static class AutostartManager
{
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string ValueName = "CTRLVC";

    /// <summary>
    /// The path is wrapped in quotes so a path containing spaces starts as one command; if the Run
    /// key cannot be opened the call does nothing.
    /// </summary>
    public static void SetEnabled(bool enabled, string exePath)
    {
        using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, writable: true);
        if (key is null) return;
        if (enabled)
            key.SetValue(ValueName, "\"" + exePath + "\"");
        else if (key.GetValue(ValueName) is not null)
            key.DeleteValue(ValueName, throwOnMissingValue: false);
    }

    public static bool IsEnabled()
    {
        using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, writable: false);
        return key?.GetValue(ValueName) is not null;
    }
}
