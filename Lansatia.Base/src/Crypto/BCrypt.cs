namespace Lansatia.Base.Crypto
{
	/// <summary>
	/// Bcrypt password hashing; hands on to BCrypt.Net-Next.
	/// </summary>
	public static class BCrypt
	{
		public static string HashPassword(string text, string salt)
		{
			return global::BCrypt.Net.BCrypt.HashPassword(text, salt);
		}
	}
}
