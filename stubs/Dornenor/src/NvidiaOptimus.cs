// Stand-in for the game library's NVIDIA Optimus registration (NvidiaOptimus), a graphics-driver
// call that asks the driver to run the listed programs on the dedicated GPU. There is no such
// driver here, so nothing is registered.
namespace Dornenor
{
    public static class NvidiaOptimus
    {
        public static void RegisterProfile(string profile, params string[] executables)
        {
        }
    }
}
