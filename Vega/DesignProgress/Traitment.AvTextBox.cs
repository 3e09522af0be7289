namespace DesignProgress
{
    public partial class Traitment
    {
        public Traitment()
        {
        }

        public Traitment(string Title)
        {
            this.Title = Title;
        }

        /// <summary>
        /// Les saisies de la fenêtre propriétaire sont désactivées pendant le traitement
        /// </summary>
        public bool DeactiveLesSaisie { get; set; } = true;

        public Traitment OnDo(TraitmentEventHandler Proc)
        {
            TraitmentProc += Proc;
            return this;
        }

        public Traitment OnEnd(TraitmentCompleteEventHandler Complete)
        {
            TraitmentComplete += Complete;
            return this;
        }

        /// <summary>
        /// Demande l'annulation sans l'attendre
        /// </summary>
        public void BeginCancel()
        {
            Cancel();
        }

        public void BeginCancelUnsafe()
        {
            Cancel();
        }
    }
}
