/*
 * Provides an abstract lookup control that pairs a combo box with a "?" button and turns what the
 * user types into SQL against the table and fields a subclass sets in _Table, _Champ and
 * _RefInterne. Each query runs in the background through DesignProgress.Traitment and
 * SQLDirectReader, and its rows become AvRechercheItem entries (display text, reference, row
 * values) that fill the drop-down. Matching the text against those items sets the held reference
 * (_Choixref) and row values (_Donnees), which raises DataChanged and DataValidated. Typing
 * restarts a 400 ms timer whose tick starts the search, while the button or F3 opens a selection
 * window whose result is resolved back by reference. Chosen entries are stored per table in the
 * user's settings as XML and offered again when the box is empty. A nesting counter, cptchange,
 * holds back repeated DataChanged raises while compound updates run.
 */
using Browse;
using Filters;
using Listes;
using Parametre;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using AvForm;
using LienSGBDM.UIs;
using LoadResources;
using logger;
using RepCommon;
using RepGestionSQL;
using Templates;
using TemplateObjet;

namespace AvTextBox
{
	/// <summary>
	/// Description résumée de AvRecherche.
	/// </summary>
	public abstract class AvAbstractRecherche : VegaControl.VUserControl, VegaControl.INonHotModifiableCtrl, VegaControl.IHotModifiableCtrl
	{

		/// <summary>
		/// Raised while the typed-text query is built, so a subclass can supply the SQL expression
		/// that is lower-cased and matched with LIKE; when no handler is attached the field list is
		/// concatenated instead.
		/// </summary>
		protected event EventHandler<RechercheStringArgs> EvRechercheString;

		/// <summary>
		/// Carries the split field list to an EvRechercheString handler and brings its expression
		/// back in Recherche; whatever the handler leaves in Recherche is inserted into the SQL as
		/// is.
		/// </summary>
		protected class RechercheStringArgs : EventArgs
		{
			public string Recherche;
			public readonly string[] TableDeChamp;

			public RechercheStringArgs(string[] TableDeChamp)
			{
				this.TableDeChamp = TableDeChamp;
			}
		}

		
		#region Parametres
		// Attributs
		private string __Champs = "";
		/// <summary>
		/// Handed unchanged to the SelectForm opened by the button.
		/// </summary>
		private FilterComponent _FilterComponent;
		private DescriptionChamp _DescriptionChamp;
		private FileSchema _FileSchema;
		/// <summary>
		/// When true, _AucunFiltre is set back to true after every query; when false it is set back
		/// to false, so AucunFiltre then affects a single read.
		/// </summary>
		private bool _JamaisDeFiltre;
		private bool _AucunFiltre;
		/// <summary>
		/// When set, the default search expression uses only the first listed field instead of
		/// concatenating all of them.
		/// </summary>
		private bool _PremierMembre;
		/// <summary>
		/// Opaque filter object passed to ManagingParent.Filtre and to the
		/// GestionFiltreBrowseSimple hook; this class never inspects it.
		/// </summary>
		private object _Filtre;
		/// <summary>
		/// Enables the MaxLength computation in _FixRestriction and changes the combo colour and
		/// the empty-result behaviour after a typed search.
		/// </summary>
		private bool _ModeCreation;

		[Description("Retourne ou définit le FileSchema associé à SchemaTextBox")]
		[Category("Table")]
		[Browsable(true)]
		[DefaultValue(null)]
		public FileSchema FileSchema
		{
			get
			{
				return _FileSchema;
			}
			set
			{
				if (_FileSchema != null)
					_FileSchema.ChangementDeLaTable -= _FileSchema_ChangementDeLaTable;
				_FileSchema = value;
				if (_FileSchema != null)
					_FileSchema.ChangementDeLaTable += _FileSchema_ChangementDeLaTable;
				FixRestriction();
			}
		}

		/// <summary>
		/// Single column name checked by FixRestriction against the FileSchema table; it is stored
		/// lower-cased, and setting it can throw when the column is missing or is not a text type.
		/// </summary>
		protected string _Champs
		{
			get
			{
				return __Champs;
			}
			set
			{
				__Champs = value.ToLower();
				FixRestriction();
			}
		}


		/// <summary>
		/// _SQLAddJointure is written right after the table name in FROM; _SQLAddCondition is
		/// written after the closing parenthesis of WHERE, so it has to start with its own
		/// connective such as AND.
		/// </summary>
		protected string _SQLAddJointure = "";
		protected string _SQLAddCondition = "";
		/// <summary>
		/// Text of the last typed search, used by _CalculPosRelatif to find where the match sits in
		/// the chosen entry.
		/// </summary>
		private string _PosLecture = "";
		/// <summary>
		/// Text in front of the matched part of the chosen entry, set by _CalculPosRelatif; it is
		/// stripped once from the next typed search and then cleared.
		/// </summary>
		private string _SauvePos = "";
        /// <summary>
        /// When not empty, a type name resolved with Type.GetType; the button then opens that
        /// ManagingParent instead of a SelectForm.
        /// </summary>
        protected string _BaseModifier = "";


		private string __Table = "";
		/// <summary>
		/// Setting the table reruns _FixRestriction, which does nothing outside creation mode.
		/// </summary>
		protected string _Table
		{
			get
			{
				return __Table;
			}
			set
			{
				__Table = value;
				_FixRestriction();
			}
		}

		private string __Champ = "";
        /// <summary>
        /// Comma-separated list of SQL expressions shown for each row. _NBChamp becomes the value
        /// of StringSQL.AnalytiqueVirgule plus one, and it is the number of leading columns handed
        /// to ProStyle.
        /// </summary>
        protected string _Champ
        {
            get
            {
                return __Champ;
            }
            set
            {
                __Champ = value;
                _NBChamp = StringSQL.AnalytiqueVirgule(__Champ) + 1;
                _FixRestriction();
            }
        }


		/// <summary>
		/// Passed to the SelectForm constructor; nothing else in this class reads it.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public FilterComponent FilterComponent
		{
			get
			{
				return _FilterComponent;
			}
			set
			{
				_FilterComponent = value;
			}
		}


		/// <summary>
		/// Column expression that identifies a row. It is always selected as the last column, and
		/// its value becomes AvRechercheItem.Ref; when empty, items carry an empty reference and
		/// lookup by reference is not possible.
		/// </summary>
		protected string _RefInterne = "";

		private string __Choixref = "";
		/// <summary>
		/// Acts only when the value changes: it drops any pending reference, raises DataChanged
		/// and, for a non-empty value, DataValidated. Code that writes __Choixref directly skips
		/// all of these.
		/// </summary>
		protected string _Choixref
		{
			get
			{
				return __Choixref;
			}
			set
			{
				if (__Choixref != value)
				{
					_TemporaryChoixRef = "";
					__Choixref = value;
					OnDataChanged();
					if (__Choixref != "")
					{
						OnDataValidated();
					}
				}
			}
		}

		/// <summary>
		/// Raises DataValidated, then raises AvValidated only when a reference is held and the last
		/// key was Tab; clearing _TabKey means the next validation needs another Tab press.
		/// </summary>
		public void OnDataValidated()
		{
            if (DataValidated != null)
            {
                DataValidated(this, EventArgs.Empty);
            }
            if(__Choixref != "" && _TabKey)
            {
                if(AvValidated != null)
                {
                    AvValidated(this, EventArgs.Empty);
                }
                _TabKey = false;
            }
		}

		/// <summary>
		/// Reads _Choixref directly, so unlike Choix it never starts a search or waits.
		/// </summary>
		public bool IsSelect()
		{
			return (_Choixref != "");
		}

		[Description("Désactive les filtres pour la 1er lecture")]
		[Browsable(true)]
		[DefaultValue(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool AucunFiltre
		{
			get
			{
				return _AucunFiltre;
			}
			set
			{
				_AucunFiltre = value;
			}
		}

		[Description("Désactive les filtres pour toutes les lectures")]
		[Browsable(true)]
		[DefaultValue(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool AucunFiltreToutLeTemps
		{
			get
			{
				return _JamaisDeFiltre;
			}
			set
			{
				// Sets both flags, so the current read and every later read skip the filter.
				_JamaisDeFiltre = value;
				AucunFiltre = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public object Filtre
		{
			get
			{
				return _Filtre;
			}
			set
			{
				_Filtre = value;
			}
		}


		#endregion


		#region Evenements
		/// <summary>
		/// On the SelectForm path the argument is null when _SqlChampDeReference is empty;
		/// otherwise it carries the returned reference.
		/// </summary>
		[Description("Evénement produit après la sélection par bouton. Attention : ne peut être nulle")]
		[Category("Polaris Event")]
		[Browsable(true)]
		public event ManagingParent.SelectEventHandler ApresSelectionParBouton;

		[Description("Se produit avant l'ouverture de la fenêtre de sélection")]
		[Category("Polaris Event")]
		[Browsable(true)]
		public event EventHandler EvAvantAppelleFenetreSelection;

		[Description("Se produit a la fin de la recherche")]
		[Category("Polaris Event")]
		[Browsable(true)]
		public event EventHandler EvFinRecherche;
		
		/// <summary>
		/// Raised through OnDataChanged, which holds back nested raises unless the reference
		/// changed.
		/// </summary>
		[Description("Se produit lorsque la valeur de saisie a changé. Ne jamais utilise Choix dans cette événement")]
		[Category("Polaris Event")]
		[Browsable(true)]
		public event EventHandler DataChanged;

		[Description("Se produit lorsque la valeur de saisie a changé et qu'elle est validé")]
		[Category("Polaris Event")]
		[Browsable(true)]
		public event EventHandler DataValidated;

        [Description("Se produit lorsque la valeur de saisie est chargée et validée par un tab")]
        [Category("Polaris Event")]
        [Browsable(true)]
        public event EventHandler AvValidated;
		
    	/// <summary>
    	/// Raised after a Tab-triggered search ends without a matching item.
    	/// </summary>
    	[Description("Se produit lorsque la valeur de saisie n'est pas encore chargée mais validée par un tab")]
		[Category("Polaris Event")]
		[Browsable(true)]
		public event EventHandler AvNonValidated;

		#endregion


		#region Input/Output

        /// <summary>
        /// Items from the last completed read, replaced as a whole on completion; _BindSelect looks
        /// them up by text and RechercheParRef by reference.
        /// </summary>
        internal List<AvRechercheItem> _myItems = new List<AvRechercheItem>();

		// Attributs
        protected string _Titre = "";
		/// <summary>
		/// Reference assigned through Choix or FixeValeur before any lookup confirms it. The Choix
		/// getter returns it first; it is cleared when the user edits the text, when _Choixref
		/// changes and on reset.
		/// </summary>
		protected string _TemporaryChoixRef = "";
		public string recherche = "";

		/// <summary>
		/// These SQL fragments are not used by the drop-down queries; they are forwarded unchanged
		/// to the SelectForm browser.
		/// </summary>
		protected string _SqlAddColSelect = "";
		protected string _SqlAddTable = "";
		protected string _SqlAddLibre = "";
		protected string _SqlAddWhere = "";
		protected string _SqlAddOrder = "";
		private int _Pmax = 1000;

		/// <summary>
		/// When not empty, the value returned by the SelectForm is treated as a reference and
		/// resolved through RechercheParRef; otherwise it is copied into the text box.
		/// </summary>
		protected string _SqlChampDeReference = "";
		/// <summary>
		/// Rows whose reference equals this value are left out of the list, but still recorded for
		/// de-duplication.
		/// </summary>
		private string _RefException = "";

		/// <summary>
		/// When true, a completed read binds the text to an item. The timer tick and recent-list
		/// loads set it to false, so their results only fill the list; every successful completion
		/// sets it back to true.
		/// </summary>
		protected bool _AutoRecherche = true;
		/// <summary>
		/// The _Pre* fields drive the word-by-word sub-search: each typed word adds a LEFT JOIN on
		/// _PreTableRecherche with a LIKE on _PreChampRecherche, and main rows are kept only when
		/// their _PreLienRecherche value is returned by that subquery.
		/// </summary>
		protected string _PreSQLRecherche = "";
		protected string _PreTableRecherche = "";
		protected string _PreChampRecherche = "";
		protected string _PreLienRecherche = "";
		protected string _GuidBrowse = "";
		protected bool _Distinct = false;
		/// <summary>
		/// True when the last key seen by ProcessCmdKey was Tab; it decides whether a completed
		/// read binds the text and whether AvValidated or AvNonValidated is raised.
		/// </summary>
		protected bool _TabKey = false;
		protected bool _SqlUseDistinct;
		protected bool _PreActiveRecherche;

		private Control _FormInvoke;
		private bool _Autosel;
		/// <summary>
		/// The read in progress. A new read cancels it, completion clears it only if it still
		/// refers to the same read, and RechercheParRef waits until it becomes null.
		/// </summary>
		private DesignProgress.Traitment _Lecture;
		public ProcedureFormatage.PTransform ProStyle;
		private Size _FormSize;
		private bool _ActiveRecherche;
		/// <summary>
		/// True from the launch of a read until its completion, or until a failed read that is
		/// still current; the Choix getter waits on it.
		/// </summary>
		private bool _Executing;
		private VCtrlHotSpot _VCtrlHotSpot;
		/// <summary>
		/// Nesting depth of compound updates; while it is above zero, OnDataChanged raises
		/// DataChanged only if _Choixref differs from the value last raised.
		/// </summary>
		private int cptchange;
		/// <summary>
		/// Keeps the owning form's FormClosing subscription to one, whether it comes from Load or
		/// from CheckMustExist.
		/// </summary>
		private bool testclose = true;
		private string _oldChoixref = "";

		[Description("Retourne ou définit une référence à ignorer lors des recherches")]
		[Category("AvRecherche")]
		[Browsable(true)]
		[DefaultValue(true)]
		public string IgnoreRef
		{
			get
			{
				return _RefException;
			}
			set
			{
				_RefException = value;
			}
		}

		[Description("Retourne ou définit si le contrôle est actif")]
		[Category("Apparence")]
		[Browsable(true)]
		[DefaultValue(true)]
		public new bool Enabled
		{
			get
			{
				return base.Enabled;
			}
			set
			{
				if ((!((value) || vSaisieText.IsDisposed)))
				{
					vSaisieText.DroppedDown = false;
					vSaisieText.SelectionStart = 0;
					vSaisieText.SelectionLength = 0;
				}
				base.Enabled = value;
			}
		}


		/// <summary>
		/// Row values of the bound item: the ProStyle input columns, or a one-element array holding
		/// the display text.
		/// </summary>
		private object[] _Donnees = null;

		[Browsable(false)]
		public object[] Donnees
		{
			get
			{
				if (_Donnees == null)
				{
					_BindSelect("");
				}
				return _Donnees;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public Control FormInvoke
		{
			get
			{
				return _FormInvoke;
			}
			set
			{
				_FormInvoke = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string Choix
		{
			// Returns a pending reference without any query, and returns empty in design mode.
			get
			{
				if (_TemporaryChoixRef != "")
				{
					return _TemporaryChoixRef;
				}
				if (Parametre.Params.DesignMode)
				{
					return "";
				}
				// Runs any pending typed search at once instead of waiting for the timer; it
				// returns without starting a read when the text is empty, or unchanged with a
				// reference already held.
				TReche_Tick(this, EventArgs.Empty);
				DateTime debut = DateTime.UtcNow;
				Form fenetre = null;
				// Pumps the message loop so the background read can complete on the UI thread,
				// leaving early if the control or its form is disposed.
				while (_Executing)
				{
					if (IsDisposed)
					{
						break;
					}
					if (fenetre == null)
					{
						fenetre = FindForm();
					}
					if (fenetre != null && fenetre.IsDisposed)
					{
						break;
					}
					Application.DoEvents();
					// Waiting longer than 5 seconds raises a UEG_Exception instead of returning a
					// possibly stale reference.
					if ((DateTime.UtcNow - debut).TotalMilliseconds > 5000)
					{
						throw new UEG_Exception(16777352);
					}
				}
				// Binds the current text against the fresh items, so the returned reference
				// matches what is displayed, or is empty.
				_BindSelect("");
				return _Choixref;
			}
			set
			{
				// "%nil%" is treated the same as an empty value.
				if (value == "%nil%")
				{
					value = "";
				}
				// Stores the value as pending and, when it is new and not empty, starts a lookup
				// by reference with _AutoRecherche set so that completion binds the result.
				// Assigning an empty value clears only the pending reference and leaves _Choixref
				// as it is.
				_TemporaryChoixRef = value;
				if (_Choixref != value && _TemporaryChoixRef != "")
				{
					_AutoRecherche = true;
					RechercheInformation(value);
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public long ChoixNo
		{
			// Reading goes through the Choix getter, so it may query and wait; Convert.ToInt64
			// throws a FormatException for a reference that is not numeric.
			get
			{
				string choix = Choix;
				if (choix == "")
				{
					return 0;
				}
				return Convert.ToInt64(choix);
			}
			set
			{
				// Zero is treated as no choice.
				if (value == 0)
				{
					Choix = "";
				}
				else
				{
					Choix = value.ToString();
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public long? NextGenChoix
		{
			// Same as ChoixNo, but an empty choice reads as null; assigning null or 0 both clear
			// the choice.
			get
			{
				string choix = Choix;
				if (choix == "")
				{
					return null;
				}
				return Convert.ToInt64(choix);
			}
			set
			{
				if (!value.HasValue || value.Value == 0)
				{
					Choix = "";
				}
				else
				{
					Choix = value.ToString();
				}
			}
		}


 		[Description("Retourne ou définit le texte par défaut")]
 		[Category("Apparence")]
 		[Browsable(false)]
 		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Text
        {
			get
			{
				return vSaisieText.Text;
			}
			set
			{
                try
                {
                    vSaisieText.Text = value;
                }
                catch
                {
					
                }
			}
        }

		[Description("Retourne ou définit si le comportement permet la creation de nouveau champ (modele, niveau categorie). Il supprime l'affichage et la reprise de focus lors d'un saisie inexistante")]
		[Category("AvRecherche")]
		[Browsable(true)]
		[DefaultValue(false)]
		public bool ModeCreation
		{
			get
			{
				return _ModeCreation;
			}
			set
			{
				_ModeCreation = value;
				if (_AutoComplete)
				{
					if (_ModeCreation)
					{
						vSaisieText.BackColor = Color.LightBlue;
					}
					else
					{
						vSaisieText.BackColor = SystemColors.Window;
					}
				}
				else
				{
					vSaisieText.BackColor = Color.PaleGreen;
				}
				_FixRestriction();
			}
		}

		[Description("Recherche Seulement sur le 1er membre")]
		[Category("AvRecherche")]
		[Browsable(true)]
		[DefaultValue(false)]
		public bool PremierMembre
		{
			get
			{
				return _PremierMembre;
			}
			set
			{
				_PremierMembre = value;
			}
		}

		[Description("Retourne ou définit la taille de la fenêtre de sélection par défaut")]
		[Category("Comportement")]
		[Browsable(true)]
		public Size FormSize
		{
			get
			{
				return _FormSize;
			}
			set
			{
				_FormSize = value;
			}
		}

		[Description("Retourne ou définit le nombre de lignes maximum affichées dans la liste")]
		[Category("AvRecherche.Browse")]
		[Browsable(true)]
		[DefaultValue(1000)]
		public int Pmax
		{
			get
			{
				return _Pmax;
			}
			set
			{
				_Pmax = value;
			}
		}

		[Description("Retourne ou définit si le mode de recherche à l'aide du clavier est actif")]
		[Category("AvRecherche.Browse")]
		[Browsable(true)]
		[DefaultValue(false)]
		public bool ActiveRecherche
		{
			get
			{
				return _ActiveRecherche;
			}
			set
			{
				_ActiveRecherche = value;
			}
		}

		[Browsable(false)]
		public bool Executing
		{
			get
			{
				return _Executing;
			}
		}
		#endregion

		#region Constructeur/Destructeur
		public AvAbstractRecherche()
		{
            // The column collection is created before InitializeComponent, and the layout is
            // computed right after it.
            _IColumns = new BrowseColumnHeaderCollection(null);
			// Cet appel est requis par le Concepteur Windows.Forms.
			InitializeComponent();

			_CalculSize();


            // The button's default action is wired only outside the designer, so in design mode a
            // click does nothing.
            if (!Parametre.Params.DesignMode)
            {
                onClick_vBRecherche = new OnClick_vBRecherche(ProcFromRecherche);
            }
		}
		#endregion

		/// <summary>
		/// Puts the text back with no item selected; the caret goes after the text when focused,
		/// and the selection is reset to the start otherwise.
		/// </summary>
		private void _CalculPosCur(string buff)
		{
			vSaisieText.SelectedIndex = -1;
			vSaisieText.Text = buff;


			if (base.ContainsFocus)
			{
				vSaisieText.SelectionStart = buff.Length;
				vSaisieText.SelectionLength = 0;
			}
			else
			{
				vSaisieText.SelectionStart = 0;
				vSaisieText.SelectionLength = 0;
			}

		}


        private void vSaisieText_TextChanged(System.Object sender, System.EventArgs e)
        {
            OnDataChanged();
        }


		#region Procedures
		private void _RechercheParSaisie()
		{
			RechercheInformation("");
		}

		/// <summary>
		/// Effectue la recherche e nutilisant le contenu du control
		/// </summary>
		/// <param name="lookedReference">Référence que l'on cherche, strinf.Emty pour la recherche classique</param>
        public void RechercheInformation(string lookedReference)
		{
            if (!Parametre.Params.DesignMode)
            {
                var sql = new System.Text.StringBuilder();
                string[] TableDeChamp;
                int itr;
                string SqlWhere;

                if (__Champ == "" || __Table == "")
                {
					return;
                }

				string str_distinct = "";
				
				if(_Distinct)
				{
					str_distinct = "DISTINCT ";
				}
                ExtractionWindow.FrontEndFilterComponent SqlFilter = new ExtractionWindow.FrontEndFilterComponent();

                // Lookup layout: fields, "0 AS compter", then the reference column last, WHERE ref
                // = 'value' plus the extra condition and the filter, ordered by the field list. It
                // yields the row that _RetournLecture turns into the item.
                if (lookedReference != "" && _RefInterne.Length > 0) //Sout le SQL de recherche par référence interne
                {
                    sql.Append("SELECT ");
                    sql.Append(str_distinct);
                    sql.Append(__Champ.Trim());
                    sql.Append(", 0 AS compter");
                    if (_RefInterne.Length > 0)
                    {
                        sql.AppendFormat(", {0}", _RefInterne);
                    }
                    sql.AppendFormat(" FROM {0} WHERE ({1} = '{2}') {3}", string.Format("{0} {1}", __Table, _SQLAddJointure).Trim(),
                        _RefInterne.Trim(), StringSQL.AddSlash(lookedReference.Trim()), _SQLAddCondition);

                    SqlFilter.FilterQuery(sql.ToString());

                    SqlWhere = SqlFilter.SQLFilter;
                    if (SqlWhere != "" && !_AucunFiltre)
                    {
                        sql.AppendFormat(" AND {0}", SqlWhere);
                    }

                    sql.Append(" ORDER BY ");
                    sql.Append(__Champ);
                }
                else //Recherche par saisie
                {
                    try
                    {
                        // Empty text clears _OldSaisie, so the next non-empty text always queries
                        // again.
                        if (vSaisieText.Text.TrimStart().Trim() == "")
                        {
                            _OldSaisie = "";
                            return;
                        }
                    }
                    catch
                    {
                        return;
                    }
                    
                    // Skips the query when the text has not changed since the last search or bind
                    // and a reference is already held.
                    if (_OldSaisie == vSaisieText.Text.Trim().ToLower() && _Choixref != "")
                        return;
                    _OldSaisie = vSaisieText.Text.Trim().ToLower();
                    
                    // Lower-cased, leading spaces removed and runs of spaces collapsed; e.g. "  Du
                    // Je" becomes "du je".
                    string TextRecherche = FiltreEs(vSaisieText.Text.ToLower().TrimStart());
                    string SqlAddInsert = "";

                    
                    // When the text still starts with the prefix saved in front of the last match,
                    // the prefix is removed so the search continues from the matched part; the
                    // prefix is used once.
                    if(_SauvePos != "")
                    {
                        if(TextRecherche.IndexOf(_SauvePos) == 0)
                        {
                            TextRecherche = TextRecherche.Substring(_SauvePos.Length);
                        }
                        _SauvePos = "";
                    }

                    // Example with "ab cd": joins r0 and r1, the condition becomes "AND r0.x LIKE
                    // 'ab%'AND r1.x LIKE 'cd%'", and Substring(3) drops the leading AND before it
                    // is used as the subquery's WHERE.
                    if (_PreActiveRecherche)
                    {
                        string Condition = "";
                        string Jointure = "";
                        int numjointure = 0;
                        foreach (string it in TextRecherche.Trim().Split(' '))
                        {
                            if (it != "")
                            {
                                Jointure += string.Format(@"LEFT JOIN {1} AS r{0} ON(r{0}.{2} = {3}.{2}) ", numjointure, _PreTableRecherche, _PreLienRecherche, _PreSQLRecherche);
                                Condition += string.Format("AND r{0}.{2} LIKE '{1}%'", numjointure, StringSQL.AddSlash(it.Trim()), _PreChampRecherche);
                                numjointure++;
                            }
                        }
                        Condition = Condition.Substring(3);
                        SqlAddInsert = string.Format(@"SELECT {1}.{0} FROM {1} {2} WHERE {3}",_PreLienRecherche, _PreSQLRecherche, Jointure, Condition);
                    }


                    TableDeChamp = __Champ.Split(',');
                    SqlWhere = "";

                    // Two passes joined by UNION: pass 0 matches the expression from its start
                    // (rank compter = 0); pass 1 adds a leading "% " pattern, so it matches a word
                    // inside the expression (rank 1).
                    for (itr = 0; itr <= 1; itr++)
                    {
                        string pourcent = "";
                        if (itr == 1)
                        {
                            pourcent = "% ";
                        }
                        var builder = new System.Text.StringBuilder();
                        builder.Append("SELECT ");
                        builder.Append(str_distinct);

						int ColIdx = 0;
                        foreach (string item in TableDeChamp)
                        {
                            // Each field is aliased compter0, compter1, and so on, so the union
                            // can be sorted on them after the rank.
                            builder.AppendFormat("{0} AS compter{1}, ", item.Trim(), ColIdx);
                            ColIdx += 1;
                        }

                        builder.AppendFormat("{0} AS compter", itr);
                        if (_RefInterne.Length > 0)
                        {
                            builder.AppendFormat(", {0}", _RefInterne);
                        }
						// Without a handler, and unless PremierMembre is set, the fields are cast
						// to varchar and joined with spaces; e.g. "nom, prenom" gives
						// concat(nom::varchar, ' ', prenom::varchar).
						if ((TableDeChamp.Length > 1) && itr != 0)
                        {
                            _PosLecture = TextRecherche;
                            string ExpressionRecherche = "";

                            var fev = new RechercheStringArgs(TableDeChamp);
                            if (EvRechercheString != null)
                            {
                                EvRechercheString(this, fev);
                                ExpressionRecherche = fev.Recherche;
                            }
                            else
                            {
                                ExpressionRecherche = TableDeChamp[0];
                                if (!(_PremierMembre))
                                {
                                    for (var i = 1; (i <= (TableDeChamp.Length - 1)); i++)
                                    {
                                        ExpressionRecherche = string.Format("concat({0}::varchar, ' ', {1}::varchar)", ExpressionRecherche, TableDeChamp[i]);
                                    }
                                }
                            }

                            // Every space becomes "% ", so each typed word only has to start a
                            // later word. Example: "du je" gives LIKE 'du% je%' in pass 0 and LIKE
                            // '% du% je%' in pass 1.
                            builder.AppendFormat(" FROM {0} WHERE (LOWER({1}) LIKE '{4}{2}%') {3}", string.Format("{0} {1}", __Table, _SQLAddJointure).Trim(), ExpressionRecherche,
                                StringSQL.AddSlash(TextRecherche.Trim().Replace(" ", "% ")), _SQLAddCondition, pourcent);
                            if (SqlAddInsert != "")
                            {
                                builder.AppendFormat(" AND {0}.{1} IN({2})", __Table, _PreLienRecherche, SqlAddInsert);
                            }
                        }
                        else
                        {
                            _PosLecture = TextRecherche;
							string ExpressionRecherche = "";

                            var fev = new RechercheStringArgs(TableDeChamp);
                            if (EvRechercheString != null)
                            {
                                EvRechercheString(this, fev);
                                ExpressionRecherche = fev.Recherche;
                            }
                            else
                            {
                                ExpressionRecherche = TableDeChamp[0];
                                if (!(_PremierMembre))
                                {
                                    for (var i = 1; (i <= (TableDeChamp.Length - 1)); i++)
                                    {
                                        ExpressionRecherche = string.Format("concat({0}::varchar, ' '::varchar, {1}::varchar)", ExpressionRecherche, TableDeChamp[i]);
                                    }
                                }
                            }

                            builder.AppendFormat(" FROM {0} WHERE (LOWER({1}) LIKE '{4}{2}%') {3}", string.Format("{0} {1}", __Table, _SQLAddJointure).Trim(), ExpressionRecherche,
                                StringSQL.AddSlash(TextRecherche.Trim().Replace(" ", "% ")), _SQLAddCondition, pourcent);
                            if (SqlAddInsert != "")
                            {
                                builder.AppendFormat(" AND {0}.{1} IN({2})", __Table, _PreLienRecherche, SqlAddInsert);
                            }
                        }
                        // The FrontEndFilterComponent condition is worked out from the first pass
                        // only and appended to both passes.
                        if (itr == 0)
                        {
                            SqlFilter.FilterQuery(builder.ToString());
                            SqlWhere = SqlFilter.SQLFilter;
                        }
                        if (SqlWhere != "" && !_AucunFiltre)
                        {
                            builder.AppendFormat(" AND {0}", SqlWhere);
                        }
						// The two passes are wrapped in one parenthesised UNION so the ORDER BY
						// and LIMIT that follow apply to the combined rows.
						if (itr == 0)
                        {
                            sql.AppendFormat("({0}", builder.ToString());
                        }
                        else
                        {
                            sql.AppendFormat(" UNION {0})", builder.ToString());
                        }
                    }

                    // Sorting on the rank first puts start-of-text matches before inner-word
                    // matches, then sorts alphabetically by the fields; LIMIT 50 caps the list.
                    sql.Append(" ORDER BY compter, ");
                    itr = 0;
                    foreach (string RefChamp in TableDeChamp)
                    {
                        sql.AppendFormat("compter{0}", itr);
                        itr += 1;
                        if (itr != TableDeChamp.Length)
                        {
                            sql.Append(", ");
                        }
                    }
                    sql.Append(" LIMIT 50");

                }

                // Restores the filter flag after it has been used once, unless filtering is off
                // for good.
                _AucunFiltre = _JamaisDeFiltre;
                _RetournLecture(sql.ToString(), false);
            }
		}

		/// <summary>
		/// Lance la lecture du lanceur pour charger le liste
		/// </summary>
		/// <param name="SQL">Commande SQL de lecture</param>
		/// <remarks></remarks>
		private void _RetournLecture(string SQL, bool ForceFalse)
		{
            if (Parametre.Params.DesignMode)
                return;
			DesignProgress.Traitment Lecture = new DesignProgress.Traitment();
			Lecture.DeactiveLesSaisie = false;
			var listtext = new List<string>();
            var listitems = new List<AvRechercheItem>();
			
            Lecture.TraitmentProc += (Source, Stats) =>
            {
                var SqlReader = new SQLDirectReader(LienSGBDM.SGBDM.ListeConnexions, SQL);
                SqlReader.DatasTraitment += (Reader, SqlDataResult) =>
                {
                    try
                    {
                        // De-duplicates by reference, keeping the first row. Because of the rank
                        // ordering, a row found by both UNION passes keeps its rank-0 copy.
                        var Ref = new Dictionary<string, bool>();
                        IDataReader DataReader = SqlDataResult.DataReader;

                        var nw = new List<AvRechercheItem>();

                        // With autocomplete off no rows are collected, so the list ends up empty.
                        if (_AutoComplete)
                        {
                            if (!(_RefInterne.Length <= 0))
                            {
                                while ((DataReader.Read() == true))
                                {
                                    string Value = "";
                                    object[] pars;
                                    object[] valeur;
                                    // Lets a cancelled read stop between rows.
                                    Reader.CancelCheck();
                                    if (ProStyle != null)
                                    {
                                        // The formatter receives columns 0 to _NBChamp-1; e.g.
                                        // with "nom, prenom" it gets the nom and prenom values of
                                        // the row.
                                        int vlcol = 0;
                                        pars = new object[_NBChamp];
                                        for (int col = 0; col < _NBChamp; col++)
                                        {
                                            pars[col] = DataReader.GetValue(vlcol + col);
                                        }
                                        valeur = pars;
                                        Value = ProStyle(Parametre.CurrentUser.Params, null, pars);
                                        vlcol += _NBChamp - 1;
                                    }
                                    else
                                    {
                                        valeur = new object[1];
                                        Value = DataReader.GetString(0).Trim();
                                        valeur[0] = Value;
                                    }
                                    
                                    // The reference is read from the last column, which is where
                                    // every query in this class places _RefInterne.
                                    string Reference = DataReader.GetString(DataReader.FieldCount - 1);
                                    if (!(Ref.ContainsKey(Reference)))
                                    {
                                        if (_RefException.Length == 0 || Reference != _RefException)
                                        {
                                            var item = new AvRechercheItem(Value, valeur, Reference, (ProStyle == null));
                                            nw.Add(item);
                                            listtext.Add(item.Text);
                                        }
                                       // A reference skipped through IgnoreRef is still recorded,
                                       // so its later duplicates are skipped as well.
                                       Ref.Add(Reference, true);
                                    }
                                }
                            }
                            else
                            {
                                // Without a reference column, rows are not de-duplicated, items
                                // carry an empty reference, and rows with empty text are dropped.
                                while ((DataReader.Read() == true))
                                {
                                    Reader.CancelCheck();
                                    var Title = DataReader.GetString(0).Trim();
                                    object[] val = new object[1];
                                    val[0] = Title;
                                    if ((Title.Length > 0))
                                    {
                                        var item = new AvRechercheItem(Title, val, "", (ProStyle == null));
                                        nw.Add(item);
                                        listtext.Add(item.Text);
                                    }
                                }
                            }
                        }
                        foreach (var it in nw)
                        {
                            listitems.Add(it);
                        }
                    }
                    catch (CancelException ex)
                    {
                        if (!ex.SystemAbort)
                            throw ex;
                    }
                    return;
                };
                SqlReader.Execute(Source);
            };

			Lecture.TraitmentComplete += (DesignProgress.Traitment Source, Exception Error, ref bool ExceptionHandled) =>
			{
                    if (_Lecture == Source) // une lecture lancée après celle-ci reste la lecture en cours
                        _Lecture = null;
                    if (Error == null)
                    {

                        try
                        {
                            // The new items replace the previous ones only when the read succeeds.
                            _myItems = listitems;
                            _Executing = false;

                            // The first item's text is passed to _BindSelect, so a lookup by
                            // reference binds to the returned row even when the typed text
                            // differs. Example: Choix = "42" returns the single row "Dupont",
                            // which is then bound.
                            string oldch = "";
                            if (_myItems.Count > 0)
                            {
                                oldch = _myItems[0].Text;
                            }

                            vSaisieText.BeginUpdate();
                            try
                            {
                                vSaisieText.Items.Clear();


                                foreach (string t in listtext)
                                {
                                    // The combo text is set to the first result just before that
                                    // result is added to the list.
                                    if (vSaisieText.Items.Count == 0)
                                    {
                                        vSaisieText.Text = t;
                                    }
                                    vSaisieText.Items.Add(t);
                                }

                            }
                            finally
                            {
                                vSaisieText.EndUpdate();
                            }

                            // _Autosel is set only by the timer tick. After a typed search in
                            // creation mode with no result, the typed text is restored; otherwise
                            // the list opens when the control is focused, and an empty result
                            // refocuses the control, restores the text and drops the Tab state.
                            if ((_Autosel) && Enabled)
                            {
                                int count = vSaisieText.Items.Count;
                                if (_ModeCreation && count == 0)
                                {
                                    _CalculPosCur(Text);
                                }
                                else
                                {
                                    string buff = Text;
                                    if (ContainsFocus)
                                        vSaisieText.DroppedDown = true;

                                    if (count == 0) //Aucun
                                    {
                                        Focus();
                                        _CalculPosCur(buff);
                                        _TabKey = false;
                                    }
                                }
                            }

                            // The first entry is selected; when typing with focus, the caret moves
                            // just after the matched part.
                            if ((vSaisieText.Items.Count > 0))
                            {
                                vSaisieText.SelectedIndex = 0;
                                if ((ContainsFocus))
                                {
                                    if ((_Autosel))
                                    {
                                        _CalculPosRelatif(vSaisieText.Items[0].ToString());
                                    }
                                }
                                else
                                {
                                    vSaisieText.SelectionStart = 0;
                                    vSaisieText.SelectionLength = 0;
                                }
                            }
                            Cursor = Cursors.Default;

                            // Binding takes place after a Tab press or a lookup by reference, not
                            // after a plain typed search.
                            if ((_TabKey || _AutoRecherche))
                            {
                                _BindSelect(oldch);
                                // Tab was pressed but no item matches the text.
                                if (_Choixref == "" && _TabKey)
                                {
                                    _TabKey = false;
                                    if (AvNonValidated != null)
                                    {
                                        AvNonValidated(this, EventArgs.Empty);
                                    }
                                }
                                if (!(_TabKey))
                                {
                                    if ((ContainsFocus))
                                    {
                                        vSaisieText.SelectToCorrect();
                                    }
                                }
                            }
                            _AutoRecherche = true;
                            _Autosel = false;
                        }
                        catch (CancelException)
                        {
                            __Choixref = "";
                        }
                        // Raised only after a successful read.
                        if (EvFinRecherche != null)
                        {
                            EvFinRecherche(this, EventArgs.Empty);
                        }
                    }
                    else if (_Lecture == null) // lecture en échec ou annulée : plus rien ne s'exécute
                        _Executing = false;
            };

			Lecture.QuietTime = 60000;

			// The previous read is cancelled and _Executing is set before launch, so the Choix
			// getter waits for this new read.
			if(_Lecture != null)
				_Lecture.BeginCancelUnsafe();

            _Executing = true;
			if (ForceFalse)
				_AutoRecherche = false;

			Lecture.BeginExecute(AvForm.WindowsManager.Manager.MainWindow);
			// Stored after launch; the completion handler compares its source with this field to
			// tell whether it is still the current read.
			_Lecture = Lecture;
		}

		
        protected override void Dispose(bool disposing)
        {
			// Cancels any read in progress before the control goes away.
			if (_Lecture != null) _Lecture.BeginCancel();
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
		#region Code généré par le Concepteur de composants

        private IContainer components;

        public VegaControl.BoutonSansFocus vBRecherche;
        public VegaControl.VComboBox vSaisieText;

        protected int _NBChamp = 0;
        /// <summary>
        /// Debounce timer: KeyDown stops it and KeyUp restarts it, so the search runs 400 ms after
        /// the last key.
        /// </summary>
        private System.Windows.Forms.Timer TReche;
        private System.Windows.Forms.ToolTip toolTip1;

		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            this.vBRecherche = new VegaControl.BoutonSansFocus();
            this.vSaisieText = new VegaControl.VComboBox();
            this.TReche = new System.Windows.Forms.Timer(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // vBRecherche
            // 
            this.vBRecherche.BackColor = System.Drawing.SystemColors.Control;
            this.vBRecherche.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vBRecherche.ForeColor = System.Drawing.SystemColors.ControlText;
            this.vBRecherche.IconSize = 32;
            this.vBRecherche.ImageFromIconPack = null;
            this.vBRecherche.Location = new System.Drawing.Point(144, 0);
            this.vBRecherche.MultiLineLabel = true;
            this.vBRecherche.Name = "vBRecherche";
            this.vBRecherche.Size = new System.Drawing.Size(32, 23);
            this.vBRecherche.TabIndex = 1;
            this.vBRecherche.TabStop = false;
            this.vBRecherche.Text = "?";
            this.toolTip1.SetToolTip(this.vBRecherche, "Affiche la totalité des choix possibles");
            this.vBRecherche.UseVisualStyleBackColor = false;
            this.vBRecherche.Click += new System.EventHandler(this.vBRecherche_Click);
            // 
            // vSaisieText
            //
            this.vSaisieText.BackColor = System.Drawing.SystemColors.Window;
            this.vSaisieText.BackColor_ligne1 = Color.FromArgb(220, 232, 255);
            this.vSaisieText.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.vSaisieText.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.vSaisieText.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.vSaisieText.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.vSaisieText.Location = new System.Drawing.Point(0, 0);
            this.vSaisieText.Name = "vSaisieText";
            this.vSaisieText.Size = new System.Drawing.Size(97, 21);
            this.vSaisieText.TabIndex = 2;
            this.vSaisieText.DropDown += new System.EventHandler(this.vSaisieText_DropDown);
            this.vSaisieText.SelectionChangeCommitted += new System.EventHandler(this.vSaisieText_SelectionChangeCommitted);
            this.vSaisieText.TextUpdate += new System.EventHandler(this.vSaisieText_TextUpdate);
            this.vSaisieText.TextChanged += new System.EventHandler(this.vSaisieText_TextChanged);
            this.vSaisieText.Enter += new System.EventHandler(this.vSaisieText_Enter);
            this.vSaisieText.KeyDown += new System.Windows.Forms.KeyEventHandler(this.vSaisieText_KeyDown);
            this.vSaisieText.KeyUp += new System.Windows.Forms.KeyEventHandler(this.vSaisieText_KeyUp);
            this.vSaisieText.Validating += new System.ComponentModel.CancelEventHandler(this.SchemaTextBox_Validating);
            // 
            // TReche
            // 
            this.TReche.Interval = 400;
            this.TReche.Tick += new System.EventHandler(this.TReche_Tick);
            // 
            // SchemaTextBox
            // 
            this.Controls.Add(this.vSaisieText);
            this.Controls.Add(this.vBRecherche);
            this.Name = "AvRecherche";
            this.Size = new System.Drawing.Size(176, 24);
            this.Load += new System.EventHandler(this.AvRecherche_Load);
            this.EnabledChanged += new System.EventHandler(this.AvRecherche_EnabledChanged);
            this.SizeChanged += new System.EventHandler(this.AvRecherche_SizeChanged);
            this.VisibleChanged += new System.EventHandler(this.AvRecherche_VisibleChanged);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.AvRecherche_Paint);
            this.Leave += new System.EventHandler(this.AvRecherche_Leave);
            this.ResumeLayout(false);

		}
		#endregion

		private void AvRecherche_SizeChanged(Object sender, System.EventArgs e)
		{
			_CalculSize();
		}

		private void _CalculSize()
		{
			// The button is a square whose side equals the combo height, and the combo takes the
			// remaining width less a 1-pixel gap. Example: width 176 and combo height 21 give a
			// combo 154 wide and a 21x21 button at left 155; the control's height follows the
			// combo.
			SuspendLayout();
            vSaisieText.Left = 0;
			vSaisieText.Top = 0;
			vBRecherche.Top = 0;
			Height = vSaisieText.Height;
			vBRecherche.Width = vSaisieText.Height;
			vBRecherche.Height = vSaisieText.Height;
			vSaisieText.Width = Width - vBRecherche.Height - 1;
			vBRecherche.Left = vSaisieText.Width + 1;
			ResumeLayout();
		}

		public delegate void Format_vBRecherche();
		public delegate void OnClick_vBRecherche();
		/// <summary>
		/// Action run by the button and by F3; it defaults to ProcFromRecherche and can be
		/// replaced.
		/// </summary>
		public OnClick_vBRecherche onClick_vBRecherche;

		private void vBRecherche_Click(System.Object sender, System.EventArgs e)
		{
			// Stops a pending typed search so it does not fire while the selection window opens.
			TReche.Enabled = false;
			if (onClick_vBRecherche != null)
				onClick_vBRecherche();
		}

		private void vSaisieText_KeyUp(System.Object sender, System.Windows.Forms.KeyEventArgs e)
		{
            // F2 toggles autocomplete in creation mode; F3 closes the list and runs the button
            // action; navigation keys do nothing here.
            switch (e.KeyCode)
            {
                case Keys.F2:
                case Keys.F2 | Keys.Control:
                    if (_ModeCreation)
                    {
                        AutoComplete = !AutoComplete;
                    }
                    break;
                case Keys.F3:
                case Keys.F3 | Keys.Control:
					if ((vSaisieText.DroppedDown))
					{
						vSaisieText.DroppedDown = false;
					}
					TReche.Enabled = false;
					if (onClick_vBRecherche != null)
						onClick_vBRecherche();
					return;
				// appel de la fenêtre de recherche
                case Keys.LButton:
                case Keys.RButton:
                case Keys.MButton:
                case Keys.Prior:
                case Keys.Next:
                case Keys.End:
                case Keys.Home:
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down: break;
                default:
					// A key typed with the list open empties the list and the items but keeps the
					// typed text and caret.
					if (vSaisieText.DroppedDown)
					{
						vSaisieText.SuspendLayout();
						string buff = vSaisieText.Text;
						vSaisieText.Items.Clear();
						_myItemsClear();

						vSaisieText.DroppedDown = false;
						vSaisieText.SelectedIndex = -1;
						vSaisieText.Text = buff;
						if ((base.ContainsFocus))
						{
							vSaisieText.SelectionStart = buff.Length;
						}
						vSaisieText.ResumeLayout();
					}
					// When the whole text is selected (e.g. after SelectToCorrect), no search is
					// queued; otherwise _OldSaisie is cleared so the queued search is not skipped.
					if ((vSaisieText.Text.Trim() != "" && !(vSaisieText.Text == vSaisieText.SelectedText)))
					{
						_OldSaisie = "";
						TReche.Enabled = true;
					}

					break;
            }
		}



		private void TReche_Tick(Object sender, System.EventArgs e)
		{
			// Marks the search as typed: completion places the selection (_Autosel) but binds only
			// after a Tab (_AutoRecherche false).
			TReche.Enabled = false;
			_Autosel = true;
			_AutoRecherche = false;
			_RechercheParSaisie();
		}

		private void vSaisieText_KeyDown(System.Object sender, System.Windows.Forms.KeyEventArgs e)
		{
			TReche.Enabled = false;
			switch (e.KeyCode)
			{
				case Keys.LButton:
					break;
				case Keys.RButton:
					break;
				case Keys.MButton:
					break;
				case Keys.Down:
					// Down on an empty, focused, enabled box loads the recent entries and opens
					// the list.
					if(!vSaisieText.DroppedDown && vSaisieText.Text.Trim() == "" && Enabled && ContainsFocus)
					{
						_LoadRecent();
						vSaisieText.DroppedDown = true;
					}
					break;
				case Keys.Return:
					break;
				case Keys.Prior:
					break;
				case Keys.Next:
					break;
				case Keys.End:
					break;
				case Keys.Home:
					break;
				case Keys.Left:
					break;
				case Keys.Up:
					break;
				case Keys.Right:
					break;
				default:
					// Any other key closes an open list before the character is handled.
					DroppedDown();
					break;
			}
		}


		/// <summary>
		/// Closes an open list while keeping the typed text, and empties the items so stale entries
		/// cannot be bound.
		/// </summary>
		public void DroppedDown()
		{
			if (vSaisieText.DroppedDown)
			{
				vSaisieText.SuspendLayout();
				string buff = vSaisieText.Text;
				vSaisieText.Items.Clear();
                _myItemsClear();

				vSaisieText.DroppedDown = false;
				vSaisieText.SelectedIndex = -1;
				vSaisieText.Text = buff;
				
				if (ContainsFocus ){
					_CalculPosRelatif(buff);
				}
				vSaisieText.ResumeLayout();

			}
		}
		
		private void _myItemsClear()
		{
            _myItems.Clear();
		}
        
        
        private void _CalculPosRelatif(string buff)
        {
			// Example: entry "jean dupont" after searching "dup": the index is 5, the saved prefix
			// becomes "jean", the caret goes to 8 and "ont" is selected. An index of 0 or -1 puts
			// the caret at the search length and clears the prefix.
			int NewCurPos = buff.ToLower().IndexOf(_PosLecture);
			if (NewCurPos <= 0)
			{
				NewCurPos = 0;
				_SauvePos = "";
			}
			else
			{
				_SauvePos = buff.Substring(0, NewCurPos - 1);
			}
            NewCurPos = NewCurPos + _PosLecture.Length;

            vSaisieText.SelectionStart = NewCurPos;
            int NewLen = vSaisieText.Text.Length - vSaisieText.SelectionStart;
			if (NewLen < 0)
				NewLen = 0;
            vSaisieText.SelectionLength = NewLen;
        }
        



        /// <summary>
        /// Keeps only the first space of each run of spaces; e.g. "a   b" gives "a b". Other
        /// whitespace characters are kept as they are.
        /// </summary>
        private string FiltreEs(string Chaine)
        {
            var Rst = new System.Text.StringBuilder();
            bool blk = false;

            foreach (char lt in Chaine)
            {
                if ((lt == ' '))
                {
                    if ((!(blk)))
                    {
                        Rst.Append(lt);
                    }
                    blk = true;
                }
                else
                {
                    Rst.Append(lt);
                    blk = false;
                }
            }
            return Rst.ToString();
        }
		

		/// <summary>
		/// XML-serialisable list of recent entries per table; each Champ holds one entry's
		/// lower-cased values in field order, newest first.
		/// </summary>
		public class Recent : SerializableXml<Recent>
		{
			public class Champ
			{
				public List<string> Saisie = new List<string>();
			}
			
			public List<Champ> Recents = new List<Champ>();
		}
		
		/// <summary>
		/// Rebuilds the recent entries as SQL: one AND group per stored entry, up to
		/// Params.NombreRecent, joined with OR. It runs with ForceFalse, so the list is filled
		/// without binding, and any error is wrapped in a UEG_Exception.
		/// </summary>
		private void _LoadRecent()
		{

			try
			{
				string RelSql = "";
				var parametres = __Champ.Trim().Split(',');
				Recent loaded = Recent.LoadFromXML((string)Parametre.CurrentUser.ConfortParams.GetParam("AvRecherche", "ListRecents:" + __Table.Trim(), new Recent().ToXml()));
				if (loaded == null)
					loaded = new Recent();
                

				if (loaded.Recents.Count > 0)
				{
					int maxl = Params.NombreRecent;
					for (int nline = 0; (nline < maxl); nline++)
					{
						string SqlWhere = "";
						if (nline < loaded.Recents.Count)
						{
							var l = loaded.Recents[nline];
							if (l.Saisie.Count != 0)
							{
								// Example for fields "nom, prenom" and entry ["dupont", "jean"]:
								// (LOWER(nom::varchar) = 'dupont' AND LOWER(prenom::varchar) =
								// 'jean'). Stored values missing for later fields are not
								// compared.
								SqlWhere += string.Format("LOWER({0}::varchar) = '{1}'", parametres[0].Trim(),
								                          StringSQL.AddSlash(l.Saisie[0].TrimStart().ToLower()));
								for (int npar = 1; npar < parametres.Length; npar++)
								{
									if (l.Saisie.Count > npar)
									{
										SqlWhere += string.Format(" AND LOWER({0}::varchar) = '{1}'", parametres[npar].Trim(), StringSQL.AddSlash(l.Saisie[npar].Trim()));
									}
								}
								// Only entry 0 goes in without the OR prefix.
								if (nline == 0)
								{
									RelSql += string.Format("({0})", SqlWhere);
								}
								else
								{
									RelSql += string.Format(" OR ({0})", SqlWhere);
								}
							}
						}
					}
				}

				// With no stored entries the WHERE becomes "false", so the read returns no rows.
				if (RelSql == "")
					RelSql = "false";

				if (!Parametre.Params.DesignMode)
				{
					string SQL = "";
					if (__Champ == "" || __Table == "")
					{ return; }

					string str_distinct = "";
					if(_Distinct)
					{
						str_distinct = "DISTINCT ";
					}
					// This query has no rank column, so the reference is still the last column, as
					// _RetournLecture expects.
					SQL = "SELECT " + str_distinct +  __Champ.Trim();
					if(_RefInterne.Length > 0)
					{
						SQL = SQL + "," + _RefInterne;
					}

					SQL += string.Format(" FROM {0} {1} WHERE ({2}) {3}", __Table,
					                     _SQLAddJointure.Trim(), RelSql, _SQLAddCondition);
					SQL = SQL.TrimEnd();
					var AvFilterComponent = new ExtractionWindow.FrontEndFilterComponent();

					AvFilterComponent.FilterQuery(SQL);
					string SqlWhere2 = AvFilterComponent.SQLFilter;

					if ((SqlWhere2 != "") && !_AucunFiltre)
					{
						SQL += string.Format(" AND {0}", SqlWhere2);
					}
					_AucunFiltre = _JamaisDeFiltre;

					_RetournLecture(SQL,true);
				}
			}
			catch (Exception exc)
			{
				throw new UEG_Exception(exc, 16777232);
			}
		}


		/// <summary>
		/// Inserts the chosen row's values, trimmed and lower-cased, at the front of the table's
		/// recent list, drops entries beyond Params.NombreRecent and saves the list. A null array
		/// does nothing; an empty one only trims and saves.
		/// </summary>
		private void _SauveRecent(object[] recent)
		{
			try
			{
				if(recent == null)
				{
					return;
				}
				Recent loaded = Recent.LoadFromXML((string)Parametre.CurrentUser.ConfortParams.GetParam("AvRecherche", "ListRecents:" + __Table.Trim(), new Recent().ToXml()));
				if (loaded == null)
					loaded = new Recent();
				
				int maxrecent = Params.NombreRecent;
				
				
				if (recent.Length != 0)
				{
					var newdata = new Recent.Champ();
					
					for (int i = 0; i < recent.Length; i++)
                    {
                        // The values are those of _Donnees: the ProStyle input columns, or the
                        // display text alone; no check is made for an equal entry, so a repeated
                        // choice is added again.
                        newdata.Saisie.Add(recent[i].ToString().Trim().ToLower());
                    }

					loaded.Recents.Insert(0,newdata);
				}
				
				var del = new List<Recent.Champ>();
				for (int i = maxrecent; i < loaded.Recents.Count; i++)
                {
                    del.Add(loaded.Recents[i]);
                }
				
				foreach (var it in del)
                {
                    loaded.Recents.Remove(it);
                }
				
				Parametre.CurrentUser.ConfortParams.SetParam("AvRecherche", "ListRecents:" + __Table.Trim(), loaded.ToXml());

			}
			catch (Exception exc)
			{
				throw new UEG_Exception(exc, 16777233);
			}


		}
		#endregion


        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
			// Records whether this key is Tab, for the Tab-gated binding and events.
			if((keyData == Keys.Tab))
			{
				_TabKey = true;
			}
			else
			{
				_TabKey = false;
			}
            if ((vSaisieText.DroppedDown))
            {

                switch (keyData)
                {
                    // With the list open, Tab, Return or a left click closes it, binds the text
                    // and saves it as recent. Return and the click are consumed here, while Tab
                    // goes on to normal focus handling.
                    case Keys.Tab:
                    case Keys.Return:
                    case Keys.LButton:
                        vSaisieText.DroppedDown = false;

                        _ActiveSelect();



                        if ((keyData == Keys.Return || keyData == Keys.LButton))
                        {
                            return true;
                        }
                        return (!(vSaisieText.DroppedDown) && base.ProcessCmdKey(ref msg, keyData));
                }
            }
			// Returning false lets Down reach KeyDown, which opens the recent list on an empty
			// box.
			if((keyData == Keys.Down && vSaisieText.Text.Length == 0))
			{
				return false;
			}
            // Tab with no reference yet tries to bind the text before focus moves.
            if ((keyData == Keys.Tab && __Choixref == ""))
            {
                vSaisieText.DroppedDown = false;
                _ActiveSelect();
            }

        	return (!(vSaisieText.DroppedDown) && base.ProcessCmdKey(ref msg, keyData));
        }

        internal void ProcFromRecherche()
        {
            // Flushes queued keystrokes before opening the window.
            System.Windows.Forms.SendKeys.Flush();

            if (_BaseModifier == "")
            {
                if (EvAvantAppelleFenetreSelection != null)
                {
                    EvAvantAppelleFenetreSelection(this, System.EventArgs.Empty);
                }

                // The SelectForm browser is configured from the control's fields; its result is
                // handled in RWindow_ApresParentReactive when the owner form becomes active again.
                var rinstance = new SelectForm(_Titre, this, _FilterComponent);
                rinstance.Size = _FormSize;
                rinstance.BSelect.SqlAddColSelect = _SqlAddColSelect;
                rinstance.BSelect.SqlAddLibre = _SqlAddLibre;
                rinstance.BSelect.SqlAddOrder = _SqlAddOrder;
                rinstance.BSelect.SqlAddTable = _SqlAddTable;
                rinstance.BSelect.SqlAddWhere = _SqlAddWhere;
                rinstance.BSelect.SqlLimite = _SqlLimite;
                rinstance.BSelect.ActiveLecture = true;
                rinstance.BSelect.DesActiveFiltre = AucunFiltre;
                rinstance.BSelect.SqlChampDeReference = _SqlChampDeReference;
                rinstance.BSelect.Pmax = _Pmax;
                rinstance.BSelect.SqlUseDistinct = _SqlUseDistinct;
                rinstance.BSelect.ActiveLimite = _ActiveLimite;
                rinstance.BSelect.GuidBrowse = _GuidBrowse;
                rinstance.BSelect.SelectReference = __Choixref;
                GestionFiltreBrowseSimple(rinstance.BSelect, _Filtre);
                rinstance.BSelect.ActiveRecherche = _ActiveRecherche;
                rinstance.BSelect.BeginUpdate();
                rinstance.BSelect.EndUpdate();

                rinstance.Owner = this.FindForm();
                rinstance.MiseEnForme();
                rinstance.ApresParentReactive += RWindow_ApresParentReactive;
                rinstance.ShowOwned();
            }
            else
            {
                // A leading "and" is removed from the extra condition before it is given to the
                // window; e.g. "and actif" becomes " actif". The selection comes back through
                // myBox_OnSelect.
                var Mnx = (ManagingParent)Activator.CreateInstance(Type.GetType(_BaseModifier));
                Mnx.Filtre(_Filtre);

                if (_SQLAddCondition.ToLower().StartsWith("and"))
                {
                    Mnx.AddConditionWhere = _SQLAddCondition.Substring(3);
                }
                else
                {
                    Mnx.AddConditionWhere = _SQLAddCondition;
                }
                Mnx.SelectedReference = __Choixref;
                Mnx.Owner = this.FindForm();
                Mnx.OnSelect += new ManagingParent.SelectEventHandler(myBox_OnSelect);
                Mnx.ApresParentReactive += myBox_ApresParentReactive;
                Mnx.ShowOwned();
            }
        }

        private void RWindow_ApresParentReactive(object sender, System.EventArgs evArgs)
        {
            var Rw = (SelectForm)sender;
            BrowseEventDataArgs e = null;
			
            // An empty return value means nothing was chosen, so nothing changes.
            if ((Rw.ret != ""))
            {
            	if (_SqlChampDeReference.Length != 0)
                {
					_TemporaryChoixRef = "";
					// Clearing the backing field when the same reference comes back lets the
					// _Choixref setter see a change and raise its events again.
					if (__Choixref == Rw.ret)
						__Choixref = "";
                    RechercheParRef(Rw.ret);
					_SauveRecent(_Donnees);
					e = new BrowseEventDataArgs(false, Rw.ret);
                }
                else
                {
					vSaisieText.Text = Rw.ret;
                }
				
                vSaisieText.Focus();
                vSaisieText.SelectToCorrect();	
				if (ApresSelectionParBouton != null)
                {
                    
                    ApresSelectionParBouton(this, e);
                }
		
            }
        }

        private void myBox_ApresParentReactive(object sender, System.EventArgs e)
        {
            vSaisieText.Focus();
            vSaisieText.SelectToCorrect();
        }

        /// <summary>
        /// Hook for subclasses to apply Filtre to the browser; the base does nothing.
        /// </summary>
        protected virtual void GestionFiltreBrowseSimple(Browse.Browse Browse, object Filtre)
        {
            return;
        }

        private void myBox_OnSelect(object source, BrowseEventDataArgs e)
        {
            if (!(e.Cancel))
            {
				_TemporaryChoixRef = "";
				if (__Choixref == e.ChampDeSelection.ToString())
					__Choixref = "";
                RechercheParRef(e.ChampDeSelection.ToString());
				_SauveRecent(_Donnees);
				
				if (ApresSelectionParBouton != null)
                {
					
                    ApresSelectionParBouton(this, new BrowseEventDataArgs(false, Choix));
                }
            }
        }
        
        /// <summary>
        /// Assigns Choix to start a lookup by reference, waits for the read, then copies the text,
        /// reference and row values from the item whose Ref matches. With no match the state stays
        /// as completion left it; DataChanged is raised again after the counter drops.
        /// </summary>
        public void RechercheParRef(string ChampDeSelection)
        {
			cptchange++;
			try
			{
				Choix = ChampDeSelection;
				while (_Lecture != null) // la lecture par référence se fait en tâche de fond : attendre sa fin
					Application.DoEvents();
				foreach (var it in _myItems)
				{
					if (it.Ref == ChampDeSelection)
					{
						_OldSaisie = it.Text.Trim().ToLower();
						vSaisieText.Text = it.Text.Trim();
						_Choixref = it.Ref;
						_Donnees = it.Donnees;
						return;
					}
				}
			} finally {
				cptchange--;
				OnDataChanged();
			}
        }

        public void SelectAll()
        {
            if (vSaisieText.Enabled && Enabled)
            {
                vSaisieText.Focus();
                vSaisieText.SelectToCorrect();
            }
        }

        private void vSaisieText_Enter(System.Object sender, System.EventArgs e)
        {
            vSaisieText.SelectToCorrect();
        }
		
		
		/// <summary>
		/// When false, completed reads collect no rows, so only the selection window can set a
		/// reference.
		/// </summary>
		private bool _AutoComplete = true;
		[Description("Définit si le mode autocomplete est actif ou non pour ce contrôle")]
		[Category("AvRecherche")]
		[Browsable(true)]
		[DefaultValue(true)]
		public bool AutoComplete{
			get{
				return _AutoComplete;
			}
			set{
				if (_AutoComplete != value){
					_AutoComplete = value;
					if (_AutoComplete)
					{
						if (_ModeCreation)
						{
							vSaisieText.BackColor = Color.LightBlue;
						}
						else
						{
							vSaisieText.BackColor =SystemColors.Window;
						}
					}
					else
					{
						vSaisieText.BackColor = Color.PaleGreen;
					}
				}
			}
		}
		/// <summary>
		/// Lower-cased, trimmed text last searched or bound; RechercheInformation skips a query
		/// when the text equals it and a reference is held.
		/// </summary>
		private string _OldSaisie = "";
        /// <summary>
        /// Binds the first item whose trimmed text equals, case-insensitively, the combo text or
        /// TextRecherche: the reference goes through the _Choixref setter (events included), and
        /// the row values and display text are copied. With no match both references are cleared.
        /// </summary>
        private void _BindSelect(string TextRecherche)
        {
			cptchange++;
			try
			{
				bool Trouve = false;
				foreach (var it in _myItems)
				{
					string str = "";
					try
					{
						str = vSaisieText.Text.Trim().ToLower();
					}
					catch
					{
					}
					if ((it.Text.Trim().ToLower() == str || TextRecherche != "" && it.Text.Trim().ToLower() == TextRecherche.ToLower()))
					{
						_OldSaisie = it.Text.Trim().ToLower();
						_Choixref = it.Ref;
						_Donnees = it.Donnees;
						Trouve = true;
						try
						{
							vSaisieText.Text = it.Text.Trim();
							break;
						}
						catch
						{
							break;
						}
						
					}
				}
				if ((!(Trouve)))
				{
					_Choixref = "";
					_TemporaryChoixRef = "";
				}
			} finally {
				cptchange--;
				OnDataChanged();
			}
            
        }
        /// <summary>
        /// Binds through the backing field, so DataValidated is not raised; with testAppel false,
        /// as on disable and hide, a failed match leaves the current reference untouched.
        /// </summary>
        private void __BindSelect(bool testAppel = true)
        {
			cptchange++;
			try
			{
				bool Trouve = false;
				foreach (var it in _myItems)
				{
					if((it.Text.Trim().ToLower() == vSaisieText.Text.Trim().ToLower()))
					{
						__Choixref = it.Ref;
						_Donnees = it.Donnees;//Pas juste Mais sinon fonctionne pas sur ref sans recherche au dropdown
						vSaisieText.Text = it.Text;
						_OldSaisie = vSaisieText.Text.Trim().ToLower();
						Trouve = true;
						break;
					}
				}
				if ((!(Trouve) & testAppel))
				{
					_Choixref = "";
					_TemporaryChoixRef = "";
				}
			} finally {
				cptchange--;
				OnDataChanged();
			}
            
        }

        private void _ActiveSelect()
        {
            // Binds the current text and stores the bound row as recent; when nothing matches,
            // _Donnees keeps its previous value.
            _BindSelect("");
			
			_SauveRecent(_Donnees);
        }

        /// <summary>
        /// Sets the text with the reference cleared, without the intermediate DataChanged, then
        /// searches as if the text had been typed.
        /// </summary>
        public void InitText(string donnee)
        {
			cptchange++;
			try
			{
				_OldSaisie = "";
				__Choixref = "";
				Text = donnee;
				Invalidate();
			}
			finally
			{
				cptchange--;
			}
            _RechercheParSaisie();
        }

        /// <summary>
        /// In creation mode only, sets MaxLength to the sum of each field's width plus one per
        /// extra field. Example: "nom,age" with nom varchar(30) and age int4 gives 1 + 30 + 12 =
        /// 43; a field with Taille -1 adds nothing.
        /// </summary>
        protected void _FixRestriction()
        {

			if (!_ModeCreation)
				return;
			
			int maxl = 0;
            if ((!(Parametre.Params.DesignMode) && __Table != "" && __Champ != ""))
            {
				InfoTable infotable = null;
				infotable = LienSGBDM.SGBDM.ListeConnexions.BaseSchema.ReturnObject(__Table);
				if ((infotable == null))
				{
					return;
				}
				string[] nchamp = __Champ.Split(',');
				// Charge le nombre de rajout de car dans le cas d'une lecture multiple
				maxl += nchamp.Length - 1;
				for (int nch = 0; (nch <= (nchamp.Length - 1)); nch++)
				{
					// The column name is the last part after '.' or '(' with trailing ')' removed;
					// e.g. "upper(p.nom)" gives "nom".
					string[] tmpch = nchamp[nch].Split(new char[] { '.', '(' });
					tmpch[tmpch.Length - 1] = tmpch[tmpch.Length - 1].TrimEnd(new char[] { ')' });
					DescriptionChamp des = infotable.Champs.ReturnObject(tmpch[tmpch.Length - 1]);
					if ((des == null))
					{
						throw new UEG_Exception(16777219, LoadPack.StringFormat("Le champs n'existe pas dans la table {0}", __Table));
					}
					if ((des.Taille != -1))
					{
						switch (des.TypeChamp.ToLower())
						{
							case "char":
							case "varchar":
								maxl += des.Taille;
								break;
							case "date":
								maxl += 10;
								break;
							case "int2":
								maxl += 6;
								break;
							case "int4":
								maxl += 12;
								break;
							case "int8":
								maxl += 24;
								break;
							case "numeric":
								maxl += 12;
								break;
							case "float8":
								maxl += 12;
								break;
							case "float4":
								maxl += 12;
								break;
							case "float16":
								maxl += 12;
								break;
							default:
								// Any column type missing from the list stops with an exception.
								throw new Exception(string.Format("Type de donnée {0} n'est pas pris en charge par SchemaTextBox", des.TypeChamp));
						}
					}
				}
				vSaisieText.MaxLength = maxl;
			}
		}
		
		/// <summary>
		/// Get/Fix le nombre de caractère maximum du control Vrecherche
		/// </summary>
		public int MaxLength
		{
			get
			{
				return vSaisieText.MaxLength;
			}
			set
			{
				vSaisieText.MaxLength = value;
			}
		}
		
		/// <summary>
		/// Returns false when the text is empty or no reference can be found for it; bAlert shows a
		/// VCtrlHotSpot message. Reading Choix here may run a query and wait up to 5 seconds.
		/// </summary>
		public bool CheckMustExist(bool bAlert)
		{
			bool CheckMustExist = true;
			lock (this)
			{
				if ((!(Parametre.Params.DesignMode) && FindForm() != null && testclose))
				{
					// Also subscribes to the form's closing here, for controls checked before
					// their Load event.
					FindForm().FormClosing += AvRecherche_FormClosing;
					testclose = false;
				}

				VCtrlHotSpotClose();
					
				if ((Text == ""))
				{
					if (bAlert)
					{
						_VCtrlHotSpot = new VCtrlHotSpot(this, 150994945);
					}
					CheckMustExist = false;
				}
				else if ((Choix == ""))
				{
					if (bAlert)
					{
						_VCtrlHotSpot = new VCtrlHotSpot(this, 150994948);
					}
					CheckMustExist = false;
				}
			}
			return CheckMustExist;
		}
		
		private void VCtrlHotSpotClose()
		{
			lock (this)
			{
	            if ((_VCtrlHotSpot != null))
	            {
	                _VCtrlHotSpot.Close();
	                _VCtrlHotSpot = null;
	            }
			}
		}
		
		public void SelectToCorrect()
		{
            vSaisieText.Select(0, vSaisieText.Text.Length);
		}
		
		/// <summary>
		/// Cancels any read, then clears the pending and held references, the items, the text and
		/// the row values. Clearing _Choixref raises DataChanged when a reference was held.
		/// </summary>
		public void ResetObject()
        {
			if(_Lecture != null)
				_Lecture.BeginCancelUnsafe();
            Choix = "";
            _Choixref = "";
			_TemporaryChoixRef = "";
            vSaisieText.Items.Clear();
            try
            {
                vSaisieText.Text = "";
            }
            catch
            {
                
            }
            _Donnees = null;
            _myItemsClear();
            VCtrlHotSpotClose();
        }
		#region Implementation of INonHotModifiableCtrl

		/// <summary>
		/// Maps the interface's Validated event onto the base control's.
		/// </summary>
		event EventHandler VegaControl.INonHotModifiableCtrl.Validated
		{
			add { base.Validated += value; }
			remove { base.Validated -= value; }
		}
		#endregion
		
		private bool _Locked = false;
		/// <summary>
		/// Disables the inner combo and button but leaves the control itself enabled, so the
		/// EnabledChanged handling is not triggered.
		/// </summary>
		public bool Locked{
			get{
				return _Locked;
			}
			set{
				if (_Locked != value){
					_Locked = value;
					vBRecherche.Enabled = !value;
					vSaisieText.Enabled = !value;
				}
			}
		}
		
		/// <summary>
		/// Shows a label and stores the reference as pending without any query; Choix returns it
		/// until the user edits the text or a lookup replaces it. DataChanged is raised again after
		/// the counter drops.
		/// </summary>
		public void FixeValeur(string Choix, string Libelle)
		{
			cptchange++;
			try
			{
				ResetObject();
				Text = Libelle;
				_TemporaryChoixRef = Choix;
			} finally {
				cptchange--;
				OnDataChanged();
			}
		}
		
		
		/// <summary>
		/// Same as the two-argument overload, and also sets the row values returned by Donnees.
		/// </summary>
		public void FixeValeur(string Choix, string Libelle, object[] Donnees)
		{
			cptchange++;
			try
			{
				ResetObject();
				Text = Libelle;
				_TemporaryChoixRef = Choix;
				_Donnees  = Donnees;
			} finally {
				cptchange--;
				OnDataChanged();
			}
		}

		private void AvRecherche_Load(Object sender, EventArgs e)
		{
			if (!Parametre.Params.DesignMode && FindForm() != null && testclose)
			{
                FindForm().FormClosing += AvRecherche_FormClosing;
                testclose = false;
			}
		}

        /// <summary>
        /// Cancels any read in progress and closes an open hotspot message when the form closes.
        /// </summary>
        private void AvRecherche_FormClosing(Object sender, FormClosingEventArgs e)
        {
            if (_Lecture != null)
                _Lecture.BeginCancelUnsafe();
            VCtrlHotSpotClose();
		}

        private void AvRecherche_Paint(System.Object sender, System.Windows.Forms.PaintEventArgs e)
        {
			// Out of focus, the selection is reset so the text is shown from its start.
			if (!(Parametre.Params.DesignMode) && !(base.ContainsFocus))
			{
                if (vSaisieText.SelectionLength != 0)
                {
                    vSaisieText.SelectionLength = 0;
                }
                if (vSaisieText.SelectionStart != 0)
                {
                    vSaisieText.SelectionStart = 0;
                }
            }
        }

        private void AvRecherche_Leave(System.Object sender, System.EventArgs e)
        {
			// On leaving, the list closes, the text is bound and the saved match prefix is
			// dropped.
			if ((vSaisieText.DroppedDown))
			{
				vSaisieText.DroppedDown = false;
			}
            
            _BindSelect("");
            _SauvePos = "";
            VCtrlHotSpotClose();
		}

        private void vSaisieText_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            // A user's pick from the list copies its text and binds it at once, saving it as
            // recent.
            if(vSaisieText.SelectedIndex >= 0 && vSaisieText.SelectedIndex < vSaisieText.Items.Count)
            {
                vSaisieText.Text = (string)vSaisieText.Items[vSaisieText.SelectedIndex];
                if (ContainsFocus)
                {
                    vSaisieText.SelectToCorrect();
                }
				_ActiveSelect();
            }
        }
		
		private void vSaisieText_DropDown(Object sender, EventArgs e)
		{
			// Opening the list on an empty, focused box shows the recent entries.
			if (vSaisieText.Text.Trim() == "" && Enabled && ContainsFocus)
			{
				_LoadRecent();
			}
		}

		private void AvRecherche_EnabledChanged(System.Object sender, System.EventArgs e)
		{
			// On disable, the text is bound without clearing an existing reference.
			if (!(Enabled))
			{
				if ((vSaisieText.DroppedDown))
				{
					vSaisieText.DroppedDown = false;
				}
				__BindSelect(false);
			}
		}

		private void AvRecherche_VisibleChanged(System.Object sender, System.EventArgs e)
		{
			// On hide, the text is bound the same way, keeping an existing reference when nothing
			// matches.
			if (!(Visible))
			{
				if ((vSaisieText.DroppedDown))
				{
					vSaisieText.DroppedDown = false;
				}
				__BindSelect(false);
			}
		}
		
		protected internal Browse.BrowseColumnHeaderCollection _IColumns;
		
		/// <summary>
		/// Forwarded to the selection window's browser as SqlLimite and ActiveLimite.
		/// </summary>
		protected int _SqlLimite = 0;
        protected bool _ActiveLimite = false;

        /// <summary>
        /// Checks the single column _Champs in the FileSchema table: text types set MaxLength to
        /// the column size, a size of -1 sets 32767, and date or numeric types throw, pointing to
        /// AvDate or SchemaNumericUpDown.
        /// </summary>
        private void FixRestriction()
        {


            if ((!(Parametre.Params.DesignMode) && _FileSchema != null && __Champs != ""))
            {
                if ((_FileSchema.InfoTable == null))
                {
                    return;
                }
                // Only the part after the last '.' is looked up; e.g. "p.nom" gives "nom".
                string[] tmpch = __Champs.Split('.');
                _DescriptionChamp = _FileSchema.InfoTable.Champs.ReturnObject(tmpch[tmpch.Length - 1]);
                if ((_DescriptionChamp == null))
                {
                    throw new UEG_Exception(16777219, LoadPack.StringFormat("Le champ \"{1}\" n'existe pas dans la table {0}",_FileSchema.InfoTable.Table, __Champs));
                }
                if ((_DescriptionChamp.Taille != -1))
                {
                    switch (_DescriptionChamp.TypeChamp.ToLower())
                    {
                        case "bpchar":
                        case "char":
                        case "varchar":
                            vSaisieText.MaxLength = _DescriptionChamp.Taille;
                            break;
                        case "date":
                            throw new Exception("Utilisez AvDate pour le type de champ \"date\"");
                        case "int2":
                        case "int4":
                        case "int8":
                        case "numeric":
                        case "float8":
                        case "float4":
                        case "float16":
                            throw new Exception(string.Format("Type de donnée {0} n'est pas pris en charge par SchemaTextBox, utilisez SchemaNumericUpDown pour le champ \"{1}\"", _DescriptionChamp.TypeChamp, __Champs));
                        default:
                            throw new Exception(string.Format("Type de donnée {0} n'est pas pris en charge par SchemaTextBox pour le champ \"{1}\"", _DescriptionChamp.TypeChamp, __Champs));
                    }
                }
				else
				{
					vSaisieText.MaxLength = 32767;
				}
            }
		}

        private void _FileSchema_ChangementDeLaTable(System.Object sender, System.EventArgs e)
        {
            FixRestriction();
        }

        private void SchemaTextBox_Validating(System.Object sender, System.ComponentModel.CancelEventArgs e)
        {
			// Reassigns the combo text through the Text setter; if that throws, the text is
			// emptied.
			try
			{
				if (Text != vSaisieText.Text)
					_TemporaryChoixRef = "";
	            Text = vSaisieText.Text;
			}
			catch
			{
				Text = "";
			}
		}
		/// <summary>
		/// Closes any hotspot message first. DataChanged is raised when no compound update is
		/// running, or when the reference differs from the last one raised; the counter is raised
		/// while handlers run, so their own changes are re-raised only if they change the
		/// reference.
		/// </summary>
		public void OnDataChanged()
		{
			VCtrlHotSpotClose();
			
			if(DataChanged != null)
			{
				if (cptchange == 0 || _oldChoixref != _Choixref)
				{
					cptchange++;
					try
					{
						_oldChoixref = _Choixref;
            			DataChanged(this, EventArgs.Empty);
					}
					finally{
						cptchange--;
					}
				}
			}
		}
		/// <summary>
		/// Clears the query setup so a subclass can configure a new table. The backing fields are
		/// written directly, so _FixRestriction does not run, and the current selection and items
		/// are kept.
		/// </summary>
		protected void ResetTable()
		{
			__Champ = "";
			_NBChamp = 0;
			__Table = "";
			ProStyle = null;
			_Filtre = null;
			_SQLAddCondition = "";
 			_BaseModifier = "";
			_SQLAddJointure = "";	
		}

        private void vSaisieText_TextUpdate(object sender, EventArgs e)
        {
            // A user edit invalidates any pending reference set through Choix or FixeValeur.
            _TemporaryChoixRef = "";
        }
	}
}
