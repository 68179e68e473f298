/*
 * Defines the bindable hotkey actions, a chord made of modifier flags plus one key, and a settings
 * object that maps action names to chords and saves them as JSON. Load reads the file and falls
 * back to a full default set if the file is missing, deserializes to null or throws. Both Load and
 * Save run EnsureComplete, which fills empty or missing actions (legacy keys first, then defaults)
 * and drops keys not in Catalog. Get and FindConflict work on effective bindings, where an empty
 * chord reads as its default. ModifiersFromKeys and StripModifiers split a WinForms Keys value
 * into the chord's two fields.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ShadowBrowser;

/// <summary>
/// Member names become dictionary keys through KeyOf, so renaming a member loses its saved binding
/// unless the old name is added to LegacyKeysFor.
/// </summary>
internal enum HotkeyAction
{
    ToggleVisibility,
    ClickThrough,
    OpacityDown,
    OpacityUp,
    OpenChatGpt,
    CaptureToClipboard,
    OcrToClipboard,
    SetCaptureRegion,
    OpenSettings
}

/// <summary>
/// One keyboard chord: modifier flags (the ModControl/ModShift/ModAlt/ModWin
/// bits from HotkeySettings) plus one key. Key is stored as the int value of
/// System.Windows.Forms.Keys.
/// </summary>
internal sealed class HotkeyChord
{
    public int Modifiers { get; set; }
    public int Key { get; set; }

    /// <summary>
    /// Kept out of the JSON, so only Modifiers and Key are written; a Key of 0 (Keys.None) marks an
    /// unbound chord.
    /// </summary>
    [JsonIgnore]
    public bool IsEmpty => Key == 0;

    public HotkeyChord()
    {
    }

    public HotkeyChord(int modifiers, Keys key)
    {
        Modifiers = modifiers;
        Key = (int)key;
    }

    /// <summary>
    /// Modifier names always come out as Ctrl, Alt, Shift, Win, whatever the bit values; for
    /// example Modifiers 3 with Keys.T gives "Ctrl + Alt + T".
    /// </summary>
    public string ToDisplayString()
    {
        if (IsEmpty)
        {
            return "(none)";
        }

        var parts = new List<string>();
        if ((Modifiers & HotkeySettings.ModControl) != 0) parts.Add("Ctrl");
        if ((Modifiers & HotkeySettings.ModAlt) != 0) parts.Add("Alt");
        if ((Modifiers & HotkeySettings.ModShift) != 0) parts.Add("Shift");
        if ((Modifiers & HotkeySettings.ModWin) != 0) parts.Add("Win");
        parts.Add(FormatKey((Keys)Key));
        return string.Join(" + ", parts);
    }

    private static string FormatKey(Keys key)
    {
        // Punctuation as readable symbols instead of VK names ("Oem7")
        switch (key)
        {
            case Keys.Oemtilde: return "`";
            case Keys.OemMinus: return "-";
            case Keys.Oemplus: return "=";
            case Keys.OemOpenBrackets: return "[";
            case Keys.Oem6: return "]";
            case Keys.Oem5: return "\\";
            case Keys.OemQuotes: return "'";
            case Keys.Oemcomma: return ",";
            case Keys.OemPeriod: return ".";
            case Keys.OemQuestion: return "/";
            case Keys.Space: return "Space";
            case Keys.Escape: return "Esc";
        }

        // D0–D9 read as plain digits; VK codes 0x30–0x39 equal '0'–'9'
        if (key >= Keys.D0 && key <= Keys.D9)
        {
            // The offset from D0 gives the digit; Keys.D7 minus Keys.D0 is 7, and '0' + 7 is '7'.
            return ((char)('0' + (key - Keys.D0))).ToString();
        }

        // VK codes 0x41–0x5A equal 'A'–'Z'
        if (key >= Keys.A && key <= Keys.Z)
        {
            return key.ToString();
        }

        // F1–F24 are VK 0x70–0x87
        if (key >= Keys.F1 && key <= Keys.F24)
        {
            return key.ToString();
        }

        return key.ToString();
    }
}

/// <summary>
/// User-editable system-wide hotkey bindings (hotkeys.json under the data
/// root). Actions missing from a saved file fall back to their defaults.
/// </summary>
internal sealed class HotkeySettings
{
    /// <summary>
    /// These are the same bit values as the Win32 MOD_ALT, MOD_CONTROL, MOD_SHIFT and MOD_WIN
    /// flags, and they combine by OR; for example, Ctrl+Shift is 6.
    /// </summary>
    public const int ModAlt = 1;
    public const int ModControl = 2;
    public const int ModShift = 4;
    public const int ModWin = 8;

    /// <summary>
    /// CamelCase renames properties only ("bindings", "modifiers", "key"); dictionary keys keep the
    /// enum names because no DictionaryKeyPolicy is set.
    /// </summary>
    internal static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    public Dictionary<string, HotkeyChord> Bindings { get; set; } = new();

    /// <summary>Display order and labels for the settings dialog.</summary>
    public static IReadOnlyList<(HotkeyAction Action, string Label)> Catalog { get; } =
    [
        (HotkeyAction.ToggleVisibility, "Hide / show window"),
        (HotkeyAction.ClickThrough, "Toggle click-through"),
        (HotkeyAction.OpacityDown, "Decrease opacity"),
        (HotkeyAction.OpacityUp, "Increase opacity"),
        (HotkeyAction.OpenChatGpt, "Open ChatGPT"),
        (HotkeyAction.CaptureToClipboard, "Capture area → copy image to clipboard"),
        (HotkeyAction.OcrToClipboard, "Read text in capture area → copy to clipboard"),
        (HotkeyAction.SetCaptureRegion, "Set capture area"),
        (HotkeyAction.OpenSettings, "Open settings")
    ];

    public static HotkeySettings CreateDefault()
    {
        var settings = new HotkeySettings();
        settings.ResetToDefaults();
        return settings;
    }

    public void ResetToDefaults()
    {
        // Replaces the whole dictionary, so legacy and unknown keys are discarded as well.
        Bindings = new Dictionary<string, HotkeyChord>
        {
            [KeyOf(HotkeyAction.ToggleVisibility)] = new(ModAlt, Keys.OemQuotes),
            [KeyOf(HotkeyAction.ClickThrough)] = new(ModAlt, Keys.T),
            [KeyOf(HotkeyAction.OpacityDown)] = new(ModAlt, Keys.OemOpenBrackets),
            [KeyOf(HotkeyAction.OpacityUp)] = new(ModAlt, Keys.Oem6),
            [KeyOf(HotkeyAction.OpenChatGpt)] = new(ModAlt, Keys.G),
            [KeyOf(HotkeyAction.CaptureToClipboard)] = new(ModAlt, Keys.S),
            [KeyOf(HotkeyAction.OcrToClipboard)] = new(ModAlt, Keys.C),
            [KeyOf(HotkeyAction.SetCaptureRegion)] = new(ModAlt, Keys.R),
            [KeyOf(HotkeyAction.OpenSettings)] = new(ModAlt, Keys.OemQuestion)
        };
    }

    public HotkeyChord Get(HotkeyAction action)
    {
        string key = KeyOf(action);
        if (Bindings.TryGetValue(key, out HotkeyChord? chord) && !chord.IsEmpty)
        {
            return chord;
        }

        // Every action has an entry in ResetToDefaults, so this lookup succeeds; a fresh default
        // set is built on each fallback.
        return CreateDefault().Bindings[key];
    }

    public void Set(HotkeyAction action, HotkeyChord chord)
    {
        // Stores the chord without any check; an empty chord stored here reads back through Get as
        // the default, and EnsureComplete replaces it on the next Save.
        Bindings[KeyOf(action)] = chord;
    }

    /// <summary>Display label of another action already using this chord, or null.</summary>
    public string? FindConflict(HotkeyAction action, HotkeyChord chord)
    {
        if (chord.IsEmpty)
        {
            return null;
        }

        // Walks Catalog order, so when several actions share the chord, the first one listed is
        // reported. Get treats an empty binding as its default, so that default can also count as
        // a conflict.
        foreach ((HotkeyAction other, string label) in Catalog)
        {
            if (other == action)
            {
                continue;
            }

            HotkeyChord existing = Get(other);
            if (!existing.IsEmpty && existing.Modifiers == chord.Modifiers && existing.Key == chord.Key)
            {
                return label;
            }
        }

        return null;
    }

    public static string KeyOf(HotkeyAction action) => action.ToString();

    public static string SettingsPath => Path.Combine(AppInfo.DataRoot, "hotkeys.json");

    public static HotkeySettings Load()
    {
        try
        {
            string path = SettingsPath;
            if (!File.Exists(path))
            {
                return CreateDefault();
            }

            // A file holding the JSON literal null gives null here; malformed JSON throws and ends
            // in the catch below.
            HotkeySettings? saved = JsonSerializer.Deserialize<HotkeySettings>(File.ReadAllText(path), JsonOptions);
            if (saved is null)
            {
                return CreateDefault();
            }

            saved.EnsureComplete();
            return saved;
        }
        catch
        {
            return CreateDefault();
        }
    }

    public void Save()
    {
        EnsureComplete();
        string path = SettingsPath;
        // Unlike Load, Save lets IO and serialization exceptions reach the caller.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(this, JsonOptions));
    }

    /// <summary>Fill in actions missing from an older settings file and drop stale keys.</summary>
    private void EnsureComplete()
    {
        // A single default set is built and reused for every missing action in the loop.
        HotkeySettings defaults = CreateDefault();
        foreach ((HotkeyAction action, _) in Catalog)
        {
            string key = KeyOf(action);
            if (!Bindings.ContainsKey(key) || Bindings[key].IsEmpty)
            {
                // A binding saved under an older action name is carried over
                // instead of being replaced by the default.
                if (TakeLegacyBinding(out HotkeyChord legacyChord, LegacyKeysFor(action)))
                {
                    Bindings[key] = legacyChord;
                }
                else
                {
                    Bindings[key] = defaults.Bindings[key];
                }
            }
        }

        var known = Catalog.Select(entry => KeyOf(entry.Action)).ToHashSet(StringComparer.Ordinal);
        // ToList snapshots the stale keys, because removing them from Bindings while enumerating
        // its live key collection would throw.
        foreach (string stale in Bindings.Keys.Where(k => !known.Contains(k)).ToList())
        {
            Bindings.Remove(stale);
        }
    }

    /// <summary>Older setting keys that held this action's binding.</summary>
    private static string[] LegacyKeysFor(HotkeyAction action) => action switch
    {
        HotkeyAction.CaptureToClipboard => new[] { "ScreenshotAndSubmit", "ScreenshotToChatGpt" },
        HotkeyAction.OpenSettings => new[] { "ShowShortcuts" },
        _ => Array.Empty<string>()
    };

    /// <summary>Take the first legacy key that holds a binding, removing it.</summary>
    private bool TakeLegacyBinding(out HotkeyChord chord, params string[] legacyKeys)
    {
        // Array order decides which legacy key wins when several are bound; any other legacy key
        // is left in place and later dropped as stale.
        foreach (string legacy in legacyKeys)
        {
            if (Bindings.TryGetValue(legacy, out HotkeyChord? value) && !value.IsEmpty)
            {
                Bindings.Remove(legacy);
                chord = value;
                return true;
            }
        }

        chord = new HotkeyChord();
        return false;
    }

    /// <summary>
    /// Converts WinForms modifier bits to the Mod* flags; for example, Keys.Control | Keys.Shift
    /// gives 2 | 4 = 6.
    /// </summary>
    public static int ModifiersFromKeys(Keys modifiers)
    {
        int flags = 0;
        if (modifiers.HasFlag(Keys.Control))
        {
            flags |= ModControl;
        }

        if (modifiers.HasFlag(Keys.Alt))
        {
            flags |= ModAlt;
        }

        if (modifiers.HasFlag(Keys.Shift))
        {
            flags |= ModShift;
        }

        if (modifiers.HasFlag(Keys.LWin) || modifiers.HasFlag(Keys.RWin))
        {
            flags |= ModWin;
        }

        return flags;
    }

    /// <summary>
    /// The KeyCode mask keeps the low 16 bits and drops modifier bits; for example, Keys.Control |
    /// Keys.T gives Keys.T.
    /// </summary>
    public static Keys StripModifiers(Keys keyData) => keyData & Keys.KeyCode;
}
