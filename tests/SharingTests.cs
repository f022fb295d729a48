/*
 * Drives the exchange of offsets between the local client and one remote player. Joining, applying
 * and resetting send the local offsets under the local nickname. Arriving packets are checked
 * against the sender's player and values before they change a stored entry. Solo mode and a
 * missing CodeTalker both stop sending but keep saving to file. A remote player who joins is held
 * in waitForPing and answered once when its first offsets arrive.
 */
using System.IO;
using Galmenix.AppearanceOffsets.SoftDependencies;
using UnityEngine;
using Xunit;

namespace Galmenix.AppearanceOffsets.Tests
{
    public class SharingTests
    {
        private const string BrenId = "76561198000000002";

        [Fact]
        public void JoiningApplyingAndResettingSendTheOffsetsUnderTheLocalNickname()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session();
            // The session's join already sent one packet, so later counts start at one.
            Assert.Equal("Ayla", Assert.Single(s.Sent).name);
            s.Press(KeyCode.F9);
            s.Type(1, "0.5");
            // Typing alone sends nothing; the packet goes out only on Apply.
            Assert.Single(s.Sent);
            s.Click("Apply");
            Assert.Equal(2, s.Sent.Count);
            Assert.Equal("Ayla", s.Sent[1].name);
            // Field 1 on the first tab is the X of the breast position, so the typed 0.5 appears
            // there.
            Session.Near(new Vector3(0.5f, 0f, 0f), s.Sent[1].boobPositionOffset);
            s.Click("Reset");
            s.Click("Apply");
            Assert.Equal("Ayla", s.Sent[2].name);
            // After Reset and Apply the third packet carries a zeroed position.
            Assert.Equal(Vector3.zero, s.Sent[2].boobPositionOffset);
        }

        [Fact]
        public void InSoloModeNothingIsSentNorReplied()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session(solo: true);
            Game.Join("Bren", BrenId, true, false);
            // Two frames let the mod register the new player before any packet arrives.
            s.Frames(2);
            Session.Arrive(BrenId, Session.Packet("Bren", Vector3.one));
            s.Press(KeyCode.F9);
            s.Click("Apply");
            Assert.Empty(s.Sent);
            // Saving to file still works in solo mode.
            Assert.True(File.Exists(s.OffsetsFile(0)));
        }

        [Fact]
        public void WithoutCodeTalkerNothingIsSentAndAllElseWorks()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session(codeTalker: false);
            Assert.Contains("[Warning:GALMENIX.AppearanceOffsets] Soft dependency CodeTalker was not found.", s.Log);
            s.Press(KeyCode.F9);
            s.Type(1, "0.5");
            s.Click("Apply");
            Assert.Empty(s.Sent);
            Session.Near(new Vector3(0.5f, 0f, 0f), Session.Saved(s.OffsetsFile(0)).boobPositionOffset);
        }

        [Fact]
        public void ARemotePlayersOffsetsAreStoredAndMoveItsBones()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session();
            Player bren = Game.Join("Bren", BrenId, true, false);
            s.Frames(2);
            Transform butt = bren._pVisual._playerRaceModel._assDynamicBones[0].m_Root;
            // The rest position is taken before the packet so the shift can be measured.
            Vector3 rest = butt.localPosition;
            Session.Arrive(BrenId, Session.Packet("Bren", new Vector3(0.5f, 0f, 0f)));
            s.Frames(1);
            Assert.Equal(2, Mod.Instance.Players.Count);
            Session.Near(new Vector3(0.5f, 0f, 0f), Session.Entry(1)._offsetStruct.buttPositionOffset);
            // An offset of 0.5 moves the bone by 0.005, one hundredth of the offset.
            Session.Near(rest + new Vector3(0.005f, 0f, 0f), butt.localPosition);
        }

        [Fact]
        public void APacketMatchingNoPlayerOrHoldingANonFiniteValueChangesNothing()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session();
            Game.Join("Bren", BrenId, true, false);
            s.Frames(2);
            // Each of these four packets fails one check: an unknown sender id, a name that does
            // not match the sender's player, a NaN and an infinity. None of them changes the
            // stored offsets or adds an entry.
            Session.Arrive("76561198000000009", Session.Packet("Bren", Vector3.one));
            Session.Arrive(BrenId, Session.Packet("Cato", Vector3.one));
            Session.Arrive(BrenId, Session.Packet("Bren", new Vector3(float.NaN, 0f, 0f)));
            Session.Arrive(BrenId, Session.Packet("Bren", new Vector3(0f, float.PositiveInfinity, 0f)));
            Assert.Equal(Vector3.zero, Session.Entry(1)._offsetStruct.buttPositionOffset);
            Assert.Equal(2, Mod.Instance.Players.Count);
        }

        [Fact]
        public void ARemotePlayerWhoJoinedIsAnsweredOnceWhenItsFirstOffsetsArrive()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session();
            Player bren = Game.Join("Bren", BrenId, true, false);
            s.Frames(2);
            // Joining queues the remote player until its first offsets arrive.
            Assert.Contains(bren, Mod.Instance.waitForPing);
            Session.Arrive(BrenId, Session.Packet("Bren", Vector3.one));
            s.Frames(1);
            // The first arrival triggers one reply with the local offsets; the second adds
            // nothing, so the reply happens only once.
            Assert.Equal(2, s.Sent.Count);
            Assert.Equal("Ayla", s.Sent[1].name);
            Session.Arrive(BrenId, Session.Packet("Bren", Vector3.zero));
            s.Frames(1);
            Assert.Equal(2, s.Sent.Count);
        }

        [Fact]
        public void ANamePingIsLoggedAndTheLocalClientsOwnPacketsChangeNothing()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session();
            Game.Join("Bren", BrenId, true, false);
            s.Frames(2);
            // A bare name string is handled as a ping and only logged.
            Session.Arrive(BrenId, new StringPacket("Bren"));
            Assert.Contains("Ayla Received Ping from Bren", s.Log);
            // Packets carrying the local id are ignored, so the local entry and the player count
            // stay as they were.
            Session.Arrive(Session.LocalId, new StringPacket("Ayla"));
            Session.Arrive(Session.LocalId, Session.Packet("Ayla", Vector3.one));
            Assert.DoesNotContain("Received Ping from Ayla", s.Log);
            Assert.Equal(Vector3.zero, Session.Offsets.buttPositionOffset);
            Assert.Equal(2, Mod.Instance.Players.Count);
        }
    }
}
