namespace VReport.Utilitaires
{
    /// <summary>
    /// Le texte d'une cellule et sa marque de suppression (fiche en quarantaine)
    /// </summary>
    public class PrintableString
    {
        public string Text { get; }
        public bool Deleted { get; }

        public PrintableString(string Text) : this(Text, false)
        {
        }

        public PrintableString(string Text, bool Deleted)
        {
            this.Text = Text;
            this.Deleted = Deleted;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
