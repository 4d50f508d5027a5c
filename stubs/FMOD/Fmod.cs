// Stand-in for the FMOD low-level API (namespace FMOD): result codes and 3D attributes; not the real library.
namespace FMOD
{
    public enum RESULT
    {
        OK = 0,
        ERR_INVALID_HANDLE = 30
    }

    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
        public VECTOR velocity;
        public VECTOR forward;
        public VECTOR up;
    }
}
