namespace AvTextBox
{
    /// <summary>
    /// Une proposition de la recherche : son texte, les colonnes lues et la référence
    /// </summary>
    public class AvRechercheItem
    {
        public string Text { get; }
        public object[] Donnees { get; }
        public string Ref { get; }

        public AvRechercheItem(string Text, object[] Donnees, string Ref, bool TrimText)
        {
            this.Text = TrimText ? Text.Trim() : Text;
            this.Donnees = Donnees;
            this.Ref = Ref;
        }
    }
}
