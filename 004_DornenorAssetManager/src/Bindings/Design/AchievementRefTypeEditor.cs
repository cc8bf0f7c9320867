namespace Dornenor.AssetManager.Bindings.Design
{
    /// <summary>
    /// Single-code variant: the value is a plain string, only one code can be picked, and selection
    /// order is not kept.
    /// </summary>
    internal class AchievementRefTypeEditor : AchievementRefTypeEditor<string, BoolTypeFalse, BoolTypeFalse>
    {
    }
}
