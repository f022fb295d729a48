/*
 * Round-trips a BodyOffsetStruct through OffsetPacket's Serialize and Deserialize. The tests need
 * no game state, so they run without Sandbox or Session.
 */
using System.Text;
using Galmenix.AppearanceOffsets.SoftDependencies;
using UnityEngine;
using Xunit;

namespace Galmenix.AppearanceOffsets.Tests
{
    public class PacketTests
    {
        [Fact]
        public void OffsetPacketCarriesTheNameAndAll24ValuesInItsBytes()
        {
            // Each of the 24 components gets a different value, so a dropped or swapped field
            // breaks the equality check below.
            var sent = new BodyOffsetStruct { name = "Ayla" };
            sent.boobPositionOffset = new Vector3(1f, 2f, 3f);
            sent.boobScaleOffset = new Vector3(4f, 5f, 6f);
            sent.buttPositionOffset = new Vector3(7f, 8f, 9f);
            sent.buttScaleOffset = new Vector3(10f, 11f, 12f);
            sent.bellyPositionOffset = new Vector3(13f, 14f, 15f);
            sent.bellyScaleOffset = new Vector3(16f, 17f, 18f);
            sent.tailPositionOffset = new Vector3(19f, 20f, 21f);
            sent.tailScaleOffset = new Vector3(-0.25f, 0.5f, 0.75f);

            byte[] bytes = new OffsetPacket(sent).Serialize();
            var received = new OffsetPacket();
            received.Deserialize(bytes);

            Assert.Equal(sent, received.oData);
            // The name must appear as readable ASCII inside the bytes.
            Assert.Contains("Ayla", Encoding.ASCII.GetString(bytes));
        }

        [Fact]
        public void APayloadShorterThanTheStructGivesTheDefaultOffsets()
        {
            byte[] bytes = new OffsetPacket(new BodyOffsetStruct { name = "Ayla", buttPositionOffset = Vector3.one }).Serialize();
            // A payload one byte short and an empty payload must both give the full defaults,
            // never a partly filled struct.
            foreach (byte[] payload in new[] { bytes[..^1], new byte[0] })
            {
                var received = new OffsetPacket();
                received.Deserialize(payload);
                Assert.Equal(HelperFunctions.DefaultOffsetStruct(), received.oData);
            }
        }
    }
}
