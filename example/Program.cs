// The host's part, as the game and BepInEx would play it: starts the game, loads the plugin as the
// chainloader does, lets the local player join, then reads the player's input as typed lines on
// standard input, one line at a time. Each input line runs one frame, "frames N" runs N; the print
// lines run none. The other players' clients are the host's too: it prints what the plugin sends
// them and makes their packets arrive. See the README for the lines.
using System;
using System.Globalization;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using CodeTalker.Networking;
using CodeTalker.Packets;
using Galmenix.AppearanceOffsets;
using Galmenix.AppearanceOffsets.SoftDependencies;
using UnityEngine;

// Both the default and the current culture are set, so float.Parse on input lines and the number
// formatting in Format always use '.' as the decimal point.
CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
int slot = 0;
bool solo = false, codeTalker = true, easySettings = true;
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        // The option's value is the next argument, and ++i skips it so it is not read as an
        // option. A missing value throws before the game starts.
        case "--slot": slot = int.Parse(args[++i]); break;
        case "--solo": solo = true; break;
        case "--config": Paths.ConfigPath = args[++i]; break;
        case "--no-codetalker": codeTalker = false; break;
        case "--no-easysettings": easySettings = false; break;
        default: throw new ArgumentException("unknown option " + args[i]);
    }
}

// The managers must exist before any plugin loads, because each one's static _current is set in
// its Awake, which runs as the component is added.
Game.Start(slot, solo);
if (codeTalker)
{
    // The dependencies are recorded in PluginInfos before Mod is loaded.
    // EasySettingsCompatibility.enabled reads that dictionary, so a dependency left out here is
    // reported as missing.
    Chainloader.LoadPlugin(typeof(CodeTalker.CodeTalkerPlugin));
}
if (easySettings)
{
    Chainloader.LoadPlugin(typeof(EasySettings.EasySettingsPlugin));
}
Chainloader.LoadPlugin(typeof(Mod));
// Subscribed before the local player joins, so the first packets the plugin sends are already
// printed, decoded by Packet.
CodeTalkerNetwork.Sent += (sender, signature, data) => Console.WriteLine($"sent {signature} from {sender}: {Packet(signature, data)}");
Game.Join("Ayla", "76561198000000001", true, true);

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Blank lines and lines starting with # are neither echoed nor run as a frame.
    if (words.Length == 0 || words[0].StartsWith("#"))
    {
        continue;
    }
    Console.WriteLine("> " + line);
    // The words after the first, joined again, so that click accepts a label with spaces in it.
    string rest = string.Join(" ", words.Skip(1));
    try
    {
        switch (words[0])
        {
            case "frames": Frames(int.Parse(words[1])); break;
            case "press": Input.Press(Enum.Parse<KeyCode>(words[1])); Frames(1); break;
            case "click": GUI.Click(rest); Frames(1); break;
            case "type": GUI.Type(int.Parse(words[1]), string.Join(" ", words.Skip(2))); Frames(1); break;
            case "drag": GUI.Drag(int.Parse(words[1]), float.Parse(words[2])); Frames(1); break;
            case "window": PrintWindow(); break;
            case "bones": PrintBones(Find(words[1])); break;
            case "join": Game.Join(words[1], words[2], words.Length < 4 || words[3] != "notail", false); Frames(1); break;
            case "leave": UnityEngine.Object.Destroy(Find(words[1]).gameObject); Frames(1); break;
            case "chat": Player._mainPlayer._inChat = words[1] == "open"; Frames(1); break;
            // This guarded case must stay above the plain "settings" case, or "settings apply"
            // would only set _isOpen to false.
            case "settings" when words[1] == "apply": EasySettings.Settings.OnApplySettings.Invoke(); Frames(1); break;
            case "settings": SettingsManager._current._isOpen = words[1] == "open"; Frames(1); break;
            case "modtab": PrintModTab(); break;
            // The last word is the value and all the words before it form the label: "set A B
            // true" changes the entry labelled "A B" to "true".
            case "set": EasySettings.Settings.ModTab.Change(string.Join(" ", words[1..^1]), words[^1]); Frames(1); break;
            case "console": HostConsole._current._isOpen = words[1] == "open"; Frames(1); break;
            case "tab": TabMenu._current._isOpen = words[1] == "open"; Frames(1); break;
            // For example, "offsets 7 Ayla tailScale 1 2 3" delivers from sender 7 a packet named
            // Ayla with tailScaleOffset (1, 2, 3). Fewer than three floats throws, and any extra
            // ones are ignored.
            case "offsets": Arrive(ulong.Parse(words[1]), Offsets(words[2], words[3], words.Skip(4).Select(float.Parse).ToArray())); Frames(1); break;
            case "ping": Arrive(ulong.Parse(words[1]), new StringPacket(words[2])); Frames(1); break;
            default: Console.WriteLine("unknown line; see the README"); break;
        }
    }
    catch (Exception e)
    {
        // A failing line is reported and reading goes on. Errors thrown through reflection arrive
        // wrapped, so the inner message is the useful one.
        Console.WriteLine("! " + (e.InnerException ?? e).Message);
    }
}

static void Frames(int count)
{
    for (int i = 0; i < count; i++)
    {
        Engine.RunFrame();
    }
}

static Player Find(string nickname)
{
    return UnityEngine.Object.FindObjectsOfType<Player>().FirstOrDefault(p => p._nickname == nickname)
        ?? throw new ArgumentException("no player " + nickname);
}

static void PrintWindow()
{
    // An empty GUI.Drawn means nothing was drawn in the last frame's OnGUI.
    Console.WriteLine(GUI.Drawn.Count == 0 ? "(the window is closed)" : string.Join(Environment.NewLine, GUI.Drawn));
    Console.WriteLine("camera unlocked: " + CameraFunction._current._unlockedCamera);
}

static void PrintModTab()
{
    foreach ((string label, BepInEx.Configuration.ConfigEntryBase entry) in EasySettings.Settings.ModTab.Entries)
    {
        // A null entry marks a header added with AddHeader.
        Console.WriteLine(entry == null ? "== " + label + " ==" : label + ": " + entry.GetSerializedValue());
    }
}

static void PrintBones(Player player)
{
    PlayerRaceModel model = player._pVisual._playerRaceModel;
    // Only the tail shown by SetTailIndex counts. A player who joined with "notail" has a null
    // rootBone, which the Where clause drops.
    var roots = model._boobDynamicBones.Concat(model._assDynamicBones).Concat(model._bellyDynamicBone)
        .Select(b => b.m_Root).Append(model._tailDisplays[model.SetTailIndex].rootBone).Where(r => r != null);
    foreach (Transform root in roots)
    {
        Console.WriteLine($"{root.name}: position {Format(root.localPosition)} scale {Format(root.localScale)}");
    }
}

// A packet arrives from another player's client.
static void Arrive(ulong sender, BinaryPacketBase packet) => CodeTalkerNetwork.Receive(sender, packet.PacketSignature, packet.Serialize());

// Offsets under a name with one field (boobPosition, ..., tailScale) set, the rest zero.
static OffsetPacket Offsets(string name, string field, float[] value)
{
    // The struct is kept boxed as an object, so that FieldInfo.SetValue changes this one copy.
    // Called on an unboxed struct, each call would change a temporary copy and the changes would
    // be lost.
    object offsets = HelperFunctions.DefaultOffsetStruct();
    typeof(BodyOffsetStruct).GetField("name").SetValue(offsets, name);
    // "tailScale" names the field tailScaleOffset. An unknown name makes GetField return null, and
    // the resulting exception is printed by the loop's catch.
    typeof(BodyOffsetStruct).GetField(field + "Offset").SetValue(offsets, new Vector3(value[0], value[1], value[2]));
    return new OffsetPacket((BodyOffsetStruct)offsets);
}

// Prints up to four decimals and drops trailing zeros, so 0.1f prints as 0.1 and 1f prints as 1.
static string Format(Vector3 v) => $"({v.x:0.####}, {v.y:0.####}, {v.z:0.####})";

static string Packet(string signature, byte[] data)
{
    // Any signature other than StringPacket's is decoded as an OffsetPacket.
    if (signature == new StringPacket().PacketSignature)
    {
        var ping = new StringPacket();
        ping.Deserialize(data);
        return ping.sData;
    }
    var packet = new OffsetPacket();
    packet.Deserialize(data);
    BodyOffsetStruct o = packet.oData;
    return $"\"{o.name}\" boobPosition {Format(o.boobPositionOffset)} boobScale {Format(o.boobScaleOffset)}"
        + $" buttPosition {Format(o.buttPositionOffset)} buttScale {Format(o.buttScaleOffset)}"
        + $" bellyPosition {Format(o.bellyPositionOffset)} bellyScale {Format(o.bellyScaleOffset)}"
        + $" tailPosition {Format(o.tailPositionOffset)} tailScale {Format(o.tailScaleOffset)}";
}
