/*
 * Checks that loggers are named after the class that asks for them or wrap a given logger. Also
 * checks that MapPath resolves paths against the folder above bin when run in an AppDomain laid
 * out like a web application.
 */
using System;
using log4net;
using log4net.Core;
using Tellera.Common;
using Tellera.Core;
using Xunit;

namespace Tellera.Tests
{
	public class LoggingTests
	{
		[Fact]
		public void MakeLoggerNamesTheCallersClass()
		{
			Assert.Equal(typeof(LoggingTests).FullName, ((ILoggerWrapper)Logging.MakeLogger()).Logger.Name);
			Assert.Equal("wrapped", ((ILoggerWrapper)new TelleraLogger(LogManager.GetLogger("wrapped"))).Logger.Name);
		}

		[Fact]
		public void MapPathDropsTheBinFolder()
		{
			// A domain whose base is the bin folder, finding the assemblies below it
			string binaries = AppDomain.CurrentDomain.BaseDirectory;
			// For example, a base of ".../site/bin/Debug/" gives ApplicationBase ".../site/bin/"
			// and PrivateBinPath "Debug/", with 5 being the length of "/bin/".
			int bin = binaries.LastIndexOf("/bin/");
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = binaries.Substring(0, bin + 5);
			setup.PrivateBinPath = binaries.Substring(bin + 5);
			AppDomain domain = AppDomain.CreateDomain("web", null, setup);
			try
			{
				// The callback runs inside the new domain, and its result comes back as a string
				// through the domain's data slot.
				domain.DoCallBack(MapPathInDomain);
				Assert.Equal(binaries.Substring(0, bin) + "/web.config", domain.GetData("mapped"));
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		private static void MapPathInDomain()
		{
			AppDomain.CurrentDomain.SetData("mapped", BackEnd.MapPath("/web.config"));
		}
	}
}
