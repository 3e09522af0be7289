using System;
using System.Linq;
using RepCommon;
using RepGestionBase;
using TemplateObjet.ParamsControl;

namespace piu_Systeme.Parametre
{
    /// <summary>
    /// Les valeurs des paramètres d'un utilisateur : celles de son profil (table params_profil), sinon les valeurs par défaut
    /// </summary>
    public class MetierParametre
    {
        /// <summary>
        /// Les emplacements de paramètres à charger
        /// </summary>
        public class ParamLocationParam
        {
            public ParamLocation[] Locations { get; }

            public ParamLocationParam(ParamLocation[] Locations)
            {
                this.Locations = Locations;
            }
        }

        /// <summary>
        /// Les valeurs du profil pour les paramètres des emplacements demandés ; sans contexte ni profil, les valeurs par défaut
        /// </summary>
        public static IParamsValues CreateFromMagasinProfil(bool IsolatedMode, ContexteMetier Ctx, ParamsSet Set, ParamLocationParam Locations, string NoMagasin, string NoProfil)
        {
            ParamsValues values = new ParamsValues(Set) { No_Profil = NoProfil ?? "", Drafting = IsolatedMode };
            if (Ctx == null || string.IsNullOrEmpty(NoProfil))
                return values;
            Ctx.SQLReader(string.Format("SELECT params_key, params_value FROM params_profil WHERE no_profil = '{0}'", StringSQL.AddSlash(NoProfil)), row =>
            {
                string key = row.DataReader.GetString(0);
                if (Set.Params.TryGetValue(key, out Param param) && Locations.Locations.Contains(param.Location))
                    values.Values[key] = row.DataReader.GetString(1);
            });
            return values;
        }

        /// <summary>
        /// Les valeurs du profil pour tous les paramètres
        /// </summary>
        public static IParamsValues LoadFromAllMagasinProfil(ContexteMetier Ctx, IOLicence.IOLicence Licence, ParamsSet Set, string NoMagasin, string NoProfil)
        {
            return CreateFromMagasinProfil(Ctx.IsolatedMode, Ctx, Set, new ParamLocationParam((ParamLocation[])Enum.GetValues(typeof(ParamLocation))), NoMagasin, NoProfil);
        }
    }
}
