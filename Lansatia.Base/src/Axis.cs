namespace Lansatia.Base
{
    /// <summary>
    ///     The six axis-aligned faces, in the order of AxisHelper.Values.
    /// </summary>
    public enum Axis
    {
        PositiveX,
        NegativeX,
        PositiveY,
        NegativeY,
        PositiveZ,
        NegativeZ
    }
}
