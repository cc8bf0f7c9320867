namespace Lansatia.Base
{
    /// <summary>
    ///     A ray: a start position and a direction (unit length where the caller needs it).
    /// </summary>
    public struct RayD
    {
        public Vector3D Position;
        public Vector3D Direction;
    }
}
