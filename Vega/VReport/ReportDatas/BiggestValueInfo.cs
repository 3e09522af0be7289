namespace VReport.ReportDatas
{
    /// <summary>
    /// La plus grande valeur d'une colonne, pour en régler la largeur
    /// </summary>
    public class BiggestValueInfo
    {
        public string Text = "";
    }
}
