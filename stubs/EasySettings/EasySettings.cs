// Stand-in for the EasySettings plugin (EasySettings): the settings menu's mod tab holds the
// entries that plugins add, in order; OnInitialized is invoked in its Start, after the plugins'
// Awake, and OnApplySettings when the player presses Apply in the settings menu.
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.Events;

namespace EasySettings
{
    [BepInPlugin("EasySettings", "EasySettings", "1.1.0")]
    public class EasySettingsPlugin : BaseUnityPlugin
    {
        private void Start()
        {
            Settings.OnInitialized.Invoke();
        }
    }

    public static class Settings
    {
        public static UnityEvent OnInitialized { get; } = new UnityEvent();
        public static UnityEvent OnApplySettings { get; } = new UnityEvent();
        public static SettingsTab ModTab { get; } = new SettingsTab();
    }

    public sealed class SettingsTab
    {
        /// <summary>
        /// Each entry's label and its ConfigEntry (none for a header), in order.
        /// </summary>
        public List<(string label, ConfigEntryBase entry)> Entries { get; } = new List<(string label, ConfigEntryBase entry)>();

        public void AddHeader(string label) => Entries.Add((label, null));
        public void AddToggle(string label, ConfigEntry<bool> entry) => Entries.Add((label, entry));
        public void AddKeyButton(string label, ConfigEntry<KeyCode> entry) => Entries.Add((label, entry));

        /// <summary>
        /// The player changes a toggle or a key button: its ConfigEntry takes the value at once.
        /// </summary>
        public void Change(string label, string value)
        {
            Entries.Find(e => e.label == label && e.entry != null).entry.SetSerializedValue(value);
        }
    }
}
