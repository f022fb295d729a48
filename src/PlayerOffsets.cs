/*
 * Holds one player's offsets and applies them to that player's race-model bones each time
 * AdjustBones runs. The constructor records the tail root bone's starting local position and scale
 * as the base for tail offsets, copying them to Mod.Instance for the main player. The velocity
 * fields are passed to Mod.AdjustOffset by BoneAdjuster.
 */
using System;
using UnityEngine;

namespace Galmenix.AppearanceOffsets
{
    [DefaultExecutionOrder(3000)]
    public class PlayerOffsets
    {
        public Player player;

        public BodyOffsetStruct OffsetStruct
        {
            get => _offsetStruct;
            set
            {
                _offsetStruct = value;
                if(player == Player._mainPlayer) BoneAdjuster.OnOffsetsChanged.Invoke();
            }
        }
        public BodyOffsetStruct _offsetStruct = HelperFunctions.DefaultOffsetStruct();
        public bool isFound => player != null;
        private string id;
        public string name;
        public Vector3 boobPVelocity    = Vector3.zero;
        public Vector3 boobSVelocity    = Vector3.zero;
        public Vector3 buttPVelocity     = Vector3.zero;
        public Vector3 buttSVelocity     = Vector3.zero;
        public Vector3 bellyPVelocity    = Vector3.zero;
        public Vector3 bellySVelocity    = Vector3.zero;
        public Vector3 tailPVelocity  = Vector3.zero;
        public Vector3 tailSVelocity  = Vector3.zero;


        private Vector3 tailPosition;
        private bool hasTail = false;
        public Vector3 tailScale = Vector3.one;
        public PlayerOffsets(Player newPlayer)
        {
            player = newPlayer;
            id = newPlayer.Network_steamID;
            name = newPlayer.Network_nickname;
            _offsetStruct.name = newPlayer.Network_nickname;
            // Any exception in the lookup chain, such as a null model or a SetTailIndex outside
            // _tailDisplays, marks the player as having no tail, and AdjustBones then leaves the
            // tail alone.
            try
            {
                tailPosition = newPlayer._pVisual._playerRaceModel._tailDisplays[newPlayer._pVisual._playerRaceModel.SetTailIndex].rootBone.localPosition;
                tailScale = newPlayer._pVisual._playerRaceModel._tailDisplays[newPlayer._pVisual._playerRaceModel.SetTailIndex].rootBone.localScale;
                hasTail = true;
                if(player == Player._mainPlayer)
                {
                    Mod.Instance.originalTailPos = tailPosition;
                    Mod.Instance.originalTailScale = tailScale;
                }
            }
            catch(Exception)
            {
                hasTail = false;
                Mod.Log.LogInfo(name + " has no tail");
            }
            Mod.Log.LogInfo(name + " is ready for Offsets");
        }
        /// <summary>
        /// Returns early unless the player exists, is in GameCondition._inGame and has a visual
        /// with a race model. It then indexes two boob bones, two butt bones and one belly bone, so
        /// shorter arrays throw.
        /// </summary>
        public void AdjustBones()
        {
            if(player == null) return;

            if(player.Network_currentGameCondition != GameCondition._inGame) return;

            if(player._pVisual == null) return;
            if(player._pVisual._playerRaceModel == null) return;

            PlayerRaceModel prm = player._pVisual._playerRaceModel;
            
            // Position offsets are in hundredths of a unit, so a stored 5 moves a bone 0.05; scale
            // offsets are used as stored.
            Vector3 boobPositionO = _offsetStruct.boobPositionOffset/100.0f;
            Vector3 buttPositionO = _offsetStruct.buttPositionOffset/100f;
            Vector3 bellyPositionO = _offsetStruct.bellyPositionOffset/100f;

            Vector3 boobScaleO = _offsetStruct.boobScaleOffset;
            Vector3 buttScaleO = _offsetStruct.buttScaleOffset;
            Vector3 bellyScaleO = _offsetStruct.bellyScaleOffset;

            Vector3 tailPositionO = _offsetStruct.tailPositionOffset/100f;
            Vector3 tailScaleO = _offsetStruct.tailScaleOffset;

            var leftBoobDBone = prm._boobDynamicBones[0];
            var rightBoobDBone = prm._boobDynamicBones[1];

            var leftButtDBone = prm._assDynamicBones[0];
            var rightButtDBone = prm._assDynamicBones[1];

            var bellyDBone = prm._bellyDynamicBone[0];

            //enable bone updates
            leftBoobDBone.enabled = true;
            leftBoobDBone.m_DistantDisable = false;
            leftBoobDBone.m_DisableByCameraFunc = false;

            rightBoobDBone.enabled = true;
            rightBoobDBone.m_DistantDisable = false;
            rightBoobDBone.m_DisableByCameraFunc = false;

            leftButtDBone.enabled = true;
            leftButtDBone.m_DistantDisable = false;
            leftButtDBone.m_DisableByCameraFunc = false;

            rightButtDBone.enabled = true;
            rightButtDBone.m_DistantDisable = false;
            rightButtDBone.m_DisableByCameraFunc = false;

            bellyDBone.enabled = true;
            bellyDBone.m_DistantDisable = false;
            bellyDBone.m_DisableByCameraFunc = false;

            // A zero scale offset leaves the bone's current scale untouched; otherwise the scale
            // becomes one plus the offset, so (0.2, 0.2, 0.2) gives (1.2, 1.2, 1.2).
            if(boobScaleO != Vector3.zero) {
                leftBoobDBone.m_Root.localScale = Vector3.Scale(Vector3.one, Vector3.one + boobScaleO);
                rightBoobDBone.m_Root.localScale = Vector3.Scale(Vector3.one, Vector3.one + boobScaleO);
            }
            // Added to the bone's current localPosition, not set from a stored base. A stored (3,
            // 1, 0) moves the left bone by (0.03, 0.01, 0) and the right by (-0.03, 0.01, 0),
            // mirroring across x.
            if(boobPositionO != Vector3.zero) {
                leftBoobDBone.m_Root.localPosition+=boobPositionO;
                boobPositionO = new(-1.0f*boobPositionO.x, boobPositionO.y, boobPositionO.z);
                rightBoobDBone.m_Root.localPosition+=boobPositionO;
            }

            if(buttScaleO!= Vector3.zero) {
                leftButtDBone.m_Root.localScale = Vector3.Scale(Vector3.one, Vector3.one + buttScaleO);
                rightButtDBone.m_Root.localScale = Vector3.Scale(Vector3.one, Vector3.one + buttScaleO);
            }
            if(buttPositionO != Vector3.zero) {
                leftButtDBone.m_Root.localPosition+=buttPositionO;
                buttPositionO = new(-1.0f*buttPositionO.x, buttPositionO.y, buttPositionO.z);
                rightButtDBone.m_Root.localPosition+=buttPositionO;
            }
            if(bellyScaleO != Vector3.zero) {
                bellyDBone.m_Root.localScale = Vector3.Scale(Vector3.one, Vector3.one + bellyScaleO);
            }
            // The belly has a single bone, so its position is not mirrored.
            if(bellyPositionO != Vector3.zero) {
                bellyDBone.m_Root.localPosition+=bellyPositionO;
            }
            

            // Tail values are set from the base captured in the constructor instead of added to
            // the current transform, so repeated calls give the same result and a zero offset
            // restores the base.
            if(hasTail == true && prm._tailDisplays[prm.SetTailIndex].rootBone != null)
            {
                Transform tBone = prm._tailDisplays[prm.SetTailIndex].rootBone;
                if(tailScaleO != Vector3.zero)
                {
                    // Tail scale is base plus offset, not one plus offset: base (1, 1, 1) with
                    // offset (0.5, 0, 0) gives (1.5, 1, 1).
                    tBone.localScale = tailScale+tailScaleO;
                }
                else
                {
                    tBone.localScale = tailScale;
                }
                if(tailPositionO != Vector3.zero)
                {
                    tBone.localPosition = tailPosition + tailPositionO;
                }
                else
                {
                    tBone.localPosition = tailPosition;
                }
            }

        }
    }
}
