using System.Windows.Forms;
using AvForm;

namespace TemplateRecord
{
    /// <summary>
    /// Une fiche qu'ouvre une liste : elle crée ou modifie une ligne dans sa fenêtre
    /// </summary>
    public partial interface IBrowseRecordFormTemplate
    {
        /// <summary>
        /// Crée la fenêtre (IBrowseRecordFormTemplateContainer) qui contient la fiche
        /// </summary>
        VForm CreateRecordWindow(Form Owner);

        /// <summary>
        /// Le contexte de la liste qui ouvre la fiche (par exemple la ligne mère d'une création)
        /// </summary>
        void SetBrowseContext(object[] Context);

        /// <summary>
        /// Charge la ligne (Reference "" : création) et montre la fenêtre
        /// </summary>
        void LoadData(string Reference, bool LectureSeule, string Titre);

        /// <summary>
        /// La fiche a été enregistrée
        /// </summary>
        bool GetIfRecordValidated();

        object GetActiveReference();
    }
}
