/*
 * Pairs a mod's name with a free-text status string.
 */
namespace Dornenor.ModManager
{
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
