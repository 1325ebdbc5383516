/*
 * Writes UTF-8 text without a byte-order mark to a temporary sibling file, forces it to disk, then
 * swaps it in, leaving the target untouched until that last step.
 */
using System.IO;
using System.Text;

namespace Ctrlvc.Core;

/// <summary>
/// Writes a file atomically: tmp → flush to disk → replace.
/// </summary>
public static class AtomicWriter
{
    public static void WriteAllTextAtomic(string targetPath, string content)
    {
        // Keeping the temp file in the same folder keeps the final replace or move on one volume;
        // FileMode.Create overwrites any leftover temp file.
        var tmp = targetPath + ".tmp";
        var dir = Path.GetDirectoryName(targetPath);
        if (!string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);

        using (var fs = new FileStream(tmp, FileMode.Create, FileAccess.Write, FileShare.None))
        using (var sw = new StreamWriter(fs, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false)))
        {
            sw.Write(content);
            sw.Flush();
            fs.Flush(flushToDisk: true);
        }

        // File.Replace needs an existing target, so the first write of a file falls back to a
        // plain move.
        if (File.Exists(targetPath))
            File.Replace(tmp, targetPath, null, ignoreMetadataErrors: true);
        else
            File.Move(tmp, targetPath);
    }
}
