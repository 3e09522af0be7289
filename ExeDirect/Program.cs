using System;
using System.Windows.Forms;

namespace ExeDirect
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            FenetrePrincipale fenetre = new FenetrePrincipale();
            Connexion connexion = fenetre.Connexion = new Connexion(fenetre);
            fenetre.Shown += delegate { connexion.Connect(); };
            Application.Run(fenetre);
            connexion.Close();
        }
    }
}
