/*
 * Holds the app settings, with defaults, and round-trips them through a small INI-style file. The
 * constructor loads the file, or writes the defaults when it doesn't exist. Load updates only the
 * keys it recognizes and keeps the current value for anything missing or unparsable. Save rewrites
 * the whole file atomically; ClipboardHistoryManager calls it on every new id, so LastId is
 * persisted as it advances.
 */
using System.Text;

namespace Ctrlvc.Core;

public sealed class ConfigManager
{
    private readonly string _path;

    public bool StartWithWindows { get; set; } = false;
    public bool ShowTrayIcon { get; set; } = true;
    public bool SaveText { get; set; } = true;
    public bool ShowPinnedInRecent { get; set; } = true;
    public int MaxItems { get; set; } = 200;
    /// <summary>
    /// Highest id handed out so far; it is stored under the key "LastID".
    /// </summary>
    public long LastId { get; set; } = 0;
    public string LastTab { get; set; } = "Recent";
    public string HotkeyModifiers { get; set; } = "CtrlShift";
    public string Language { get; set; } = "en";

    public ConfigManager(string path)
    {
        _path = path;
        Load();
    }

    public void Load()
    {
        if (!File.Exists(_path))
        {
            // Creates the file with the default values so a config file exists from then on.
            Save();
            return;
        }

        string? section = null;
        foreach (var raw in File.ReadAllLines(_path, Encoding.UTF8))
        {
            var line = raw.Trim();
            if (line.Length == 0) continue;
            // Lines starting with ';' or '#' are comments.
            if (line.StartsWith(';') || line.StartsWith('#')) continue;
            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                section = line[1..^1].Trim();
                continue;
            }

            var idx = line.IndexOf('=');
            if (idx < 0) continue;
            var key = line[..idx].Trim();
            var value = line[(idx + 1)..].Trim();

            try
            {
                // Section and key names must match exactly, including case. Keys outside a known
                // section, including any before the first header, are ignored.
                switch (section)
                {
                    case "General":
                        // Only the exact value "1" means true; "true" or "yes" load as false.
                        if (key == "StartWithWindows") StartWithWindows = value == "1";
                        else if (key == "ShowTrayIcon") ShowTrayIcon = value == "1";
                        break;
                    case "Clipboard":
                        if (key == "SaveText") SaveText = value == "1";
                        else if (key == "ShowPinnedInRecent") ShowPinnedInRecent = value == "1";
                        break;
                    case "History":
                        // If int.Parse or long.Parse throws, the catch below keeps the earlier
                        // value and moves on to the next line.
                        if (key == "MaxItems") MaxItems = int.Parse(value);
                        else if (key == "LastID") LastId = long.Parse(value);
                        else if (key == "LastTab") LastTab = value;
                        else if (key == "HotkeyModifiers") HotkeyModifiers = value;
                        else if (key == "Language") Language = value;
                        break;
                }
            }
            catch
            {
                // keep defaults for bad entries
            }
        }

        // Clamps the parsed MaxItems into 1..200: a value of 0 or 500 becomes 200.
        if (MaxItems <= 0 || MaxItems > 200) MaxItems = 200;
    }

    public void Save()
    {
        var sb = new StringBuilder();
        sb.AppendLine("[General]");
        sb.AppendLine($"StartWithWindows={(StartWithWindows ? 1 : 0)}");
        sb.AppendLine($"ShowTrayIcon={(ShowTrayIcon ? 1 : 0)}");
        sb.AppendLine();
        sb.AppendLine("[Clipboard]");
        sb.AppendLine($"SaveText={(SaveText ? 1 : 0)}");
        sb.AppendLine($"ShowPinnedInRecent={(ShowPinnedInRecent ? 1 : 0)}");
        sb.AppendLine();
        sb.AppendLine("[History]");
        sb.AppendLine($"MaxItems={MaxItems}");
        sb.AppendLine($"LastID={LastId}");
        sb.AppendLine($"LastTab={LastTab}");
        sb.AppendLine($"HotkeyModifiers={HotkeyModifiers}");
        sb.AppendLine($"Language={Language}");

        // The keys and sections written here are the ones Load recognizes, so saving and loading
        // round-trips every property.
        AtomicWriter.WriteAllTextAtomic(_path, sb.ToString());
    }
}
