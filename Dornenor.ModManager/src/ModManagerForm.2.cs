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

	/// <summary>
	/// Pairs a mod name with a status text for progress reporting.
	/// </summary>
	public class ProgressMod
	{
		public string Modname;
		public string Status;
		
		public ProgressMod(string name, string status)
		{
			Modname = name;
			Status = status;
		}
	}
}
