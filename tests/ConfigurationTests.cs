using System;
using System.IO;
using log4net;
using Tellera.Common;
using Tellera.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tellera.Tests
{
	public class ConfigurationTests
	{
		[Fact]
		public void StartConfiguresLoggingAndReadsEverySection()
		{
			BackEnd.Start();
			MiddlewareConfiguration config = BackEnd.Configuration;

			Assert.True(LogManager.GetRepository().Configured);
			Assert.Equal(ExtraFormat.ETVS, config.Derivative);
			Assert.False(config.DerivativeHierarchy);
			Assert.False(config.HaltOnErrors);
			Assert.Equal(8101, config.FlashRealtimePort);
			Assert.Equal(4, config.NumberOfThreads);
			Assert.Equal(BackEnd.MapResource("finders.config"), config.FindersConfigFile);
			Assert.Equal(32470u, config.RemotingPort);
			Assert.True(config.CaseSensitive);
			Assert.Contains("Database=TELLERALog", config.LogDBConnection);
		}

		[Fact]
		public void MissingDatabasesSectionThrows()
		{
			string file = WriteConfig("<configuration><tellera><messaging threads='2'/></tellera></configuration>");
			Assert.Throws<InvalidOperationException>(() => MiddlewareConfiguration.ReadFromFile(file));
		}

		[Fact]
		public void BadValueKeepsThatSectionsDefaults()
		{
			string file = WriteConfig("<configuration><tellera>"
				+ "<flash treePort='8100' realtimePort='70000' downloadPort='8102'/>"
				+ "<messaging threads='-1'/><download haltOnErrors='false'/></tellera>"
				+ "<databases><logDatabase connectionString='Server=elsewhere'/></databases></configuration>");
			MiddlewareConfiguration config = MiddlewareConfiguration.ReadFromFile(file);

			Assert.Equal(8100, config.FlashTreePort);
			Assert.Equal(8001, config.FlashRealtimePort);
			Assert.Equal(8002, config.FlashDownloadPort);
			Assert.Equal(0, config.NumberOfThreads);
			Assert.False(config.HaltOnErrors);
			Assert.Equal("Server=elsewhere", config.LogDBConnection);
			Assert.Contains("Database=TELLERA;", config.DatabaseConnection);
		}

		private static string WriteConfig(string xml)
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, xml);
			return file;
		}
	}
}
