namespace VegaControl.Templates
{
    public enum VButtonTemplateType
    {
        Ok,
        No,
        Valider,
        Annuler
    }
}
