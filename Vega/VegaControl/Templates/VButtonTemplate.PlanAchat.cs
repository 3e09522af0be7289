namespace VegaControl.Templates
{
    /// <summary>
    /// Un bouton type (valider, annuler…)
    /// </summary>
    public partial class VButtonTemplate : VButton
    {
        public VButtonTemplateType ButtonTemplate { get; set; }
    }
}
