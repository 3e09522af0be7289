using System;

namespace VegaControl
{
    /// <summary>
    /// Contrôle de saisie dont la valeur n'est prise qu'à sa validation
    /// </summary>
    public partial interface INonHotModifiableCtrl
    {
        event EventHandler Validated;
    }
}
