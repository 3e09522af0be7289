namespace EmbeddedHttpServer.Core
{
    /// <summary>
    /// Cette classe réprésente un emplacement de travail.
    /// </summary>
    public class HttpVirtualSlot
    {
        /// <summary>
        /// Etat du slot.
        /// </summary>
        internal Constants.HttpVirtualSlotStates _State = Constants.HttpVirtualSlotStates.free;
        /// <summary>
        /// Obtient l'état du slot.
        /// </summary>
        public Constants.HttpVirtualSlotStates State { get { return this._State; } }
        /// <summary>
        /// Serveur accueillant le slot.
        /// </summary>
        internal HttpServerSlot _AccessPoint;
        /// <summary>
        /// Slot client attaché au slot serveur.
        /// </summary>
        internal HttpClientSlot _ClientSlot;
        /// <summary>
        /// Instancie un nouveau slot virtuel.
        /// </summary>
        public HttpVirtualSlot()
        {
        }

        /// <summary>
        /// Arrête le traitement du slot si la connexion est inactive.
        /// </summary>
        public void StopIfInactive()
        {
            // Read the field once into a local, because SetFree or Kill can set it to null between
            // the check and the call.
            HttpClientSlot slot = this._ClientSlot;
            if (slot != null)
                slot.StopIfInactive();
        }
        /// <summary>
        /// Coupe sauvagement la connexion.
        /// </summary>
        public void Kill()
        {
            // Same single read as above. Only the client link is dropped here; the state stays as
            // it was and goes back to free only through the server's SetFree.
            HttpClientSlot slot = this._ClientSlot;
            if (slot != null)
                slot.Stop();
            this._ClientSlot = null;
        }
    }
}
