/*
 * Wraps the optional CodeTalker plugin and defines the two packet types this mod sends through it.
 * enabled looks the plugin up once and caches the answer. SendPing broadcasts the local offsets as
 * an OffsetPacket, and ReceivePacket matches incoming packets to a non-local Player by nickname
 * and Steam ID, stores received offsets in Mod's player list and replies once to anyone listed in
 * waitForPing. OffsetPacket carries BodyOffsetStruct as its marshalled bytes, and StringPacket
 * carries ASCII text.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.Events;
using EasySettings;
using CodeTalker.Compressors;
using CodeTalker.Packets;
using CodeTalker.Networking;
using System.Runtime.CompilerServices;
using System;
using System.IO.Compression;

namespace Galmenix.AppearanceOffsets.SoftDependencies
{
    public static class CodeYapper
    {
        //prevent resolving dependency when method is called
        private const MethodImplOptions SoftDepend = MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization;

        public const string modGUID = "CodeTalker";
        /// <summary>
        /// Null until enabled is first read, then fixed for the session.
        /// </summary>
        private static bool? _enabled;
        private static BaseUnityPlugin _plugin;

        public static bool enabled
        {
            get
            {
                if (!_enabled.HasValue)
                {
                    // The chainloader key alone decides enabled; the instance is fetched only to
                    // read its version.
                    _enabled = Chainloader.PluginInfos.ContainsKey(modGUID);

                    _plugin = Chainloader.PluginInfos.TryGetValue(modGUID, out PluginInfo info) ? info.Instance : null;

                    if (_plugin == null)
                    {
                        // CodeTalker not found
                        Mod.Log.LogWarning("Soft dependency CodeTalker was not found.");
                    }
                    else
                    {
                        // Replaces the fallback version with the loaded plugin's metadata version.
                        CurrentVersion = _plugin.Info.Metadata.Version;
                    }
                }

                return _enabled.Value;
            }
        }

        public static void ReceivePacket(PacketHeader header, BinaryPacketBase packet)
        {
            if (packet is StringPacket sData)
            {
                
                // Every packet triggers a scan of all Player objects in the scene.
                Player[] players = UnityEngine.Object.FindObjectsOfType<Player>();

                foreach (Player p in players)
                {
                    if (p == Player._mainPlayer) 
                    {
                        continue; //you also catch yourself sending it ;-; (that made me sad)
                    }

                    // Both nickname and sender Steam ID must match before a packet is attributed
                    // to a player.
                    if (p._nickname == sData.sData && 
                        p._steamID == header.SenderID.ToString()) // Needed to ensure compatibility with other mods using CodeTalker
                    {

                        // String packets are only logged; they change no offsets.
                        Mod.Log.LogInfo(Player._mainPlayer.Network_nickname + " Received Ping from " + p.Network_nickname);

                        break;
                    }
                }
            }

            if (packet is OffsetPacket oData)
            {
                Player[] players = UnityEngine.Object.FindObjectsOfType<Player>();

                foreach (Player p in players)
                {
                    if (p == Player._mainPlayer) 
                    {
                        continue; //you also catch yourself sending it ;-;
                    }

                    if (p._nickname == oData.oData.name &&
                        p._steamID == header.SenderID.ToString()) // Needed to ensure compatibility with other mods using CodeTalker
                    {
                        // Find player in current offset list, update if present, otherwise add new offset
                        PlayerOffsets pOffsets = Mod.Instance.Players.Find(o => o.player == p);

                        // The received values replace the entry's offsets directly, and LateUpdate
                        // applies them on the next frame.
                        if (pOffsets != null)
                        {
                            pOffsets._offsetStruct = oData.oData;
                        }
                        else
                        {
                            pOffsets = new PlayerOffsets(p);
                            pOffsets._offsetStruct = oData.oData;
                            Mod.Instance.Players.Add(pOffsets);
                        }

                        Player waitingPlayer = Mod.Instance.waitForPing.Find(pl => pl == p); // if no wait data on player, it is null, meaning it doesnt need to send info

                        if (waitingPlayer != null) // to reduce traffic, if not needed to send data back
                        {
                            // Replies with the local offsets once both players are playing.
                            Mod.Instance.StartCoroutine(Mod.SendPlayerData(Player._mainPlayer)); // if local player never sent data to sender, it will respond here
                            Mod.Instance.waitForPing.Remove(waitingPlayer);
                        }

                        break;
                    }
                }
            }
        }

        public static void SendPing()
        {
            if (enabled)
            {
                // Players[0] is the local player, so a local entry must exist before this is
                // called.
                SendPacket(new OffsetPacket(Mod.Instance.Players[0].OffsetStruct));
            }
        }

        /// <summary>
        /// Fallback reported when CodeTalker is absent; enabled overwrites it once the plugin is
        /// found.
        /// </summary>
        public static System.Version CurrentVersion { get; private set; } = new System.Version("2.2.3");

        /// <summary>
        /// Returns CodeTalker's own result for the registration.
        /// </summary>
        [MethodImpl(SoftDepend)]
        public static bool RegisterListener<T>(CodeTalkerNetwork.BinaryPacketListener listener) where T : BinaryPacketBase, new() => CodeTalkerNetwork.RegisterListener<T>(listener);

        /// <summary>
        /// Packets are sent uncompressed; the level argument goes with the None compression type.
        /// </summary>
        [MethodImpl(SoftDepend)]
        public static void SendPacket(BinaryPacketBase binaryPacket) => CodeTalkerNetwork.SendNetworkPacket(binaryPacket, CompressionType.None, CompressionLevel.Fastest);
    }

    /// <summary>
    /// Compatibility class for CodeTalker packet of type string
    /// </summary>
    public class StringPacket : BinaryPacketBase
    {
        public byte[] Payload { get; set; }
        public string sData { get; set; } = string.Empty;

        public StringPacket()
        {
        }
        public StringPacket(string value)
        {
            this.sData = value;
        }

        public override void Deserialize(byte[] data)
        {
            this.Payload = data;
            // ASCII decoding turns any byte above 127 into '?', and Serialize encodes non-ASCII
            // characters as '?'.
            this.sData = System.Text.Encoding.ASCII.GetString(data);
        }

        public override byte[] Serialize()
        {
            return System.Text.Encoding.ASCII.GetBytes(sData);
        }

        /// <summary>
        /// Signature needs to be unique
        /// </summary>
        public override string PacketSignature => "AO.S";
    }

    /// <summary>
    /// Compatibility class for CodeTalker packet of type offset struct
    /// </summary>
    public class OffsetPacket : BinaryPacketBase
    {
        public byte[] Payload { get; set; }
        public BodyOffsetStruct oData { get; set; }

        public OffsetPacket()
        {
        }
        public OffsetPacket(BodyOffsetStruct oStruct)
        {
            this.oData = oStruct;
        }
        public override void Deserialize(byte[] data)
        {
            this.Payload = data;

            // Sized from the struct's marshalled layout, so the byte count is fixed for both ends.
            BodyOffsetStruct oStruct = HelperFunctions.DefaultOffsetStruct();
            int size = System.Runtime.InteropServices.Marshal.SizeOf(oStruct);
            // Null or short data returns without assigning oData, leaving it as constructed; bytes
            // beyond size are ignored.
            if (data == null || data.Length < size)
            {
                return;
            }

            System.IntPtr intPtr = System.IntPtr.Zero;
            try
            {
                // The bytes pass through an unmanaged buffer, which the finally block frees even
                // when PtrToStructure throws.
                intPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
                System.Runtime.InteropServices.Marshal.Copy(data, 0, intPtr, size);
                oStruct = (BodyOffsetStruct)System.Runtime.InteropServices.Marshal.PtrToStructure(intPtr, oStruct.GetType());
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(intPtr);
            }

            this.oData = oStruct;
        }

        public override byte[] Serialize()
        {
            // Produces exactly the marshalled layout that Deserialize reads back, so sender and
            // receiver need the same BodyOffsetStruct definition.
            int size = System.Runtime.InteropServices.Marshal.SizeOf(oData);
            byte[] data = new byte[size];
            System.IntPtr intPtr = System.IntPtr.Zero;
            try
            {
                intPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
                System.Runtime.InteropServices.Marshal.StructureToPtr(oData, intPtr, fDeleteOld: true);
                System.Runtime.InteropServices.Marshal.Copy(intPtr, data, 0, size);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(intPtr);
            }

            return data;
        }

        /// <summary>
        /// Signature needs to be unique
        /// </summary>
        public override string PacketSignature => "AO.OF";
    }
}
