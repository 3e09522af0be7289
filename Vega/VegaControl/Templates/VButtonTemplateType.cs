namespace VegaControl.Templates
{
    public enum VButtonTemplateType
    {
        Close,
        Validate
    }
}
