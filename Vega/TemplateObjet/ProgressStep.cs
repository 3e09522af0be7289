namespace TemplateObjet
{
    /// <summary>
    /// Une étape d'un traitement : son titre et ce qu'elle fait
    /// </summary>
    public class ProgressStep
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public bool Cancelable { get; set; }
        public bool Quantifiable { get; set; }

        public ProgressStep(string Title, string Description, bool Cancelable)
        {
            this.Title = Title;
            this.Description = Description;
            this.Cancelable = Cancelable;
        }
    }
}
