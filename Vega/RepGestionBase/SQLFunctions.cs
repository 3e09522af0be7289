using RepCommon;
using RepGestionBase.Replication;

namespace RepGestionBase
{
    /// <summary>
    /// Fonctions métier écrites en SQL
    /// </summary>
    public static class SQLFunctions
    {
        /// <summary>
        /// Le code de l'article (no_critmod, no_libtaille) : NoCodeExistant quand il est donné (&gt; 0) ; sinon, si
        /// Creation, un code EAN interne créé et relié au critère et à la taille. Faux sans code.
        /// </summary>
        public static bool AutoCreateCodeFunctions(ContexteMetier ContexteMetier, long? No_CritMod, long? No_LibTaille, ERayonRep Rayon, out long No_Code, long NoCodeExistant, bool Creation)
        {
            No_Code = NoCodeExistant;
            if (NoCodeExistant > 0)
                return true;
            if (!Creation || No_CritMod == null || No_LibTaille == null)
                return false;
            InstructionInsert code = new InstructionInsert("code", new Fields { new Field("code", ""), new Field("type", (int)TTypeDeCode.CodesBarresEAN) },
                new AutoCalCul[] { new AutoCodeBarres("2" + (int)Rayon + "<id>______<key>", new[] { TTypeDeCode.CodesBarresEAN }) });
            code.Instructions.Add(new InstructionInsert("critcode", new Field("no_code", ""), new Field("no_critmod", No_CritMod), new Field("no_libtaille", No_LibTaille)));
            No_Code = long.Parse(ContexteMetier.SendToReplicateur(new Instructions { code }).ReturnNoReturn("code").Value);
            return true;
        }

        /// <summary>
        /// Exécute les requêtes dans une transaction
        /// </summary>
        public static void Execute(ContexteMetier ContexteMetier, params string[] Requetes)
        {
            ContexteMetier.BeginTrans();
            try
            {
                foreach (string requete in Requetes)
                    ContexteMetier.SQLCmd(requete);
                ContexteMetier.Commit();
            }
            catch
            {
                ContexteMetier.RollBack();
                throw;
            }
        }
    }
}
