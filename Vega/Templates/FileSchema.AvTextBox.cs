using System;
using System.ComponentModel;
using RepCommon;

namespace Templates
{
    /// <summary>
    /// Le schéma de la table que décrit une fiche
    /// </summary>
    public partial class FileSchema : Component
    {
        private InfoTable _InfoTable;

        public event EventHandler ChangementDeLaTable;

        /// <summary>
        /// La table (null tant que le schéma n'est pas chargé)
        /// </summary>
        public InfoTable InfoTable
        {
            get { return _InfoTable; }
            set
            {
                _InfoTable = value;
                ChangementDeLaTable?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
