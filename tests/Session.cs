/*
 * Builds one isolated game start per test. It captures console output, points the config path at a
 * fresh temporary folder and optionally seeds the offsets and cfg files. It then starts the game
 * and loads the optional plugins ahead of the mod. Every struct the network layer sends is decoded
 * into Sent, so tests can count and inspect outgoing packets. Press, Click and Type each run one
 * frame after their input so the mod sees it, and Dispose restores the console and deletes the
 * folder, so sessions are used with using.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using CodeTalker.Networking;
using CodeTalker.Packets;
using Galmenix.AppearanceOffsets.SoftDependencies;
using UnityEngine;
using Xunit;

namespace Galmenix.AppearanceOffsets.Tests
{
    /// <summary>
    /// One start of the game, as the example host does it: the managers, the plugins through the
    /// chainloader, the local player Ayla, then three frames, by which her entry is loaded.
    /// </summary>
    internal sealed class Session : IDisposable
    {
        /// <summary>
        /// The Sent handler asserts that every outgoing packet carries this id as sender, and tests
        /// pass it to Arrive to play back the client's own packets.
        /// </summary>
        public const string LocalId = "76561198000000001";
        private readonly StringWriter log = new StringWriter();
        private readonly TextWriter console = Console.Out;
        /// <summary>
        /// A fresh GUID per session keeps each test's files apart under the temp directory.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "ao-tests", Guid.NewGuid().ToString("N"));
        public readonly List<BodyOffsetStruct> Sent = new List<BodyOffsetStruct>();
        public readonly Player Local;

        public Session(string offsets = null, string cfg = null, int slot = 0, bool solo = false,
            bool codeTalker = true, bool easySettings = true)
        {
            // Redirected before any plugin loads, so warnings logged while loading end up in Log.
            Console.SetOut(log);
            // Set before the plugins load, so the mod reads its cfg and offsets files from this
            // folder.
            Paths.ConfigPath = Folder;
            Directory.CreateDirectory(Path.Combine(Folder, "AppearanceOffsets"));
            // Seeded before the game starts so the mod finds them when it loads.
            if (offsets != null)
            {
                File.WriteAllText(OffsetsFile(slot), offsets);
            }
            if (cfg != null)
            {
                File.WriteAllText(CfgFile, cfg);
            }
            Game.Start(slot, solo);
            // Loaded ahead of the mod so it can find them as soft dependencies; leaving one out
            // makes the mod log that it was not found, which the tests check.
            if (codeTalker)
            {
                Chainloader.LoadPlugin(typeof(CodeTalker.CodeTalkerPlugin));
            }
            if (easySettings)
            {
                Chainloader.LoadPlugin(typeof(EasySettings.EasySettingsPlugin));
            }
            Chainloader.LoadPlugin(typeof(Mod));
            // Subscribed before the local player joins, so the packet sent on joining becomes the
            // first entry of Sent.
            CodeTalkerNetwork.Sent += (sender, signature, data) =>
            {
                Assert.Equal(LocalId, sender.ToString());
                var packet = new OffsetPacket();
                packet.Deserialize(data);
                Sent.Add(packet.oData);
            };
            Local = Game.Join("Ayla", LocalId, true, true);
            // The three frames let the mod create the local entry and send its first packet before
            // the test body runs.
            Frames(3);
        }

        public string Log => log.ToString();
        public string CfgFile => Path.Combine(Folder, "GALMENIX.AppearanceOffsets.cfg");
        public string OffsetsFile(int slot) => Path.Combine(Folder, "AppearanceOffsets", "atl_offsets_" + slot);
        /// <summary>
        /// Index 0 is the local player's entry, so Offsets reads the live values the window edits.
        /// </summary>
        public static PlayerOffsets Entry(int index) => Mod.Instance.Players[index];
        public static BodyOffsetStruct Offsets => Mod.Instance.Players[0]._offsetStruct;

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.RunFrame();
            }
        }

        public void Press(KeyCode key)
        {
            Input.Press(key);
            Frames(1);
        }

        public void Click(string label)
        {
            GUI.Click(label);
            Frames(1);
        }

        public void Type(int field, string text)
        {
            GUI.Type(field, text);
            Frames(1);
        }

        public static void Arrive(string sender, BinaryPacketBase packet)
        {
            // The id string is parsed to the numeric sender id, and the packet travels as its
            // signature plus serialized bytes, as a real arrival would.
            CodeTalkerNetwork.Receive(ulong.Parse(sender), packet.PacketSignature, packet.Serialize());
        }

        public static OffsetPacket Packet(string name, Vector3 buttPosition)
        {
            // Starting from the default struct leaves every field other than name and butt
            // position at its default.
            BodyOffsetStruct offsets = HelperFunctions.DefaultOffsetStruct();
            offsets.name = name;
            offsets.buttPositionOffset = buttPosition;
            return new OffsetPacket(offsets);
        }

        public static void Near(Vector3 expected, Vector3 actual)
        {
            // Values parsed from text or scaled by the mod rarely match exactly, so vectors count
            // as equal within a distance of 0.0001.
            Assert.True(Vector3.Distance(expected, actual) < 0.0001f, $"expected {expected}, got {actual}");
        }

        public static BodyOffsetStruct Saved(string file)
        {
            // The file is read back through the same JSON shape and conversion the mod uses, so
            // tests compare structs rather than text.
            return HelperFunctions.OffsetFileToStruct(JsonUtility.FromJson<OffsetFile>(File.ReadAllText(file)));
        }

        public void Dispose()
        {
            // The console is restored first, so later output is not swallowed even if deleting the
            // folder throws.
            Console.SetOut(console);
            Directory.Delete(Folder, true);
        }
    }
}
