/*
 * Converts offsets between the in-game BodyOffsetStruct of eight Vector3 values and the
 * serializable OffsetFile of three-element float arrays. It also supplies the all-zero default and
 * compares two structs. OffsetProfileManager uses the conversions around its JSON reads and
 * writes.
 */
using UnityEngine;

namespace Galmenix.AppearanceOffsets
{
    public static class HelperFunctions
    {
        public static float[] Vector3ToFloats(Vector3 v3)
        {
            return(new float[3]{v3.x, v3.y, v3.z});
        }
        /// <summary>
        /// Any array whose length is not exactly three, such as [1, 2], becomes Vector3.zero, the
        /// same as an unset offset; a null array throws when Length is read.
        /// </summary>
        public static Vector3 FloatsToVector3(float[] fs)
        {
            if(fs.Length != 3) return Vector3.zero;
            return(
                new Vector3
                    (
                        fs[0],
                        fs[1],
                        fs[2]
                    )
                );
        }
        /// <summary>
        /// Each field goes through FloatsToVector3, so one malformed array becomes zero while the
        /// others still load; the name is copied as is.
        /// </summary>
        public static BodyOffsetStruct OffsetFileToStruct(OffsetFile oFile)
        {
            return(new BodyOffsetStruct
            {
                name =               oFile.name,
                boobPositionOffset = FloatsToVector3(oFile.boobPosition),
                boobScaleOffset =    FloatsToVector3(oFile.boobScale),
                buttPositionOffset = FloatsToVector3(oFile.buttPosition),
                buttScaleOffset =    FloatsToVector3(oFile.buttScale),
                bellyPositionOffset= FloatsToVector3(oFile.bellyPosition),
                bellyScaleOffset  =  FloatsToVector3(oFile.bellyScale),
                tailPositionOffset = FloatsToVector3(oFile.tailPosition),
                tailScaleOffset =    FloatsToVector3(oFile.tailScale),

            });
        }
        /// <summary>
        /// Each Vector3ToFloats call allocates a new array in x, y, z order, the order
        /// FloatsToVector3 reads back.
        /// </summary>
        public static OffsetFile StructToOffsetFile(BodyOffsetStruct bStruct)
        {
            OffsetFile oFile = new();
            oFile.name =        bStruct.name;
            oFile.boobPosition= Vector3ToFloats(bStruct.boobPositionOffset);
            oFile.boobScale =   Vector3ToFloats(bStruct.boobScaleOffset);
            oFile.buttPosition= Vector3ToFloats(bStruct.buttPositionOffset);
            oFile.buttScale =   Vector3ToFloats(bStruct.buttScaleOffset);
            oFile.bellyPosition=Vector3ToFloats(bStruct.bellyPositionOffset);
            oFile.bellyScale =  Vector3ToFloats(bStruct.bellyScaleOffset);
            oFile.tailPosition = Vector3ToFloats(bStruct.tailPositionOffset);
            oFile.tailScale =   Vector3ToFloats(bStruct.tailScaleOffset);
            return oFile;
        }
        /// <summary>
        /// Zero means no change for every field: AdjustBones skips zero body offsets and applies
        /// body scales as one plus the offset, and adds the tail scale offset to its base.
        /// </summary>
        public static BodyOffsetStruct DefaultOffsetStruct()
        {
            BodyOffsetStruct bStruct = new()
            {
                name = "",
                boobPositionOffset = Vector3.zero,
                boobScaleOffset = Vector3.zero,
                buttPositionOffset = Vector3.zero,
                buttScaleOffset = Vector3.zero,
                bellyPositionOffset = Vector3.zero,
                bellyScaleOffset = Vector3.zero,
                tailPositionOffset = Vector3.zero,
                tailScaleOffset = Vector3.zero,
            };
            return bStruct;
        }
        /// <summary>
        /// Checks the eight vectors in order and returns true at the first difference; name is not
        /// compared. Unity's Vector3 != is approximate, so differences below its small tolerance
        /// count as unchanged.
        /// </summary>
        public static bool OffsetStructChanged(BodyOffsetStruct oldBos, BodyOffsetStruct newBos)
        {
            bool output = oldBos.boobPositionOffset != newBos.boobPositionOffset;
            if(output) return output;
            output = oldBos.boobScaleOffset != newBos.boobScaleOffset;
            if(output) return output;
            output = oldBos.buttPositionOffset != newBos.buttPositionOffset;
            if(output) return output;
            output = oldBos.buttScaleOffset != newBos.buttScaleOffset;
            if(output) return output;
            output = oldBos.bellyPositionOffset != newBos.bellyPositionOffset;
            if(output) return output;
            output = oldBos.bellyScaleOffset != newBos.bellyScaleOffset;
            if(output) return output;
            output = oldBos.tailPositionOffset != newBos.tailPositionOffset;
            if(output) return output;
            output = oldBos.tailScaleOffset != newBos.tailScaleOffset;
            return output;
        }
    }
}
