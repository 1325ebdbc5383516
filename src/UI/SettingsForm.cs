/*
 * Shows a fixed-size dialog whose controls are filled from the shared config, the history manager
 * and the hotkey options, and writes choices back only when Save is pressed. Closing the dialog
 * any other way leaves the config unchanged, but clearing history takes effect at once. On save
 * the form applies the language to the localizer and re-registers the hotkey only if it changed.
 * It then saves the config, tells the history manager to refresh its display and updates the
 * autostart entry last, so a registry failure cannot stop the save or the close.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Ctrlvc.Core;

namespace Ctrlvc.UI;

public sealed class SettingsForm : Form
{
    private const string ContactEmail = "support@clipboard-tool.example";
    private const string PayPalEmail = "support@clipboard-tool.example";
    /// <summary>
    /// These services are shared with the tray context, and the form uses them without disposing
    /// them.
    /// </summary>
    private readonly ConfigManager _config;
    private readonly ClipboardHistoryManager _history;
    private readonly HotkeyManager _hotkeys;
    /// <summary>
    /// The checkbox and combo fields are read back in SaveAndClose; every other control is a local
    /// in the constructor.
    /// </summary>
    private readonly CheckBox _saveText;
    private readonly CheckBox _showPinnedInRecent;
    private readonly CheckBox _startWithWindows;
    private readonly CheckBox _showTrayIcon;
    private readonly ComboBox _hotkeyCombo;
    private readonly ComboBox _languageCombo;
    private readonly Label _usageLabel;

    public SettingsForm(ConfigManager config, ClipboardHistoryManager history, HotkeyManager hotkeys)
    {
        _config = config;
        _history = history;
        _hotkeys = hotkeys;

        Text = Loc.T("settings.title");
        Width = 380;
        Height = 660;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        // Right-to-left languages need both settings: RightToLeft mirrors the text, and
        // RightToLeftLayout mirrors the form's own layout.
        RightToLeft = Loc.IsRightToLeft ? RightToLeft.Yes : RightToLeft.No;
        RightToLeftLayout = Loc.IsRightToLeft;

        // A top-down flow panel that does not wrap stacks controls in the order they are added, so
        // the order of the Add calls below is the on-screen order; AutoScroll adds a scrollbar if
        // the content outgrows the fixed height.
        var panel = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            FlowDirection = FlowDirection.TopDown,
            Padding = new Padding(12),
            AutoScroll = true,
            WrapContents = false
        };
        Controls.Add(panel);

        // Clipboard.
        panel.Controls.Add(SectionHeader(Loc.T("settings.section.clipboard")));
        _saveText = Check(Loc.T("settings.saveText"), config.SaveText);
        panel.Controls.Add(_saveText);
        _showPinnedInRecent = Check(Loc.T("settings.showPinnedInRecent"), config.ShowPinnedInRecent);
        panel.Controls.Add(_showPinnedInRecent);

        panel.Controls.Add(Spacer());

        // History.
        panel.Controls.Add(SectionHeader(Loc.T("settings.section.history")));
        // The usage text is set once here and is refreshed only by the clear button below, not by
        // other history changes while the dialog is open.
        _usageLabel = new Label { AutoSize = true, Text = Loc.T("settings.usage", history.Count, history.MaxItems) };
        panel.Controls.Add(_usageLabel);
        var clearBtn = new Button { Text = Loc.T("list.clearHistory"), AutoSize = true };
        clearBtn.Click += (_, _) =>
        {
            // Clearing runs as soon as the user confirms, separate from Save, and closing the
            // dialog afterwards does not undo it.
            if (MessageBox.Show(this, Loc.T("confirm.clearHistory"), "CTRLVC",
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
            {
                history.ClearAll();
                _usageLabel.Text = Loc.T("settings.usage", history.Count, history.MaxItems);
            }
        };
        panel.Controls.Add(clearBtn);

        panel.Controls.Add(Spacer());

        // General.
        panel.Controls.Add(SectionHeader(Loc.T("settings.section.general")));
        _startWithWindows = Check(Loc.T("settings.startWithWindows"), config.StartWithWindows);
        _showTrayIcon = Check(Loc.T("settings.showTrayIcon"), config.ShowTrayIcon);
        panel.Controls.Add(_startWithWindows);
        panel.Controls.Add(_showTrayIcon);

        panel.Controls.Add(new Label { AutoSize = true, Text = Loc.T("settings.language"), Margin = new Padding(0, 8, 0, 2) });
        _languageCombo = new ComboBox { Width = 260, DropDownStyle = ComboBoxStyle.DropDownList };
        // Items are added in AvailableLanguages order, so SaveAndClose maps the selected index
        // straight back into that same list.
        foreach (var (_, label) in Loc.AvailableLanguages)
            _languageCombo.Items.Add(label);
        var langIdx = Loc.AvailableLanguages.FindIndex(l => l.Tag == config.Language);
        // An unknown stored tag falls back to the first language, so the combo is never left
        // blank: for example, a tag missing from the list gives langIdx -1, and index 0 is
        // selected.
        _languageCombo.SelectedIndex = langIdx >= 0 ? langIdx : 0;
        panel.Controls.Add(_languageCombo);

        panel.Controls.Add(new Label { AutoSize = true, Text = Loc.T("settings.hotkeyCombo"), Margin = new Padding(0, 8, 0, 2) });
        _hotkeyCombo = new ComboBox { Width = 260, DropDownStyle = ComboBoxStyle.DropDownList };
        foreach (var opt in HotkeyOptions.All)
            _hotkeyCombo.Items.Add(opt.DisplayName);
        // The stored modifier id is mapped back to its option, and that option's position in All
        // selects the matching entry, because items were added in the same order.
        var current = HotkeyOptions.FromId(config.HotkeyModifiers);
        _hotkeyCombo.SelectedIndex = HotkeyOptions.All.ToList().IndexOf(current);
        panel.Controls.Add(_hotkeyCombo);

        panel.Controls.Add(Spacer());

        // About.
        panel.Controls.Add(new Label { AutoSize = true, Text = Loc.T("settings.author") });
        var siteLink = new LinkLabel { AutoSize = true, Text = "clipboard-tool.example" };
        siteLink.Click += (_, _) =>
        {
            // Any failure to launch the browser is swallowed, so the dialog stays open and usable.
            try { Process.Start(new ProcessStartInfo("https://clipboard-tool.example") { UseShellExecute = true }); } catch { }
        };
        panel.Controls.Add(siteLink);
        panel.Controls.Add(new Label { AutoSize = true, Text = Loc.T("settings.contact", ContactEmail) });
        var contactCopy = new LinkLabel { AutoSize = true, Text = Loc.T("settings.copyEmail") };
        contactCopy.Click += (_, _) => CopyToClipboardWithNotice(ContactEmail, Loc.T("settings.emailCopiedNotice"));
        panel.Controls.Add(contactCopy);
        panel.Controls.Add(new Label { AutoSize = true, Text = Loc.T("settings.donate", PayPalEmail) });
        var payPalCopy = new LinkLabel { AutoSize = true, Text = Loc.T("settings.copyPayPalEmail") };
        payPalCopy.Click += (_, _) => CopyToClipboardWithNotice(PayPalEmail, Loc.T("settings.paypalCopiedNotice"));
        panel.Controls.Add(payPalCopy);

        panel.Controls.Add(Spacer());

        var save = new Button { Text = Loc.T("settings.save"), AutoSize = true };
        save.Click += (_, _) => SaveAndClose();
        panel.Controls.Add(save);
    }

    private static Label SectionHeader(string text)
        => new() { Text = text, AutoSize = true, Font = new Font(Control.DefaultFont, FontStyle.Bold), Margin = new Padding(0, 10, 0, 4) };

    private static CheckBox Check(string text, bool value)
        => new() { Text = text, Checked = value, AutoSize = true };

    private static Control Spacer() => new Panel { Height = 4, Width = 1 };

    /// <summary>
    /// The catch also skips the notice, so the message box appears only after the copy succeeds.
    /// </summary>
    private static void CopyToClipboardWithNotice(string text, string notice)
    {
        try
        {
            Clipboard.SetText(text);
            MessageBox.Show(notice, "CTRLVC", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch { /* ignore clipboard lock */ }
    }

    /// <summary>
    /// The language is applied before the config is saved, so the tray's LanguageChanged handlers
    /// rebuild the menu and tooltip at once. The hotkey is re-registered only when its id differs
    /// from the stored one.
    /// </summary>
    private void SaveAndClose()
    {
        _config.SaveText = _saveText.Checked;
        _config.ShowPinnedInRecent = _showPinnedInRecent.Checked;
        _config.ShowTrayIcon = _showTrayIcon.Checked;
        _config.StartWithWindows = _startWithWindows.Checked;
        _config.Language = Loc.AvailableLanguages[_languageCombo.SelectedIndex].Tag;
        Loc.SetLanguage(_config.Language);

        // The comparison is by id, so picking the option that is already active leaves the
        // registered hotkey alone.
        var newOption = HotkeyOptions.All[_hotkeyCombo.SelectedIndex];
        if (newOption.Id != _config.HotkeyModifiers)
        {
            _config.HotkeyModifiers = newOption.Id;
            _hotkeys.ChangeModifiers(newOption.Modifiers);
        }

        _config.Save();
        // This runs after every config field has been set on the shared instance, so whatever it
        // triggers reads the new values.
        _history.NotifyDisplaySettingChanged();

        try
        {
            // Environment.ProcessPath can be null, so the WinForms executable path is the
            // fallback; registry errors are ignored so that Close still runs.
            var exe = Environment.ProcessPath ?? Application.ExecutablePath;
            AutostartManager.SetEnabled(_startWithWindows.Checked, exe);
        }
        catch { /* ignore */ }

        Close();
    }
}
