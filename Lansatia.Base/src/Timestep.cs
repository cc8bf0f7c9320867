namespace Lansatia.Base
{
    /// <summary>
    /// A point in simulation time, counted in steps.
    /// </summary>
    public struct Timestep
    {
        public readonly long Step;

        public Timestep(long step)
        {
            Step = step;
        }
    }
}
