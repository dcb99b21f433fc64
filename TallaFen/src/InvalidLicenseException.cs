using System;

namespace TallaFen
{
	/// <summary>
	/// This exception is thrown whenever the licensing of the produkt is invalid.
	/// </summary>
	public class InvalidLicenseException : Exception
	{
		/// <summary>
		/// Keeps the original error as the inner exception so the underlying cause of the licence
		/// failure is not lost.
		/// </summary>
		public InvalidLicenseException(string message, Exception innerException) : base(message,innerException)
		{
		}

		public InvalidLicenseException(string message) : base(message) {	}

		public InvalidLicenseException() : base() { }
	}
}
