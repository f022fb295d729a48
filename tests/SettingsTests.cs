/*
 * Checks the mod's settings with and without EasySettings. With it, changes in the mod tab to auto
 * apply and the hotkey take effect at once, but the cfg is written only when settings are applied.
 * Without it, the values come from the cfg file and a warning is logged.
 */
using System.IO;
using EasySettings;
using UnityEngine;
using Xunit;

namespace Galmenix.AppearanceOffsets.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void TheModTabsEntriesTakeEffectAtOnceAndApplyingWritesTheCfg()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session();
            Assert.Equal(new[] { "Appearance Offsets", "Auto Apply Offsets", "Offset Menu Hotkey" },
                Settings.ModTab.Entries.ConvertAll(e => e.label));
            // The first entry is a header label with no config entry behind it.
            Assert.Null(Settings.ModTab.Entries[0].entry);
            Settings.ModTab.Change("Auto Apply Offsets", "true");
            Settings.ModTab.Change("Offset Menu Hotkey", "F10");
            s.Press(KeyCode.F9);
            // Once the hotkey is F10, F9 opens nothing.
            Assert.Empty(GUI.Drawn);
            s.Press(KeyCode.F10);
            // Auto apply, switched on through the tab, already hides the Apply button.
            Assert.DoesNotContain("[Apply]", GUI.Drawn);
            Assert.Contains("[Reset]", GUI.Drawn);
            // Tab changes alone leave no cfg on disk until the apply callback runs.
            Assert.False(File.Exists(s.CfgFile));
            Settings.OnApplySettings.Invoke();
            string cfg = File.ReadAllText(s.CfgFile);
            Assert.Contains("Auto Apply Offsets = True", cfg);
            Assert.Contains("Offset Menu Hotkey = F10", cfg);
        }

        [Fact]
        public void WithoutEasySettingsTheCfgIsUsed()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session(cfg: "[General]\nAuto Apply Offsets = true\n", easySettings: false);
            Assert.Contains("[Warning:GALMENIX.AppearanceOffsets] Soft dependency EasySettings was not found.", s.Log);
            Assert.Empty(Settings.ModTab.Entries);
            s.Press(KeyCode.F9);
            Assert.Contains("[Reset]", GUI.Drawn);
            Assert.DoesNotContain("[Apply]", GUI.Drawn);
        }
    }
}
