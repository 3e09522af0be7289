/*
 * Joins IList and ITClassWrite, adding a field-name check and an Implementation hook.
 */
using System;

namespace GestionBase.ClassWrite
{
    [Obsolete]
	public interface ITClassWrites : System.Collections.IList, ITClassWrite
	{
		bool IsChamp(string champ);
		void Implementation(TClassWrites ClassWrites);
	}
}
