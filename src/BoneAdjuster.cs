/*
 * Static entry points that read and change the appearance offsets of the first entry in
 * Mod.Instance.Players. When that list is empty they do nothing, and the getters return
 * Vector3.one. The Set* methods copy the player's BodyOffsetStruct, replace one vector and assign
 * the copy back through the OffsetStruct property, whose setter raises OnOffsetsChanged when that
 * player is the main player. The Adjust* methods start a Mod.AdjustOffset coroutine on
 * Mod.Instance from the current value toward a target and pass one of these setters as its
 * callback, so the values it produces go through the same write-back path.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Galmenix.AppearanceOffsets
{
    [DefaultExecutionOrder(3000)]
    public static class BoneAdjuster
    {
        /// <summary>
        /// Reading into a local, changing one field and assigning the whole value back is what
        /// routes the change through the OffsetStruct setter; the other Set* methods repeat these
        /// three steps for their own field.
        /// </summary>
        public static void SetBoobPosition(Vector3 newPos)
        {
            if(Mod.Instance.Players.Count > 0)
            {
                BodyOffsetStruct oStruct = Mod.Instance.Players[0].OffsetStruct;
                oStruct.boobPositionOffset = newPos;
                Mod.Instance.Players[0].OffsetStruct = oStruct;
            }
        }
        public static void SetBoobScale(Vector3 newScale)
        {
            if(Mod.Instance.Players.Count > 0)
            {
                BodyOffsetStruct oStruct = Mod.Instance.Players[0].OffsetStruct;
                oStruct.boobScaleOffset = newScale;
                Mod.Instance.Players[0].OffsetStruct = oStruct;
            }
        }
        public static void SetButtPosition(Vector3 newPos)
        {
            if(Mod.Instance.Players.Count > 0)
            {
                BodyOffsetStruct oStruct = Mod.Instance.Players[0].OffsetStruct;
                oStruct.buttPositionOffset = newPos;
                Mod.Instance.Players[0].OffsetStruct = oStruct;
            }
        }
        public static void SetButtScale(Vector3 newScale)
        {
            if(Mod.Instance.Players.Count > 0)
            {
                BodyOffsetStruct oStruct = Mod.Instance.Players[0].OffsetStruct;
                oStruct.buttScaleOffset = newScale;
                Mod.Instance.Players[0].OffsetStruct = oStruct;
            }
        }
        public static void SetBellyPosition(Vector3 newPos)
        {
            if(Mod.Instance.Players.Count > 0)
            {
                BodyOffsetStruct oStruct = Mod.Instance.Players[0].OffsetStruct;
                oStruct.bellyPositionOffset = newPos;
                Mod.Instance.Players[0].OffsetStruct = oStruct;
            }
        }
        public static void SetBellyScale(Vector3 newScale)
        {
            if(Mod.Instance.Players.Count > 0)
            {
                BodyOffsetStruct oStruct = Mod.Instance.Players[0].OffsetStruct;
                oStruct.bellyScaleOffset = newScale;
                Mod.Instance.Players[0].OffsetStruct = oStruct;
            }
        }
        public static void SetTailPosition(Vector3 newPos)
        {
            if(Mod.Instance.Players.Count > 0)
            {
                BodyOffsetStruct oStruct = Mod.Instance.Players[0].OffsetStruct;
                oStruct.tailPositionOffset = newPos;
                Mod.Instance.Players[0].OffsetStruct = oStruct;
            }
        }
        public static void SetTailScale(Vector3 newScale)
        {
            if(Mod.Instance.Players.Count > 0)
            {
                BodyOffsetStruct oStruct = Mod.Instance.Players[0].OffsetStruct;
                oStruct.tailScaleOffset = newScale;
                Mod.Instance.Players[0].OffsetStruct = oStruct;
            }
        }
        /// <summary>
        /// Returns the stored offset that AdjustBones adds to the base tail scale, not the bone's
        /// resulting scale.
        /// </summary>
        public static Vector3 GetTailScale()
        {
            if(Mod.Instance.Players.Count > 0)
                return Mod.Instance.Players[0].OffsetStruct.tailScaleOffset;
            else
                return Vector3.one;
        }
        /// <summary>
        /// The base is the tail root bone's localScale captured when the PlayerOffsets was built.
        /// </summary>
        public static Vector3 GetBaseTailScale()
        {
            if(Mod.Instance.Players.Count > 0)
                return Mod.Instance.Players[0].tailScale;
            else
                return Vector3.one;
        }
        /// <summary>
        /// Writes the base directly on the player field, so OnOffsetsChanged is not raised; the
        /// assigned value is returned, and with no players Vector3.one comes back without any
        /// write.
        /// </summary>
        public static Vector3 SetBaseTailScale(Vector3 newScale)
        {
            if(Mod.Instance.Players.Count > 0)
                return Mod.Instance.Players[0].tailScale = newScale;
            else
                return Vector3.one;
        }

        /// <summary>
        /// The start value is read from _offsetStruct directly, and the player's boobPVelocity is
        /// passed with the duration; how these are used is up to Mod.AdjustOffset, which gets
        /// SetBoobPosition as its callback. Each call starts a new coroutine, and nothing here
        /// stops one already running on the same offset.
        /// </summary>
        public static void AdjustBoobPosition(Vector3 targetPos, float duration)
        {
            if(Mod.Instance.Players.Count > 0)
                Mod.Instance.StartCoroutine(Mod.AdjustOffset(0, Mod.Instance.Players[0]._offsetStruct.boobPositionOffset, targetPos, Mod.Instance.Players[0].boobPVelocity, duration, SetBoobPosition));
        }
        public static void AdjustBoobScale(Vector3 targetScale, float duration)
        {
            if(Mod.Instance.Players.Count > 0)
                Mod.Instance.StartCoroutine(Mod.AdjustOffset(0, Mod.Instance.Players[0]._offsetStruct.boobScaleOffset, targetScale, Mod.Instance.Players[0].boobSVelocity, duration, SetBoobScale));
        }
        public static void AdjustButtPosition(Vector3 targetPos, float duration)
        {
            if(Mod.Instance.Players.Count > 0)
                Mod.Instance.StartCoroutine(Mod.AdjustOffset(0, Mod.Instance.Players[0]._offsetStruct.buttPositionOffset, targetPos, Mod.Instance.Players[0].buttPVelocity, duration, SetButtPosition));
        }
        public static void AdjustButtScale(Vector3 targetScale, float duration)
        {
            if(Mod.Instance.Players.Count > 0)
                Mod.Instance.StartCoroutine(Mod.AdjustOffset(0, Mod.Instance.Players[0]._offsetStruct.buttScaleOffset, targetScale, Mod.Instance.Players[0].buttSVelocity, duration, SetButtScale));
        }
        public static void AdjustBellyPosition(Vector3 targetPos, float duration)
        {
            if(Mod.Instance.Players.Count > 0)
                Mod.Instance.StartCoroutine(Mod.AdjustOffset(0, Mod.Instance.Players[0]._offsetStruct.bellyPositionOffset, targetPos, Mod.Instance.Players[0].bellyPVelocity, duration, SetBellyPosition));
        }
        public static void AdjustBellyScale(Vector3 targetScale, float duration)
        {
            if(Mod.Instance.Players.Count > 0)
                Mod.Instance.StartCoroutine(Mod.AdjustOffset(0, Mod.Instance.Players[0]._offsetStruct.bellyScaleOffset, targetScale, Mod.Instance.Players[0].bellySVelocity, duration, SetBellyScale));
        }
        public static void AdjustTailPosition(Vector3 targetPos, float duration)
        {
            if(Mod.Instance.Players.Count > 0)
                Mod.Instance.StartCoroutine(Mod.AdjustOffset(0, Mod.Instance.Players[0]._offsetStruct.tailPositionOffset, targetPos, Mod.Instance.Players[0].tailPVelocity, duration, SetTailPosition));
        }
        public static void AdjustTailScale(Vector3 targetScale, float duration)
        {
            if(Mod.Instance.Players.Count > 0)
                Mod.Instance.StartCoroutine(Mod.AdjustOffset(0, Mod.Instance.Players[0]._offsetStruct.tailScaleOffset, targetScale, Mod.Instance.Players[0].tailSVelocity, duration, SetTailScale));
        }
        /// <summary>
        /// This one animates the base tail scale instead of the offset, reusing tailSVelocity; the
        /// lambda discards SetBaseTailScale's return value, and its writes do not raise
        /// OnOffsetsChanged.
        /// </summary>
        public static void AdjustBaseTailScale(Vector3 targetScale, float duration)
        {
            if(Mod.Instance.Players.Count > 0)
                Mod.Instance.StartCoroutine(Mod.AdjustOffset(0, Mod.Instance.Players[0].tailScale, targetScale, Mod.Instance.Players[0].tailSVelocity, duration, v => SetBaseTailScale(v)));
        }
        
        /// <summary>
        /// Raised only by the PlayerOffsets.OffsetStruct setter for the main player; direct writes
        /// to _offsetStruct or tailScale do not raise it.
        /// </summary>
        public static UnityEvent OnOffsetsChanged {get;} = new UnityEvent();
    }
}
