// Stand-in for the CodeTalker plugin (CodeTalker.Packets, CodeTalker.Networking,
// CodeTalker.Compressors): a packet sent goes, as its signature and bytes with the local player's
// Steam id as sender, to every client in the game, this one included. Here the other clients are
// the host's: it hears them through Sent and makes their packets arrive through Receive.
using System;
using System.Collections.Generic;
using System.IO.Compression;
using BepInEx;
using CodeTalker.Compressors;
using CodeTalker.Packets;

namespace CodeTalker
{
    [BepInPlugin("CodeTalker", "CodeTalker", "2.2.3")]
    public class CodeTalkerPlugin : BaseUnityPlugin
    {
    }
}

namespace CodeTalker.Packets
{
    public abstract class BinaryPacketBase
    {
        public abstract string PacketSignature { get; }
        public abstract byte[] Serialize();
        public abstract void Deserialize(byte[] data);
    }

    public sealed class PacketHeader
    {
        public ulong SenderID { get; }

        public PacketHeader(ulong senderID)
        {
            SenderID = senderID;
        }
    }
}

namespace CodeTalker.Compressors
{
    public enum CompressionType
    {
        None
    }
}

namespace CodeTalker.Networking
{
    public static class CodeTalkerNetwork
    {
        public delegate void BinaryPacketListener(PacketHeader header, BinaryPacketBase packet);

        private static readonly Dictionary<string, (BinaryPacketListener listener, Func<BinaryPacketBase> create)> listeners =
            new Dictionary<string, (BinaryPacketListener listener, Func<BinaryPacketBase> create)>();

        /// <summary>
        /// The other clients in the game hear each packet sent: sender id, signature, bytes.
        /// </summary>
        public static event Action<ulong, string, byte[]> Sent;

        public static bool RegisterListener<T>(BinaryPacketListener listener) where T : BinaryPacketBase, new()
        {
            return listeners.TryAdd(new T().PacketSignature, (listener, () => new T()));
        }

        public static void SendNetworkPacket(BinaryPacketBase packet, CompressionType compressionType, CompressionLevel compressionLevel)
        {
            ulong sender = ulong.Parse(Player._mainPlayer._steamID);
            byte[] data = packet.Serialize();
            Sent?.Invoke(sender, packet.PacketSignature, data);
            Receive(sender, packet.PacketSignature, data);
        }

        /// <summary>
        /// A packet arrives from a client: it goes to the listener of its signature.
        /// </summary>
        public static void Receive(ulong sender, string signature, byte[] data)
        {
            if (listeners.TryGetValue(signature, out var entry))
            {
                BinaryPacketBase packet = entry.create();
                packet.Deserialize(data);
                entry.listener(new PacketHeader(sender), packet);
            }
        }
    }
}
