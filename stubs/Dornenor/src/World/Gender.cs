// Stand-in for the world namespace of the game's core library (Dornenor.dll), which the asset
// manager's character window imports: the two genders a species defines a body for.
namespace Dornenor.World
{
    public enum Gender
    {
        Male,
        Female
    }
}
