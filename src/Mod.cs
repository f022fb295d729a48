/*
 * Loads as a BepInEx plugin that lets the local player edit position and scale offsets for breast,
 * belly, butt and tail bones, and reapplies every tracked player's offsets each frame. Awake binds
 * two config entries, hooks them into EasySettings and registers CodeTalker packet listeners when
 * those plugins are present, then applies the Harmony patches. GetPlayerData adds a PlayerOffsets
 * entry per player visual and places the local player at index 0, which the editor window,
 * SendPing and the save listener all depend on. Update toggles the window with the hotkey, OnGUI
 * draws it, and LateUpdate pushes each entry's offsets onto the bones.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using HarmonyLib;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using CodeTalker.Packets;
using Mirror;

namespace Galmenix.AppearanceOffsets
{
    /// <summary>
    /// Both dependencies are soft, so BepInEx still loads this plugin when either is absent; Awake
    /// checks each compatibility class's enabled flag before registering anything with it.
    /// </summary>
    [BepInPlugin(modGUID, modName, modVersion)]
    [BepInDependency("EasySettings", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("CodeTalker", BepInDependency.DependencyFlags.SoftDependency)]
    public sealed class Mod : BaseUnityPlugin
    {
        private const string modGUID = "GALMENIX.AppearanceOffsets";
        private const string modName = "Appearance Offsets";
        private const string modVersion = "1.0.0";

        /// <summary>
        /// PatchAll in Awake applies every Harmony patch class in this assembly under this id.
        /// </summary>
        private static readonly Harmony harmony = new Harmony(modGUID);
        /// <summary>
        /// Set by the first Mod to run Awake; the static coroutines and the packet handler reach
        /// the player lists through it.
        /// </summary>
        public static Mod Instance;
        /// <summary>
        /// Awake replaces this with a source created through BepInEx's Logger under the GUID.
        /// </summary>
        public static ManualLogSource Log = new ManualLogSource(modName);

        private ConfigEntry<bool> AutoApply { get; set; }
        private ConfigEntry<KeyCode> OffsetMenuHotKey { get; set; }

        /// <summary>
        /// Loads and saves offsets per save file; it must be assigned before GetPlayerData runs for
        /// the local player, which dereferences it.
        /// </summary>
        public OffsetProfileManager offsetProfile { get; set; }
        /// <summary>
        /// Snapshot of the local player's offsets as loaded from the profile, restored by the Undo
        /// button.
        /// </summary>
        public BodyOffsetStruct originalOffsets { get; set; }

        public Vector3 originalTailPos { get; set; }
        public Vector3 originalTailScale { get; set; }

        public void Awake()
        {
            // A later instance leaves Instance pointing at the first one.
            if (Instance == null)
            {
                Instance = this;
            }

            Log = BepInEx.Logging.Logger.CreateLogSource(modGUID);

            Log.LogInfo($"Now loading {modName}...");

            // Stored in the BepInEx config file under the General section; while false, window
            // edits only reach other players after pressing Apply.
            AutoApply = Config.Bind(
                "General",
                "Auto Apply Offsets",
                false,
                new ConfigDescription("Will automatically apply offsets and update them to server"));

            OffsetMenuHotKey = Config.Bind(
                "General",
                "Offset Menu Hotkey",
                KeyCode.F9,
                new ConfigDescription("The button that will open the Offset Menu"));

            // Instantiate compatibility scripts for EasySettings and CodeTalker then have them register stuff
            // Registering EasySettings stuff
            if (SoftDependencies.EasySettingsCompatibility.enabled)
            {
                // Controls are added only once EasySettings signals that it has initialized.
                SoftDependencies.EasySettingsCompatibility.OnInitialized.AddListener(() =>
                {
                    SoftDependencies.EasySettingsCompatibility.AddHeader(modName);
                    SoftDependencies.EasySettingsCompatibility.AddToggle("Auto Apply Offsets", AutoApply);
                    SoftDependencies.EasySettingsCompatibility.AddKeyButton("Offset Menu Hotkey", OffsetMenuHotKey);
                });

                // Listen for the save button
                SoftDependencies.EasySettingsCompatibility.OnApplySettings.AddListener(() => { this.Config.Save(); });
            }

            // Registering CodeTalker stuff
            if (SoftDependencies.CodeYapper.enabled)
            {
                // Both packet types go to the same ReceivePacket, which branches on the packet's
                // runtime type.
                SoftDependencies.CodeYapper.RegisterListener<SoftDependencies.StringPacket>(SoftDependencies.CodeYapper.ReceivePacket);
                SoftDependencies.CodeYapper.RegisterListener<SoftDependencies.OffsetPacket>(SoftDependencies.CodeYapper.ReceivePacket);
            }

            Log.LogInfo("Patching...");
            harmony.PatchAll();
            Log.LogInfo("Patched!");
        }

        private static void OnConfigChanged(object sender, System.EventArgs e)
        {
            if (!(e is SettingChangedEventArgs settingChangedEventArgs))
            {
                return;
            }

            if (Player._mainPlayer == null)
            {
                return;
            }

            if (Player._mainPlayer._currentGameCondition != GameCondition._isPlaying)
            {
                return;
            }
        }

        /// <summary>
        /// Players still owed this client's offsets; ReceivePacket replies once to a listed sender
        /// and then removes them.
        /// </summary>
        public List<Player> waitForPing { get; set; } = new List<Player>();

        /// <summary>
        /// Toggled by the hotkey in Update and read by OnGUI; forced back to false whenever a
        /// conflicting menu is open.
        /// </summary>
        private bool openOffsetWindow = false;

        /// <summary>
        /// One entry per loaded player model; index 0 is the local player once its model has
        /// loaded.
        /// </summary>
        public List<PlayerOffsets> Players { get; set; } = new List<PlayerOffsets>();

        public void Update()
        {
            // The hotkey and window stay inert until at least one entry exists and the local
            // player is in the playing state.
            if (Players.Count == 0)
            {
                return;
            }

            if (Player._mainPlayer == null)
            {
                return;
            }

            if (Player._mainPlayer._currentGameCondition != GameCondition._isPlaying)
            {
                return;
            }

            if (Input.GetKeyDown(OffsetMenuHotKey.Value))
            {
                // The hotkey only toggles the window when chat, settings, host console and tab
                // menu are all closed.
                if (Player._mainPlayer._inChat == false
                    && SettingsManager._current._isOpen == false
                    && HostConsole._current._isOpen == false
                    && TabMenu._current._isOpen == false)
                    {
                        openOffsetWindow = !openOffsetWindow;

                        if(openOffsetWindow)
                        {
                            // The camera is unlocked while the window is open and locked again
                            // when the hotkey closes it.
                            CameraFunction._current._unlockedCamera = true;
                        }
                        else
                        {
                            CameraFunction._current._unlockedCamera = false;
                        }
                    }
            }

            // I don't remember why I had to do this, it was due to an issue I had at some point.
            if (Player._mainPlayer._inChat == true 
                || SettingsManager._current._isOpen == true
                || HostConsole._current._isOpen == true
                || (TabMenu._current._isOpen == true && openOffsetWindow == true))
            {
                // Opening chat, settings or the host console closes the window, and so does the
                // tab menu while the window is open.
                openOffsetWindow = false;
            }


            if (Input.GetKeyDown(KeyCode.Semicolon)) // Just for debugging purposes, prints all "booty" offsets
            {
                foreach (PlayerOffsets p in Players)
                {
                    Log.LogInfo($"{p.name} Butt Pos: {p.OffsetStruct.buttPositionOffset}");
                }
            }
        }

        /// <summary>
        /// Each of these strings holds the text one field showed on the previous frame;
        /// DrawOffsetField compares new input against it to tell typing apart from slider drags.
        /// They start at "0.0" and are replaced by the real value after the first drawn frame.
        /// </summary>
        private string oldBoobPX = "0.0";
        private string oldBoobPY = "0.0";
        private string oldBoobPZ = "0.0";

        private string oldBoobSX = "0.0";
        private string oldBoobSY = "0.0";
        private string oldBoobSZ = "0.0";

        private string oldButtPX = "0.0";
        private string oldButtPY = "0.0";
        private string oldButtPZ = "0.0";

        private string oldButtSX = "0.0";
        private string oldButtSY = "0.0";
        private string oldButtSZ = "0.0";

        private string oldBellyPX = "0.0";
        private string oldBellyPY = "0.0";
        private string oldBellyPZ = "0.0";

        private string oldBellySX = "0.0";
        private string oldBellySY = "0.0";
        private string oldBellySZ = "0.0";

        private string oldTailPX = "0.0";
        private string oldTailPY = "0.0";
        private string oldTailPZ = "0.0";

        private string oldTailSX = "0.0";
        private string oldTailSY = "0.0";
        private string oldTailSZ = "0.0";

        /// <summary>
        /// Only an initial value; OnGUI recomputes it every pass.
        /// </summary>
        private Rect offsetRect = new Rect(10f, 10f, 300f, 900f);
        /// <summary>
        /// Chosen once per instance in the range 300 to 398, since Random.Next excludes its upper
        /// bound.
        /// </summary>
        private readonly int offsetId = new System.Random().Next(300, 399);
        /// <summary>
        /// Kept across frames so the scroll position survives redraws.
        /// </summary>
        private Vector2 scrollPosition = Vector2.zero;


        private void OnGUI()
        {
            if (Players.Count == 0)
            {
                return;
            }

            if (Player._mainPlayer == null)
            {
                return;
            }

            if (Player._mainPlayer._currentGameCondition != GameCondition._isPlaying)
            {
                return;
            }

            if (!openOffsetWindow)
            {
                return;
            }

            // Recomputed every pass so the window follows the screen size; at 1920 by 1080 it is
            // about 548.6 wide and 1050 tall.
            offsetRect = new Rect(10, 10, Screen.width / 3.5f, Screen.height - 30);
            // GUI.Window must be called on every OnGUI pass for the window to stay visible;
            // DrawOffsetWindow lays out its contents.
            GUI.Window(offsetId, offsetRect, DrawOffsetWindow, modName);
        }

        // Enough says, it just makes it a little more cosmetic, but ultimately not that important
        internal static void DrawOffsetField(string prefix, ref float offsetValue, ref string oldTextValue)
        {
            // Draws a labelled text box above a slider ranging from -1 to 1 for one float and
            // writes the result back through offsetValue, while oldTextValue carries last frame's
            // text between calls.
            GUILayout.BeginHorizontal();
            GUILayout.Label(prefix ?? "", GUILayout.Width(70));
            // ToString of zero gives "0", so the field is shown as "0.0" instead.
            if (oldTextValue == "0") oldTextValue = "0.0";
            var textValue = GUILayout.TextField(oldTextValue);
            GUILayout.EndHorizontal();
            // Text that fails to parse yields 0, because TryParse sets its out value to 0 on
            // failure.
            float.TryParse(textValue, out var textFloatValue);
            // If the typed text differs from last frame's, the slider starts at the typed number,
            // otherwise at the current value. Example: old "0.0" and typed "0.5" gives 0.5 != 0,
            // so the slider is drawn at 0.5 and returns 0.5 unless dragged; typing "0.3x" over
            // "0.3" gives 0.
            offsetValue = float.Parse(oldTextValue) != textFloatValue ? GUILayout.HorizontalSlider(textFloatValue, -1f, 1f) : GUILayout.HorizontalSlider(offsetValue, -1f, 1f);
            if (float.IsNaN(offsetValue)) offsetValue = 0f;
            // Storing the final value as text means the next frame sees no change unless the user
            // edits again.
            oldTextValue = offsetValue.ToString();
        }

        public void LateUpdate()
        {
            // updating offsets late so that it cannot be overridden
            if (Players.Count == 0)
            {
                return;
            }

            // Runs for local and remote entries alike, every frame.
            foreach (PlayerOffsets p in Players)
            {
                p.AdjustBones();
            }
        }

        private void DrawOffsetWindow(int id)
        {
            // Edits a copy of the local player's offsets; oldOffsets keeps the values from before
            // this pass so auto-apply can detect changes.
            BodyOffsetStruct tempOffsets = this.Players[0]._offsetStruct;
            BodyOffsetStruct oldOffsets = tempOffsets;

            scrollPosition = GUILayout.BeginScrollView(
                scrollPosition,
                GUILayout.Width(offsetRect.width - 10f), // move scrollbar closer to edge of window
                GUILayout.Height(offsetRect.height - 30f));


            GUILayout.Label("Boob Position");
            DrawOffsetField("    X-Offset: ", ref tempOffsets.boobPositionOffset.x, ref oldBoobPX);
            DrawOffsetField("    Y-Offset: ", ref tempOffsets.boobPositionOffset.y, ref oldBoobPY);
            DrawOffsetField("    Z-Offset: ", ref tempOffsets.boobPositionOffset.z, ref oldBoobPZ);

            GUILayout.Space(1);
            GUILayout.Label("Boob Scale");

            DrawOffsetField("    X-Offset: ", ref tempOffsets.boobScaleOffset.x, ref oldBoobSX);
            DrawOffsetField("    Y-Offset: ", ref tempOffsets.boobScaleOffset.y, ref oldBoobSY);
            DrawOffsetField("    Z-Offset: ", ref tempOffsets.boobScaleOffset.z, ref oldBoobSZ);

            GUILayout.Space(10);
            GUILayout.Label("Belly Position");

            DrawOffsetField("    X-Offset: ", ref tempOffsets.bellyPositionOffset.x, ref oldBellyPX);
            DrawOffsetField("    Y-Offset: ", ref tempOffsets.bellyPositionOffset.y, ref oldBellyPY);
            DrawOffsetField("    Z-Offset: ", ref tempOffsets.bellyPositionOffset.z, ref oldBellyPZ);

            GUILayout.Space(1);
            GUILayout.Label("Belly Scale");
            DrawOffsetField("    X-Offset: ", ref tempOffsets.bellyScaleOffset.x, ref oldBellySX);
            DrawOffsetField("    Y-Offset: ", ref tempOffsets.bellyScaleOffset.y, ref oldBellySY);
            DrawOffsetField("    Z-Offset: ", ref tempOffsets.bellyScaleOffset.z, ref oldBellySZ);

            GUILayout.Space(10);
            GUILayout.Label("Butt Position");
            DrawOffsetField("    X-Offset: ", ref tempOffsets.buttPositionOffset.x, ref oldButtPX);
            DrawOffsetField("    Y-Offset: ", ref tempOffsets.buttPositionOffset.y, ref oldButtPY);
            DrawOffsetField("    Z-Offset: ", ref tempOffsets.buttPositionOffset.z, ref oldButtPZ);

            GUILayout.Space(1);
            GUILayout.Label("Butt Scale");
            DrawOffsetField("    X-Offset: ", ref tempOffsets.buttScaleOffset.x, ref oldButtSX);
            DrawOffsetField("    Y-Offset: ", ref tempOffsets.buttScaleOffset.y, ref oldButtSY);
            DrawOffsetField("    Z-Offset: ", ref tempOffsets.buttScaleOffset.z, ref oldButtSZ);

            GUILayout.Space(10);
            GUILayout.Label("Tail Position");
            DrawOffsetField("    X-Offset: ", ref tempOffsets.tailPositionOffset.x, ref oldTailPX);
            DrawOffsetField("    Y-Offset: ", ref tempOffsets.tailPositionOffset.y, ref oldTailPY);
            DrawOffsetField("    Z-Offset: ", ref tempOffsets.tailPositionOffset.z, ref oldTailPZ);

            GUILayout.Space(1);
            GUILayout.Label("Tail Scale");
            DrawOffsetField("    X-Offset: ", ref tempOffsets.tailScaleOffset.x, ref oldTailSX);
            DrawOffsetField("    Y-Offset: ", ref tempOffsets.tailScaleOffset.y, ref oldTailSY);
            DrawOffsetField("    Z-Offset: ", ref tempOffsets.tailScaleOffset.z, ref oldTailSZ);

            GUILayout.Space(10);

            // apply sliders to temp struct for manual apply, makes adjustemnt of it easier (works the same for in GUI and Auto Apply)
            if (!AutoApply.Value)
            {
                // Written back every frame so LateUpdate shows edits immediately; Apply
                // additionally assigns through the OffsetStruct property.
                this.Players[0]._offsetStruct = tempOffsets;

                if (GUILayout.Button("Apply"))
                {
                    this.Players[0].OffsetStruct = tempOffsets;
                }

                if (GUILayout.Button("Undo"))
                {
                    // Restores the snapshot taken when the profile was loaded in GetPlayerData.
                    this.Players[0]._offsetStruct = originalOffsets;
                }
            }
            else
            {
                // checks for change every update (that sounds like it would be mad laggy, but idk if the game just doesn't update macarena or it is
                // just not that noticeable with it.)
                if (HelperFunctions.OffsetStructChanged(oldOffsets, tempOffsets)) this.Players[0].OffsetStruct = tempOffsets;
            }

            // Reset follows the same split as editing: through the OffsetStruct property in
            // auto-apply mode, through the field otherwise.
            if (GUILayout.Button("Reset"))
            {
                if(AutoApply.Value)
                {
                    this.Players[0].OffsetStruct = HelperFunctions.DefaultOffsetStruct();
                }
                else
                {
                    this.Players[0]._offsetStruct = HelperFunctions.DefaultOffsetStruct();
                }
                
            }

            // Must pair with BeginScrollView above, or the GUI layout groups are left unbalanced.
            GUILayout.EndScrollView();
        }

        /// <summary>
        /// Adjusts offsets temporarily to create a transition effect
        /// </summary>
        /// <param name="index"> Player index in mod list</param>
        /// <param name="offset"> The current offset to adjust</param>
        /// <param name="target"> Target offset</param>
        /// <param name="velocity"> Velocity from current offset to target offset</param>
        /// <param name="duration">Specifies the duration until the offsets reach their peak. Smaller value results in faster transition. (Should be greater than 0)</param>
        /// <param name="set">Takes each frame's value: the Set method of the offset being adjusted</param>
        /// <returns></returns>
        public static IEnumerator AdjustOffset(int index, Vector3 offset, Vector3 target, Vector3 velocity, float duration, System.Action<Vector3> set)
        {
            // Moves offset toward target by one SmoothDamp step per frame and hands each value to
            // set; velocity is a local copy, carried between steps by ref and never seen by the
            // caller.
            do
            {
                // Stops early once the list no longer has an entry at index.
                if(Instance.Players.Count <= index)
                {
                    break;
                }

                offset = Vector3.SmoothDamp(
                    current: offset,
                    target: target,
                    currentVelocity: ref velocity,
                    smoothTime: duration);
                set(offset);

                yield return null;
            }
            while (Vector3.Distance(offset, target) > 0.001f);

            // Snaps exactly onto target after the loop ends within 0.001, unless the entry at
            // index is gone.
            if (Instance.Players.Count > index) set(target);
        }

        public static IEnumerator GetPlayerData(PlayerVisual pVisual)
        {
            // Waits for the race model, which AdjustBones presumably needs before it can be
            // applied.
            yield return new WaitUntil(() => pVisual._raceModelObject != null);

            // the local player's entry goes in at index 0, even when a remote model appeared first
            Instance.Players.Insert(pVisual._player == Player._mainPlayer ? 0 : Instance.Players.Count, new PlayerOffsets(pVisual._player));

            // Only the local player loads a stored profile; remote entries get their offsets from
            // received packets.
            if (pVisual._player == Player._mainPlayer)
            {
                // Loads the offsets for the currently selected save slot and stamps them with the
                // network nickname, which receivers compare against the sender's nickname.
                BodyOffsetStruct loadedStruct = Instance.offsetProfile.LoadOffsets(ProfileDataManager._current.SelectedFileIndex);
                loadedStruct.name = pVisual._player.Network_nickname;
                Instance.Players[0]._offsetStruct = loadedStruct;

                // Snapshot for the Undo button.
                Instance.originalOffsets = Instance.Players[0].OffsetStruct;

                // After each offsets change the local offsets are saved and broadcast unless in
                // solo mode; a listener is added every time the local visual loads.
                BoneAdjuster.OnOffsetsChanged.AddListener(() =>
                {
                    if (Instance.Players.Count > 0) Instance.offsetProfile.SaveOffsets(Instance.Players[0].OffsetStruct);
                    if (!GalmenixNetworkManager._current._soloMode) SoftDependencies.CodeYapper.SendPing();
                });
            }
        }

        public static IEnumerator SendPlayerData(Player player)
        {
            // Waits until both the given player and the local player are playing before
            // broadcasting.
            yield return new WaitUntil(() => player._currentGameCondition == GameCondition._isPlaying
                                        && Player._mainPlayer._currentGameCondition == GameCondition._isPlaying);

            if (!GalmenixNetworkManager._current._soloMode)
            {
                SoftDependencies.CodeYapper.SendPing();
            }
        }
    }
}
