/*
 * Kinds of template button, stored in VButtonTemplate.ButtonTemplate.
 */
namespace VegaControl.Templates
{
    public enum VButtonTemplateType
    {
        Close,
        Validate,
        Ok,
        No,
        Valider,
        Annuler
    }
}
