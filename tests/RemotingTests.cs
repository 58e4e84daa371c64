/*
 * Tests that BackEnd's remoting configuration starts servers and that calls reach them through
 * remoting. The static constructor runs once for the class. It loads the data and registers the
 * server channel before any test starts servers from BackEnd's configuration or from a file
 * written on the spot.
 */
using System;
using System.IO;
using System.Runtime.Remoting;
using Tellera.Common;
using Tellera.Core;
using Tellera.Stubs;
using Xunit;

namespace Tellera.Tests
{
	public class RemotingTests
	{
		static RemotingTests()
		{
			StandIn.Start();
			BackEnd.RegisterServerRemotingChannel();
		}

		[Fact]
		public void DownloadReachesTheCoreServiceOverTheChannel()
		{
			BackEnd.Configuration.StartRemotingServers();
			DualKey key = new DualKey(new GeminiKey(false, Guid.NewGuid()), Guid.NewGuid());

			BackEnd.InformServiceOfDownload(key, true);

			CoreServerStandIn core = (CoreServerStandIn)BackEnd.Configuration.GetServer(typeof(CoreServerStandIn));
			// The server is reached through a proxy, yet the arguments it recorded can still be
			// read back through it.
			Assert.True(RemotingServices.IsTransparentProxy(core));
			Assert.Equal(key, core.LastKey);
			Assert.True(core.LastTriggerOnNextReset);
		}

		[Fact]
		public void GetServerIsNullForATypeNoServerImplements()
		{
			Assert.NotNull(BackEnd.Configuration.GetServer(typeof(ICoreServer)));
			// A type that no configured server implements yields null.
			Assert.Null(BackEnd.Configuration.GetServer(typeof(IPlugIn)));
		}

		[Fact]
		public void RemoteServerIsPublishedAsItsInstance()
		{
			string file = Path.GetTempFileName();
			// This configuration declares Relay on port 32470 as the implementer of ICoreServer.
			File.WriteAllText(file, "<configuration><tellera><remoting port='32470'>"
				+ "<server type='Tellera.Tests.RemotingTests+Relay, Tellera.Tests' name='Relay'>"
				+ "<implements type='Tellera.Core.ICoreServer, Tellera'/></server></remoting></tellera>"
				+ "<databases/></configuration>");
			MiddlewareConfiguration config = MiddlewareConfiguration.ReadFromFile(file);
			config.StartRemotingServers();
			ModelKey key = new ModelKey(Guid.NewGuid());

			((ICoreServer)config.GetServer(typeof(ICoreServer))).InformServiceOfDownload(key, false);

			// The call landed on Published, so the object registered is Relay's Instance, not
			// Relay itself.
			Assert.Equal(key, Relay.Published.LastKey);
		}

		/// <summary>
		/// A server that publishes another object in its place.
		/// </summary>
		public class Relay : MarshalByRefObject, IRemoteServer
		{
			/// <summary>
			/// This is static so the test can inspect the object that received the remote call.
			/// </summary>
			public static CoreServerStandIn Published = new CoreServerStandIn();

			public MarshalByRefObject Instance
			{
				get { return Published; }
			}

			public bool ConnectionVerified
			{
				get { return true; }
			}
		}
	}
}
