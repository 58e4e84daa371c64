using Tellera.Common;
using Tellera.Stubs;

namespace Tellera.Tests
{
	/// <summary>
	/// Starts the back end and the SQL Server stand-in once for all the tests.
	/// </summary>
	public static class StandIn
	{
		private static bool _started = false;

		public static void Start()
		{
			if(_started)
				return;
			BackEnd.Start();
			SqlServerStandIn.Start(BackEnd.Configuration.DatabaseConnection);
			_started = true;
		}
	}
}
