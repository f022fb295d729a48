/*
 * Checks what starting a Session loads for the local player: the logged steps, the offsets file
 * for the chosen save slot, and defaults when the file is missing or not valid JSON. It also
 * checks that the local entry stays first when another player's model exists beforehand.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Galmenix.AppearanceOffsets.Tests
{
    public class LoadingTests
    {
        [Fact]
        public void LoadingLogsItsSteps()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session();
            // [\\s\\S]* lets any text, newlines included, appear between the three messages, which
            // must still come in this order.
            Assert.Matches("Now loading Appearance Offsets\\.\\.\\.[\\s\\S]*Patching\\.\\.\\.[\\s\\S]*Patched!", s.Log);
        }

        [Fact]
        public void TheLocalEntryHoldsTheOffsetsSavedForTheSelectedSlot()
        {
            if (Sandbox.Enter(this)) return;
            var saved = HelperFunctions.DefaultOffsetStruct();
            saved.buttScaleOffset = new Vector3(0.2f, 0f, -0.1f);
            using var s = new Session(offsets: JsonUtility.ToJson(HelperFunctions.StructToOffsetFile(saved), true), slot: 2);
            Assert.Single(Mod.Instance.Players);
            Assert.Equal("Ayla", Session.Offsets.name);
            Session.Near(saved.buttScaleOffset, Session.Offsets.buttScaleOffset);
            Assert.Equal(Session.Offsets, Mod.Instance.originalOffsets);
        }

        [Fact]
        public void TheLocalEntryStaysFirstWhenARemoteModelAppearsBeforeIt()
        {
            if (Sandbox.Enter(this)) return;
            // Joining before the Session starts makes the remote model exist first; the local
            // entry must still sit at index 0, and only that entry gets the file's values.
            Player bren = Game.Join("Bren", "76561198000000002", true, false);
            var saved = HelperFunctions.DefaultOffsetStruct();
            saved.buttScaleOffset = new Vector3(0.2f, 0f, -0.1f);
            using var s = new Session(offsets: JsonUtility.ToJson(HelperFunctions.StructToOffsetFile(saved), true));
            Assert.Same(s.Local, Session.Entry(0).player);
            Session.Near(saved.buttScaleOffset, Session.Offsets.buttScaleOffset);
            Assert.Equal(Vector3.zero, Mod.Instance.Players.Find(p => p.player == bren)._offsetStruct.buttScaleOffset);
        }

        [Fact]
        public void AMissingOrInvalidFileGivesTheDefaults()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session(offsets: "{ not json", slot: 1);
            Assert.Contains("[Warning:GALMENIX.AppearanceOffsets] Could not load offset file properly", s.Log);
            Assert.Equal("Ayla", Session.Offsets.name);
            Assert.False(HelperFunctions.OffsetStructChanged(HelperFunctions.DefaultOffsetStruct(), Session.Offsets));
            // Slot 7 has no file, which is checked first, and loading it must give the defaults.
            Assert.False(File.Exists(s.OffsetsFile(7)));
            Assert.Equal(HelperFunctions.DefaultOffsetStruct(), Mod.Instance.offsetProfile.LoadOffsets(7));
        }
    }
}
