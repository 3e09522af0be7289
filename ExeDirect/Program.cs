/*
 * Starts the main window with the command-line arguments as its message action, connects once the
 * window is shown, and closes the connection after the window's message loop ends.
 */
using System;
using System.Windows.Forms;

namespace ExeDirect
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            FenetrePrincipale fenetre = new FenetrePrincipale { MsgAction = args };
            Connexion connexion = fenetre.Connexion = new Connexion(fenetre);
            fenetre.Shown += delegate { connexion.Connect(); };
            Application.Run(fenetre);
            connexion.Close();
        }
    }
}
