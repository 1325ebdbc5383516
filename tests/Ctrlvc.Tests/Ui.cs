using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using Ctrlvc.Core;
using Ctrlvc.UI;
using Xunit;

// The tests share the X display, the clipboard, the hotkeys and Loc's language: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Ctrlvc.Tests.ExitTestsLast", "Ctrlvc.Tests")]

namespace Ctrlvc.Tests;

/// <summary>
/// Helpers for tests that run the program's windows under X: a message pump, a fresh data folder,
/// the tray context's parts, and the X tools that stand in for a user.
/// </summary>
internal static class Ui
{
    public static string NewDataFolder()
    {
        var dir = Path.Combine(Path.GetTempPath(), "ctrlvc-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>Pumps the message loop until the condition holds, for at most five seconds.</summary>
    public static bool PumpUntil(Func<bool> condition, int milliseconds = 5000)
    {
        var deadline = DateTime.UtcNow.AddMilliseconds(milliseconds);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline) return false;
            Application.DoEvents();
            Thread.Sleep(10);
        }
        return true;
    }

    public static void Pump(int milliseconds) => PumpUntil(() => false, milliseconds);

    /// <summary>Reads a private field, such as one part of the tray context.</summary>
    public static T Part<T>(object owner, string field) =>
        (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(owner);

    public static ToolStripItem MenuItem(TrayApplicationContext context, string text) =>
        Part<NotifyIcon>(context, "_trayIcon").ContextMenuStrip!.Items.Cast<ToolStripItem>().Single(i => i.Text == text);

    /// <summary>
    /// Releases what the tray menu's Exit releases, short of Application.Exit, which closes every
    /// form of the process: only the exit test, which runs last, calls it.
    /// </summary>
    public static void Close(TrayApplicationContext context)
    {
        Loc.SetLanguage("en");
        Part<HotkeyManager>(context, "_hotkeys").Dispose();
        Part<ClipboardMonitor>(context, "_monitor").Dispose();
        Part<NotifyIcon>(context, "_trayIcon").Dispose();
    }

    /// <summary>
    /// Answers the next message box from a timer of this thread, which ticks inside the box's own
    /// modal loop.
    /// </summary>
    public static void AnswerNextMessageBox(bool ok)
    {
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (_, _) =>
        {
            var box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible);
            if (box is null) return;
            timer.Dispose();
            (ok ? box.AcceptButton : box.CancelButton)!.PerformClick();
        };
        timer.Start();
    }

    /// <summary>Runs an X tool (xsel, xdotool) to its end, with the text on its standard input.</summary>
    public static void Run(string tool, string arguments, string? input = null)
    {
        var start = new ProcessStartInfo(tool, arguments) { UseShellExecute = false, RedirectStandardInput = true };
        using var process = Process.Start(start)!;
        process.StandardInput.Write(input ?? "");
        process.StandardInput.Close();
        process.WaitForExit();
    }

    /// <summary>
    /// Copies a text as another program would. xsel, unlike xclip, refuses the targets it lacks,
    /// as most programs do: xclip answers Mono's request for its own format with the bare text,
    /// which Mono then fails to read once the program has written the clipboard itself.
    /// </summary>
    public static void CopyElsewhere(string text) => Run("xsel", "--clipboard --input", text);
}
