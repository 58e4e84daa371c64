namespace Tellera.Core
{
	/// <summary>
	/// This is the Generic Finder which can be used to find any objects made
	/// available in the Enterprise Framework space.
	/// </summary>
	public class GenericFinder : FinderBase
	{
		/// <summary>
		/// Adds nothing to FinderBase and accepts objects of any type.
		/// </summary>
		public GenericFinder() {}
	}
}
