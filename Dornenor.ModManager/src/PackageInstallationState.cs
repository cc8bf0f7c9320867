namespace Dornenor.ModManager
{
	/// <summary>
	/// Ordinal values follow declaration order, starting at zero with Invalid.
	/// </summary>
	public enum PackageInstallationState
	{
		Invalid,
		Error,
		RequiresUpdate,
		External,
		Local,
		Validating
	}
}
