/*
 * Adds an in-game window for editing one player's body-part position and scale offsets, and shares
 * those offsets with other players when the CodeTalker networking plugin is present. The Mod
 * component keeps a list of per-player offset entries and treats entry 0 as the local player.
 * GetPlayerData fills that list as character models appear and loads the local player's saved
 * offsets for the selected save slot. DrawOffsetWindow edits a working copy of the local entry and
 * writes it back either every frame or on Apply, and LateUpdate asks every entry to adjust its
 * bones. CodeYapper sends the local offsets as an OffsetPacket and, on receipt, stores incoming
 * offsets against the matching remote Player.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using Galmenix.AppearanceOffsets.SoftDependencies;
using UnityEngine;
using UnityEngine.Events;
using HarmonyLib;
using System.Collections.Generic;
using BepInEx.Logging;
using System.Runtime.CompilerServices;

namespace Galmenix.AppearanceOffsets
{
    /// <summary>
    /// Plugin entry point, registered with BepInEx under modGUID. EasySettings and CodeTalker are
    /// soft dependencies: the plugin loads without them, and each integration is guarded by an
    /// enabled check in Awake.
    /// </summary>
    [BepInPlugin(modGUID, modName, modVersion)]
    [BepInDependency("EasySettings", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("CodeTalker", BepInDependency.DependencyFlags.SoftDependency)]
    public sealed class Mod : BaseUnityPlugin
    {
        // Constant Variables
        private const string modGUID = "GALMENIX.AppearanceOffsets";
        private const string modName = "Appearance Offsets";
        /// <summary>
        /// Reported to BepInEx through the BepInPlugin attribute.
        /// </summary>
        private const string modVersion = "1.1.1";

        // Harmony for patches
        private static readonly Harmony harmony = new Harmony(modGUID);

        // Logger
        public static ManualLogSource Log = new ManualLogSource(modName);

        // Instance of this Mod (used for singleton)
        public static Mod Instance;

        // Config setup
        private ConfigEntry<bool> AutoApply { get; set; }
        /// <summary>
        /// Bound in Awake; Update reads its Value on every frame, so a rebind takes effect
        /// immediately.
        /// </summary>
        private ConfigEntry<KeyCode> OffsetMenuHotKey { get; set; }

        /// <summary>
        /// Players whose next offset packet should trigger a reply. When ReceivePacket gets offsets
        /// from one of them, it starts SendPlayerData for the local player and removes that entry.
        /// </summary>
        public  List<Player> waitForPing { get; set; } = new List<Player>();

        /// <summary>
        /// Offset entries for every tracked player. DrawOffsetWindow, SendPing and GetPlayerData
        /// all read index 0 as the local player, so GetPlayerData inserts that entry there. Update
        /// removes any entry whose isFound is false.
        /// </summary>
        public  List<PlayerOffsets> Players { get; set; } = new List<PlayerOffsets>();

        /// <summary>
        /// Loads offsets by save-file index and saves the local entry whenever BoneAdjuster reports
        /// a change.
        /// </summary>
        public OffsetProfileManager offsetProfile { get; set; }

        /// <summary>
        /// Snapshot of the local player's offsets taken right after they are loaded from the
        /// profile. The Undo button restores it.
        /// </summary>
        public BodyOffsetStruct originalOffsets { get; set; }

        public Vector3 originalTailPos { get; set; }
        public Vector3 originalTailScale { get; set; }

        /// <summary>
        /// Whether the offset window is shown. Toggled by the hotkey and forced off when chat or
        /// another menu opens.
        /// </summary>
        private bool openOffsetWindow = false;

        // Player GUI Boob Variables
        private string oldBoobPX = "0.0";
        /// <summary>
        /// These strings, one per axis of each section, hold the text shown in each field between
        /// frames. DrawOffsetWindow compares freshly typed text with them to detect an edit, then
        /// overwrites them with the resulting slider value.
        /// </summary>
        private string oldBoobPY = "0.0";
        private string oldBoobPZ = "0.0";
        private string oldBoobSX = "0.0";
        private string oldBoobSY = "0.0";
        private string oldBoobSZ = "0.0";

        // Player GUI Butt Variables
        private string oldButtPX = "0.0";
        private string oldButtPY = "0.0";
        private string oldButtPZ = "0.0";
        private string oldButtSX = "0.0";
        private string oldButtSY = "0.0";
        private string oldButtSZ = "0.0";

        // Player GUI Belly Variables
        private string oldBellyPX = "0.0";
        private string oldBellyPY = "0.0";
        private string oldBellyPZ = "0.0";
        private string oldBellySX = "0.0";
        private string oldBellySY = "0.0";
        private string oldBellySZ = "0.0";

        // Player GUI Tail Variables
        private string oldTailPX = "0.0";
        private string oldTailPY = "0.0";
        private string oldTailPZ = "0.0";
        private string oldTailSX = "0.0";
        private string oldTailSY = "0.0";
        private string oldTailSZ = "0.0";

        // Offset Window Variables
        private Rect offsetRect = new Rect(10, 10, 300, 900);
        /// <summary>
        /// Window id passed to GUI.Window. Next's upper bound is exclusive, so the id falls in 300
        /// to 398.
        /// </summary>
        private readonly int offsetId = new System.Random().Next(300, 399);
        private UnityEngine.Vector2 scrollPosition = Vector2.zero;
        /// <summary>
        /// Selected category tab. It persists across frames, so the window reopens on the last tab
        /// viewed.
        /// </summary>
        private WindowDisplay windowDisplay = WindowDisplay.Breasts;

        /// <summary>
        /// Loads config, sets up soft dependencies and applies patches.
        /// </summary>
        public void Awake()
        {
            // Setting instance to this mod object.
            if (Instance == null)
            {
                // Only the first plugin object becomes Instance; any later Awake keeps the
                // existing one.
                Instance = this;
            }

            // Logging
            Log = BepInEx.Logging.Logger.CreateLogSource(modGUID);
            // Log now points at the BepInEx-registered source, replacing the placeholder assigned
            // at field initialisation.
            Log.LogInfo("Now loading Appearance Offsets...");

            // Defaults to off. In that mode edits stay local until the Apply button is pressed.
            AutoApply = Config.Bind(
                "General",
                "Auto Apply Offsets",
                false,
                new ConfigDescription("Will automatically apply offsets and update them to server")
            );

            // Defaults to F9. Update checks it with GetKeyDown, so holding the key toggles the
            // window only once.
            OffsetMenuHotKey = Config.Bind(
                "General",
                "Offset Menu Hotkey",
                KeyCode.F9,
                new ConfigDescription("The button that will open the Offset Menu")
            );

            // Offsets live in <config>/AppearanceOffsets/, one file per save slot.
            offsetProfile = new OffsetProfileManager(Paths.ConfigPath);

            // EasySettings entries are added from its OnInitialized event rather than immediately,
            // because its settings UI has to exist before a header, toggle or key button can be
            // attached.
            if(SoftDependencies.EasySettingsCompatibility.enabled)
            {
                SoftDependencies.EasySettingsCompatibility.OnInitialized.AddListener(delegate
                {
                    SoftDependencies.EasySettingsCompatibility.AddHeader(modName);
                    SoftDependencies.EasySettingsCompatibility.AddToggle("Auto Apply Offsets", AutoApply);
                    SoftDependencies.EasySettingsCompatibility.AddKeyButton("Offset Menu Hotkey", OffsetMenuHotKey);
                            
                });

                SoftDependencies.EasySettingsCompatibility.OnApplySettings.AddListener(delegate
                {
                    // Writes both config entries to disk when the player confirms in the
                    // EasySettings menu.
                    Config.Save();
                });
            }

            // The enabled getter looks up CodeTalker in the BepInEx chainloader the first time it
            // is read and caches the result.
            if(SoftDependencies.CodeYapper.enabled)
            {
                SoftDependencies.CodeYapper.RegisterListeners();
            }
            
            Log.LogInfo("Patching...");

            // Harmony Patches
            harmony.PatchAll();

            // Logged once PatchAll returns without throwing.
            Log.LogInfo("Patched!");
        }

        private static void OnConfigChanged(object sender, EventArgs e)
        {
            if (!(e is SettingChangedEventArgs settingChangedEventArgs)) return;
            if (Player._mainPlayer == null) return;
            if(Player._mainPlayer._currentGameCondition == GameCondition._inGame)
            {
            
            }
        }

        /// <summary>
        /// Opens Offset menu
        /// </summary>
        public void Update()
        {	
            // Nothing happens until at least one player entry exists, so the hotkey does nothing
            // on menus or before models load.
            if(Players.Count == 0)return;
            if (Player._mainPlayer == null) return;
            if(Player._mainPlayer._currentGameCondition == GameCondition._inGame)
            {
                // The hotkey is ignored while chat, the settings menu, the host console or the tab
                // menu is open, so typing F9 in chat cannot toggle the window.
                if(Input.GetKeyDown(OffsetMenuHotKey.Value) && !Player._mainPlayer._inChat && !SettingsManager._current._isOpen && !HostConsole._current._isOpen && !TabMenu._current._isOpen)
                {
                    openOffsetWindow = !openOffsetWindow;
                    if(openOffsetWindow)
                    {
                        // Sets the camera's _unlockedCamera flag while the window is shown, and
                        // clears it again when the hotkey closes the window.
                        CameraFunction._current._unlockedCamera = true;
                    }
                    else
                    {
                        CameraFunction._current._unlockedCamera = false;
                    }
                }

                // Closes the window if chat, settings or the console opens afterwards. The
                // tab-menu term is redundant with the trailing openOffsetWindow check but
                // harmless.
                if((Player._mainPlayer._inChat || SettingsManager._current._isOpen || HostConsole._current._isOpen || (TabMenu._current._isOpen && openOffsetWindow)) && openOffsetWindow)
                {
                    openOffsetWindow = false;
                    CameraFunction._current._unlockedCamera = false;
                }

                if (Input.GetKeyDown(KeyCode.Semicolon)) // Just for debugging purposes, prints all "booty" offsets
                {
                    foreach (PlayerOffsets p in Players)
                    {
                        Log.LogInfo($"{p.name} Butt Pos: {p.OffsetStruct.buttPositionOffset}");
                    }
                }

                // Cleans list of null players
                if(Players.Count > 0)
                {
                    // Drops entries whose isFound is false. Because the local player is assumed to
                    // be at index 0, removing entries reorders what index 0 refers to.
                    Players.RemoveAll(o => !o.isFound);
                }
            }
        }

        /// <summary>
        /// Creates GUI window for offset menu
        /// </summary>
        private void OnGUI()
        {
            // Same guards as Update, plus the open flag. Immediate-mode GUI is only drawn while
            // every condition holds.
            if(Players.Count == 0) return;
            if (Player._mainPlayer == null) return;
            if(Player._mainPlayer._currentGameCondition != GameCondition._inGame) return;
            if(!openOffsetWindow) return;

            // The rectangle is rebuilt every GUI pass with a width tied to the screen. For
            // example, a 1920-pixel-wide screen gives 1920 / 3.25 ≈ 590.8 pixels, and the height
            // is fixed at 340.
            offsetRect = new UnityEngine.Rect(10, 10, Screen.width/3.25f, 340);
            // Unity calls DrawOffsetWindow back with offsetId for each GUI event this frame.
            // Layout and repaint passes both run the drawing code.
            GUI.Window(offsetId, offsetRect, DrawOffsetWindow, modName);
            
        }

        /// <summary>
        /// Solidifies Boob, Butt, and Tail Offsets for player data
        /// </summary>
        public void LateUpdate()
        {
            // LateUpdate runs after every Update and after Unity's animation step in the same
            // frame, so whatever AdjustBones writes is applied on top of that frame's animated
            // pose.
            if(Players.Count == 0)return;

            foreach(var player in Players)
            {
                // Every tracked player is adjusted, including remote players whose offsets arrived
                // through ReceivePacket.
                player.AdjustBones();
            }
        }

        /// <summary>
        /// Displays offset window
        /// </summary>
        /// <param name="id"></param>
        private void DrawOffsetWindow(int id)
        {
            
            // Getting local offset struct for changes
            var oStruct = Players[0]._offsetStruct;
            // Holds the value read before any slider runs. In auto-apply mode it is compared with
            // oStruct at the end to decide whether anything changed this pass.
            var oldStruct = oStruct;

            // The styles are recreated on every call because GUI.skin is only valid inside GUI
            // callbacks.
            GUIStyle categoryButtonStyle = new GUIStyle(GUI.skin.button)
            {
                name = "Offset Category Button",
                fontSize = 16,
                fontStyle = FontStyle.Bold,
                padding = new RectOffset(2, 2, 5, 5)
            };
            GUIStyle applyButtonStyle = new GUIStyle(GUI.skin.button)
            {
                name = "Confirm Button",
                fontStyle = FontStyle.Bold
            };
            GUIStyle InputCategoryLabelStyle = new GUIStyle(GUI.skin.label)
            {
                name = "Category Label",
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleCenter
            };

            var InputLabel = new GUIStyle(GUI.skin.label)
            {
                name = "Input Label",
                fontStyle = FontStyle.Bold
            };

            // The four tab buttons only change windowDisplay. The switch below then draws just the
            // selected section's six rows.
            GUILayout.BeginHorizontal();
            if(GUILayout.Button("Breasts", categoryButtonStyle))
                windowDisplay = WindowDisplay.Breasts;
            if(GUILayout.Button("Belly", categoryButtonStyle))
                windowDisplay = WindowDisplay.Belly;
            if(GUILayout.Button("Butt", categoryButtonStyle))
                windowDisplay = WindowDisplay.Butt;
            if(GUILayout.Button("Tail", categoryButtonStyle))
                windowDisplay = WindowDisplay.Tail;
            GUILayout.EndHorizontal();

            /* Boob Offsets */
            switch(windowDisplay)
            {
                // Each row below follows one pattern: a label, a text field seeded with the
                // previous value's text, and a slider from -1 to 1 that writes the chosen value
                // back into oStruct.
                case WindowDisplay.Breasts:
                    GUILayout.Label("Boob Position", InputCategoryLabelStyle);
                            
                        GUILayout.BeginHorizontal();
                            GUILayout.Label("X-Offset: ", InputLabel, GUILayout.Width(55));
                            // A zero float renders as "0", so the text is normalised to "0.0" to
                            // keep the field showing a decimal value.
                            if(oldBoobPX == "0") oldBoobPX = "0.0";
                            var newBoobPX = GUILayout.TextField(oldBoobPX, GUILayout.Width(110));
                            // Text that fails to parse leaves efBoobPX at 0. For example, typing a
                            // lone "-" to start a negative number sets this axis to 0 on that
                            // frame.
                            float.TryParse(newBoobPX, out var efBoobPX);
                            // If the typed number differs from the previous text, the slider is
                            // seeded with the typed number; otherwise it is seeded from the
                            // struct, so dragging still works. For example, old "0.25" retyped as
                            // "0.5" gives 0.25 != 0.5, the slider receives 0.5, and the axis
                            // becomes 0.5.
                            oStruct.boobPositionOffset.x = float.Parse(oldBoobPX) != efBoobPX
                            ? GUILayout.HorizontalSlider(efBoobPX, -1, 1)
                            : GUILayout.HorizontalSlider(oStruct.boobPositionOffset.x, -1, 1);
                            if(float.IsNaN(oStruct.boobPositionOffset.x)) oStruct.boobPositionOffset.x = 0;
                            // Storing the slider result as text makes the next frame treat it as
                            // unchanged, so only a new keystroke or drag alters the axis.
                            oldBoobPX = oStruct.boobPositionOffset.x.ToString();
                        GUILayout.EndHorizontal();

                        GUILayout.BeginHorizontal();
                            GUILayout.Label("Y-Offset: ", InputLabel,  GUILayout.Width(55));
                            if(oldBoobPY == "0") oldBoobPY = "0.0";
                            var newBoobPY = GUILayout.TextField(oldBoobPY, GUILayout.Width(110));
                            float.TryParse(newBoobPY, out var efBoobPY);
                            // Same text-or-slider choice as the X row, applied to the Y component
                            // of the boob position.
                            oStruct.boobPositionOffset.y = float.Parse(oldBoobPY) != efBoobPY
                            ? GUILayout.HorizontalSlider(efBoobPY, -1, 1)
                            : GUILayout.HorizontalSlider(oStruct.boobPositionOffset.y, -1, 1);
                            if(float.IsNaN(oStruct.boobPositionOffset.y)) oStruct.boobPositionOffset.y = 0;
                            oldBoobPY = oStruct.boobPositionOffset.y.ToString();
                        GUILayout.EndHorizontal();

                        GUILayout.BeginHorizontal();
                            GUILayout.Label("Z-Offset: ", InputLabel,  GUILayout.Width(55));
                            if(oldBoobPZ == "0") oldBoobPZ = "0.0";
                            var newBoobPZ = GUILayout.TextField(oldBoobPZ, GUILayout.Width(110));
                            float.TryParse(newBoobPZ, out var efBoobPZ);
                            oStruct.boobPositionOffset.z = float.Parse(oldBoobPZ) != efBoobPZ
                            ? GUILayout.HorizontalSlider(efBoobPZ, -1, 1)
                            : GUILayout.HorizontalSlider(oStruct.boobPositionOffset.z, -1, 1);
                            if(float.IsNaN(oStruct.boobPositionOffset.z)) oStruct.boobPositionOffset.z = 0;
                            oldBoobPZ = oStruct.boobPositionOffset.z.ToString();
                        GUILayout.EndHorizontal();

                        GUILayout.Space(2);
                            
                        // The scale rows use the same -1 to 1 slider range as the position rows,
                        // storing the offset itself, not an absolute scale.
                        GUILayout.Label("Boob Scale", InputCategoryLabelStyle);

                        GUILayout.BeginHorizontal();
                            GUILayout.Label("X-Offset: ", InputLabel, GUILayout.Width(55));
                            if(oldBoobSX == "0") oldBoobSX = "0.0";
                            var newBoobSX = GUILayout.TextField(oldBoobSX, GUILayout.Width(110));
                            float.TryParse(newBoobSX, out var efBoobSX);
                            oStruct.boobScaleOffset.x = float.Parse(oldBoobSX) != efBoobSX
                            ? GUILayout.HorizontalSlider(efBoobSX, -1, 1)
                            : GUILayout.HorizontalSlider(oStruct.boobScaleOffset.x, -1, 1);
                            if(float.IsNaN(oStruct.boobScaleOffset.x)) oStruct.boobScaleOffset.x = 0;
                            oldBoobSX = oStruct.boobScaleOffset.x.ToString();
                        GUILayout.EndHorizontal();

                        GUILayout.BeginHorizontal();
                            GUILayout.Label("Y-Offset: ", InputLabel, GUILayout.Width(55));
                            if(oldBoobSY == "0") oldBoobSY = "0.0";
                            var newBoobSY = GUILayout.TextField(oldBoobSY, GUILayout.Width(110));
                            float.TryParse(newBoobSY, out var efBoobSY);
                            // Typed and dragged values for this axis are handled exactly like the
                            // position rows above.
                            oStruct.boobScaleOffset.y = float.Parse(oldBoobSY) != efBoobSY
                            ? GUILayout.HorizontalSlider(efBoobSY, -1, 1)
                            : GUILayout.HorizontalSlider(oStruct.boobScaleOffset.y, -1, 1);
                            if(float.IsNaN(oStruct.boobScaleOffset.y)) oStruct.boobScaleOffset.y = 0;
                            oldBoobSY = oStruct.boobScaleOffset.y.ToString();
                        GUILayout.EndHorizontal();

                        GUILayout.BeginHorizontal();
                            GUILayout.Label("Z-Offset: ", InputLabel, GUILayout.Width(55));
                            if(oldBoobSZ == "0") oldBoobSZ = "0.0";
                            var newBoobSZ = GUILayout.TextField(oldBoobSZ, GUILayout.Width(110));
                            float.TryParse(newBoobSZ, out var efBoobSZ);
                            oStruct.boobScaleOffset.z = float.Parse(oldBoobSZ) != efBoobSZ
                            ? GUILayout.HorizontalSlider(efBoobSZ, -1, 1)
                            : GUILayout.HorizontalSlider(oStruct.boobScaleOffset.z, -1, 1);
                            if(float.IsNaN(oStruct.boobScaleOffset.z)) oStruct.boobScaleOffset.z = 0;
                            oldBoobSZ = oStruct.boobScaleOffset.z.ToString();
                        GUILayout.EndHorizontal();
                        // The Space calls separate the sections vertically and do not change any
                        // values.
                        GUILayout.Space(5);
                    break;
                // The belly section repeats the row pattern on bellyPositionOffset and
                // bellyScaleOffset, with its own text buffers so each tab remembers its own field
                // text.
                case WindowDisplay.Belly:
                    /* Belly Offsets */
                    GUILayout.Label("Belly Position", InputCategoryLabelStyle);
                            
                        GUILayout.BeginHorizontal();
                            GUILayout.Label("X-Offset: ", InputLabel, GUILayout.Width(55));
                            if(oldBellyPX == "0") oldBellyPX = "0.0";
                            var newBellyPX = GUILayout.TextField(oldBellyPX, GUILayout.Width(110));
                            float.TryParse(newBellyPX, out var efBellyPX);
                            // Same comparison as the boob rows. An edit shows up only when the
                            // parsed field differs from the stored previous text.
                            oStruct.bellyPositionOffset.x = float.Parse(oldBellyPX) != efBellyPX
                            ? GUILayout.HorizontalSlider(efBellyPX, -1, 1)
                            : GUILayout.HorizontalSlider(oStruct.bellyPositionOffset.x, -1, 1);
                            if(float.IsNaN(oStruct.bellyPositionOffset.x)) oStruct.bellyPositionOffset.x = 0;
                            oldBellyPX = oStruct.bellyPositionOffset.x.ToString();
                        GUILayout.EndHorizontal();

                        GUILayout.BeginHorizontal();
                            GUILayout.Label("Y-Offset: ", InputLabel,  GUILayout.Width(55));
                            if(oldBellyPY == "0") oldBellyPY = "0.0";
                            var newBellyPY = GUILayout.TextField(oldBellyPY, GUILayout.Width(110));
                            float.TryParse(newBellyPY, out var efBellyPY);
                            oStruct.bellyPositionOffset.y = float.Parse(oldBellyPY) != efBellyPY
                            ? GUILayout.HorizontalSlider(efBellyPY, -1, 1)
                            : GUILayout.HorizontalSlider(oStruct.bellyPositionOffset.y, -1, 1);
                            if(float.IsNaN(oStruct.bellyPositionOffset.y)) oStruct.bellyPositionOffset.y = 0;
                            oldBellyPY = oStruct.bellyPositionOffset.y.ToString();
                        GUILayout.EndHorizontal();

                        GUILayout.BeginHorizontal();
                            GUILayout.Label("Z-Offset: ", InputLabel, GUILayout.Width(55));
                            if(oldBellyPZ == "0") oldBellyPZ = "0.0";
                            var newBellyPZ = GUILayout.TextField(oldBellyPZ, GUILayout.Width(110));
                            float.TryParse(newBellyPZ, out var efBellyPZ);
                            oStruct.bellyPositionOffset.z = float.Parse(oldBellyPZ) != efBellyPZ
                            ? GUILayout.HorizontalSlider(efBellyPZ, -1, 1)
                            : GUILayout.HorizontalSlider(oStruct.bellyPositionOffset.z, -1, 1);
                            if(float.IsNaN(oStruct.bellyPositionOffset.z)) oStruct.bellyPositionOffset.z = 0;
                            oldBellyPZ = oStruct.bellyPositionOffset.z.ToString();
                        GUILayout.EndHorizontal();

                        GUILayout.Space(2);

                        GUILayout.Label("Belly Scale", InputCategoryLabelStyle);

                        GUILayout.BeginHorizontal();
                            GUILayout.Label("X-Offset: ", InputLabel, GUILayout.Width(55));
                            if(oldBellySX == "0") oldBellySX = "0.0";
                            var newBellySX = GUILayout.TextField(oldBellySX, GUILayout.Width(110));
                            float.TryParse(newBellySX, out var efBellySX);
                            // Belly scale X follows the same text-versus-slider decision as every
                            // other axis.
                            oStruct.bellyScaleOffset.x = float.Parse(oldBellySX) != efBellySX
                            ? GUILayout.HorizontalSlider(efBellySX, -1, 1)
                            : GUILayout.HorizontalSlider(oStruct.bellyScaleOffset.x, -1, 1);
                            if(float.IsNaN(oStruct.bellyScaleOffset.x)) oStruct.bellyScaleOffset.x = 0;
                            oldBellySX = oStruct.bellyScaleOffset.x.ToString();
                        GUILayout.EndHorizontal();

                        GUILayout.BeginHorizontal();
                            GUILayout.Label("Y-Offset: ", InputLabel, GUILayout.Width(55));
                            if(oldBellySY == "0") oldBellySY = "0.0";
                            var newBellySY = GUILayout.TextField(oldBellySY, GUILayout.Width(110));
                            float.TryParse(newBellySY, out var efBellySY);
                            oStruct.bellyScaleOffset.y = float.Parse(oldBellySY) != efBellySY
                            ? GUILayout.HorizontalSlider(efBellySY, -1, 1)
                            : GUILayout.HorizontalSlider(oStruct.bellyScaleOffset.y, -1, 1);
                            if(float.IsNaN(oStruct.bellyScaleOffset.y)) oStruct.bellyScaleOffset.y = 0;
                            oldBellySY = oStruct.bellyScaleOffset.y.ToString();
                        GUILayout.EndHorizontal();

                        GUILayout.BeginHorizontal();
                            GUILayout.Label("Z-Offset: ", InputLabel, GUILayout.Width(55));
                            if(oldBellySZ == "0") oldBellySZ = "0.0";
                            var newBellySZ = GUILayout.TextField(oldBellySZ, GUILayout.Width(110));
                            float.TryParse(newBellySZ, out var efBellySZ);
                            oStruct.bellyScaleOffset.z = float.Parse(oldBellySZ) != efBellySZ
                            ? GUILayout.HorizontalSlider(efBellySZ, -1, 1)
                            : GUILayout.HorizontalSlider(oStruct.bellyScaleOffset.z, -1, 1);
                            if(float.IsNaN(oStruct.bellyScaleOffset.z)) oStruct.bellyScaleOffset.z = 0;
                            oldBellySZ = oStruct.bellyScaleOffset.z.ToString();
                        GUILayout.EndHorizontal();

                        GUILayout.Space(5);
                    break;
                // The butt section applies the identical pattern to buttPositionOffset and
                // buttScaleOffset.
                case WindowDisplay.Butt:
                    /* Butt Offsets */
                    GUILayout.Label("Butt Position", InputCategoryLabelStyle);
                            
                        GUILayout.BeginHorizontal();
                            GUILayout.Label("X-Offset: ", InputLabel, GUILayout.Width(55));
                            if(oldButtPX == "0") oldButtPX = "0.0";
                            var newButtPX = GUILayout.TextField(oldButtPX, GUILayout.Width(110));
                            float.TryParse(newButtPX, out var efButtPX);
                            // A typed value seeds the slider only when it differs from the parsed
                            // previous text.
                            oStruct.buttPositionOffset.x = float.Parse(oldButtPX) != efButtPX
                            ? GUILayout.HorizontalSlider(efButtPX, -1, 1)
                            : GUILayout.HorizontalSlider(oStruct.buttPositionOffset.x, -1, 1);
                            if(float.IsNaN(oStruct.buttPositionOffset.x)) oStruct.buttPositionOffset.x = 0;
                            oldButtPX = oStruct.buttPositionOffset.x.ToString();
                        GUILayout.EndHorizontal();

                        GUILayout.BeginHorizontal();
                            GUILayout.Label("Y-Offset: ", InputLabel,  GUILayout.Width(55));
                            if(oldButtPY == "0") oldButtPY = "0.0";
                            var newButtPY = GUILayout.TextField(oldButtPY, GUILayout.Width(110));
                            float.TryParse(newButtPY, out var efButtPY);
                            oStruct.buttPositionOffset.y = float.Parse(oldButtPY) != efButtPY
                            ? GUILayout.HorizontalSlider(efButtPY, -1, 1)
                            : GUILayout.HorizontalSlider(oStruct.buttPositionOffset.y, -1, 1);
                            if(float.IsNaN(oStruct.buttPositionOffset.y)) oStruct.buttPositionOffset.y = 0;
                            oldButtPY = oStruct.buttPositionOffset.y.ToString();
                        GUILayout.EndHorizontal();

                        GUILayout.BeginHorizontal();
                            GUILayout.Label("Z-Offset: ", InputLabel, GUILayout.Width(55));
                            if(oldButtPZ == "0") oldButtPZ = "0.0";
                            var newButtPZ = GUILayout.TextField(oldButtPZ, GUILayout.Width(110));
                            float.TryParse(newButtPZ, out var efButtPZ);
                            oStruct.buttPositionOffset.z = float.Parse(oldButtPZ) != efButtPZ
                            ? GUILayout.HorizontalSlider(efButtPZ, -1, 1)
                            : GUILayout.HorizontalSlider(oStruct.buttPositionOffset.z, -1, 1);
                            if(float.IsNaN(oStruct.buttPositionOffset.z)) oStruct.buttPositionOffset.z = 0;
                            oldButtPZ = oStruct.buttPositionOffset.z.ToString();
                        GUILayout.EndHorizontal();

                        GUILayout.Space(2);

                        GUILayout.Label("Butt Scale", InputCategoryLabelStyle);

                        GUILayout.BeginHorizontal();
                            GUILayout.Label("X-Offset: ", InputLabel, GUILayout.Width(55));
                            if(oldButtSX == "0") oldButtSX = "0.0";
                            var newButtSX = GUILayout.TextField(oldButtSX, GUILayout.Width(110));
                            float.TryParse(newButtSX, out var efButtSX);
                            // Butt scale X works like the position rows, with results kept between
                            // -1 and 1 by the slider.
                            oStruct.buttScaleOffset.x = float.Parse(oldButtSX) != efButtSX
                            ? GUILayout.HorizontalSlider(efButtSX, -1, 1)
                            : GUILayout.HorizontalSlider(oStruct.buttScaleOffset.x, -1, 1);
                            if(float.IsNaN(oStruct.buttScaleOffset.x)) oStruct.buttScaleOffset.x = 0;
                            oldButtSX = oStruct.buttScaleOffset.x.ToString();
                        GUILayout.EndHorizontal();

                        GUILayout.BeginHorizontal();
                            GUILayout.Label("Y-Offset: ", InputLabel, GUILayout.Width(55));
                            if(oldButtSY == "0") oldButtSY = "0.0";
                            var newButtSY = GUILayout.TextField(oldButtSY, GUILayout.Width(110));
                            float.TryParse(newButtSY, out var efButtSY);
                            oStruct.buttScaleOffset.y = float.Parse(oldButtSY) != efButtSY
                            ? GUILayout.HorizontalSlider(efButtSY, -1, 1)
                            : GUILayout.HorizontalSlider(oStruct.buttScaleOffset.y, -1, 1);
                            if(float.IsNaN(oStruct.buttScaleOffset.y)) oStruct.buttScaleOffset.y = 0;
                            oldButtSY = oStruct.buttScaleOffset.y.ToString();
                        GUILayout.EndHorizontal();

                        GUILayout.BeginHorizontal();
                            GUILayout.Label("Z-Offset: ", InputLabel, GUILayout.Width(55));
                            if(oldButtSZ == "0") oldButtSZ = "0.0";
                            var newButtSZ = GUILayout.TextField(oldButtSZ, GUILayout.Width(110));
                            float.TryParse(newButtSZ, out var efButtSZ);
                            oStruct.buttScaleOffset.z = float.Parse(oldButtSZ) != efButtSZ
                            ? GUILayout.HorizontalSlider(efButtSZ, -1, 1)
                            : GUILayout.HorizontalSlider(oStruct.buttScaleOffset.z, -1, 1);
                            if(float.IsNaN(oStruct.buttScaleOffset.z)) oStruct.buttScaleOffset.z = 0;
                            oldButtSZ = oStruct.buttScaleOffset.z.ToString();
                        GUILayout.EndHorizontal();

                        GUILayout.Space(5);
                    break;
                // The tail section applies the pattern to tailPositionOffset and tailScaleOffset.
                case WindowDisplay.Tail:
                    GUILayout.Label("Tail Position", InputCategoryLabelStyle);
                            
                        GUILayout.BeginHorizontal();
                            GUILayout.Label("X-Offset: ", InputLabel, GUILayout.Width(55));
                            if(oldTailPX == "0") oldTailPX = "0.0";
                            var newTailPX = GUILayout.TextField(oldTailPX, GUILayout.Width(110));
                            float.TryParse(newTailPX, out var efTailPX);
                            // Tail position X uses the same typed-or-dragged choice.
                            oStruct.tailPositionOffset.x = float.Parse(oldTailPX) != efTailPX
                            ? GUILayout.HorizontalSlider(efTailPX, -1, 1)
                            : GUILayout.HorizontalSlider(oStruct.tailPositionOffset.x, -1, 1);
                            if(float.IsNaN(oStruct.tailPositionOffset.x)) oStruct.tailPositionOffset.x = 0;
                            oldTailPX = oStruct.tailPositionOffset.x.ToString();
                        GUILayout.EndHorizontal();

                        GUILayout.BeginHorizontal();
                            GUILayout.Label("Y-Offset: ", InputLabel,  GUILayout.Width(55));
                            if(oldTailPY == "0") oldTailPY = "0.0";
                            var newTailPY = GUILayout.TextField(oldTailPY, GUILayout.Width(110));
                            float.TryParse(newTailPY, out var efTailPY);
                            oStruct.tailPositionOffset.y = float.Parse(oldTailPY) != efTailPY
                            ? GUILayout.HorizontalSlider(efTailPY, -1, 1)
                            : GUILayout.HorizontalSlider(oStruct.tailPositionOffset.y, -1, 1);
                            if(float.IsNaN(oStruct.tailPositionOffset.y)) oStruct.tailPositionOffset.y = 0;
                            oldTailPY = oStruct.tailPositionOffset.y.ToString();
                        GUILayout.EndHorizontal();

                        GUILayout.BeginHorizontal();
                            GUILayout.Label("Z-Offset: ", InputLabel, GUILayout.Width(55));
                            if(oldTailPZ == "0") oldTailPZ = "0.0";
                            var newTailPZ = GUILayout.TextField(oldTailPZ, GUILayout.Width(110));
                            float.TryParse(newTailPZ, out var efTailPZ);
                            oStruct.tailPositionOffset.z = float.Parse(oldTailPZ) != efTailPZ
                            ? GUILayout.HorizontalSlider(efTailPZ, -1, 1)
                            : GUILayout.HorizontalSlider(oStruct.tailPositionOffset.z, -1, 1);
                            if(float.IsNaN(oStruct.tailPositionOffset.z)) oStruct.tailPositionOffset.z = 0;
                            oldTailPZ = oStruct.tailPositionOffset.z.ToString();
                        GUILayout.EndHorizontal();

                        GUILayout.Space(2);

                        GUILayout.Label("Tail Scale", InputCategoryLabelStyle);

                        GUILayout.BeginHorizontal();
                            GUILayout.Label("X-Offset: ", InputLabel, GUILayout.Width(55));
                            if(oldTailSX == "0") oldTailSX = "0.0";
                            var newTailSX = GUILayout.TextField(oldTailSX, GUILayout.Width(110));
                            float.TryParse(newTailSX, out var efTailSX);
                            // Tail scale X follows the same rule as the other scale rows.
                            oStruct.tailScaleOffset.x = float.Parse(oldTailSX) != efTailSX
                            ? GUILayout.HorizontalSlider(efTailSX, -1, 1)
                            : GUILayout.HorizontalSlider(oStruct.tailScaleOffset.x, -1, 1);
                            if(float.IsNaN(oStruct.tailScaleOffset.x)) oStruct.tailScaleOffset.x = 0;
                            oldTailSX = oStruct.tailScaleOffset.x.ToString();
                        GUILayout.EndHorizontal();

                        GUILayout.BeginHorizontal();
                            GUILayout.Label("Y-Offset: ", InputLabel, GUILayout.Width(55));
                            if(oldTailSY == "0") oldTailSY = "0.0";
                            var newTailSY = GUILayout.TextField(oldTailSY, GUILayout.Width(110));
                            float.TryParse(newTailSY, out var efTailSY);
                            oStruct.tailScaleOffset.y = float.Parse(oldTailSY) != efTailSY
                            ? GUILayout.HorizontalSlider(efTailSY, -1, 1)
                            : GUILayout.HorizontalSlider(oStruct.tailScaleOffset.y, -1, 1);
                            if(float.IsNaN(oStruct.tailScaleOffset.y)) oStruct.tailScaleOffset.y = 0;
                            oldTailSY = oStruct.tailScaleOffset.y.ToString();
                        GUILayout.EndHorizontal();

                        GUILayout.BeginHorizontal();
                            GUILayout.Label("Z-Offset: ", InputLabel, GUILayout.Width(55));
                            if(oldTailSZ == "0") oldTailSZ = "0.0";
                            var newTailSZ = GUILayout.TextField(oldTailSZ, GUILayout.Width(110));
                            float.TryParse(newTailSZ, out var efTailSZ);
                            oStruct.tailScaleOffset.z = float.Parse(oldTailSZ) != efTailSZ
                            ? GUILayout.HorizontalSlider(efTailSZ, -1, 1)
                            : GUILayout.HorizontalSlider(oStruct.tailScaleOffset.z, -1, 1);
                            if(float.IsNaN(oStruct.tailScaleOffset.z)) oStruct.tailScaleOffset.z = 0;
                            oldTailSZ = oStruct.tailScaleOffset.z.ToString();
                        GUILayout.EndHorizontal();

                        GUILayout.Space(5);
                    break;
                // windowDisplay only ever holds one of the four enum values, so this branch draws
                // no rows.
                default:
                    break;
            }
            

            // Apply and undo buttons
            if(!AutoApply.Value)
            {
                // In manual mode every frame's edits are written straight to the _offsetStruct
                // field, so the window shows them next frame, but the OffsetStruct property setter
                // is not run.
                Players[0]._offsetStruct = oStruct;

                if(GUILayout.Button("Apply", applyButtonStyle))
                {
                    // Apply goes through the OffsetStruct property instead of the field, so
                    // whatever that setter does runs only when the button is pressed.
                    Players[0].OffsetStruct = oStruct;
                }

                if(GUILayout.Button("Undo", applyButtonStyle))
                {
                    // Undo restores the snapshot taken when the profile was loaded, not the last
                    // applied value.
                    Players[0]._offsetStruct = originalOffsets; // variable has the local player offset at start.
                }
            }
            else
            {
                // In auto-apply mode the property is assigned only on passes where
                // OffsetStructChanged reports a difference, avoiding a set on every GUI event.
                if(HelperFunctions.OffsetStructChanged(oldStruct, oStruct)) Players[0].OffsetStruct = oStruct;
            }

            // Reset button
            if(GUILayout.Button("Reset", applyButtonStyle))
            {
                // Reset follows the same split as editing: through the property when
                // auto-applying, otherwise into the field until Apply is pressed.
                // The name stays the local nickname, which receivers match an OffsetPacket by.
                var defaultStruct = HelperFunctions.DefaultOffsetStruct();
                defaultStruct.name = oStruct.name;
                if(AutoApply.Value)
                {
                    Players[0].OffsetStruct = defaultStruct;
                }
                else
                {
                    Players[0]._offsetStruct = defaultStruct;
                }
            } 
        }

        /// <summary>
        /// Each frame moves offset toward target with SmoothDamp, using duration as the smoothing
        /// time, then yields until the next frame. It stops once the two are within 0.001 units, or
        /// as soon as Players has no entry at index.
        /// Each frame's value is handed to set, the Set method of the offset being adjusted.
        /// </summary>
        public static System.Collections.IEnumerator AdjustOffset(int index, UnityEngine.Vector3 offset, UnityEngine.Vector3 target, UnityEngine.Vector3 velocity, float duration, Action<UnityEngine.Vector3> set)
        {
            do
            {
                if(Instance.Players.Count <= index) break;
                // velocity is carried between iterations because SmoothDamp needs the previous
                // velocity to ease smoothly.
                offset = Vector3.SmoothDamp(offset, target, ref velocity, duration);
                set(offset);
                yield return null;
            } while(Vector3.Distance(offset, target) > 0.001f);

            // If the loop ended because the value came within 0.001 of target, it snaps to target.
            if(Instance.Players.Count > index) set(target);
        }

        /// <summary>
        /// Started once per PlayerVisual. It waits until the race model exists before adding an
        /// entry, and for the local player it also loads the saved offsets and wires up saving and
        /// sending.
        /// </summary>
        public static System.Collections.IEnumerator GetPlayerData(PlayerVisual pVisual)
        {
            // WaitUntil re-checks the lambda every frame, so this coroutine can sit idle until the
            // character model has been created.
            yield return new WaitUntil(() => pVisual._raceModelObject != null);

            // The local player's entry goes in at index 0, even when a remote model appeared first.
            Instance.Players.Insert(pVisual._player == Player._mainPlayer ? 0 : Instance.Players.Count, new PlayerOffsets(pVisual._player));

            // Only the local player loads from disk. Remote players get their offsets from
            // incoming OffsetPackets.
            if(pVisual._player == Player._mainPlayer)
            {
                // The offsets are keyed by the selected save file index, so each save profile
                // keeps its own offsets.
                BodyOffsetStruct loadedStruct = Instance.offsetProfile.LoadOffsets(ProfileDataManager._current.SelectedFileIndex);
                // The name is set to the network nickname because receivers match an incoming
                // OffsetPacket to a Player by comparing oData.name with _nickname.
                loadedStruct.name = pVisual._player.Network_nickname;
                Instance.Players[0]._offsetStruct = loadedStruct;

                // Read back through the property after assignment, so the snapshot holds whatever
                // the getter returns for the loaded value.
                Instance.originalOffsets = Instance.Players[0].OffsetStruct;

                // On each BoneAdjuster change, the local offsets are saved to the profile and,
                // outside solo mode, broadcast. The listener is added every time this branch runs
                // for the local player.
                BoneAdjuster.OnOffsetsChanged.AddListener(delegate
                {  
                    if(Instance.Players.Count > 0) Instance.offsetProfile.SaveOffsets(Instance.Players[0].OffsetStruct);

                    if(!GalmenixNetworkManager._current._soloMode)
                        SoftDependencies.CodeYapper.SendPing();
                });
            }
        }

        /// <summary>
        /// Waits until both the given player and the local player are in game, then broadcasts the
        /// local offsets. ReceivePacket uses it to reply to players listed in waitForPing.
        /// </summary>
        public static System.Collections.IEnumerator SendPlayerData(Player player)
        {
            yield return new WaitUntil(() =>  player._currentGameCondition == GameCondition._inGame && Player._mainPlayer._currentGameCondition == GameCondition._inGame);
            
            // In solo mode nothing is sent, since there are no peers to receive it.
            if(!GalmenixNetworkManager._current._soloMode)
            {
                SoftDependencies.CodeYapper.SendPing();
            }
        }

        /// <summary>
        /// Selects which of the four body sections DrawOffsetWindow draws.
        /// </summary>
        private enum WindowDisplay
        {
            Breasts,
            Belly,
            Butt,
            Tail
        }
    }
}

namespace Galmenix.AppearanceOffsets.SoftDependencies
{
    /// <summary>
    /// Wrapper around CodeTalker. It reports whether that plugin is loaded, sends and receives the
    /// two packet types, and keeps every call into CodeTalker inside methods this class controls.
    /// </summary>
    public static class CodeYapper
    {
        /// <summary>
        /// Starts from the ProductVersion constant and is replaced with the loaded plugin's
        /// metadata version the first time enabled is read and the plugin is found.
        /// </summary>
        public static Version CurrentVersion { get; private set; } = new Version(ProductVersion);
        
        private const string ProductVersion = "2.2.3";

        /// <summary>
        /// NoInlining stops the JIT from copying these method bodies into callers, so CodeTalker
        /// types are only resolved when such a method actually runs.
        /// </summary>
        private const MethodImplOptions SoftDepend =
				MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization;

        public const string modGUID = "CodeTalker";

        /// <summary>
        /// Null means the chainloader has not been checked yet. After the first read of enabled it
        /// holds the cached answer.
        /// </summary>
        private static bool? _enabled;

        private static BepInEx.BaseUnityPlugin _plugin;

        public static bool enabled
        {
            get
            {
                if(_enabled == null)
                {
                    // Presence is decided by the plugin GUID being registered with the BepInEx
                    // chainloader.
                    _enabled = BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(modGUID);
                    // TryGetValue fills info only when the key exists; otherwise _plugin stays
                    // null and the warning below is logged.
                    _plugin = BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue(modGUID, out BepInEx.PluginInfo info) ? info.Instance : null;

                    if(_plugin == null)
                    {
                        Mod.Log.LogWarning($"Soft dependency {modGUID} was not found.");
                    }
                    else
                    {
                        // Replaces the fallback version with the one reported by the loaded
                        // plugin's metadata.
                        CurrentVersion = _plugin.Info.Metadata.Version; // for version checks
                    }
                }

                return _enabled.Value;
            }
        }

        /// <summary>
        /// Handles both packet types. A StringPacket is only logged, while a valid OffsetPacket
        /// updates or creates the sender's entry in Mod.Instance.Players.
        /// </summary>
        public static void ReceivePacket(CodeTalker.Packets.PacketHeader header, CodeTalker.Packets.BinaryPacketBase packet)
        {
            // Logging received pings
            if(packet is StringPacket sPacket)
            {
                // Scans all Player objects in the scene on every packet, because the sender is
                // identified by nickname plus Steam id rather than by a stored reference.
                Player[] players = UnityEngine.Object.FindObjectsOfType<Player>();
                foreach(Player player in players)
                {
                    if(player == Player._mainPlayer) continue;
                    // Both checks must pass: the packet's name must equal the player's nickname,
                    // and the header's SenderID as text must equal the player's _steamID.
                    if(player._nickname == sPacket.sData && player._steamID == header.SenderID.ToString())
                    {
                        Mod.Log.LogInfo(Player._mainPlayer.Network_nickname + " Received Ping from " + player.Network_nickname);
                        break;
                    }
                }
            }

            // Getting new player offsets
            if(packet is OffsetPacket oPacket && HasFiniteOffsets(oPacket.oData))
            {
                // Find player
                var players = UnityEngine.Object.FindObjectsOfType<Player>();
                // Any packet that contains a NaN or infinite value never reaches this loop and is
                // dropped without a log entry.
                foreach(Player player in players)
                {
                    // Ignoring MainPlayer
                    if (player == Player._mainPlayer) continue;
                    // The same nickname-plus-SenderID match as for string packets, using the name
                    // carried inside the offset data.
                    if (player._nickname == oPacket.oData.name && player._steamID == header.SenderID.ToString())
                    {
                        // Reuses the existing entry when this player is already tracked, so
                        // repeated packets never create duplicates.
                        var p = Mod.Instance.Players.Find(o => o.player == player);

                        if(p != null)
                        {
                            // The field is written directly, so the OffsetStruct setter does not
                            // run for remote updates.
                            p._offsetStruct = oPacket.oData;
                        }
                        else
                        {
                            // A remote player seen for the first time is added here. LateUpdate
                            // picks up the new entry on the next frame.
                            p = new PlayerOffsets(player);
                            p._offsetStruct = oPacket.oData;
                            Mod.Instance.Players.Add(p);
                        }

                        // A reply is sent only to players listed in waitForPing, and each listing
                        // is removed after one reply, so two clients do not keep answering each
                        // other.
                        var waitingPlayer = Mod.Instance.waitForPing.Find(pl => pl == player);
                        if(waitingPlayer != null)
                        {
                            Mod.Instance.StartCoroutine(Mod.SendPlayerData(Player._mainPlayer));
                            Mod.Instance.waitForPing.Remove(waitingPlayer);
                        }

                        // Stops after the first matching player, since nickname plus Steam id
                        // identify one player.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Rejects NaN and both infinities; every ordinary float, including very large ones,
        /// passes.
        /// </summary>
        private static bool IsFinite(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }

        /// <summary>
        /// Checks all 24 components (8 vectors × 3 axes); a single bad value rejects the whole
        /// packet.
        /// </summary>
        private static bool HasFiniteOffsets(BodyOffsetStruct s)
        {
            return IsFinite(s.boobPositionOffset.x) && IsFinite(s.boobPositionOffset.y) && IsFinite(s.boobPositionOffset.z)
                && IsFinite(s.boobScaleOffset.x) && IsFinite(s.boobScaleOffset.y) && IsFinite(s.boobScaleOffset.z)
                && IsFinite(s.bellyPositionOffset.x) && IsFinite(s.bellyPositionOffset.y) && IsFinite(s.bellyPositionOffset.z)
                && IsFinite(s.bellyScaleOffset.x) && IsFinite(s.bellyScaleOffset.y) && IsFinite(s.bellyScaleOffset.z)
                && IsFinite(s.buttPositionOffset.x) && IsFinite(s.buttPositionOffset.y) && IsFinite(s.buttPositionOffset.z)
                && IsFinite(s.buttScaleOffset.x) && IsFinite(s.buttScaleOffset.y) && IsFinite(s.buttScaleOffset.z)
                && IsFinite(s.tailPositionOffset.x) && IsFinite(s.tailPositionOffset.y) && IsFinite(s.tailPositionOffset.z)
                && IsFinite(s.tailScaleOffset.x) && IsFinite(s.tailScaleOffset.y) && IsFinite(s.tailScaleOffset.z);
        }

        /// <summary>
        /// Precondition: Players must contain the local entry at index 0. Despite its name, this
        /// sends an OffsetPacket with the current offsets, not a StringPacket.
        /// </summary>
        public static void SendPing()
        {
            if(enabled)
            {
                SendOffsets(Mod.Instance.Players[0].OffsetStruct);
            }
        }

        /// <summary>
        /// Builds the OffsetPacket for SendPing, so that SendPing names no CodeTalker type and
        /// still runs when CodeTalker is missing.
        /// </summary>
        [MethodImpl(SoftDepend)]
        public static void SendOffsets(BodyOffsetStruct oStruct)
        {
            SendPacket(new OffsetPacket(oStruct));
        }

        /// <summary>
        /// The new() constraint lets CodeTalker build empty packet instances before calling
        /// Deserialize on them.
        /// </summary>
        [MethodImpl(SoftDepend)]
        public static bool RegisterListener<T>(CodeTalker.Networking.CodeTalkerNetwork.BinaryPacketListener listener) where T : CodeTalker.Packets.BinaryPacketBase, new()
        {
            return CodeTalker.Networking.CodeTalkerNetwork.RegisterListener<T>(listener);
        }

        /// <summary>
        /// Called by Mod.Awake once enabled is true, so that Awake names no CodeTalker type and
        /// still loads when CodeTalker is missing.
        /// </summary>
        [MethodImpl(SoftDepend)]
        public static void RegisterListeners()
        {
            // Both packet types are routed to the same ReceivePacket method, which decides
            // what to do by testing the runtime packet type.
            RegisterListener<StringPacket>(ReceivePacket);

            // The generic argument tells CodeTalker which packet class to construct and
            // deserialize for this listener.
            RegisterListener<OffsetPacket>(ReceivePacket);
        }

        /// <summary>
        /// Sends the packet without compression. The returned value from CodeTalker is not used.
        /// </summary>
        [MethodImpl(SoftDepend)]
        public static void SendPacket(CodeTalker.Packets.BinaryPacketBase binaryPacket)
        {
            CodeTalker.Networking.CodeTalkerNetwork.SendNetworkPacket(binaryPacket, CodeTalker.Compressors.CompressionType.None, System.IO.Compression.CompressionLevel.Fastest);
        }
    }

    // Packet to store player name and send to others for handshaking.
    public class StringPacket : CodeTalker.Packets.BinaryPacketBase {

        /// <summary>
        /// Keeps the raw bytes from the last Deserialize call.
        /// </summary>
        public byte[] Payload { get; set; }

        /// <summary>
        /// Starts as an empty string, so serializing an unset packet produces zero bytes.
        /// </summary>
        public string sData { get; set; } = string.Empty;

        /// <summary>
        /// Required by the new() constraint on RegisterListener, which constructs the packet before
        /// filling it.
        /// </summary>
        public StringPacket()
        {

        }

        /// <summary>
        /// Carries the text to send, which receivers compare with a player's nickname.
        /// </summary>
        public StringPacket(string value)
        {
            sData = value;
        }

        /// <summary>
        /// ASCII decoding turns any byte above 127 into '?', so names with non-ASCII characters do
        /// not survive the round trip.
        /// </summary>
        public override void Deserialize(byte[] data)
        {
            this.Payload = data;
            this.sData = System.Text.Encoding.ASCII.GetString(data);
        }

        public override byte[] Serialize()
        {
            // ASCII encoding likewise replaces non-ASCII characters with '?' before sending.
            return System.Text.Encoding.ASCII.GetBytes(this.sData);
        }

        /// <summary>
        /// CodeTalker uses this signature to route incoming bytes to this packet type, so it must
        /// differ from the OffsetPacket signature.
        /// </summary>
        public override string PacketSignature => "AO.S";
    }

    // Packet to send the player's body offsets to other players.
    public class OffsetPacket : CodeTalker.Packets.BinaryPacketBase {

        /// <summary>
        /// Keeps the raw bytes from the last Deserialize call.
        /// </summary>
        public byte[] Payload { get; set; }

        /// <summary>
        /// The offset data sent or received. Receivers use its name field to identify the sending
        /// player.
        /// </summary>
        public BodyOffsetStruct oData { get; set; }

        /// <summary>
        /// Needed for the new() constraint, so CodeTalker can construct the packet before
        /// deserializing.
        /// </summary>
        public OffsetPacket()
        {

        }

        /// <summary>
        /// Used by SendOffsets, for SendPing, to wrap the local player's current offsets.
        /// </summary>
        public OffsetPacket(BodyOffsetStruct oStruct)
        {
            oData = oStruct;
        }

        /// <summary>
        /// Rebuilds a BodyOffsetStruct from raw bytes by copying them through unmanaged memory.
        /// Null or short input falls back to the default offsets.
        /// </summary>
        public override void Deserialize(byte[] data)
		{
			this.Payload = data;
            // The default struct is both the fallback result and the template whose type and size
            // drive the copy.
            var oStruct = HelperFunctions.DefaultOffsetStruct();


            // The marshalled size, not the managed size, is what Serialize produced, so both ends
            // must use the same struct layout.
            int datasize = System.Runtime.InteropServices.Marshal.SizeOf(oStruct);
            // A payload shorter than the struct yields the defaults rather than a partial read.
            // Extra bytes beyond datasize are ignored.
            if(data == null || data.Length < datasize)
            {
                this.oData = oStruct;
                return;
            }

            IntPtr buff = IntPtr.Zero;
            try
            {
                // Only datasize bytes are copied into the buffer, so an oversized payload cannot
                // write past it.
                buff = System.Runtime.InteropServices.Marshal.AllocHGlobal(datasize); //Alloc a Buffer
                System.Runtime.InteropServices.Marshal.Copy(data, 0, buff, datasize); // Copy to Buffer
                // PtrToStructure builds the struct from the buffer's bytes using the runtime type
                // of the template.
                oStruct = (BodyOffsetStruct)System.Runtime.InteropServices.Marshal.PtrToStructure(buff, oStruct.GetType()); //To Structure
            }
            finally
            {
                // Runs even if PtrToStructure throws, so the buffer is released on every path.
                System.Runtime.InteropServices.Marshal.FreeHGlobal(buff);
            }

            // The HasFiniteOffsets check in ReceivePacket runs on this value, because any bit
            // pattern can decode into NaN or infinity.
            this.oData = oStruct;
		}

		/// <summary>
		/// Lays out oData in unmanaged memory and copies it into a byte array of exactly
		/// Marshal.SizeOf bytes, the size Deserialize expects.
		/// </summary>
		public override byte[] Serialize()
		{
			// The size, in bytes, of the structure to encode
			int size = System.Runtime.InteropServices.Marshal.SizeOf(this.oData);

			// To store the encoded result
			byte[] data = new byte[size];

			// represents an handle to a block of unmanaged memory
			IntPtr ptr = IntPtr.Zero;

			// The finally block frees the unmanaged block even if StructureToPtr or Copy throws.
			try
			{
				// Allocates a block of unmanaged memory
				ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);

				// Convert the struct to an IntPtr without GC
				System.Runtime.InteropServices.Marshal.StructureToPtr(this.oData, ptr, true);

				// Copy the data into an array to be send and return the result
				System.Runtime.InteropServices.Marshal.Copy(ptr, data, 0, size);
			}
			finally
			{
				// Free the allocated unmanaged memory
				System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
			}

			// The array length equals the marshalled struct size, matching the minimum length
			// checked in Deserialize.
			return data;
		}

		/// <summary>
		/// Routes incoming bytes to OffsetPacket and must stay distinct from the StringPacket
		/// signature.
		/// </summary>
		public override string PacketSignature =>	"AO.OF";
    }
}
