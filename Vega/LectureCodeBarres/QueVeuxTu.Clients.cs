namespace LectureCodeBarres
{
    /// <summary>
    /// Que veux-tu faire de ce code : l'action demandée et les informations rendues
    /// </summary>
    public partial class QueVeuxTu
    {
        public enum TAction
        {
            Achat,
            Recherche
        }

        public enum TypeInformation
        {
            Client
        }

        /// <summary>
        /// Le code désigne un client (son membre)
        /// </summary>
        public class RetourClient
        {
            public TypeInformation TypeInformation;
            public long No_Membre;
        }
    }
}
