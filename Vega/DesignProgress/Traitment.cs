using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using LoadResources;
using logger;
using TemplateObjet;

namespace DesignProgress
{
    /// <summary>
    /// Un traitement fait en tâche de fond ; passé QuietTime, une fenêtre montre son avancement et permet de l'annuler
    /// </summary>
    public partial class Traitment : ProgressTraitment
    {
        public delegate void TraitmentEventHandler(Traitment Source, ProgressStats Stats);

        public delegate void TraitmentCompleteEventHandler(Traitment Source, Exception Error, ref bool ExceptionHandled);

        /// <summary>
        /// Le travail, dans le fil du traitement
        /// </summary>
        public event TraitmentEventHandler TraitmentProc;

        /// <summary>
        /// La fin (Error : null si réussi), dans le fil de la fenêtre propriétaire
        /// </summary>
        public event TraitmentCompleteEventHandler TraitmentComplete;

        public string Title { get; set; } = "";

        /// <summary>
        /// Délai en millisecondes avant l'affichage de la fenêtre d'avancement
        /// </summary>
        public int QuietTime { get; set; } = 500;

        /// <summary>
        /// Lance le traitement ; Owner (qui doit avoir son handle) reçoit la fenêtre d'avancement et la fin
        /// </summary>
        public void BeginExecute(Control Owner, params object[] Datas)
        {
            if (Datas.Length != 0)
                ContextData = Datas;
            bool done = false;
            Form window = null;
            System.Threading.Timer quiet = new System.Threading.Timer(state => Report(Owner, new MethodInvoker(() =>
            {
                if (!done)
                    (window = new TraitmentWindow(this)).Show(Owner);
            })), null, QuietTime, Timeout.Infinite);
            new Thread(() =>
            {
                Exception error = null;
                try
                {
                    TraitmentProc?.Invoke(this, Stats);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                quiet.Dispose();
                Report(Owner, new MethodInvoker(() =>
                {
                    done = true;
                    window?.Close();
                    window?.Dispose(); // Close() est sans effet sous Mono tant qu'une fenêtre modale la désactive
                    bool handled = false;
                    TraitmentComplete?.Invoke(this, error, ref handled);
                    if (error != null && !handled && !(error is CancelException))
                    {
                        ULog.AppLog.Error(error, "Traitement {0}", Title);
                        MessageBox.Show(Owner, error.Message, LoadPack.Translate("Erreur"));
                    }
                }));
            }) { IsBackground = true, Name = Title }.Start();
        }

        /// <summary>
        /// Passe au fil de la fenêtre ; fermée avant la fin du travail, elle n'a plus rien à montrer
        /// </summary>
        private static void Report(Control Owner, MethodInvoker Action)
        {
            try
            {
                Owner.BeginInvoke(Action);
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// La fenêtre d'avancement : le titre, l'étape en cours et le bouton d'annulation
        /// </summary>
        private class TraitmentWindow : Form
        {
            private readonly Traitment _Traitment;
            private readonly Label _Step = new Label { Dock = DockStyle.Fill };

            public TraitmentWindow(Traitment Traitment)
            {
                _Traitment = Traitment;
                Text = Traitment.Title;
                ClientSize = new Size(420, 120);
                FormBorderStyle = FormBorderStyle.FixedDialog;
                ControlBox = false;
                Button annuler = new Button { Text = LoadPack.Translate("Annuler"), Dock = DockStyle.Bottom };
                annuler.Click += (sender, e) => _Traitment.Cancel();
                Controls.Add(_Step);
                Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Dock = DockStyle.Bottom });
                Controls.Add(annuler);
                ShowStep(this, EventArgs.Empty);
                Traitment.Stats.Invalidated += ShowStep;
                Disposed += (sender, e) => Traitment.Stats.Invalidated -= ShowStep;
            }

            private void ShowStep(object sender, EventArgs e)
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new EventHandler(ShowStep), sender, e);
                    return;
                }
                ProgressStats stats = _Traitment.Stats;
                _Step.Text = stats.CurrentStepIndex >= 0 ? stats[stats.CurrentStepIndex].Title + "\n" + stats[stats.CurrentStepIndex].Description : _Traitment.Title;
            }
        }
    }
}
