using Tellera.Common;

namespace Tellera.Core
{
	public interface IPlugIn
	{
		//This is the method in every plug-in which gets called to notify
		//the plug-in that it should commence operation.
		void Start(string configurationXmlSection);
		void Stop();
		string Name { get; }
	}

	public enum PlugInLoadResult { 
		Failed, 
		NoPlugIns, 
		AlreadyLoaded, 
		Loaded
	}
}
