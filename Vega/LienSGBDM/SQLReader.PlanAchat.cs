using System;
using System.Runtime.ExceptionServices;
using RepGestionSQL;
using TemplateObjet;

namespace LienSGBDM
{
    /// <summary>
    /// Une requête lue dans la base du poste (SGBDM.ListeConnexions) ; ses résultats vont à DatasReady puis DatasTraitment.
    /// Sans ThrowErrors, une erreur de la requête est écrite au journal et la lecture rend ce qu'elle a ; un refus levé par le traitement des résultats passe tel quel.
    /// </summary>
    public partial class SQLReader : ProgressTraitment
    {
        public delegate void DataTraitmentEventHandler(SQLReader Reader, SQLReaderResult SqlDataResult);
        public delegate void DataReadyEventHandler(SQLReader Reader, SQLReaderResult SqlDataResult);

        public event DataTraitmentEventHandler DatasTraitment;
        public event DataReadyEventHandler DatasReady;

        private readonly string _Sql;

        public bool ThrowErrors { get; set; }

        public SQLReader(string Sql)
        {
            _Sql = Sql;
        }

        public override void Execute(params object[] Donnees)
        {
            base.Execute(Donnees);
            Exception refus = null;
            try
            {
                SQLDirectReader lecteur = new SQLDirectReader(SGBDM.ListeConnexions, _Sql);
                lecteur.DatasTraitment += (Reader, Resultat) =>
                {
                    try
                    {
                        DatasReady?.Invoke(this, Resultat);
                        DatasTraitment?.Invoke(this, Resultat);
                    }
                    catch (Exception ex)
                    {
                        refus = ex;
                        throw;
                    }
                };
                lecteur.Execute(this);
            }
            catch (Exception) when (refus != null)
            {
                ExceptionDispatchInfo.Capture(refus).Throw();
            }
            catch (Exception ex) when (!ThrowErrors && !(ex is CancelException))
            {
                Logs.Warning(ex, "Requête {0}", _Sql);
            }
        }
    }
}
