/*
 * Table creation flags; AllImplicit equals ImplicitPK combined with ImplicitIndex.
 */
using System;

namespace SQLite4Unity3d
{
	[Flags]
	public enum CreateFlags
	{
		None = 0x0,
		ImplicitPK = 0x1,
		ImplicitIndex = 0x2,
		AllImplicit = 0x3,
		AutoIncPK = 0x4
	}
}
