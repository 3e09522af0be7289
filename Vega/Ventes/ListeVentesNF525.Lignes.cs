/*
 * Nested data holders for the form: each _Ligne pairs a No_LigVte string with its own list of _Reg
 * entries, each holding a Type and a decimal Rg.
 */
using AvForm;
using System.Collections.Generic;

namespace Ventes
{
    public partial class ListeVentesNF525 : VForm
    {
        private class _Ligne
        {
            public string No_LigVte = "";
            public List<_Reg> Regs = new List<_Reg>();
        }

        private class _Reg
        {
            public string Type = "";
            public decimal Rg;
        }
    }
}
