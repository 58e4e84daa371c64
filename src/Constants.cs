using System;
using log4net;

namespace Tellera
{
	//Tables identified by enum have the exact corresponding int value
	public enum Slot :int 
	{
		ADDTAB = -1,
		TXTTAB = 0,
		SNNTAB,
		GRPTAB,
		CAKTAB,
		ASTTAB,
		CPTTAB,
		SIZTAB,
		DCATAB,
		DCOTAB,
		KEYTAB,
		PERTAB,
		TRKTAB,
		NNTTAB,
		CITTAB,
		CATTAB,
		HSDTAB,
		SCCTAB,
		IFSTAB,
		IFDTAB,
		IFRTAB,
		IFPTAB,
		IFATAB,
		IFLTAB,
		GLVTAB,
		LAATAB,
		LAOTAB,
		NAMTAB,
		SIGTAB,
		DUXTAB,
		MTTTAB,
		EMPTYTAB,
		DLGTAB
	}

	public struct Constants
	{
		//Interal constants, could be changed in the future
		public const Slot LowestSlot = Slot.ADDTAB;
		/// <summary>
		/// Slot values are contiguous: ADDTAB is -1 and the rest count up from TXTTAB at 0 to
		/// DLGTAB at 31.
		/// </summary>
		public const int LowestSlotNumber = (int)LowestSlot;
		public const Slot FirstRealSlot = Slot.TXTTAB;
		public const int FirstRealSlotNumber = (int)FirstRealSlot;
		public const Slot LastSlot = Slot.DLGTAB;
		public const int LastSlotNumber = (int)LastSlot;
		// NumberOfSlots = LastSlot - FirstRealSlot + 1
		public const int NumberOfSlots = 32;
		// NumberOfTables = NumberOfSlots + 1
		public const int NumberOfTables = 33;

		public const string MasterText = "Master";
		public const string StandbyText = "Standby";
		/// <summary>
		/// 0xFFFF marks a port that is not set.
		/// </summary>
		public const ushort NullPort = 0xFFFF; //Byte range vals: FF FF
	}
}
