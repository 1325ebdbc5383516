/*
 * Keeps the clipboard's text history in memory and mirrors it into three files under the base
 * directory: the clips themselves, the ids of pinned clips in their user-chosen order, and the ids
 * of postponed clips. The constructor loads all three once. After that, each public mutator takes
 * the lock, changes the in-memory state, atomically rewrites the files it affected and then raises
 * HistoryChanged while still holding the lock. New ids come from the LastId counter in
 * ConfigManager. Because ids only grow and new items are appended, the item list stays in
 * ascending id order, so its last element is the newest clip.
 */
using Ctrlvc.Models;

namespace Ctrlvc.Core;

public sealed class ClipboardHistoryManager
{
    private readonly string _historyPath;
    private readonly string _pinnedPath;
    private readonly string _postponedPath;
    private readonly ConfigManager _config;
    /// <summary>
    /// All items, in ascending numeric id order, kept by the sort in Load and by appending freshly
    /// numbered items.
    /// </summary>
    private readonly List<ClipItem> _items = new();
    /// <summary>
    /// Ids of pinned items in the order the user arranged them; new pins are appended at the end.
    /// </summary>
    private readonly List<string> _pinnedOrder = new();
    private readonly HashSet<string> _postponedIds = new();
    /// <summary>
    /// Guards _items, _pinnedOrder and _postponedIds; a handler of HistoryChanged runs under it,
    /// and C# locks are reentrant, so that handler may call back in on the same thread.
    /// </summary>
    private readonly object _lock = new();

    public event Action? HistoryChanged;

    /// <summary>
    /// Invoked when the on-screen rendering of items changes (truncated text vs.
    /// fully-expanded text). Underlying file is unchanged, so this only repaints the UI.
    /// </summary>
    public void NotifyDisplaySettingChanged() => HistoryChanged?.Invoke();

    public ClipboardHistoryManager(string baseDir, ConfigManager config)
    {
        _config = config;
        _historyPath = Path.Combine(baseDir, "history.txt");
        _pinnedPath = Path.Combine(baseDir, "pinned.txt");
        _postponedPath = Path.Combine(baseDir, "postponed.txt");
        Load();
    }

    public int Count
    {
        get
        {
            lock (_lock) return _items.Count;
        }
    }

    public int MaxItems => _config.MaxItems;

    // ---------- Persistence ----------

    private void Load()
    {
        // Read pinned order and ids
        if (File.Exists(_pinnedPath))
        {
            // Duplicate ids in the file are kept only at their first position.
            foreach (var line in SafeReadAllLines(_pinnedPath))
            {
                var id = ExtractId(line);
                if (id != null && !_pinnedOrder.Contains(id)) _pinnedOrder.Add(id);
            }
        }
        // Set copy for constant-time lookups while flagging history items below.
        var pinnedSet = new HashSet<string>(_pinnedOrder);

        // Read postponed ids
        if (File.Exists(_postponedPath))
        {
            foreach (var line in SafeReadAllLines(_postponedPath))
            {
                var id = ExtractId(line);
                // Ids in the postponed set are kept even if no clip has them yet; the RemoveWhere
                // at the end of Load drops those.
                if (id != null) _postponedIds.Add(id);
            }
        }

        if (File.Exists(_historyPath))
        {
            foreach (var line in SafeReadAllLines(_historyPath))
            {
                var item = ParseLine(line);
                if (item == null) continue;
                // Each clip's Pinned and Postponed flags are set from the two id files.
                item.Pinned = pinnedSet.Contains(item.Id);
                item.Postponed = _postponedIds.Contains(item.Id);
                _items.Add(item);
            }
        }

        // Sort oldest -> newest by numeric id
        _items.Sort((a, b) => a.IdAsLong.CompareTo(b.IdAsLong));

        // Drop pinned ids that don't exist anymore
        _pinnedOrder.RemoveAll(id => _items.All(i => i.Id != id));
        // These removals change only memory; the id files still hold the stale ids until the next
        // persist rewrites them.
        _postponedIds.RemoveWhere(id => _items.All(i => i.Id != id));
    }

    private static IEnumerable<string> SafeReadAllLines(string path)
    {
        // A file removed since the File.Exists check loads as empty. Any other read failure stops
        // startup, so a file that is there but can't be read now is never overwritten as empty.
        try { return File.ReadAllLines(path, System.Text.Encoding.UTF8); }
        catch (FileNotFoundException) { return Array.Empty<string>(); }
    }

    /// <summary>
    /// Accepts only a bracketed 10-digit id after trimming: "  [0000000042] " gives "0000000042",
    /// while "[42]" or "[0000000042]x" gives null.
    /// </summary>
    private static string? ExtractId(string line)
    {
        // "[0000000123]"
        var s = line.Trim();
        if (!s.StartsWith('[') || !s.EndsWith(']')) return null;
        var inner = s[1..^1];
        if (inner.Length != 10 || !inner.All(char.IsDigit)) return null;
        return inner;
    }

    /// <summary>Line format: [id]|TYPE|payload</summary>
    private ClipItem? ParseLine(string line)
    {
        // Any malformed line, or an exception thrown while decoding, turns into null, so Load just
        // skips that line.
        try
        {
            if (string.IsNullOrWhiteSpace(line)) return null;
            var s = line.TrimEnd('\r', '\n');
            if (!s.StartsWith('[')) return null;
            // With "[0000000123]|TEXT|abc" this is 11, giving idText "0000000123" and rest
            // "|TEXT|abc".
            var closeIdx = s.IndexOf(']');
            if (closeIdx < 0) return null;

            var idText = s.Substring(1, closeIdx - 1);
            if (idText.Length != 10 || !idText.All(char.IsDigit)) return null;

            var rest = s.Substring(closeIdx + 1);
            if (!rest.StartsWith('|')) return null;
            rest = rest.Substring(1);

            // The type ends at the first pipe after the id, so a payload may contain pipes of its
            // own: "TEXT|a|b" gives type "TEXT" and encoded payload "a|b".
            var pipe2 = rest.IndexOf('|');
            if (pipe2 < 0) return null;
            var typeText = rest.Substring(0, pipe2);
            var payloadEnc = rest.Substring(pipe2 + 1);

            // Only TEXT lines load; any other type tag is dropped.
            if (typeText != "TEXT") return null;

            return new ClipItem
            {
                Id = idText,
                Type = ClipType.Text,
                Payload = TextCodec.Decode(payloadEnc)
            };
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Rewrites the whole history file from the current list, one line per item in ascending id
    /// order, in the same format ParseLine reads back.
    /// </summary>
    private void PersistHistory()
    {
        var sb = new System.Text.StringBuilder();
        foreach (var item in _items)
        {
            var enc = TextCodec.Encode(item.Payload);
            sb.Append('[').Append(item.Id).Append(']').Append('|').Append("TEXT").Append('|').Append(enc).Append('\n');
        }

        AtomicWriter.WriteAllTextAtomic(_historyPath, sb.ToString());
    }

    private void PersistPinned()
    {
        var sb = new System.Text.StringBuilder();
        foreach (var id in _pinnedOrder)
        {
            sb.Append('[').Append(id).Append(']').Append('\n');
        }

        AtomicWriter.WriteAllTextAtomic(_pinnedPath, sb.ToString());
    }

    private void PersistPostponed()
    {
        var sb = new System.Text.StringBuilder();
        // Sorted so the file's content doesn't depend on the HashSet's enumeration order.
        foreach (var id in _postponedIds.OrderBy(x => x))
            sb.Append('[').Append(id).Append(']').Append('\n');
        AtomicWriter.WriteAllTextAtomic(_postponedPath, sb.ToString());
    }

    /// <summary>
    /// Advances and saves the counter before the id is used, so a restart never hands out the same
    /// id again. Example: LastId 122 becomes 123 and the id is "0000000123", padded to the 10
    /// digits the parsers require.
    /// </summary>
    private string NextId()
    {
        _config.LastId += 1;
        _config.Save();
        return _config.LastId.ToString("D10");
    }

    // ---------- Add / Delete ----------

    public AddResult AddText(string text)
    {
        lock (_lock)
        {
            // With text saving turned off, nothing is stored and no event is raised.
            if (!_config.SaveText) return AddResult.SkippedDisabledByUser;

            // Exact, case-sensitive string equality: the same text copied again is treated as a
            // duplicate.
            var existing = _items.FirstOrDefault(i => i.Payload == text);
            if (existing != null)
            {
                if (existing.Pinned)
                {
                    // Identical to a pinned item: nothing to do.
                    return AddResult.SkippedDuplicate;
                }
                // Same content as a non pinned item: delete the old one first.
                DeleteInternal(existing);
            }

            // The duplicate was already removed above, so a full history that held it now has
            // room, and nothing else is evicted.
            if (!MakeRoomForNewItem())
                return AddResult.HistoryFullOfPinned;

            var item = new ClipItem
            {
                Id = NextId(),
                Type = ClipType.Text,
                Payload = text
            };
            _items.Add(item);

            PersistHistory();
            // The deleted duplicate may have been in the postponed set, so both id files are
            // rewritten.
            if (existing != null)
            {
                PersistPinned();
                PersistPostponed();
            }

            HistoryChanged?.Invoke();
            return AddResult.Added;
        }
    }

    /// <summary>
    /// Rules:
    /// - If capacity allows, no delete needed.
    /// - If at capacity, delete the oldest non pinned item.
    /// - If everything is pinned and at capacity, cannot add.
    /// </summary>
    private bool MakeRoomForNewItem()
    {
        // Example: with MaxItems 200, 200 items and 3 of them pinned, the unpinned item with the
        // lowest id is removed. With all 200 pinned, the method returns false and AddText reports
        // HistoryFullOfPinned.
        if (_items.Count < _config.MaxItems) return true;
        var oldestNonPinned = _items
            .Where(i => !i.Pinned)
            .OrderBy(i => i.IdAsLong)
            .FirstOrDefault();

        if (oldestNonPinned == null) return false;
        DeleteInternal(oldestNonPinned);
        return true;
    }

    public void SetPinned(string id, bool pinned)
    {
        lock (_lock)
        {
            var item = _items.FirstOrDefault(i => i.Id == id);
            // An unknown id is ignored without saving or raising an event.
            if (item == null) return;
            item.Pinned = pinned;

            if (pinned)
            {
                // The Contains check keeps the pin order free of duplicates when an item is pinned
                // twice.
                if (!_pinnedOrder.Contains(id)) _pinnedOrder.Add(id);
            }
            else
            {
                _pinnedOrder.Remove(id);
            }

            PersistPinned();
            HistoryChanged?.Invoke();
        }
    }

    public void MovePinnedUp(string id)
    {
        lock (_lock)
        {
            var idx = _pinnedOrder.IndexOf(id);
            // idx is -1 for an id that isn't pinned and 0 for the first pin; both are no-ops.
            if (idx <= 0) return;
            (_pinnedOrder[idx - 1], _pinnedOrder[idx]) = (_pinnedOrder[idx], _pinnedOrder[idx - 1]);
            PersistPinned();
            HistoryChanged?.Invoke();
        }
    }

    public void MovePinnedDown(string id)
    {
        lock (_lock)
        {
            var idx = _pinnedOrder.IndexOf(id);
            // An id that isn't pinned, or the last pin, can't move down.
            if (idx < 0 || idx >= _pinnedOrder.Count - 1) return;
            (_pinnedOrder[idx + 1], _pinnedOrder[idx]) = (_pinnedOrder[idx], _pinnedOrder[idx + 1]);
            PersistPinned();
            HistoryChanged?.Invoke();
        }
    }

    public void Delete(string id)
    {
        lock (_lock)
        {
            var item = _items.FirstOrDefault(i => i.Id == id);
            if (item == null) return;
            // DeleteInternal only changes memory, so all three files are rewritten here.
            DeleteInternal(item);
            PersistHistory();
            PersistPinned();
            PersistPostponed();
            HistoryChanged?.Invoke();
        }
    }

    public void SetPostponed(string id, bool postponed)
    {
        lock (_lock)
        {
            var item = _items.FirstOrDefault(i => i.Id == id);
            if (item == null) return;
            item.Postponed = postponed;
            if (postponed) _postponedIds.Add(id);
            else _postponedIds.Remove(id);
            PersistPostponed();
            HistoryChanged?.Invoke();
        }
    }

    /// <summary>
    /// Removes the item from the list and from both id collections so they stay consistent. It
    /// doesn't persist anything or raise an event; callers do both.
    /// </summary>
    private void DeleteInternal(ClipItem item)
    {
        _items.Remove(item);
        _pinnedOrder.Remove(item.Id);
        _postponedIds.Remove(item.Id);
    }

    public void ClearAll()
    {
        lock (_lock)
        {
            // Iterates over a copy because DeleteInternal removes from _items.
            foreach (var i in _items.ToList()) DeleteInternal(i);
            PersistHistory();
            PersistPinned();
            PersistPostponed();
            HistoryChanged?.Invoke();
        }
    }

    // ---------- Read ----------

    /// <summary>Returns ordered items per "show pinned at top" rule. Newest first.</summary>
    public List<ClipItem> GetNewestFirst(int take)
    {
        lock (_lock)
        {
            // Unpinned, unpostponed items, newest first. Pinned items stay out of this sequence
            // even when ShowPinnedInRecent is off, so the Recent list then has no pinned items at
            // all.
            var nonPinned = _items.Where(i => !i.Pinned && !i.Postponed).OrderByDescending(i => i.IdAsLong);
            if (!_config.ShowPinnedInRecent)
            {
                return nonPinned.Take(take).ToList();
            }

            var pinnedItems = _pinnedOrder.Select(id => _items.FirstOrDefault(i => i.Id == id))
                .Where(i => i != null && !i!.Postponed)
                .Cast<ClipItem>();
            // Pins come first, in user order, and count against take. Example: with take 10 and 3
            // visible pins, the result is those 3 followed by the 7 newest other items.
            var combined = pinnedItems.Concat(nonPinned);
            return combined.Take(take).ToList();
        }
    }

    public List<ClipItem> GetPinnedOrdered()
    {
        lock (_lock)
        {
            // Walks the pin order rather than _items, so the user's arrangement is kept; postponed
            // pins are left out, and ids with no item are filtered out before the cast.
            return _pinnedOrder
                .Select(id => _items.FirstOrDefault(i => i.Id == id))
                .Where(i => i != null && !i!.Postponed)
                .Cast<ClipItem>()
                .ToList();
        }
    }

    public List<ClipItem> GetPostponedOrdered()
    {
        lock (_lock)
        {
            return _items
                .Where(i => i.Postponed)
                .OrderByDescending(i => i.IdAsLong)
                .ToList();
        }
    }

    public ClipItem? GetNewest()
    {
        // Relies on the ascending id order of _items; the result may be pinned or postponed.
        lock (_lock) return _items.Count == 0 ? null : _items[^1];
    }

    public enum AddResult
    {
        Added,
        SkippedDuplicate,
        SkippedDisabledByUser,
        /// <summary>
        /// Returned when the history is at capacity and every item is pinned, so nothing can be
        /// evicted.
        /// </summary>
        HistoryFullOfPinned
    }
}
