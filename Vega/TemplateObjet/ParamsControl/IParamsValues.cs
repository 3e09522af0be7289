namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// Paramètres de comportement
    /// </summary>
    public class ParamsComportement
    {
        public bool ADispo { get; set; }
        public int TailleDecimal { get; set; } = 2;
        public string CollectionDefaut { get; set; } = "";
    }

    /// <summary>
    /// Les valeurs des paramètres d'un utilisateur
    /// </summary>
    public interface IParamsValues
    {
        string No_Profil { get; }
        ParamsComportement Comportement { get; }
        ParamsComportement LocalComportement { get; }
    }

    public class ParamsValues : IParamsValues
    {
        public string No_Profil { get; set; } = "";
        public ParamsComportement Comportement { get; set; } = new ParamsComportement();
        public ParamsComportement LocalComportement { get; set; } = new ParamsComportement();
    }
}
