/*
 * Serializable shape of a saved offset profile for JsonUtility: a name plus eight x, y, z triples
 * stored as float arrays.
 */
namespace Galmenix.AppearanceOffsets
{
    [System.Serializable]
    public class OffsetFile
    {
        public string name;
        public float[] boobPosition;
        public float[] boobScale;
        public float[] buttPosition;
        public float[] buttScale;
        public float[] bellyPosition;
        public float[] bellyScale;
        public float[] tailPosition;
        public float[] tailScale;
    }
}
