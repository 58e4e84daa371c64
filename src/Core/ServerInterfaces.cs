using System;
using System.Resources;

using Tellera.Common;

namespace Tellera.Core
{
	//The server interface for the core service
	public interface ICoreServer
	{
		void BreakPoint();
		string Test(string arg);
		string BinariesPath { get; }
		// Called by DownloadServer to notify the CoreServer that a
		// download has just completed and can be looked up in the database
		void InformServiceOfDownload(ModelKey key, bool triggerOnNextReset);
		bool Authenticate(string username, string password);
		bool Starting { get; }
	}
}

namespace Tellera.Common
{
	//The server interface for remote connections
	public interface IRemoteServer
	{
		MarshalByRefObject Instance { get; }
		/// <summary>
		/// This stays false until the remote has been authenticated.
		/// </summary>
		bool ConnectionVerified { get; }	// Return true when the remote has been authenticated
	}
}
