/*
 * Raised when the relay asks to close; Code holds its reason.
 */
using System;

namespace Dornenor.DornenorNet {
	public class DornenorNetException : Exception {
		public string Code;

		public DornenorNetException(string message, string code): base(message) {
			Code = code;
		}
	}
}
