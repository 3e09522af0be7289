/*
 * Fills the qtesai and pasai columns of a plan's detplan rows from summed reference figures,
 * grouped by the chosen entry elements. The constructor hides unused elements from the filter
 * component. vOk_Click builds a grouped SUM query and starts a background Traitment. TraitmentProc
 * runs that query, and reader_DatasTraitment scales each row into a DonneeAuto. The rows then
 * become update instructions, sent in batches between two entplan maj updates. The dialog closes
 * with OK only when the treatment ends without error.
 */
namespace PlanAchat{
	
	

	public class SaisieAuto : AvForm.VForm  {

		/// <summary>
		/// Flag set of entry elements. Each set flag becomes a grouping column and a match
		/// condition in CalculBorne, and flags not fully set are hidden from the filter.
		/// </summary>
		private RepCommon.ElementDeSaisie _ElementDeSaisie;
		private System.ComponentModel.IContainer components;
		private VegaControl.Templates.VButtonTemplate vAnnuler;
		private VegaControl.Templates.VButtonTemplate vOk;
		private VegaControl.VTabControl vTabControl1;
		private VegaControl.VTabPage vTabPage1;
		private VegaControl.AvComboBoxEnum avTypeReport;
		private VegaControl.VLabel vLabel1;
		private ExtractionWindow.FiltersControl vFiltre;
		private ExtractionWindow.FrontEndFilterComponent frontPlan;
		private VegaControl.VCheckBox vCheckMoinsStock;
		private VegaControl.VGroupBox vGroupBox1;
		private VegaControl.VRadioButton vP100;
		private VegaControl.VRadioButton vPlusmoins;
		private VegaControl.VRadioButton vIndentique;
		private VegaControl.VNumericUpDown vNP100;
		private VegaControl.VNumericUpDown vNPlusMoins;
		private VegaControl.VSeparator vSeparator1;
		/// <summary>
		/// Plan header key. It is used escaped in the WHERE clause, as the first condition value,
		/// and as the entplan row whose maj is updated.
		/// </summary>
		private string _No_EntPlan = "";

		#region DonneeAuto
		/// <summary>
		/// One grouped result row after scaling. Qte and PA go to qtesai and pasai. No_Internes
		/// holds the condition values, plan key first, in the same order as the field list from
		/// CalculBorne.
		/// </summary>
		private class DonneeAuto{
			public int Qte;
			public decimal PA;
			public System.Collections.Generic.List<string> No_Internes = new System.Collections.Generic.List<string>();
			public DonneeAuto(){
			}
		}

		#endregion

		public SaisieAuto(RepCommon.ElementDeSaisie ElementDeSaisie, string No_EntPlan){
			InitializeComponent();
			
			_ElementDeSaisie = ElementDeSaisie;
			_No_EntPlan = No_EntPlan;

			//On exclue tous les éléments de la sélection qui ne sont pas concéré dans ElementderSaisie
			foreach(RepCommon.ElementDeSaisie VElem in System.Enum.GetValues(typeof(RepCommon.ElementDeSaisie))){
				// Aucun and Reserve are never excluded from the filter.
				switch(VElem){
					case RepCommon.ElementDeSaisie.Aucun:
					case RepCommon.ElementDeSaisie.Reserve:
						continue;
				}

				// A flag is hidden unless every one of its bits is in the allowed set.
				if((ElementDeSaisie & VElem) != VElem)
					frontPlan.ExcludeId.Add(RepCommon.TagFiltre.Return(VElem));
			}
			
			// Gives the filter the same FROM clause and dp alias as the query in vOk_Click, since
			// its SQLFilter is appended to that query's WHERE clause.
			frontPlan.FilterQuery( "FROM detplan AS dp"); 
		}


		private void vAnnuler_Click(object sender, System.EventArgs e){
			this.Close();
		}

		private void vIndentique_CheckedChanged(object sender, System.EventArgs e){
			_ControlCheck();
		}

		private void vPlusmoins_CheckedChanged(object sender, System.EventArgs e){
			_ControlCheck();
		}

		private void vP100_CheckedChanged(object sender, System.EventArgs e){
			_ControlCheck();
		}

		/// <summary>
		/// Enables only the numeric box that matches the checked mode; Identique needs no value.
		/// </summary>
		private void _ControlCheck(){
			if(this.vIndentique.Checked){
				this.vNP100.Enabled = false;
				this.vNPlusMoins.Enabled = false;
			}
			else if(this.vPlusmoins.Checked){
				this.vNP100.Enabled = false;
				this.vNPlusMoins.Enabled = true;
			}
			else if(this.vP100.Checked){
				this.vNP100.Enabled = true;
				this.vNPlusMoins.Enabled = false;
			}
		}

		private void vOk_Click(object sender, System.EventArgs e){
			string VChampSelect = "";
			// Each list yields four sums in fixed positions: reference quantity, reference amount,
			// end stock quantity, end stock amount. reader_DatasTraitment reads them at indexes 0
			// to 3. For Recu the reference is end stock minus start stock plus sales.
			switch((RepCommon.ListReport)this.avTypeReport.SelectedItem){
				case RepCommon.ListReport.Commande:
					VChampSelect = "SUM(dp.qtecde), SUM(dp.pacde), SUM(dp.qtestofin), SUM(dp.pastofin)";
					break;
				case RepCommon.ListReport.Recu:
					VChampSelect = "SUM(dp.qtestofin - dp.qtestodeb + dp.qtevte), SUM(dp.pastofin - dp.pastodeb + dp.pavte), SUM(dp.qtestofin), SUM(dp.pastofin)";
					break;
				case RepCommon.ListReport.Sortie:
					VChampSelect = "SUM(dp.qtevte), SUM(dp.pavte), SUM(dp.qtestofin), SUM(dp.pastofin)";
					break;
			}
			
			System.Collections.Generic.List<string> VListChamp = new System.Collections.Generic.List<string>();
			string VCondition = "";
			string VReference = "";
			
			// With two selected elements giving columns a and b, Reference becomes ", dp.a, dp.b"
			// and Condition becomes "no_entplan = '{0}' AND a = '{1}' AND b = '{2}'".
			CalculBorne(VListChamp, ref VCondition, ref VReference, this._ElementDeSaisie);
			string VQueryData = string.Format("SELECT {0}{2} FROM detplan AS dp WHERE dp.no_entplan = '{1}'", VChampSelect, (this._No_EntPlan ?? "").Replace("'", "''"), VReference);
			
			string VFilter = frontPlan.SQLFilter;
			if(VFilter != "")
				VQueryData += " AND " + VFilter;
			
			// Substring(2) drops the leading ", ". With no element selected, Reference is empty,
			// no GROUP BY is added, and the query returns one total row.
			if(VReference.Length > 2)
				VQueryData += " GROUP BY " + VReference.Substring(2);
			
			// Mode 0 is Identique, 1 is plus or minus, 2 is a percentage; mode 0 ignores the
			// value.
			int VModeSaisie = 0;
			decimal VModeSaisieValue = 0;
			
			if(this.vPlusmoins.Checked){
				VModeSaisie = 1;
				VModeSaisieValue = this.vNPlusMoins.Value;
			}
			else if(this.vP100.Checked){
				VModeSaisie = 2;
				VModeSaisieValue = this.vNP100.Value;
			}

			DesignProgress.Traitment VTraitment = new DesignProgress.Traitment();
			VTraitment.Stats.ClearSteps();
			VTraitment.Stats.AddStep(new TemplateObjet.ProgressStep(LoadResources.LoadPack.Translate("Calculs"), 
				LoadResources.LoadPack.Translate("Contrôle"), false));
			VTraitment.Stats.AddStep(new TemplateObjet.ProgressStep(LoadResources.LoadPack.Translate("Enregistrement"),
				LoadResources.LoadPack.Translate("Enregistrement"), true));
			VTraitment.TraitmentComplete += new DesignProgress.Traitment.TraitmentCompleteEventHandler(traitment_TraitmentComplete);
			VTraitment.TraitmentProc += new DesignProgress.Traitment.TraitmentEventHandler(traitment_TraitmentProc);
			// The order of this array must match the indexes TraitmentProc reads back, 0 to 7.
			VTraitment.BeginExecute(this, new object[]{VQueryData, (RepCommon.ListReport)this.avTypeReport.SelectedItem, VModeSaisie,
				VModeSaisieValue, this.vCheckMoinsStock.Checked, VCondition, VListChamp, this._No_EntPlan});
		}
		
		/// <summary>
		/// Builds three outputs in one pass, so they stay aligned. Condition is a template with
		/// numbered placeholders. Placeholder n matches ListChamp[n] and the (n-1)th grouping
		/// column in Reference. Both ref strings are appended to, not replaced.
		/// </summary>
		public static void CalculBorne(System.Collections.Generic.List<string> ListChamp, ref string Condition, ref string Reference, RepCommon.ElementDeSaisie ElementDeSaisie){
			int VIndice = 0;
			Condition += "no_entplan = '{" + VIndice + "}'";
			VIndice++;
			ListChamp.Add("no_entplan");
			foreach(RepCommon.ElementDeSaisie VElement in System.Enum.GetValues(typeof(RepCommon.ElementDeSaisie))){
				switch(VElement){
					case RepCommon.ElementDeSaisie.Aucun:
					case RepCommon.ElementDeSaisie.Reserve:
						continue;
				}

				// Any shared bit counts here, unlike the constructor test, which needs all bits.
				if((ElementDeSaisie & VElement) != RepCommon.ElementDeSaisie.Aucun){
					Reference += string.Format(", dp.{0}", RepCommon.TagNInterne.Return((ElementDeSaisie & VElement)));
					Condition +=  string.Format(" AND {0} = '{1}'", RepCommon.TagNInterne.Return((ElementDeSaisie & VElement)), "{" + VIndice + "}");
					VIndice++;
					ListChamp.Add(RepCommon.TagNInterne.Return((ElementDeSaisie & VElement)));				
				}
			}
		}

		/// <summary>
		/// Runs on the Traitment. It reads the grouped rows and queues one conditional detplan
		/// update per row, between two entplan updates. It then sends everything in batches,
		/// counting progress per batch.
		/// </summary>
		private void traitment_TraitmentProc(DesignProgress.Traitment Source, TemplateObjet.ProgressStats Stats){
			string VQueryData = (string)Source.ContextDatas[0];
			RepCommon.ListReport VListReport = (RepCommon.ListReport)Source.ContextDatas[1];
			int VModeSaisie = (int)Source.ContextDatas[2];
			decimal VModeSaisieValue = (decimal)Source.ContextDatas[3];
			bool VMoinsStock = (bool)Source.ContextDatas[4];
			string VCondition = (string)Source.ContextDatas[5];
			System.Collections.Generic.List<string> VChampList = (System.Collections.Generic.List<string>)Source.ContextDatas[6];
			string VNo_EntPlan = (string)Source.ContextDatas[7];

			LienSGBDM.SQLReader VReader = new LienSGBDM.SQLReader(VQueryData);
			VReader.DatasTraitment += new LienSGBDM.SQLReader.DataTraitmentEventHandler(reader_DatasTraitment);
			VReader.Execute(Source, new object[]{VModeSaisie, VModeSaisieValue, VMoinsStock, VNo_EntPlan});
			
			System.Collections.Generic.List<DonneeAuto> VListDonnee = (System.Collections.Generic.List<DonneeAuto>)VReader.ContextReturnData;
			
			RepGestionBase.Replication.Instructions VInstructions = new RepGestionBase.Replication.Instructions();
			RepGestionBase.Replication.InstructionUpdate VInstruction;
			
			// maj is set to -1 before the detail updates and to MiseEnReception after them; the
			// catch sets it to 1 instead.
			VInstruction = new RepGestionBase.Replication.InstructionUpdate("entplan", new RepGestionBase.Replication.Field[]{new RepGestionBase.Replication.Field("maj", -1)}, _No_EntPlan);
			VInstructions.Add(VInstruction);
			
			foreach(DonneeAuto VData in VListDonnee){
				Source.CancelCheck();
				
				RepGestionBase.Replication.Field[] VCondi = new RepGestionBase.Replication.Field[VData.No_Internes.Count];
				
				// Field names and values pair by position: the plan key first, then the grouping
				// columns, as CalculBorne ordered them.
				for(int i = 0; i < VData.No_Internes.Count; i++)
					VCondi[i] = new RepGestionBase.Replication.Field(VChampList[i], VData.No_Internes[i]);
				
				RepGestionBase.Replication.InstructionUpdateWithCondition VInstructionMod = new RepGestionBase.Replication.InstructionUpdateWithCondition("detplan", new RepGestionBase.Replication.Field[]{new RepGestionBase.Replication.Field("qtesai", VData.Qte), new RepGestionBase.Replication.Field("pasai", VData.PA)}, VCondition, VCondi);
				VInstructions.Add(VInstructionMod);
			}
			
			VInstruction = new RepGestionBase.Replication.InstructionUpdate("entplan", new RepGestionBase.Replication.Field[]{new RepGestionBase.Replication.Field("maj", (int)RepCommon.OpMaj.MiseEnReception)}, _No_EntPlan);
			VInstructions.Add(VInstruction);
			
			// The second progress step is sized by the instruction count, which is the row count
			// plus two.
			Stats.ChangeToStep(1, VInstructions.Count);
			
			RepGestionBase.Replication.Instructions VSend = new RepGestionBase.Replication.Instructions();
			try{
				foreach(RepGestionBase.Replication.Instruction VInstru in VInstructions){
					Source.CancelCheck();
					
					VSend.Add(VInstru);
					// A batch is sent once six instructions are queued. For example, 10
					// instructions go as 6, then 4 after the loop. A non-OK answer throws into the
					// catch.
					if(VSend.Count > 5){
						RepClient.RepMessage VMessage6 = LienSGBDM.SGBDM.SendToReplicateur(Source, RepCommon.Constantes.RepPriorities.TreatmentUpdate, VSend);
						if(VMessage6.AnswerCode != RepCommon.Constantes.RepCodeAnswer.ExecuteOk)
							throw new RepGestionBase.RepException(VMessage6);
						Source.Stats.CurrentNbMade += VSend.Count;
						VSend.Clear();
					}
				}
				
				if(VSend.Count > 0){
					Source.CancelCheck();
					
					RepClient.RepMessage VMessage = LienSGBDM.SGBDM.SendToReplicateur(Source, RepCommon.Constantes.RepPriorities.TreatmentUpdate, VSend);
					if(VMessage.AnswerCode != RepCommon.Constantes.RepCodeAnswer.ExecuteOk)
						throw new RepGestionBase.RepException(VMessage);
					Source.Stats.CurrentNbMade += VSend.Count;
					VSend.Clear();
				}
				
				InfoPlan.ResetLecture();
			}
			catch(System.Exception ex){
				// Failures while resetting maj are swallowed, so the wrapped original error is the
				// one rethrown.
				try{
					if(_No_EntPlan != ""){
						VInstruction = new RepGestionBase.Replication.InstructionUpdate("entplan", 
						                                                                new RepGestionBase.Replication.Field[]{new RepGestionBase.Replication.Field("maj", 1)},
						                                                                _No_EntPlan);
						RepClient.RepMessage VMessageback = LienSGBDM.SGBDM.SendToReplicateur(Source, RepCommon.Constantes.RepPriorities.TreatmentUpdate, VInstruction);
						if(VMessageback.AnswerCode != RepCommon.Constantes.RepCodeAnswer.ExecuteOk)
							throw new RepGestionBase.RepException(VMessageback);						
					
					}
				}
				catch{}
				
				throw new logger.UEG_Exception(ex, 16777312, new object[]{});
			}
		}

		/// <summary>
		/// Converts each grouped row into a DonneeAuto. It applies the mode to quantity and amount,
		/// then optionally subtracts end stock.
		/// </summary>
		private void reader_DatasTraitment(LienSGBDM.SQLReader Reader, RepGestionSQL.SQLReaderResult SqlDataResult){
			int VMode = (int)Reader.ContextDatas[0];
			decimal VValue = (decimal)Reader.ContextDatas[1];
			bool VMoinSto = (bool)Reader.ContextDatas[2];
			string VNo_EntPlan = (string)Reader.ContextDatas[3];

			System.Collections.Generic.List<DonneeAuto> VListDonnee = new System.Collections.Generic.List<SaisieAuto.DonneeAuto>();
			
			while(SqlDataResult.DataReader.Read()){
				Reader.CancelCheck();
				
				DonneeAuto VDonnee = new DonneeAuto();
				
				VDonnee.Qte = SqlDataResult.DataReader.GetInt32(0);
				VDonnee.PA = SqlDataResult.DataReader.GetDecimal(1);
				
				// Math.Round on decimal rounds halves to even. For example, mode 2 at 50% turns a
				// Qte of 7 into 3.5, then 4, and a Qte of 5 into 2.5, then 2. Mode 1 at -10 turns
				// a Qte of 40 into 36 and a PA of 125.50 into 112.95, then 113.
				switch(VMode){
					case 0:	//Identique
						VDonnee.PA = System.Math.Round(VDonnee.PA);
						break;
					case 1: //Plus ou Moins
						VDonnee.PA = (int)System.Math.Round((VDonnee.PA * (100 + VValue) / 100));
						VDonnee.Qte = (int)System.Math.Round((VDonnee.Qte * (100 + VValue) / 100));
						break;
					case 2: //X %
						VDonnee.PA = System.Math.Round(VDonnee.PA * VValue / 100, 0);
						VDonnee.Qte = (int)System.Math.Round(VDonnee.Qte * VValue / 100);
						break;
				}
				
				// For example, Qte 36 minus a stock of 40 gives -4. Both values are then zeroed,
				// even when the amount is still positive.
				if(VMoinSto){
					VDonnee.Qte -= SqlDataResult.DataReader.GetInt32(2);
					VDonnee.PA -= SqlDataResult.DataReader.GetDecimal(3);
					
					if(VDonnee.Qte <= 0 || VDonnee.PA <= 0){
						VDonnee.Qte = 0;
						VDonnee.PA = 0;
					}
				}
				
				VDonnee.No_Internes.Add(VNo_EntPlan);
				
				// Columns from index 4 on are the grouping columns, in the order of CalculBorne's
				// field list.
				for(int i = 4; i < SqlDataResult.DataReader.FieldCount; i++)
					VDonnee.No_Internes.Add(SqlDataResult.DataReader.GetString(i));
				
				VListDonnee.Add(VDonnee);
			}
			
			// Handed back to TraitmentProc through ContextReturnData.
			Reader.ContextReturnData = VListDonnee;
		}

		/// <summary>
		/// On error the dialog stays open and ExceptionHandled is left unchanged.
		/// </summary>
		private void traitment_TraitmentComplete(DesignProgress.Traitment Source, System.Exception Error, ref bool ExceptionHandled){
			if(Error == null){
				this.DialogResult = System.Windows.Forms.DialogResult.OK;
				this.Close();
			}
		}

		protected override void Dispose(bool disposing){
			if(disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// vOk has DialogResult None, so Valider closes the form only through
		/// traitment_TraitmentComplete. The plus or minus box allows -100 to 100 and the percentage
		/// box allows 0 to 1000. Both start disabled, matching the default Identique choice.
		/// </summary>
		private void InitializeComponent(){
			this.components = new System.ComponentModel.Container();
			this.vAnnuler = new VegaControl.Templates.VButtonTemplate();
			this.vOk = new VegaControl.Templates.VButtonTemplate();
			this.vTabControl1 = new VegaControl.VTabControl();
			this.vTabPage1 = new VegaControl.VTabPage();
			this.vSeparator1 = new VegaControl.VSeparator();
			this.vCheckMoinsStock = new VegaControl.VCheckBox();
			this.vGroupBox1 = new VegaControl.VGroupBox();
			this.vNP100 = new VegaControl.VNumericUpDown();
			this.vNPlusMoins = new VegaControl.VNumericUpDown();
			this.vP100 = new VegaControl.VRadioButton();
			this.vPlusmoins = new VegaControl.VRadioButton();
			this.vIndentique = new VegaControl.VRadioButton();
			this.vFiltre = new ExtractionWindow.FiltersControl();
			this.frontPlan = new ExtractionWindow.FrontEndFilterComponent(this.components);
			this.vLabel1 = new VegaControl.VLabel();
			this.avTypeReport = new VegaControl.AvComboBoxEnum();
			this.vTabControl1.SuspendLayout();
			this.vTabPage1.SuspendLayout();
			this.vGroupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// vAnnuler
			// 
			this.vAnnuler.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.vAnnuler.ButtonTemplate = VegaControl.Templates.VButtonTemplateType.Annuler;
			this.vAnnuler.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.vAnnuler.IconSize = 32;
			this.vAnnuler.Image = null;
			this.vAnnuler.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.vAnnuler.ImageFromIconPack = "Annuler";
			this.vAnnuler.Location = new System.Drawing.Point(545, 354);
			this.vAnnuler.MultiLineLabel = true;
			this.vAnnuler.Name = "vAnnuler";
			this.vAnnuler.Size = new System.Drawing.Size(75, 23);
			this.vAnnuler.TabIndex = 2;
			this.vAnnuler.Text = "&Annuler";
			this.vToolTip.SetToolTip(this.vAnnuler, "Annule la modification des données et revient aux valeurs précédentes");
			this.vAnnuler.UseVisualStyleBackColor = true;
			this.vAnnuler.Click += new System.EventHandler(this.vAnnuler_Click);
			// 
			// vOk
			// 
			this.vOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.vOk.ButtonTemplate = VegaControl.Templates.VButtonTemplateType.Valider;
			this.vOk.DialogResult = System.Windows.Forms.DialogResult.None;
			this.vOk.IconSize = 32;
			this.vOk.Image = null;
			this.vOk.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.vOk.ImageFromIconPack = "Ok";
			this.vOk.Location = new System.Drawing.Point(464, 354);
			this.vOk.MultiLineLabel = true;
			this.vOk.Name = "vOk";
			this.vOk.Size = new System.Drawing.Size(75, 23);
			this.vOk.TabIndex = 1;
			this.vOk.Text = "&Valider";
			this.vToolTip.SetToolTip(this.vOk, "Valide les modifications et ferme la fenêtre");
			this.vOk.UseVisualStyleBackColor = true;
			this.vOk.Click += new System.EventHandler(this.vOk_Click);
			// 
			// vTabControl1
			// 
			this.vTabControl1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.vTabControl1.Controls.Add(this.vTabPage1);
			this.vTabControl1.Location = new System.Drawing.Point(12, 12);
			this.vTabControl1.Name = "vTabControl1";
			this.vTabControl1.SelectedIndex = 0;
			this.vTabControl1.Size = new System.Drawing.Size(608, 336);
			this.vTabControl1.TabIndex = 0;
			this.vToolTip.SetToolTip(this.vTabControl1, "");
			// 
			// vTabPage1
			// 
			this.vTabPage1.Controls.Add(this.vSeparator1);
			this.vTabPage1.Controls.Add(this.vCheckMoinsStock);
			this.vTabPage1.Controls.Add(this.vGroupBox1);
			this.vTabPage1.Controls.Add(this.vFiltre);
			this.vTabPage1.Controls.Add(this.vLabel1);
			this.vTabPage1.Controls.Add(this.avTypeReport);
			this.vTabPage1.Location = new System.Drawing.Point(4, 22);
			this.vTabPage1.Name = "vTabPage1";
			this.vTabPage1.Size = new System.Drawing.Size(600, 310);
			this.vTabPage1.TabIndex = 2;
			this.vTabPage1.Text = "Paramètres des saisies automatiques";
			this.vToolTip.SetToolTip(this.vTabPage1, "");
			// 
			// vSeparator1
			// 
			this.vSeparator1.BackColor = System.Drawing.SystemColors.Control;
			this.vSeparator1.ColorEnd = System.Drawing.SystemColors.Control;
			this.vSeparator1.ColorStart = System.Drawing.SystemColors.Control;
			this.vSeparator1.Location = new System.Drawing.Point(6, 92);
			this.vSeparator1.Name = "vSeparator1";
			this.vSeparator1.Size = new System.Drawing.Size(585, 10);
			this.vSeparator1.TabIndex = 4;
			this.vSeparator1.TabStop = false;
			this.vToolTip.SetToolTip(this.vSeparator1, "");
			// 
			// vCheckMoinsStock
			// 
			this.vCheckMoinsStock.AutoSize = true;
			this.vCheckMoinsStock.BackColor = System.Drawing.SystemColors.Control;
			this.vCheckMoinsStock.ImageFromIconPack = null;
			this.vCheckMoinsStock.Location = new System.Drawing.Point(6, 69);
			this.vCheckMoinsStock.Name = "vCheckMoinsStock";
			this.vCheckMoinsStock.Size = new System.Drawing.Size(297, 17);
			this.vCheckMoinsStock.TabIndex = 3;
			this.vCheckMoinsStock.Text = "Moins les quantités en stock de la collection de référence";
			this.vToolTip.SetToolTip(this.vCheckMoinsStock, "");
			this.vCheckMoinsStock.UseVisualStyleBackColor = true;
			// 
			// vGroupBox1
			// 
			this.vGroupBox1.BackColor = System.Drawing.SystemColors.Control;
			this.vGroupBox1.Controls.Add(this.vNP100);
			this.vGroupBox1.Controls.Add(this.vNPlusMoins);
			this.vGroupBox1.Controls.Add(this.vP100);
			this.vGroupBox1.Controls.Add(this.vPlusmoins);
			this.vGroupBox1.Controls.Add(this.vIndentique);
			this.vGroupBox1.Location = new System.Drawing.Point(330, 11);
			this.vGroupBox1.Name = "vGroupBox1";
			this.vGroupBox1.Size = new System.Drawing.Size(267, 75);
			this.vGroupBox1.TabIndex = 2;
			this.vGroupBox1.TabStop = false;
			this.vToolTip.SetToolTip(this.vGroupBox1, "");
			// 
			// vNP100
			// 
			this.vNP100.BackColor = System.Drawing.SystemColors.Window;
			this.vNP100.DecimalPlaces = 2;
			this.vNP100.Enabled = false;
			this.vNP100.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vNP100.Increment = new decimal(new int[]{1, 0, 0, 0});
			this.vNP100.Location = new System.Drawing.Point(188, 48);
			this.vNP100.Maximum = new decimal(new int[]{1000, 0, 0, 0});
			this.vNP100.Minimum = new decimal(new int[]{0, 0, 0, 0});
			this.vNP100.Name = "vNP100";
			this.vNP100.SelectionLength = 0;
			this.vNP100.SelectionStart = 0;
			this.vNP100.Size = new System.Drawing.Size(73, 21);
			this.vNP100.TabIndex = 4;
			this.vToolTip.SetToolTip(this.vNP100, "");
			this.vNP100.Value = new decimal(new int[]{0, 0, 0, 0});
			this.vNP100.ValueDouble = 0D;
			this.vNP100.ValueInt = 0;
			// 
			// vNPlusMoins
			// 
			this.vNPlusMoins.BackColor = System.Drawing.SystemColors.Window;
			this.vNPlusMoins.DecimalPlaces = 2;
			this.vNPlusMoins.Enabled = false;
			this.vNPlusMoins.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vNPlusMoins.Increment = new decimal(new int[]{1, 0, 0, 0});
			this.vNPlusMoins.Location = new System.Drawing.Point(188, 23);
			this.vNPlusMoins.Maximum = new decimal(new int[]{100, 0, 0, 0});
			this.vNPlusMoins.Minimum = new decimal(new int[]{100, 0, 0, -2147483648});
			this.vNPlusMoins.Name = "vNPlusMoins";
			this.vNPlusMoins.SelectionLength = 0;
			this.vNPlusMoins.SelectionStart = 0;
			this.vNPlusMoins.Size = new System.Drawing.Size(73, 21);
			this.vNPlusMoins.TabIndex = 2;
			this.vToolTip.SetToolTip(this.vNPlusMoins, "");
			this.vNPlusMoins.Value = new decimal(new int[]{0, 0, 0, 0});
			this.vNPlusMoins.ValueDouble = 0D;
			this.vNPlusMoins.ValueInt = 0;
			// 
			// vP100
			// 
			this.vP100.AutoSize = true;
			this.vP100.BackColor = System.Drawing.SystemColors.Control;
			this.vP100.Location = new System.Drawing.Point(6, 49);
			this.vP100.Name = "vP100";
			this.vP100.Size = new System.Drawing.Size(170, 17);
			this.vP100.TabIndex = 3;
			this.vP100.Text = "X % des données de référence";
			this.vToolTip.SetToolTip(this.vP100, "");
			this.vP100.UseVisualStyleBackColor = true;
			this.vP100.CheckedChanged += new System.EventHandler(this.vP100_CheckedChanged);
			// 
			// vPlusmoins
			// 
			this.vPlusmoins.AutoSize = true;
			this.vPlusmoins.BackColor = System.Drawing.SystemColors.Control;
			this.vPlusmoins.Location = new System.Drawing.Point(6, 26);
			this.vPlusmoins.Name = "vPlusmoins";
			this.vPlusmoins.Size = new System.Drawing.Size(111, 17);
			this.vPlusmoins.TabIndex = 1;
			this.vPlusmoins.Text = "Plus ou moins X %";
			this.vToolTip.SetToolTip(this.vPlusmoins, "");
			this.vPlusmoins.UseVisualStyleBackColor = true;
			this.vPlusmoins.CheckedChanged += new System.EventHandler(this.vPlusmoins_CheckedChanged);
			// 
			// vIndentique
			// 
			this.vIndentique.AutoSize = true;
			this.vIndentique.BackColor = System.Drawing.SystemColors.Control;
			this.vIndentique.Checked = true;
			this.vIndentique.Location = new System.Drawing.Point(6, 3);
			this.vIndentique.Name = "vIndentique";
			this.vIndentique.Size = new System.Drawing.Size(69, 17);
			this.vIndentique.TabIndex = 0;
			this.vIndentique.TabStop = true;
			this.vIndentique.Text = "Identique";
			this.vToolTip.SetToolTip(this.vIndentique, "");
			this.vIndentique.UseVisualStyleBackColor = true;
			this.vIndentique.CheckedChanged += new System.EventHandler(this.vIndentique_CheckedChanged);
			// 
			// vFiltre
			// 
			this.vFiltre.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.vFiltre.BackColor = System.Drawing.SystemColors.Control;
			this.vFiltre.ExtractComponent = this.frontPlan;
			this.vFiltre.Location = new System.Drawing.Point(0, 105);
			this.vFiltre.MinimumSize = new System.Drawing.Size(507, 205);
			this.vFiltre.Name = "vFiltre";
			this.vFiltre.QuarantaineDisabled = true;
			this.vFiltre.Size = new System.Drawing.Size(600, 205);
			this.vFiltre.TabIndex = 5;
			this.vToolTip.SetToolTip(this.vFiltre, "");
			// 
			// frontPlan
			// 
			this.frontPlan.IncludeQuarantineDatas = Filters.Extractor.Filters.QuarantineState.Exclude;
			this.frontPlan.Name_OwnedFilter = "";
			this.frontPlan.No_OwnedFilter = "";
			this.frontPlan.XMLFilter = "";
			// 
			// vLabel1
			// 
			this.vLabel1.AutoSize = true;
			this.vLabel1.BackColor = System.Drawing.SystemColors.Control;
			this.vLabel1.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabel1.Location = new System.Drawing.Point(3, 14);
			this.vLabel1.Name = "vLabel1";
			this.vLabel1.Size = new System.Drawing.Size(113, 13);
			this.vLabel1.TabIndex = 1;
			this.vLabel1.Text = "Données de référence";
			this.vToolTip.SetToolTip(this.vLabel1, "");
			// 
			// avTypeReport
			// 
			this.avTypeReport.BackColor_ligne1 = System.Drawing.Color.FromArgb(220, 232, 255);
			this.avTypeReport.BackColor_ligne2 = System.Drawing.SystemColors.Window;
			this.avTypeReport.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.avTypeReport.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.avTypeReport.DropDownWidth = 147;
			this.avTypeReport.Enumeration = "RepCommon.ListReport, RepCommon";
			this.avTypeReport.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
			this.avTypeReport.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
			this.avTypeReport.FormattingEnabled = true;
			this.avTypeReport.Location = new System.Drawing.Point(137, 11);
			this.avTypeReport.Name = "avTypeReport";
			this.avTypeReport.Size = new System.Drawing.Size(172, 21);
			this.avTypeReport.TabIndex = 0;
			this.vToolTip.SetToolTip(this.avTypeReport, "");
			// 
			// SaisieAuto
			// 
			this.AcceptButton = this.vOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.vAnnuler;
			this.ClientSize = new System.Drawing.Size(632, 389);
			this.Controls.Add(this.vTabControl1);
			this.Controls.Add(this.vOk);
			this.Controls.Add(this.vAnnuler);
			this.Name = "SaisieAuto";
			this.Text = "Saisie Automatique";
			this.vToolTip.SetToolTip(this, "");
			this.vTabControl1.ResumeLayout(false);
			this.vTabPage1.ResumeLayout(false);
			this.vTabPage1.PerformLayout();
			this.vGroupBox1.ResumeLayout(false);
			this.vGroupBox1.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
