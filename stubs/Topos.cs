// Stand-in for the host framework's small Topos namespaces: its exceptions, number formatting,
// connection descriptor and provider types. Only what the add-in calls.
using System;

namespace Topos.ToposExceptions
{
	public class BSTierException : Exception
	{
		public BSTierException(string message) : base(message)
		{
		}

		public BSTierException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}

namespace Topos.SherpaExceptions
{
	public class AddInException : Exception
	{
		public AddInException(string message) : base(message)
		{
		}
	}
}

namespace Topos.Utility
{
	public class Utils
	{
		/// <summary>
		/// The value fixed to that many decimals in the current culture: 1.25, 4 gives "1.2500".
		/// </summary>
		public static string FormatDouble(double value, int digits)
		{
			return value.ToString("F" + digits);
		}
	}
}

namespace Topos.TPDBConnection
{
	/// <summary>
	/// The host's description of a database connection; the add-in ignores it.
	/// </summary>
	public class DBConnection
	{
	}
}

namespace Topos.DatabaseTypes
{
	public enum ProviderType
	{
		eMsAccess
	}
}
