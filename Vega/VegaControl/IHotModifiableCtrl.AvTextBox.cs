namespace VegaControl
{
    /// <summary>
    /// Contrôle de saisie dont la valeur change pendant la frappe
    /// </summary>
    public partial interface IHotModifiableCtrl
    {
    }
}
