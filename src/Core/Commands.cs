/*
 * Declares a no-argument delegate and three enums; ExtraFormat and ResetType are byte-sized, and
 * ExtraFormat's values are numbered explicitly.
 */
namespace Tellera.Core
{
	public delegate void SimpleDelegate();
}

namespace Tellera
{
	public enum ExtraFormat : byte { Broadcast = 0x00, GSOC = 0x01, DalroVia = 0x02, ETVS = 0x03 }
	public enum ResetType : byte { Red, NID, Blue, Black, Grey }
	public enum Format { Small, Hybrid, Large, Tellera }
}
