/*
 * Forces the FIPS-only algorithm flag off by writing false into CryptoConfig's private static
 * policy field through reflection.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;

namespace Lansatia.Base.Crypto
{
	public class FipsWorkaround
	{
		public static void Apply()
		{
			if (CryptoConfig.AllowOnlyFipsAlgorithms)
			{
				try
				{
					// If the field is not found, SetValue is called on null and throws, and the
					// catch prints that error.
					typeof(CryptoConfig).GetField(name: "s_fipsAlgorithmPolicy", bindingAttr: BindingFlags.NonPublic | BindingFlags.Static)
						.SetValue(obj: null, value: false);
				}
				catch (Exception ex) { Console.Error.WriteLine(ex); }
			}
		}
	}
}
