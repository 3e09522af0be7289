// Type: Ventes.ListeVentesNF525
using AvForm;
using AvTextBox;
using Parametre;
using RepCommon;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TemplateObjet;
using TemplateRecord;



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
