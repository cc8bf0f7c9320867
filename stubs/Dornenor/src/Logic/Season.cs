// Stand-in for the season enum of the game's core library (Dornenor.dll): no season, then the four
// seasons of the game's year; the asset manager's season picker lists them.
namespace Dornenor.Logic
{
    public enum Season
    {
        None,
        Spring,
        Summer,
        Autumn,
        Winter
    }
}
