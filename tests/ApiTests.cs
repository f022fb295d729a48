/*
 * Checks BoneAdjuster's calls against a Session that tracks the local player. Setters must reach
 * the live offsets, the slot-0 file and the last sent packet, and adjusters must ease values
 * toward their targets over later frames. With no tracked player, nothing may change. The offsets
 * table pairs each body part's set, adjust and get delegates, so one loop covers all eight. Each
 * test begins with Sandbox.Enter, which reruns the test in a fresh load context and returns true,
 * so only that inner run gets past the first line.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Galmenix.AppearanceOffsets.Tests
{
    public class ApiTests
    {
        /// <summary>
        /// The tests rely on row order: Target(i) depends on the index, and the last row must be
        /// tail scale for the check against Target(7).
        /// </summary>
        private static readonly (Action<Vector3> set, Action<Vector3, float> adjust, Func<BodyOffsetStruct, Vector3> get)[] offsets =
        {
            (BoneAdjuster.SetBoobPosition, BoneAdjuster.AdjustBoobPosition, o => o.boobPositionOffset),
            (BoneAdjuster.SetBoobScale, BoneAdjuster.AdjustBoobScale, o => o.boobScaleOffset),
            (BoneAdjuster.SetButtPosition, BoneAdjuster.AdjustButtPosition, o => o.buttPositionOffset),
            (BoneAdjuster.SetButtScale, BoneAdjuster.AdjustButtScale, o => o.buttScaleOffset),
            (BoneAdjuster.SetBellyPosition, BoneAdjuster.AdjustBellyPosition, o => o.bellyPositionOffset),
            (BoneAdjuster.SetBellyScale, BoneAdjuster.AdjustBellyScale, o => o.bellyScaleOffset),
            (BoneAdjuster.SetTailPosition, BoneAdjuster.AdjustTailPosition, o => o.tailPositionOffset),
            (BoneAdjuster.SetTailScale, BoneAdjuster.AdjustTailScale, o => o.tailScaleOffset),
        };

        /// <summary>
        /// Gives each row its own vector, so a setter that writes the wrong field fails; i=0 gives
        /// (0.1, 0, 0.3) and i=7 gives (0.8, -0.35, 0.3).
        /// </summary>
        private static Vector3 Target(int i) => new Vector3(0.1f * (i + 1), -0.05f * i, 0.3f);

        [Fact]
        public void TheSettersChangeTheLocalOffsetsSoTheyAreSavedAndSent()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session();
            int changes = 0;
            // Expects one change notification per setter call, counted after the loop.
            BoneAdjuster.OnOffsetsChanged.AddListener(() => changes++);
            for (int i = 0; i < offsets.Length; i++)
            {
                offsets[i].set(Target(i));
                // Besides the live value, the slot-0 file and the latest sent packet must each
                // hold the new vector.
                Assert.Equal(Target(i), offsets[i].get(Session.Offsets));
                Assert.Equal(Target(i), offsets[i].get(Session.Saved(s.OffsetsFile(0))));
                Assert.Equal(Target(i), offsets[i].get(s.Sent[^1]));
                Assert.Equal("Ayla", s.Sent[^1].name);
            }
            Assert.Equal(offsets.Length, changes);
            Assert.Equal(Target(7), BoneAdjuster.GetTailScale());
        }

        [Fact]
        public void TheBaseTailScaleIsWhatTheTailScaleOffsetAddsTo()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session();
            Transform tail = Player._mainPlayer._pVisual._playerRaceModel._tailDisplays[0].rootBone;
            // Before any change, the base tail scale equals the bone's current scale.
            Assert.Equal(tail.localScale, BoneAdjuster.GetBaseTailScale());
            BoneAdjuster.SetBaseTailScale(new Vector3(2f, 2f, 2f));
            // The offset adds to the base: a base of (2, 2, 2) plus (0.5, 0, 0) gives a bone scale
            // of (2.5, 2, 2) after one frame, while the base stays (2, 2, 2).
            BoneAdjuster.SetTailScale(new Vector3(0.5f, 0f, 0f));
            s.Frames(1);
            Assert.Equal(new Vector3(2f, 2f, 2f), BoneAdjuster.GetBaseTailScale());
            Session.Near(new Vector3(2.5f, 2f, 2f), tail.localScale);
        }

        [Fact]
        public void WithNoPlayerTrackedTheSettersChangeNothingAndTheGettersGiveOne()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session();
            // Empties the tracked players so the setters have no entry to act on; the list must
            // still be empty afterwards, so none of these calls adds an entry back.
            Mod.Instance.Players.Clear();
            int sent = s.Sent.Count;
            foreach (var offset in offsets)
            {
                offset.set(Vector3.one);
                offset.adjust(Vector3.one, 0.1f);
            }
            // With no entry, SetBaseTailScale returns Vector3.one and both getters also give
            // Vector3.one.
            Assert.Equal(Vector3.one, BoneAdjuster.SetBaseTailScale(Vector3.zero));
            Assert.Equal(Vector3.one, BoneAdjuster.GetTailScale());
            Assert.Equal(Vector3.one, BoneAdjuster.GetBaseTailScale());
            Assert.Equal(sent, s.Sent.Count);
            Assert.Empty(Mod.Instance.Players);
        }

        [Fact]
        public void TheAdjustMethodsEaseEachValueToItsTargetOverTheFramesThatFollow()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session();
            for (int i = 0; i < offsets.Length; i++)
            {
                offsets[i].adjust(Target(i), 0.1f);
            }
            BoneAdjuster.AdjustBaseTailScale(new Vector3(1.5f, 1.5f, 1.5f), 0.1f);
            s.Frames(2);
            // After two frames the boob position x has moved off 0 but has not reached its target
            // of 0.1, which shows easing rather than a jump.
            float partWay = Session.Offsets.boobPositionOffset.x;
            Assert.InRange(partWay, 0.001f, 0.099f);
            // After sixty more frames every value must equal its target exactly, not just come
            // near it.
            s.Frames(60);
            for (int i = 0; i < offsets.Length; i++)
            {
                Assert.Equal(Target(i), offsets[i].get(Session.Offsets));
            }
            Assert.Equal(new Vector3(1.5f, 1.5f, 1.5f), BoneAdjuster.GetBaseTailScale());
            Session.Near(offsets[0].get(Session.Saved(s.OffsetsFile(0))), Session.Offsets.boobPositionOffset);
        }

        [Fact]
        public void DebugHelperLogsTransformsComponentsAndColliders()
        {
            if (Sandbox.Enter(this)) return;
            using var s = new Session();
            GameObject player = Player._mainPlayer.gameObject;
            // The new child is appended after the existing one, so GetChild(0) below still walks
            // through the model to the bone that the collider line expects to be boob.L.
            new GameObject("hitbox").transform.SetParent(player.transform);
            player.transform.GetChild(0).GetChild(0).gameObject.AddComponent<Collider>();
            DebugHelper.ListAllChildTransforms(player.transform, 0);
            DebugHelper.ListAllComponents(player);
            DebugHelper.ListAllColliders(player);
            Assert.Contains("] Transform: raceModel" + Environment.NewLine, s.Log);
            Assert.Contains("]    Transform: boob.L" + Environment.NewLine, s.Log);
            Assert.Contains("] Transform: hitbox" + Environment.NewLine, s.Log);
            Assert.Contains("] Component: Ayla (PlayerVisual)", s.Log);
            Assert.Contains("] Component: boob.L (UnityEngine.Transform)", s.Log);
            // Exactly one collider line is expected: the collider added above.
            Assert.Single(Regex.Matches(s.Log, "Collider: "));
            Assert.Contains("] Collider: boob.L (UnityEngine.Collider)", s.Log);
        }
    }
}
