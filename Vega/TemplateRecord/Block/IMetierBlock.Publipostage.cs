using RepGestionBase;

namespace TemplateRecord.Block
{
    /// <summary>
    /// L'objet métier d'une FormBlock : il s'enregistre par le réplicateur
    /// </summary>
    public partial interface IMetierBlock
    {
        void Enregistre(ContexteMetier ContexteMetier);
    }
}
