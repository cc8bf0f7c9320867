namespace Lansatia.Base
{
	/// <summary> An axis helper. </summary>
	public static class AxisHelper
	{
		/// <summary> The axis values. </summary>
		public static Axis[] Values = new Axis[6]
		{
			Axis.PositiveX, Axis.NegativeX, Axis.PositiveY, Axis.NegativeY, Axis.PositiveZ, Axis.NegativeZ
		};

		/// <summary> The rotations. </summary>
		public static Axis[][] Rotations = new Axis[4][]
		{
			new Axis[6]
			{
				Axis.PositiveX, Axis.NegativeX, Axis.PositiveY, Axis.NegativeY, Axis.PositiveZ, Axis.NegativeZ
			},
			new Axis[6]
			{
				Axis.PositiveZ, Axis.NegativeZ, Axis.PositiveY, Axis.NegativeY, Axis.NegativeX, Axis.PositiveX
			},
			new Axis[6]
			{
				Axis.NegativeX, Axis.PositiveX, Axis.PositiveY, Axis.NegativeY, Axis.NegativeZ, Axis.PositiveZ
			},
			new Axis[6]
			{
				Axis.NegativeZ, Axis.PositiveZ, Axis.PositiveY, Axis.NegativeY, Axis.PositiveX, Axis.NegativeX
			}
		};
	}
}
