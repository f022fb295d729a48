/*
 * Runs frames in a Session and checks what they do to each tracked player's bones. Offsets move
 * the dynamic bone roots and the tail away from their recorded pose and add to their scales. A
 * model without a tail is reported once while its other bones still move. A player whose object is
 * destroyed is dropped, and Semicolon logs every tracked player's butt position offset.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Galmenix.AppearanceOffsets.Tests
{
    public class BoneTests
    {
        private static Vector3 Position(DynamicBone bone) => bone.m_Root.localPosition;

        [Fact]
        public void EveryFrameTheBonesMoveByTheOffsetsFromTheirPose()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session();
            PlayerRaceModel model = Player._mainPlayer._pVisual._playerRaceModel;
            Transform tail = model._tailDisplays[model.SetTailIndex].rootBone;
            // Reads the pose positions before any offset is set, so the checks below can add the
            // expected shift to them.
            Vector3 boobL = Position(model._boobDynamicBones[0]), boobR = Position(model._boobDynamicBones[1]);
            Vector3 buttL = Position(model._assDynamicBones[0]), buttR = Position(model._assDynamicBones[1]);
            Vector3 belly = Position(model._bellyDynamicBone[0]);
            Vector3 tailPosition = tail.localPosition, tailScale = tail.localScale;

            BodyOffsetStruct o = Session.Offsets;
            o.boobPositionOffset = new Vector3(0.5f, 0.2f, 0f);
            o.boobScaleOffset = new Vector3(0.1f, 0f, 0f);
            o.buttPositionOffset = new Vector3(-0.4f, 0f, 0.1f);
            o.buttScaleOffset = new Vector3(0f, 0.3f, 0f);
            o.bellyPositionOffset = new Vector3(0f, 0f, 0.6f);
            o.bellyScaleOffset = new Vector3(0.2f, 0.2f, 0.2f);
            o.tailPositionOffset = new Vector3(0f, 0.7f, 0f);
            o.tailScaleOffset = new Vector3(-0.5f, 0f, 0f);
            Mod.Instance.Players[0]._offsetStruct = o;
            // After three frames the bones should still sit at pose plus one shift, so the offset
            // must be applied from the pose each frame and not added onto the last frame's result.
            s.Frames(3);

            // Positions move by a hundredth of the offset: (0.5, 0.2, 0) gives (0.005, 0.002, 0)
            // on the left bone, and the right bone gets the x part mirrored.
            Session.Near(boobL + new Vector3(0.005f, 0.002f, 0f), Position(model._boobDynamicBones[0]));
            Session.Near(boobR + new Vector3(-0.005f, 0.002f, 0f), Position(model._boobDynamicBones[1]));
            // Scales become 1 plus the offset, so (0.1, 0, 0) gives (1.1, 1, 1); the tail scale
            // instead adds its offset to the scale the tail already had.
            Session.Near(new Vector3(1.1f, 1f, 1f), model._boobDynamicBones[1].m_Root.localScale);
            Session.Near(buttL + new Vector3(-0.004f, 0f, 0.001f), Position(model._assDynamicBones[0]));
            Session.Near(buttR + new Vector3(0.004f, 0f, 0.001f), Position(model._assDynamicBones[1]));
            Session.Near(new Vector3(1f, 1.3f, 1f), model._assDynamicBones[0].m_Root.localScale);
            Session.Near(belly + new Vector3(0f, 0f, 0.006f), Position(model._bellyDynamicBone[0]));
            Session.Near(new Vector3(1.2f, 1.2f, 1.2f), model._bellyDynamicBone[0].m_Root.localScale);
            Session.Near(tailPosition + new Vector3(0f, 0.007f, 0f), tail.localPosition);
            Session.Near(tailScale + new Vector3(-0.5f, 0f, 0f), tail.localScale);
        }

        [Fact]
        public void AModelWithoutATailIsLoggedOnceAndItsOtherBonesStillMove()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session();
            Player bren = Game.Join("Bren", "76561198000000002", false, false);
            s.Frames(3);
            PlayerOffsets entry = Mod.Instance.Players.Find(p => p.player == bren);
            BodyOffsetStruct o = entry._offsetStruct;
            o.bellyPositionOffset = new Vector3(0f, 1f, 0f);
            o.tailPositionOffset = new Vector3(0f, 1f, 0f);
            entry._offsetStruct = o;
            Vector3 belly = Position(bren._pVisual._playerRaceModel._bellyDynamicBone[0]);
            // Setting the index to the array length points one past the last tail display, which
            // leaves the model with no tail to move.
            bren._pVisual._playerRaceModel.SetTailIndex = bren._pVisual._playerRaceModel._tailDisplays.Length;
            s.Frames(2);
            // Two frames run but only one log line is expected, so the missing tail is reported
            // once, not every frame.
            Assert.Single(Regex.Matches(s.Log, "Bren has no tail"));
            // A belly offset y of 1, scaled by a hundredth, gives the expected 0.01 shift.
            Session.Near(belly + new Vector3(0f, 0.01f, 0f), Position(bren._pVisual._playerRaceModel._bellyDynamicBone[0]));
        }

        [Fact]
        public void APlayerWhoLeavesIsDropped()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session();
            Player bren = Game.Join("Bren", "76561198000000002", true, false);
            s.Frames(2);
            Assert.Equal(2, Mod.Instance.Players.Count);
            // In this stub the destroyed object compares equal to null at once, so one frame is
            // enough for its entry to be dropped.
            Object.Destroy(bren.gameObject);
            s.Frames(1);
            Assert.Equal(Player._mainPlayer, Assert.Single(Mod.Instance.Players).player);
        }

        [Fact]
        public void SemicolonLogsEachPlayersButtPositionOffset()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session();
            Game.Join("Bren", "76561198000000002", true, false);
            s.Frames(2);
            BodyOffsetStruct o = Session.Offsets;
            o.buttPositionOffset = new Vector3(0.1f, 0f, -0.25f);
            Mod.Instance.Players[0]._offsetStruct = o;
            s.Press(KeyCode.Semicolon);
            // Vector3.ToString prints two decimals, so (0.1, 0, -0.25) appears as (0.10, 0.00,
            // -0.25); the joined player's offset was never changed, so it prints zeros.
            Assert.Contains("Ayla Butt Pos: (0.10, 0.00, -0.25)", s.Log);
            Assert.Contains("Bren Butt Pos: (0.00, 0.00, 0.00)", s.Log);
        }
    }
}
