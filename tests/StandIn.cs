using System.IO;
using System.Text.RegularExpressions;
using Tellera.Common;
using Tellera.Stubs;

namespace Tellera.Tests
{
	/// <summary>
	/// Starts the back end and the SQL Server stand-in once for all the tests, with the schema
	/// and the sample data loaded.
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
			foreach(string script in new string[] { "schema.sql", "sample.sql" })
				foreach(string batch in Regex.Split(File.ReadAllText(BackEnd.MapResource(script)), @"^GO\s*$", RegexOptions.Multiline))
					BackEnd.ExecuteSql(batch);
			_started = true;
		}
	}
}
