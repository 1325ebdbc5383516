/*
 * Sets SettingsForm's controls through their private fields, clicks Save and checks every effect.
 * The effects are the values in config.ini, the current language, the Run registry entry pointing
 * to an existing file, and the new hotkey firing.
 */
using System.Windows.Forms;
using Ctrlvc.Core;
using Ctrlvc.UI;
using Microsoft.Win32;
using Xunit;

namespace Ctrlvc.Tests;

public sealed class SettingsFormTests
{
    [Fact]
    public void Save_writes_the_choices_and_applies_the_language_the_hotkey_and_the_autostart()
    {
        // Every Windows has the Run key; Mono's registry starts without it.
        Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run")!.Dispose();
        var dir = Ui.NewDataFolder();
        var context = new TrayApplicationContext(dir);
        try
        {
            var hotkeys = Ui.Part<HotkeyManager>(context, "_hotkeys");
            using var form = new SettingsForm(Ui.Part<ConfigManager>(context, "_config"),
                Ui.Part<ClipboardHistoryManager>(context, "_history"), hotkeys);
            Ui.Part<CheckBox>(form, "_saveText").Checked = false;
            Ui.Part<CheckBox>(form, "_startWithWindows").Checked = true;
            Ui.Part<ComboBox>(form, "_languageCombo").SelectedItem = "Deutsch";
            // The combo's index follows the order of HotkeyOptions.All, so CtrlAlt's position
            // there selects it.
            Ui.Part<ComboBox>(form, "_hotkeyCombo").SelectedIndex = HotkeyOptions.All.ToList().IndexOf(HotkeyOptions.CtrlAlt);
            form.Show();
            form.Controls[0].Controls.OfType<Button>().Single(b => b.Text == "Save").PerformClick();

            var ini = File.ReadAllText(Path.Combine(dir, "config.ini"));
            Assert.Contains("SaveText=0", ini);
            Assert.Contains("StartWithWindows=1", ini);
            Assert.Contains("Language=de", ini);
            Assert.Contains("HotkeyModifiers=CtrlAlt", ini);
            Assert.Equal("de", Loc.CurrentLanguage);
            using (var run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run")!)
                Assert.True(File.Exists(((string)run.GetValue("CTRLVC")).Trim('"')));

            var requests = 0;
            hotkeys.QuickPickRequested += () => requests++;
            // The hotkey change applies at once, with no restart: Ctrl+Alt+V now fires.
            Ui.Run("xdotool", "key ctrl+alt+v");
            Assert.True(Ui.PumpUntil(() => requests == 1));
        }
        finally
        {
            // Removes the autostart entry so the registry is left as it was, even when an assert
            // fails.
            AutostartManager.SetEnabled(false, "");
            Ui.Close(context);
        }
    }
}
