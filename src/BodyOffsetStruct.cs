using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Galmenix.AppearanceOffsets
{
    // Sent as raw bytes by OffsetPacket, so the name is held inside the struct, never as a pointer.
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct BodyOffsetStruct
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string name;
        public Vector3 boobPositionOffset;
        public Vector3 boobScaleOffset;
        public Vector3 buttPositionOffset;
        public Vector3 buttScaleOffset;
        public Vector3 bellyPositionOffset;
        public Vector3 bellyScaleOffset;
        public Vector3 tailPositionOffset;
        public Vector3 tailScaleOffset;
    }
}
