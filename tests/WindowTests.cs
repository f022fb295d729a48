/*
 * Exercises the offsets window through simulated key presses, clicks, typed text and slider drags,
 * reading the drawn labels to tell whether it is open. It covers the hotkey and the camera unlock
 * tied to the window, and the game menus that block it. It also covers the four body-part tabs
 * with six fields each, and the clamping and parsing of typed values. Finally it contrasts live
 * edits with applying them to the offsets file, with and without auto apply.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Galmenix.AppearanceOffsets.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// The window counts as open when its title label is among the drawn labels.
        /// </summary>
        private static bool WindowOpen => GUI.Drawn.Contains("== Appearance Offsets ==");

        [Fact]
        public void F9OpensAndClosesTheWindowAndUnlocksTheCamera()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session();
            s.Press(KeyCode.F9);
            Assert.True(WindowOpen);
            // Opening the window unlocks the camera, and closing it locks the camera again.
            Assert.True(CameraFunction._current._unlockedCamera);
            // Frames without a press keep the window open; only a second press closes it.
            s.Frames(2);
            Assert.True(WindowOpen);
            s.Press(KeyCode.F9);
            Assert.False(WindowOpen);
            Assert.False(CameraFunction._current._unlockedCamera);
        }

        [Fact]
        public void TheHotkeySetInTheCfgOpensTheWindowInstead()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session(cfg: "[General]\nOffset Menu Hotkey = F10\n");
            s.Press(KeyCode.F9);
            Assert.False(WindowOpen);
            s.Press(KeyCode.F10);
            Assert.True(WindowOpen);
        }

        [Fact]
        public void AnOpenMenuBlocksTheHotkeyAndClosesTheWindow()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session();
            // Each action opens or closes one game menu: chat, settings, host console or tab menu.
            var menus = new Action<bool>[]
            {
                open => Player._mainPlayer._inChat = open,
                open => SettingsManager._current._isOpen = open,
                open => HostConsole._current._isOpen = open,
                open => TabMenu._current._isOpen = open,
            };
            // For every menu: while it is open the hotkey does nothing; once it is closed the
            // hotkey opens the window; opening the menu again closes the window within one frame.
            foreach (Action<bool> menu in menus)
            {
                menu(true);
                s.Press(KeyCode.F9);
                Assert.False(WindowOpen);
                menu(false);
                s.Press(KeyCode.F9);
                Assert.True(WindowOpen);
                menu(true);
                s.Frames(1);
                Assert.False(WindowOpen);
                menu(false);
            }
        }

        [Fact]
        public void EachTabsFieldsAndSlidersSetTheirAxis()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session();
            s.Press(KeyCode.F9);
            string[] tabs = { "Breasts", "Belly", "Butt", "Tail" };
            string[] parts = { "Boob", "Belly", "Butt", "Tail" };
            for (int t = 0; t < tabs.Length; t++)
            {
                s.Click(tabs[t]);
                Assert.Contains(parts[t] + " Position", GUI.Drawn);
                Assert.Contains(parts[t] + " Scale", GUI.Drawn);
                for (int field = 1; field <= 6; field++)
                {
                    // Each field gets (tab+1)/10 + field/100, so the second tab's third field gets
                    // 0.23. Fields 1 to 3 are position X to Z, and 4 to 6 are scale X to Z.
                    s.Type(field, ((t + 1) * 0.1f + field * 0.01f).ToString());
                }
            }
            BodyOffsetStruct o = Session.Offsets;
            Session.Near(new Vector3(0.11f, 0.12f, 0.13f), o.boobPositionOffset);
            Session.Near(new Vector3(0.14f, 0.15f, 0.16f), o.boobScaleOffset);
            Session.Near(new Vector3(0.21f, 0.22f, 0.23f), o.bellyPositionOffset);
            Session.Near(new Vector3(0.24f, 0.25f, 0.26f), o.bellyScaleOffset);
            Session.Near(new Vector3(0.31f, 0.32f, 0.33f), o.buttPositionOffset);
            Session.Near(new Vector3(0.34f, 0.35f, 0.36f), o.buttScaleOffset);
            Session.Near(new Vector3(0.41f, 0.42f, 0.43f), o.tailPositionOffset);
            Session.Near(new Vector3(0.44f, 0.45f, 0.46f), o.tailScaleOffset);
        }

        [Fact]
        public void ANumberPastTheRangeIsHeldToItAndTextThatIsNoNumberSetsZero()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session();
            s.Press(KeyCode.F9);
            s.Type(1, "5");
            s.Type(2, "-3");
            // Field 3 is set through its slider rather than by text.
            GUI.Drag(3, 0.7f);
            s.Frames(1);
            // 5 is held to the upper bound 1 and -3 to the lower bound -1, while the slider's 0.7
            // is within range.
            Session.Near(new Vector3(1f, -1f, 0.7f), Session.Offsets.boobPositionOffset);
            // The drawn X row shows the held 1, not the typed 5.
            Assert.Contains("X-Offset:  |1| <1>", GUI.Drawn);
            s.Type(1, "abc");
            // Text that does not parse sets zero, and NaN does too, so no non-finite value reaches
            // the offsets.
            Assert.Equal(0f, Session.Offsets.boobPositionOffset.x);
            s.Type(2, "NaN");
            Assert.Equal(0f, Session.Offsets.boobPositionOffset.y);
        }

        [Fact]
        public void WithoutAutoApplyAnEditShowsAtOnceAndApplyUndoAndResetWork()
        {
            if (Sandbox.Enter(this)) return;
            // The file is seeded with a butt offset of 0.3 so the test can see the loaded value
            // kept by Apply.
            var saved = HelperFunctions.DefaultOffsetStruct();
            saved.buttPositionOffset = new Vector3(0.3f, 0f, 0f);
            string json = JsonUtility.ToJson(HelperFunctions.StructToOffsetFile(saved), true);
            using var s = new Session(offsets: json);
            Vector3 rest = Player._mainPlayer._pVisual._playerRaceModel._boobDynamicBones[0].m_Root.localPosition;
            s.Press(KeyCode.F9);
            s.Type(1, "0.5");
            s.Frames(1);
            // Without auto apply, an edit still moves the bone at once, by 0.005 for the typed
            // 0.5, yet leaves the file exactly as seeded.
            Session.Near(rest + new Vector3(0.005f, 0f, 0f), Player._mainPlayer._pVisual._playerRaceModel._boobDynamicBones[0].m_Root.localPosition);
            Assert.Equal(json, File.ReadAllText(s.OffsetsFile(0)));

            s.Click("Apply");
            BodyOffsetStruct applied = Session.Saved(s.OffsetsFile(0));
            Session.Near(new Vector3(0.5f, 0f, 0f), applied.boobPositionOffset);
            Session.Near(saved.buttPositionOffset, applied.buttPositionOffset);

            s.Type(2, "0.9");
            // Undo returns the live values to originalOffsets and drops the unapplied 0.9.
            s.Click("Undo");
            s.Frames(1);
            Assert.Equal(Mod.Instance.originalOffsets, Session.Offsets);

            s.Click("Reset");
            s.Frames(1);
            Assert.False(HelperFunctions.OffsetStructChanged(HelperFunctions.DefaultOffsetStruct(), Session.Offsets));
            // Reset zeroes the live values but leaves the file alone until Apply.
            Session.Near(new Vector3(0.5f, 0f, 0f), Session.Saved(s.OffsetsFile(0)).boobPositionOffset);
            s.Click("Apply");
            Assert.False(HelperFunctions.OffsetStructChanged(HelperFunctions.DefaultOffsetStruct(), Session.Saved(s.OffsetsFile(0))));
        }

        [Fact]
        public void WithAutoApplyEachChangeIsSavedAtOnceAndResetSavesZeros()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session(cfg: "[General]\nAuto Apply Offsets = true\n");
            s.Press(KeyCode.F9);
            // With auto apply on, the Apply button is not drawn.
            Assert.DoesNotContain("[Apply]", GUI.Drawn);
            s.Type(4, "0.5");
            Session.Near(new Vector3(0.5f, 0f, 0f), Session.Saved(s.OffsetsFile(0)).boobScaleOffset);
            s.Type(4, "0.25");
            Session.Near(new Vector3(0.25f, 0f, 0f), Session.Saved(s.OffsetsFile(0)).boobScaleOffset);
            // Each change is sent as well as saved: the join packet plus two edits make three.
            Assert.Equal(3, s.Sent.Count);
            s.Click("Reset");
            // With auto apply, Reset saves zeros and sends them at once.
            Assert.False(HelperFunctions.OffsetStructChanged(HelperFunctions.DefaultOffsetStruct(), Session.Saved(s.OffsetsFile(0))));
            Assert.Equal("Ayla", s.Sent[3].name);
            Assert.Equal(Vector3.zero, s.Sent[3].boobScaleOffset);
        }
    }
}
