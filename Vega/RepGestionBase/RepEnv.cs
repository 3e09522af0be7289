/*
 * Plain holder for three public settings fields, one defaulting to an empty string.
 */
namespace RepGestionBase
{
    public class RepEnv {
        public string NoReplicateur = "";
        public string Domain;
        public int SecuredPort;
    }
}
