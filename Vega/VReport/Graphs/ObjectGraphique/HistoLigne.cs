/*
 * Draws the statistics held in _Stat onto a Graphics in one of two layouts. The first is a grid of
 * pie charts, one per visible series. The second is a bar-and-line chart: each legend group gets a
 * column of side-by-side bars, line points join neighbouring groups, value scales sit on the left
 * and a series legend sits at the top right. In bar mode GenerationGraph must run before OnPaint,
 * because it fills _Legendes, _Echelle, _SerieEchelles and the two share maxima _P100MaxMax and
 * _P100MinMin, which place the zero line and size every bar. OnPaint works out the layout and
 * hands each group to PaintSerieLegend; both draw through PaintBar, the DrawBull shapes,
 * DrawCercle and _Part, whose gradients are placed by _CalculPoint and _PosPoint. Most drawn
 * elements also register a hover rectangle through AddToolTip in a private list, which becomes
 * ListInfoToolTips only when the paint completes.
 */
#region class

using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Text;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using VReport.Graphs.TypeDonnees;

#endregion

namespace VReport.Graphs.ObjectGraphique
{
	
	/// <summary>
	/// Overrides the AGraph members for drawing, sizing and persistence. The pixel fields below
	/// (_Distance 3, _Bord 1, _Legende 20, _TailleEchelle 60, _BarEchelle 50) are combined into
	/// positions by OnPaint, PaintSerieLegend and MinRegion.
	/// </summary>
	public class HistoLigne : AGraph
	{
		#region Attributes

		//Distance entre chaque composant
		private int _Distance = 3;
		//Biseau du block tableaux
		private int _Bord = 1;
		//Hauteur de la legend
		private int _Legende = 20;

		//Largeurs minimums d'un block
		private int _MinLargeurBar = 10;
		//Hauteur du block de l'echelle
		private int _TailleEchelle = 60;
		//Espace entre chaque légende de l'echelle
		private int _BarEchelle = 50;

		/// <summary>
		/// Le diametre du point sur les serie en point
		/// </summary>
		private int _EchellePoint = 4;
		/// <summary>
		/// Le diametre minimum du point sur les serie en point
		/// </summary>
		private int _MinPoint = 10;
		/// <summary>
		/// Le diametre max du point sur les serie en point
		/// </summary>
		private int _MaxPoint = 20;
		/// <summary>
		/// Les couleurs des blocks
		/// </summary>
		private Color[] _Colors = new Color[12];

		/// <summary>
		/// Dois afficher les renseignments ?
		/// </summary>
		private bool _AfficheLegende = true;
		/// <summary>
		/// Dois réaliser une coupure verticale entre les axes de donnees ?
		/// </summary>
		private bool _FondSeparateur = true;
		/// <summary>
		/// Liste des objets à afficher en tooltip
		/// </summary>
		private List<InfoToolTip> _ListInfoToolTips = new List<InfoToolTip>();
		/// <summary>
		/// Liste des objets à afficher en tooltip
		/// </summary>
		private List<InfoToolTip> _InterneListToolTip = new List<InfoToolTip>();
		/// <summary>
		/// Legend colone bool = true  (verticale); bool = false (horizontale)
		/// </summary>
		private bool _RetourLigne;
		/// <summary>
		/// Liste des legendes des axes
		/// </summary>
		private List<SerieLegende> _Legendes;
		/// <summary>
		/// La liste des echelles pour des series libellé
		/// </summary>
		private Dictionary<string, SerieEchelle> _Echelle;
		/// <summary>
		/// La liste des echelles de chaque serie
		/// </summary>
		private SerieEchelle[] _SerieEchelles;
		/// <summary>
		/// L'echelle est affichée ?
		/// </summary>
		private bool _AfficheEchelle;
		/// <summary>
		/// Le max si les representations +
		/// </summary>
		private decimal _P100MaxMax;
		/// <summary>
		/// Le max si les representations -
		/// </summary>
		private decimal _P100MinMin;
		/// <summary>
		/// angle de depart du camembert
		/// </summary>
		private int _Degres = 270;
		/// <summary>
		/// Affichage des point sur les lignes ?
		/// </summary>
		private bool _Poincon = true;
		/// <summary>
		/// Le camembert est affiché ?
		/// </summary>
		private bool _Camembert;

		private const int _CoefMarge = 8;
		#endregion

		#region Constructor

		/// <summary>
		/// The Stat goes to the base constructor, and the palette is copied right away, so _Colors
		/// holds the user colours before the first paint.
		/// </summary>
		public HistoLigne(IParamsValues UserParams, Stat Stat)
			: base(Stat)
		{
			//Recopie les couleurs de l'environement
			AffectColor(UserParams);
		}

		#endregion
		#region Attributes

		/// <summary>
		/// Angle de depart du camembert
		/// </summary>
		public override int Degres
		{
			get { return _Degres; }
			// Only the gradient highlights read this angle: bar shapes, line points and the shared
			// pie gradient. Pie slices in OnPaint always start at a fixed 270 degrees, whatever
			// value is set here.
			set { _Degres = value; }
		}
		/// <summary>
		/// Dessiné un point sur les lignes ?
		/// </summary>
		public bool Epingle
		{
			get { return _Poincon; }
			// When false, line-series points lose their circles, but the line segments and the
			// point tooltips are still produced.
			set { _Poincon = value; }
		}
		/// <summary>
		/// Le camembert est affiché ?
		/// </summary>
		public override bool Camembert
		{
			get { return _Camembert; }
			// Selects the pie layout in OnPaint and MinRegion. It is the only display flag that
			// SaveXML stores and LoadXML restores.
			set { _Camembert = value; }
		}
		/// <summary>
		/// Dessine le fond separateur entre les axes de donnees ?
		/// </summary>

		public bool FondSeparateur
		{
			get { return _FondSeparateur; }
			// When true, OnPaint fills each legend group's column with a gradient before any scale
			// line or bar is drawn, so everything else is painted on top of it.
			set { _FondSeparateur = value; }
		}
		/// <summary>
		/// Les ToolTip crees par le control
		/// </summary>
		public override List<InfoToolTip> ListInfoToolTips
		{
			// OnPaint assigns a brand new list here at its end, so a caller that kept the previous
			// list object keeps the old hover zones.
			get { return _ListInfoToolTips; }
		}
		#endregion

		/// <summary>
		/// Copie les couleurs de l'environement depuis le controle
		/// </summary>
		/// <param name="UserParams"> Parametres de couleurs utilisé pour la recopie</param>
		public override void AffectColor(IParamsValues UserParams)
		{
			// 12 Couleurs sont disponnibles
			_Colors[0] = UserParams.Graphs.Colors0;
			// Every colour lookup in this class takes its index modulo _Colors.Length, so a series
			// colour of 13 falls back on slot 1. A slot left unassigned would stay Color.Empty.
			_Colors[1] = UserParams.Graphs.Colors1;
			_Colors[2] = UserParams.Graphs.Colors2;
			_Colors[3] = UserParams.Graphs.Colors3;
			_Colors[4] = UserParams.Graphs.Colors4;
			_Colors[5] = UserParams.Graphs.Colors5;
			_Colors[6] = UserParams.Graphs.Colors6;
			_Colors[7] = UserParams.Graphs.Colors7;

			_Colors[8] = UserParams.Graphs.Colors8;
			_Colors[9] = UserParams.Graphs.Colors9;
			_Colors[10] = UserParams.Graphs.Colors10;
			_Colors[11] = UserParams.Graphs.Colors11;
		}

		/// <summary>
		/// Méthode executee par le control hote pour dessiner le graphique
		/// </summary>
		/// <param name="UserParams">Parametres de couleurs utilisé pour le dessin</param>
		/// <param name="Rectangle">Rectangle de dessins</param>
		/// <param name="Graphics">Objet de dessin</param>
		public override void OnPaint(IParamsValues UserParams, Rectangle Rectangle, Graphics Graphics)
		{
			// A fresh list is built on each paint. AddToolTip appends to it, and it replaces
			// _ListInfoToolTips only on the last line, so if drawing throws partway the previously
			// published zones stay in place.
			_InterneListToolTip = new List<InfoToolTip>();
			// Count of visible series. When it is zero neither branch runs, nothing is drawn and
			// the published tooltip list ends up empty.
			int NbrElt = _Stat.NbVisible;

			#region Param Form

			// These quality settings stay on the caller's Graphics after the method returns.
			Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
			Graphics.SmoothingMode = SmoothingMode.HighQuality;
			Graphics.CompositingQuality = CompositingQuality.HighQuality;
			// One StringFormat serves all labels of this method. Its Alignment switches between
			// Near, Far and Center from one DrawString to the next, so any new drawing must set
			// the alignment it needs itself.
			StringFormat format = new StringFormat();
			SolidBrush BrushEcriture = new SolidBrush(UserParams.Theme.ParamsCouleurEcriture);
			format.Trimming = StringTrimming.EllipsisCharacter;
			// With HotkeyPrefix.Show an ampersand in a label is not printed; it underlines the
			// following character instead.
			format.HotkeyPrefix = HotkeyPrefix.Show;
			format.LineAlignment = StringAlignment.Center;
			format.Alignment = StringAlignment.Far;
			// When _RetourLigne is false, labels stay on one line and overflow ends in an
			// ellipsis; when true, they may wrap inside their rectangle.
			if (!_RetourLigne)
			{
				format.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap;
			}
			else
			{
				format.FormatFlags = StringFormatFlags.FitBlackBox;
			}

			#endregion

			#region Camenbert

			// Pie mode: the visible series are laid out in a near-square grid, each cell holding
			// one pie, its side labels and a title strip.
			if (_Camembert && NbrElt != 0)
			{
				// Column count is the square root of the series count, rounded up: 5 series give
				// sqrt 2.236, so 3 columns, while 4 series give exactly 2 columns.
				int ColonneElt = (System.Math.Sqrt(NbrElt) != System.Math.Truncate(System.Math.Sqrt(NbrElt))) ? (int)System.Math.Truncate(System.Math.Sqrt(NbrElt)) + 1 : (int)System.Math.Max(System.Math.Truncate(System.Math.Sqrt(NbrElt)), 1);
				if (NbrElt == 1)
				{
					ColonneElt = 1;
				}
				// Row count is the series count divided by the columns, rounded up: 5 series over
				// 3 columns give 1.67, so 2 rows.
				int LigneElt = ((double)NbrElt / (double)ColonneElt == System.Math.Truncate((double)NbrElt / (double)ColonneElt)) ? (int)System.Math.Max(System.Math.Truncate((double)NbrElt / (double)ColonneElt), 1) : (int)System.Math.Truncate((double)NbrElt / (double)ColonneElt) + 1;
				// Integer division of the area by the grid can leave a few pixels unused at the
				// right and bottom edges.
				Size sizeelt = new Size(Rectangle.Width / ColonneElt, Rectangle.Height / LigneElt);
				int posX = Rectangle.X;
				int posY = Rectangle.Y;
				int Ligne = 1;
				// Carries the last label rectangle across slices and across series, so each new
				// label is tested only against the one placed just before it.
				Rectangle OldRectangle = new Rectangle(0, 0, 0, 0);
				//Affiche le camembert de chaque serie
				foreach (Serie Serie in _Stat.Series)
				{
					if (Serie.Visible)
					{
						int oldX = posX;
						int oldY = posY;
						// Pie area of the cell. It keeps 2 * _Legende (40 px) free on each side
						// for slice labels and _Legende (20 px) at the bottom for the title, so a
						// 300 x 200 cell yields a 220 x 180 area starting 40 px in.
						Rectangle Rectangle2 = new Rectangle(posX + _Legende * 2, posY, sizeelt.Width - _Legende * 4, sizeelt.Height - _Legende);
						// posX is advanced before the test below, so the wrap triggers for the
						// series whose cell would start at the right edge. With a width of 900 and
						// 3 columns of 300, series 4 is computed at X + 900, posX becomes X +
						// 1200, and the series is moved to the start of the next row.
						posX += sizeelt.Width;
						//Change de ligne ?
						if (posX > Rectangle.X + Rectangle.Width)
						{

							posX = Rectangle.X;
							posY += sizeelt.Height;
							Ligne++;
							// On reaching the last row, a partial row is shifted right by half the
							// width of the missing cells: 5 series in 3 columns leave 2, shifted
							// by (3 - 2) * 300 / 2 = 150 px. The shift is skipped when both the
							// column count and the leftover count are even, for example 4 columns
							// with 2 left.
							if (Ligne == LigneElt)
							{
								int LastElt = NbrElt % ColonneElt;
								if (LastElt != 0)
								{
									if ((ColonneElt % 2 != 0) || (LastElt % 2 != 0))
									{
										posX += (ColonneElt - LastElt) * sizeelt.Width / 2;
									}
								}
							}
							Rectangle2 = new Rectangle(posX + _Legende * 2, posY, sizeelt.Width - _Legende * 4, sizeelt.Height - _Legende);

							// oldX and oldY follow the moved cell, because the slice labels and
							// the title below are placed relative to them.
							oldX = posX;
							oldY = posY;
							posX += sizeelt.Width;
						}
						// Total is both the divisor for every slice sweep and the figure shown in
						// the title.
						decimal Total = Serie.Total();
						// GDI+ measures angles clockwise from the positive x axis, so 270 starts
						// the first slice at the top of the pie.
						float AngleStart = 270;
						// Slices are laid out in the order left by sorting and then reversing the
						// series. These calls act on the Serie object itself, not on a copy made
						// here.
						Serie.SortByValue();
						Serie.Reverse();
						// Slices are drawn one by one until their running sum Tot passes 75 % of
						// Total; later positive values are merged into one 'Autres' slice. With
						// values 50, 30, 15, 5 (Total 100, Max 75), 50 and 30 are drawn (Tot 80),
						// then 15 and 5 are merged into an 'Autres' of 20.
						decimal Max = Total - (Total / 4);
						decimal Tot = 0;
						int IndexEl = 0;
						StringBuilder AutresSB = new StringBuilder();
						decimal AutreValeur = 0;
						for (int CptEl = 0; CptEl < Serie.Count; CptEl++)
						{
							Donnee Donnee = Serie[CptEl];
							// Zero and negative values get no slice, no label and no tooltip.
							if (Donnee.Valeur > decimal.Zero)
							{
								string Info = string.Format("{0} : {1}", Stat.RetourneLegende(Donnee.Legende), Donnee.Valeur.ToString(Serie.FormatText));
								// IndexEl counts only the slices already drawn, while Serie.Count
								// counts every entry. The merge test compares the drawn-slice
								// count with the whole series length.
								if (Tot > Max && IndexEl + 1 < Serie.Count)
								{
									AutresSB.AppendLine(Info);
									AutreValeur += Donnee.Valeur;
								}
								else
								{										
									Tot += Donnee.Valeur;
									// The sweep is the value's share of 360 degrees: 30 out of 100
									// gives 108 degrees, ending at 378 when the slice starts at
									// 270.
									float AngleEnd = AngleStart + System.Convert.ToSingle(360 * Donnee.Valeur / Total);
									// Slice colours follow the slice rank IndexEl, not the series
									// colour, and wrap after twelve slices. _Part returns the pin
									// point where the label attaches.
									PointF posTexte = _Part(Graphics, _Colors[IndexEl % _Colors.Length], Rectangle2, AngleStart, AngleEnd);
									AngleStart = AngleEnd;
									IndexEl++;
									SizeF size = Graphics.MeasureString(Info, UserParams.Theme.ParamsFontEntete);
									Rectangle rectange;
									// A pin to the right of the pie centre gets left-aligned text
									// running to the cell's right edge. Otherwise the text is
									// right-aligned in the strip from the cell's left edge to 2 px
									// before the pin. Either way the rectangle is centred
									// vertically on the pin, using the measured text height.
									if (posTexte.X > Rectangle2.X + (Rectangle2.Width / 2))
									{
										format.Alignment = StringAlignment.Near;
										rectange = new Rectangle((int)posTexte.X + 2, (int)(posTexte.Y - (size.Height / 2)), (int)((oldX + sizeelt.Width) - posTexte.X - 2), (int)size.Height);
									}
									else
									{
										format.Alignment = StringAlignment.Far;
										rectange = new Rectangle(oldX, (int)(posTexte.Y - (size.Height / 2)), (int)(posTexte.X - 2 - oldX), (int)size.Height);
									}
									// Rectangle.Intersect yields Rectangle.Empty when the two
									// rectangles do not overlap. An overlapping label is not
									// drawn, yet its tooltip is still added and it becomes the new
									// reference rectangle.
									if (Rectangle.Intersect(rectange, OldRectangle) == Rectangle.Empty)
									{
										Graphics.DrawString(Info, UserParams.Theme.ParamsFontEntete, BrushEcriture, rectange, format);
									}
									OldRectangle = rectange;
									AddToolTip(rectange, Info);
								}
							}
						}

						// The merged remainder is drawn last, in the colour after the individual
						// slices. Only the translated word 'Autres' is drawn, while its tooltip
						// lists each merged entry on its own line.
						if (AutreValeur > 0)
						{
							float AngleEnd = AngleStart + System.Convert.ToSingle(360 * AutreValeur / Total);
							PointF posTexte = _Part(Graphics, _Colors[IndexEl % _Colors.Length], Rectangle2, AngleStart, AngleEnd);
							AngleStart = AngleEnd;
							IndexEl++;
							// The size is measured on the full multi-line list, so the label
							// rectangle is as tall as all merged lines and the single word sits
							// centred on the pin within it.
							SizeF size = Graphics.MeasureString(AutresSB.ToString(), UserParams.Theme.ParamsFontEntete);
							Rectangle rectange;
							if (posTexte.X > Rectangle2.X + (Rectangle2.Width / 2))
							{
								format.Alignment = StringAlignment.Near;
								rectange = new Rectangle((int)posTexte.X + 2, (int)(posTexte.Y - (size.Height / 2)), (int)((oldX + sizeelt.Width) - posTexte.X - 2), (int)size.Height);
							}
							else
							{
								format.Alignment = StringAlignment.Far;                             
								rectange = new Rectangle(oldX, (int)(posTexte.Y - (size.Height / 2)), (int)(posTexte.X - 2 - oldX), (int)size.Height);
							}
							if (Rectangle.Intersect(rectange, OldRectangle) == Rectangle.Empty)
							{
								Graphics.DrawString(LoadResources.LoadPack.Translate(@"Autres"), UserParams.Theme.ParamsFontEntete, BrushEcriture, rectange, format);
							}
							OldRectangle = rectange;
							AddToolTip(rectange, AutresSB.ToString());
						}

						// With a zero total, an outline circle is drawn where the pie would be,
						// squared and inset by one eighth of the height the same way _Part places
						// its slices.
						if (Total == 0)
						{
							Rectangle R2 = new Rectangle(Rectangle2.Location, Rectangle2.Size);
							int ecart = R2.Height / 8;
							if (R2.Width > R2.Height)
							{
								R2.X += (R2.Width - R2.Height) / 2;
								R2.Width = R2.Height;
							}
							else
							{
								R2.Y += (R2.Height - R2.Width) / 2;
								R2.Height = R2.Width;
							}

							// The inset circle is kept at least 1 px on each side, so a very small
							// cell still gives DrawArc a non-empty rectangle.
							RectangleF RectangleF = new RectangleF(R2.X + ecart, R2.Y + ecart, R2.Width - (ecart * 2), R2.Height - (ecart * 2));
							if (RectangleF.Width <= 0) RectangleF.Width = 1;
							if (RectangleF.Height <= 0) RectangleF.Height = 1;
							Color CouleurPen = Stat.HLS_Transform(_Colors[0], 40, -17);
							using (Pen PenArc = new Pen(CouleurPen))
							{
								Graphics.DrawArc(PenArc, RectangleF, 0, 360);
							}
						}

						// The title under the pie shows the name and the total. Its tooltip keeps
						// every further line of the series name and replaces only the first line
						// with this title.
						string titre = string.Format("{0} : {1}", Stat.RetourneLegende(Serie.Name), Total.ToString(Serie.FormatText));
						string[] Split = Serie.Name.Split('\n');
						Split[0] = titre;
						string Infor = "";
						foreach (string x in Split)
						{
							Infor += x + "\n";
						}
						// Infor always ends with the newline added in the loop, so its last
						// character is removed.
						if (Infor.Length > decimal.Zero)
						{
							Infor = Infor.Substring(0, Infor.Length - 1);
						}
						format.Alignment = StringAlignment.Center;
						// Title strip: the bottom _Legende pixels of the cell, inset by _Legende
						// on both sides.
						Rectangle Rectangle3 = new Rectangle(oldX + _Legende, oldY + sizeelt.Height - _Legende, sizeelt.Width - (_Legende * 2), _Legende);
						Graphics.DrawString(titre, UserParams.Theme.ParamsFontEntete, BrushEcriture, Rectangle3, format);
						AddToolTip(Rectangle3, Infor);
					}
				}

			}

			#endregion
			#region Bar

			else if (NbrElt != 0)
			{
				//Pen noire de contour et
				Pen PenNoir = new Pen(Color.Black);
				//Stylo gris pour dessiner les lignes des echelles
				Pen PenGray = new Pen(Color.LightGray);
				//Position, du dessin, Y du haut
				int PosHaut = Rectangle.Y + _Bord + _Legende;
				//Hauteur du dessin
				int HauteurMax = Rectangle.Height - ((_Bord * 2) + (_Legende * 2));
				//position X du dessin
				int PosDep = Rectangle.X + _Bord;
				//Largeur du dessin
				int Largueur = Rectangle.Width - (_Bord * 2);
				//position X du dessin des graphiques
				int PosGrapDeb = PosDep;
				// Each scale gets its own 60 px label column on the left: with two scales the plot
				// starts 120 px further right and is 120 px narrower. When scales are hidden, no
				// columns are reserved, but the scale loops below still run.
				if (_AfficheEchelle)
				{
					PosGrapDeb += (_TailleEchelle * _Echelle.Count);
					Largueur -= (_TailleEchelle * _Echelle.Count);
				}
				//Nombre de graphiques côte à côte
				int CoteACote = _Stat.NbCoteACote;
				// PosZero is the y pixel of the zero-value line. It comes from the largest
				// positive share _P100MaxMax and the largest negative share _P100MinMin computed
				// in GenerationGraph: no shares or only positives put it at the bottom, only
				// negatives put it at the top, and both split the height in proportion.
				int PosZero = 0;
				//Detection de l'axe de depart verticale. Depend des valuers negatives des colones
				if (_P100MaxMax == decimal.Zero && _P100MinMin == decimal.Zero)
				{
					PosZero = HauteurMax + PosHaut;
				}
				else if (_P100MaxMax == decimal.Zero)
				{
					PosZero = PosHaut;
				}
				else if (_P100MinMin == decimal.Zero)
				{
					PosZero = HauteurMax + PosHaut;
				}
				else
				{
					// Proportional split: with HauteurMax 400, PosHaut 21 and shares 0.8 and 0.5,
					// 0.8 * 400 / 1.3 = 246.15, rounded to 246, so the zero line lies at y 267.
					PosZero = System.Convert.ToInt32((_P100MaxMax * HauteurMax) / (_P100MaxMax + _P100MinMin)) + PosHaut;
				}
				//Largeur minimum pour chaque legend
				int LargueurGraph = 0;
				//Calcul largeur
				if (_Legendes.Count != 0)
				{
					// Bar width divides the plot between groups and side-by-side bars after
					// removing a 3 px gap around each bar. For 600 px, 4 groups and 2 bars per
					// group, (600 - 3*3*4) / 4 / 2 = 70 px, using integer division.
					LargueurGraph = (Largueur - (_Distance * (CoteACote + 1) * (_Legendes.Count))) / _Legendes.Count / CoteACote;
				}
				//Est elle inferieure a la minimum verouillé ?
				if (LargueurGraph < _MinLargeurBar)
				{
					// Because of the 10 px floor, with many groups the columns together can be
					// wider than the plot and extend past its right edge.
					LargueurGraph = _MinLargeurBar;
				}
				//Calcul de la largeur de chaque regroupement
				int LegendeLargueur = (LargueurGraph + _Distance) * CoteACote + _Distance;
				//Dessin du fond separateur
				int PosClect = PosGrapDeb;
				// In the example above, one group column is (70 + 3) * 2 + 3 = 149 px wide. One
				// gradient brush is built from the first column and reused; since columns are
				// exactly one brush width apart, the brush's default tiling repeats the same
				// white-to-gray sweep in every column.
				if (_FondSeparateur)
				{
					PosClect = PosGrapDeb;
					Brush Br = null;
					for (int CptFond = 0; CptFond < _Legendes.Count; CptFond++)
					{
						// Each background extends _Legende above and below the plot, so the group
						// labels and top values sit on it too.
						Rectangle Rectangle2 = new Rectangle(PosClect, PosHaut - _Legende, LegendeLargueur, HauteurMax + (_Legende * 2));
						if (Br == null)
						{
							Br = new LinearGradientBrush(Rectangle2, Color.White, Stat.HLS_Transform(Color.LightGray, 70, -17), 0, false);
						}
						Graphics.FillRectangle(Br, Rectangle2);
						PosClect += LegendeLargueur;
					}
					if (Br != null)
					{
						Br.Dispose();
					}
				}
				//Dessin de l'echelle
				int CptLeg = 0;
				// Above each scale column: the scale's name in the top strip, and a formatted 0 at
				// the zero line.
				if (_AfficheEchelle)
				{
					Rectangle Rectangle3;
					foreach (SerieEchelle SerieEchelle in _Echelle.Values)
					{
						Rectangle Rectangle2 = new Rectangle(PosDep + (CptLeg * _TailleEchelle), Rectangle.Y + _Bord, _TailleEchelle - _Distance, _Legende);
						format.Alignment = StringAlignment.Near;
						Graphics.DrawString(Stat.RetourneLegende(SerieEchelle.Name), UserParams.Theme.ParamsFontEntete, BrushEcriture, Rectangle2, format);
						AddToolTip(Rectangle2, SerieEchelle.Name);
						format.Alignment = StringAlignment.Far;
						Rectangle3 = new Rectangle(PosDep + (CptLeg * _TailleEchelle), PosZero - (_Legende / 2), _TailleEchelle - _Distance, _Legende);
						Graphics.DrawString(0.ToString(SerieEchelle.Format), UserParams.Theme.ParamsFontEntete, BrushEcriture, Rectangle3, format);
						AddToolTip(Rectangle3, 0.ToString(SerieEchelle.Format));
						CptLeg++;
					}
				}
				PosClect = PosGrapDeb;

				#region Ligne echelle

				if (_AfficheEchelle)
				{

					PosClect += _TailleEchelle;

				}
				PosClect = PosGrapDeb;
				//Haut dessin des traits d'echelle valeur d'echelle
				format.Alignment = StringAlignment.Far;
				////////////////axe par en haut
				int NbrEchelle = (PosZero - PosHaut) / _BarEchelle;
				// NbrEchelle is the number of 50 px gridlines that fit above the zero line. With
				// zero at y 267 and the top at 21, 246 / 50 = 4 lines, at 217, 167, 117 and 67; a
				// line closer than 15 px to the top is skipped.
				for (int CptEch = 1; CptEch <= NbrEchelle; CptEch++)
				{
					int PosEch = PosZero - (_BarEchelle * CptEch);
					if (PosEch >= PosHaut + (_Legende * 3 / 4))
					{
						string ToolTip = "";
						//Detection des echelles
						CptLeg = 0;
						foreach (SerieEchelle SerieEchelle in _Echelle.Values)
						{
							Rectangle Rectangle2 = new Rectangle(PosDep + (CptLeg * _TailleEchelle), PosEch - (_Legende / 2), _TailleEchelle - _Distance, _Legende);
							decimal SerieValeur = 0;
							if (SerieEchelle.Max > decimal.Zero && SerieEchelle.P100Plus > decimal.Zero)
							{
								// Gridline value for a scale with positive data. Max / P100Plus *
								// _P100MaxMax is the value at the top of the plot, scaled by the
								// line's pixel distance 50 * CptEch over the positive height. With
								// Max 1000, P100Plus 0.8, _P100MaxMax 0.8 and a 246 px height, the
								// first line reads 1000 * 50 / 246 = 203.25.
								SerieValeur = (((SerieEchelle.Max * CptEch) / NbrEchelle) / SerieEchelle.P100Plus) * _P100MaxMax * (_BarEchelle * NbrEchelle) / (PosZero - PosHaut);
							}
							else
							{
								// A scale without a positive maximum derives the value from Min
								// and the negative share 1 - P100Plus instead; when that share is
								// zero, the value stays 0.
								if (decimal.One - SerieEchelle.P100Plus != decimal.Zero)
									SerieValeur = (((SerieEchelle.Min * CptEch) / NbrEchelle) / (decimal.One - SerieEchelle.P100Plus)) * _P100MaxMax * (_BarEchelle * NbrEchelle) / (PosZero - PosHaut);
							}
							// With scales hidden the text is not drawn, but every value still goes
							// into the gridline tooltip and the gridline itself is drawn.
							if (_AfficheEchelle)
							{
								Graphics.DrawString(ValeurEchelle(SerieValeur, SerieEchelle.Format), UserParams.Theme.ParamsFontEntete, BrushEcriture, Rectangle2, format);
								AddToolTip(Rectangle2, string.Format("{0} : {1}", Stat.RetourneLegende(SerieEchelle.Name), SerieValeur.ToString(SerieEchelle.Format)));
							}
							CptLeg++;
							ToolTip += string.Format("{0} : {1}   ", Stat.RetourneLegende(SerieEchelle.Name), SerieValeur.ToString(SerieEchelle.Format));
						}
						// The gridline spans the plot width. Its tooltip is a 4 px band centred on
						// the line, listing each scale's value at that height.
						Graphics.DrawLine(PenGray, PosClect, PosEch, PosClect + Largueur, PosEch);
						AddToolTip(new Rectangle(PosClect, PosEch - 2, Largueur, 4), ToolTip);
					}
				}
				CptLeg = 0;
				//Valeurs sur les axes
				foreach (SerieEchelle SerieEchelle in _Echelle.Values)
				{
					// Top-edge labels show the value at PosHaut itself, using the same formula
					// without the gridline fraction: 1000 / 0.8 * 0.8 = 1000 in the example above.
					Rectangle Rectangle2 = new Rectangle(PosDep + (CptLeg * _TailleEchelle), Rectangle.Y + _Bord + _Legende - (_Legende / 3), _TailleEchelle - _Distance, _Legende);
					decimal SerieValeur = 0;
					if (SerieEchelle.Max > decimal.Zero && SerieEchelle.P100Plus > decimal.Zero)
					{
						SerieValeur = (SerieEchelle.Max / SerieEchelle.P100Plus) * _P100MaxMax;
					}
					else
					{
						if (decimal.One - SerieEchelle.P100Plus != decimal.Zero)
							SerieValeur = (SerieEchelle.Min / (decimal.One - SerieEchelle.P100Plus)) * _P100MaxMax;
					}
					if (_AfficheEchelle)
					{
						Graphics.DrawString(ValeurEchelle(SerieValeur, SerieEchelle.Format), UserParams.Theme.ParamsFontEntete, BrushEcriture, Rectangle2, format);
						AddToolTip(Rectangle2, string.Format("{0} : {1}", Stat.RetourneLegende(SerieEchelle.Name), SerieValeur.ToString(SerieEchelle.Format)));
					}
					CptLeg++;
				}
				////////////////axe par le bas
				NbrEchelle = ((PosHaut + HauteurMax) - PosZero) / _BarEchelle;
				// Gridlines below zero are counted over the distance to the plot bottom. With zero
				// at 267 and the bottom at 421, 154 / 50 = 3 candidates at 317, 367 and 417; 417
				// lies within 10 px of the bottom and is skipped.
				for (int CptEch = 1; CptEch <= NbrEchelle; CptEch++)
				{
					int PosEch = PosZero + (_BarEchelle * CptEch);
					if (PosEch <= PosHaut + HauteurMax - (_Legende / 2))
					{
						string ToolTip = "";
						CptLeg = 0;
						foreach (SerieEchelle SerieEchelle in _Echelle.Values)
						{
							Rectangle Rectangle2 = new Rectangle(PosDep + (CptLeg * _TailleEchelle), PosEch - (_Legende / 2), _TailleEchelle - _Distance, _Legende);
							decimal SerieValeur = 0;
							if (SerieEchelle.Min < decimal.Zero && decimal.One - SerieEchelle.P100Plus > decimal.Zero)
							{
								// Negative values scale Min / (1 - P100Plus) * _P100MinMin by the
								// pixel distance over the height below zero. With Min -500,
								// P100Plus 0.5, _P100MinMin 0.5 and a 154 px height, the first
								// line reads -500 * 50 / 154 = -162.34.
								SerieValeur = ((SerieEchelle.Min * CptEch / NbrEchelle) / (decimal.One - SerieEchelle.P100Plus)) * _P100MinMin * (_BarEchelle * NbrEchelle) / (PosHaut + HauteurMax - PosZero);
							}
							else
							{
								// Otherwise the label is derived from Max and P100Plus, scaled by
								// the negative share, and stays 0 when P100Plus is zero.
								if (SerieEchelle.P100Plus != decimal.Zero)
									SerieValeur = (SerieEchelle.Max * CptEch) / NbrEchelle / SerieEchelle.P100Plus * _P100MinMin * (_BarEchelle * NbrEchelle) / (PosHaut + HauteurMax - PosZero);
							}
							if (_AfficheEchelle)
							{
								Graphics.DrawString(ValeurEchelle(SerieValeur, SerieEchelle.Format), UserParams.Theme.ParamsFontEntete, BrushEcriture, Rectangle2, format);
								AddToolTip(Rectangle2, string.Format("{0} : {1}", Stat.RetourneLegende(SerieEchelle.Name), SerieValeur.ToString(SerieEchelle.Format)));
							}
							CptLeg++;
							ToolTip += string.Format("{0} : {1}   ", Stat.RetourneLegende(SerieEchelle.Name), SerieValeur.ToString(SerieEchelle.Format));
						}
						Graphics.DrawLine(PenGray, PosClect, PosEch, PosClect + Largueur, PosEch);
						AddToolTip(new Rectangle(PosClect, PosEch - 2, Largueur, 4), ToolTip);
					}
				}
				CptLeg = 0;
				foreach (SerieEchelle SerieEchelle in _Echelle.Values)
				{
					// Bottom-edge labels give the value at the plot's lower limit, for example
					// -500 / 0.5 * 0.5 = -500.
					Rectangle Rectangle2 = new Rectangle(PosDep + (CptLeg * _TailleEchelle), PosHaut + HauteurMax - (_Legende / 2), _TailleEchelle - _Distance, _Legende);
					decimal SerieValeur = 0;
					if (SerieEchelle.Min < decimal.Zero && decimal.One - SerieEchelle.P100Plus > decimal.Zero)
					{
						SerieValeur = (SerieEchelle.Min / (decimal.One - SerieEchelle.P100Plus)) * _P100MinMin;
					}
					else
					{
						if (SerieEchelle.P100Plus != decimal.Zero)
							SerieValeur = SerieEchelle.Max / SerieEchelle.P100Plus * _P100MinMin;
					}
					if (_AfficheEchelle)
					{
						Graphics.DrawString(ValeurEchelle(SerieValeur, SerieEchelle.Format), UserParams.Theme.ParamsFontEntete, BrushEcriture, Rectangle2, format);
						AddToolTip(Rectangle2, string.Format("{0} : {1}", Stat.RetourneLegende(SerieEchelle.Name), SerieValeur.ToString(SerieEchelle.Format)));
					}
					CptLeg++;
				}
				//dessin des traits d'echelle valeur 0
				Graphics.DrawLine(PenNoir, PosClect, PosZero, PosClect + Largueur - 1, PosZero);
				// The black zero line just drawn spans the plot width less one pixel. Its tooltip
				// band lists a formatted 0 for every scale.
				string ToolTipLg = "";
				foreach (SerieEchelle SerieEchelle in _Echelle.Values)
				{
					ToolTipLg += string.Format("{0} : {1}   ", Stat.RetourneLegende(SerieEchelle.Name), 0.ToString(SerieEchelle.Format));
				}
				AddToolTip(new Rectangle(PosClect, PosZero - 2, Largueur, 4), ToolTipLg);
				//Dessin axe  horizontal verticale
				Graphics.DrawLine(PenNoir, PosClect, PosHaut - _Legende, PosClect, PosHaut + HauteurMax + (_Legende - 1));
				#endregion

				// The vertical axis drawn just before runs from the top label strip to the bottom
				// one, reaching _Legende beyond each edge of the plot.
				PosClect = PosGrapDeb;

				//Affichage des groupes côtes à côtes
				int Cpt = 0;
				// Before painting, each group is linked to the groups on either side.
				// PaintSerieLegend draws line segments back to SeriePrecedante and closes the last
				// point when SerieSuivante is null. The links are written onto the SerieLegende
				// objects themselves on every paint.
				foreach (SerieLegende SerieGrp in _Legendes)
				{
					if (Cpt > 0)
					{
						SerieGrp.SeriePrecedante = _Legendes[Cpt - 1];
					}
					if (Cpt + 1 < _Legendes.Count)
					{
						SerieGrp.SerieSuivante = _Legendes[Cpt + 1];
					}
					// PosClect is passed by reference and advanced by one group width per call,
					// which moves the next group to the right. Groups are painted left to right,
					// so a segment drawn by one group passes over the bars of the group before it.
					PaintSerieLegend(UserParams, Graphics, SerieGrp, ref PosClect, PosHaut, PosZero, HauteurMax, LegendeLargueur, CoteACote);
					Cpt++;
				}
				///////////////dessin de la legend
				if (_AfficheLegende)
				{
					// Legend box, bar mode only: the widest 'name : total' text among the visible
					// series fixes its width.
					PosClect = PosGrapDeb;
					int MaxLg = 0;
					foreach (Serie Srie in _Stat.Series)
					{
						if (Srie.Visible)
						{
							string Texte = string.Format("{0} : {1}", Stat.RetourneLegende(Srie.Name), Srie.Total().ToString(Srie.FormatText));
							SizeF Size = Graphics.MeasureString(Texte, UserParams.Theme.ParamsFontEntete);
							if (MaxLg < Size.Width)
							{
								MaxLg = (int)Size.Width;
							}
						}
					}
					// The legend column is right-aligned to the plot. With Largueur 600 and a
					// widest text of 120 px, it starts at PosGrapDeb + 600 - 120 - 9 - 20 =
					// PosGrapDeb + 451.
					PosClect = PosClect - MaxLg + Largueur - _Distance * 3 - _Legende;
					Rectangle TitreRect = new Rectangle(PosClect, Rectangle.Y + _Bord, MaxLg + _Distance * 2 + _Legende, _Legende * NbrElt + _Distance * 2);
					int LargeurDescription = Largueur - _Distance * 3 + _Legende;

					// Dessin des descriptions de series
					int NbrSerie = 0;
					foreach (Serie Srie in _Stat.Series)
					{
						if (Srie.Visible)
						{
							string Texte = string.Format("{0} : {1}", Stat.RetourneLegende(Srie.Name), Srie.Total().ToString(Srie.FormatText));
							string[] Split = Srie.Name.Split('\n');
							Split[0] = Texte;
							string Infor = "";
							foreach (string x in Split)
							{
								Infor += x + "\n";
							}
							if (Infor.Length > decimal.Zero)
							{
								Infor = Infor.Substring(0, Infor.Length - 1);
							}
							// Each visible series gets one row _Legende high. Its swatch is a 14
							// px square (_Legende - 2 * _Distance) in the series colour, and both
							// swatch and text carry the multi-line series tooltip.
							Rectangle Rectangle2 = new Rectangle(PosClect + _Distance, Rectangle.Y + _Bord + (_Distance * 2) + (NbrSerie * _Legende), _Legende - (_Distance * 2), _Legende - (_Distance * 2));
							DrawBull(Graphics, _Colors[Srie.Couleur % _Colors.Length], Stat.HLS_Transform(_Colors[Srie.Couleur % _Colors.Length], 40, -17), Stat.HLS_Transform(_Colors[Srie.Couleur % _Colors.Length], 90, -17), Rectangle2);
							AddToolTip(Rectangle2, Infor);

							format.Alignment = StringAlignment.Near;
							Rectangle2 = new Rectangle(PosClect + _Legende, Rectangle.Y + _Bord + _Distance + (NbrSerie * _Legende), LargeurDescription - _Legende - _Distance, _Legende);
							Graphics.DrawString(Texte, UserParams.Theme.ParamsFontEntete, BrushEcriture, Rectangle2, format);
							AddToolTip(Rectangle2, Infor);
							NbrSerie++;
						}
					}
				}
				// The pens exist only in the bar branch, so they are released here rather than
				// with the shared objects below.
				PenNoir.Dispose();
				PenGray.Dispose();
			}

			#endregion
			format.Dispose();
			BrushEcriture.Dispose();
			// Publishing the finished list replaces all hover zones in a single assignment.
			_ListInfoToolTips = _InterneListToolTip;
		}

		/// <summary>
		/// Retourne la valeur abbregée
		/// </summary>
		private string ValeurEchelle(decimal valeur, string format)
		{
			// Shortens scale labels to at most six characters in steps: full format, then whole
			// number, then thousands with one decimal and 'k', then whole millions with 'M'. With
			// format 0.00, 12345.67 becomes 12345, 1234567 becomes 1234.6k and 123456789 becomes
			// 123.0M; the decimal separator comes from the current culture.
			string Val = valeur.ToString(format);
			if (Val.Length > 6) // Va passer en k
			{
				// Replace changes only formats that literally contain '.00'; any other format is
				// reused as it is.
				Val = System.Math.Truncate(valeur).ToString(format.Replace(@".00", "")); ;
				if (Val.Length > 6)
				{
					Val = System.Math.Round(valeur / 1000, 1).ToString(format.Replace(@".00", ".0"));
					if (Val.Length > 6) // va passer en m
					{
						Val = System.Math.Truncate(valeur / 1000000).ToString(format.Replace(@".00", @".0"));
						Val = InsertInge(Val, "M");
					}
					else
					{
						Val = InsertInge(Val, "k");
					}
				}
			}
			return Val;
		}
		private string InsertInge(string Chaine, string lettrage)
		{
			// Inserts the unit letter before the last space, so a value followed by a space and a
			// suffix, such as '12.5 %', becomes '12.5k %'. Without a space the letter is appended.
			// The loop stops at index 1, so a string whose only space is its first character comes
			// back unchanged.
			if (Chaine.IndexOf(' ') >= 0)
			{
				for (int i = Chaine.Length - 1; i > 0; i--)
				{
					if (Chaine[i] == ' ')
					{
						Chaine = Chaine.Substring(0, i) + lettrage + ((Chaine.Length - i) > 0 ? Chaine.Substring(i, Chaine.Length - i) : "");
						break;
					}
				}
			}
			else
				Chaine += lettrage;
			return Chaine;
		}

		/// <summary>
		/// Affiche une serie de données
		/// </summary>
		/// <param name="UserParams">parametres du form hote</param>
		/// <param name="Graphics">Objet de dessin hote</param>
		/// <param name="SerieLegende">Groupe de donnees : Serie d'abcisse de l'axe des X</param>
		/// <param name="PosX">Position dans l'axe des X (sera changé en retour)</param>
		/// <param name="PosY">Position dans l'axe des Y (non changé en retour)</param>
		/// <param name="PosZero">Position de l'axe zero dans l'axe des Y</param>
		/// <param name="HeauteurMax">Hauteurs maximum du dessin -> pour les sacles min et max</param>
		/// <param name="Largueur">Largeur de la couche reservee a ce groupe de donnees</param>
		/// <param name="CoteACote">Nombre de graph côtes à côte</param>
		private void PaintSerieLegend(IParamsValues UserParams, Graphics Graphics, SerieLegende SerieLegende
		, ref int PosX, int PosY, int PosZero
		, int HeauteurMax, int Largueur, int CoteACote)
		{
			//Largeur de chaque graph de donnees dans sa couche
			int LargueurData = System.Convert.ToInt32((Largueur - ((CoteACote + 1) * _Distance)) / CoteACote);
			//sauvegarde le PosX precedemment
			int SauveX = PosX, Cpt = 0;
			#region Dessin de chaque serie
			// LargueurData, computed above, recovers the bar width from the group width: (149 - 9)
			// / 2 = 70, matching OnPaint. The same index CptSerie reads Valeurs, Series and
			// _SerieEchelles, and GenerationGraph fills the last by position in _Stat.Series, so
			// all three must follow that order.
			for (int CptSerie = 0; CptSerie < SerieLegende.Valeurs.Length; CptSerie++)
			{
				// Only visible bar series are drawn in this first pass. Cpt advances for each of
				// them even when the value is zero, so a zero value leaves its slot empty instead
				// of shifting later bars left.
				if (SerieLegende.Series[CptSerie] != null && SerieLegende.Series[CptSerie].TypeGraph == TypeGraphSerie.Bar && SerieLegende.Series[CptSerie].Visible)
				{
					if (SerieLegende.Valeurs[CptSerie] != decimal.Zero)
					{
						int HeauteurData = 0;
						if (_SerieEchelles[CptSerie].Delta != decimal.Zero)
						{
							// Bar height is the value relative to the scale's Delta, mapped onto
							// the height shared by both shares. With HauteurMax 400, value 500,
							// Delta 1000 and shares summing to 1.3, 400 * 0.5 / 1.3 = 153.8,
							// rounded to 154 px. A zero Delta leaves the height at 0.
							HeauteurData = System.Convert.ToInt32(((HeauteurMax * (SerieLegende.Valeurs[CptSerie] / _SerieEchelles[CptSerie].Delta)) / (_P100MaxMax + _P100MinMin)));
						}
						Rectangle Rectangle;
						// Positive heights grow up from the zero line; negative ones start at it
						// and extend down by the absolute height.
						if (HeauteurData > 0)
						{
							Rectangle = new Rectangle(PosX + _Distance + (Cpt * (LargueurData + _Distance)), PosZero - HeauteurData, LargueurData, HeauteurData);
						}
						else
						{
							Rectangle = new Rectangle(PosX + _Distance + (Cpt * (LargueurData + _Distance)), PosZero, LargueurData, -HeauteurData);
						}
						// Zero-height bars are not painted, but their tooltip is still registered.
						if (Rectangle.Height > 0 && Rectangle.Width > 0)
						{
							PaintBar(Graphics, Rectangle, _Colors[SerieLegende.Series[CptSerie].Couleur % _Colors.Length], (HeauteurData > 0));
						}
						AddToolTip(Rectangle, string.Format("{0} : {1}", 
							Stat.RetourneLegende(SerieLegende.Series[CptSerie].Name),
							SerieLegende.Valeurs[CptSerie].ToString(SerieLegende.Series[CptSerie].FormatText)));
					}
					Cpt++;
				}
			}
			// The caller's position moves one group width to the right. SauveX keeps the group's
			// left edge for the points and the label below.
			PosX = PosX + Largueur;
			int SauveX2 = SauveX;
			//Dessin de chaque point
			for (int CptSerie = 0; CptSerie < SerieLegende.Valeurs.Length; CptSerie++)
			{
				// Second pass for visible line series. It runs after the bars, so lines and points
				// are drawn over them.
				if (SerieLegende.Series[CptSerie] != null && SerieLegende.Series[CptSerie].TypeGraph == TypeGraphSerie.Ligne && SerieLegende.Series[CptSerie].Visible)
				{
					// Point diameter is a quarter of the bar width, clamped to 10..20 px: 70 / 4 =
					// 17.
					int Pt = LargueurData / _EchellePoint;
					//calcul min max du diamettre de point
					if (Pt < _MinPoint)
					{
						Pt = _MinPoint;
					}
					if (Pt > _MaxPoint)
					{
						Pt = _MaxPoint;
					}
					Color Coul = _Colors[SerieLegende.Series[CptSerie].Couleur % _Colors.Length];
					// With a previous group, the segment joins this group's centre to SauveX2 -
					// Largueur / 2, which is the previous group's centre because groups are
					// exactly Largueur apart. The circle and tooltip drawn here belong to the
					// previous group's value. The current value gets its circle from the next
					// group, or just below when there is no next group.
					if (SerieLegende.SeriePrecedante != null)
					{
						int HeauteurData = 0;
						if (_SerieEchelles[CptSerie].Delta != decimal.Zero)
						{
							HeauteurData = System.Convert.ToInt32(((HeauteurMax * (SerieLegende.Valeurs[CptSerie] / _SerieEchelles[CptSerie].Delta)) / (_P100MaxMax + _P100MinMin)));
						}
							
						int PTXC = SauveX2 + (Largueur / 2);
						int PTYC = PosZero - HeauteurData;

						HeauteurData = 0;
						if (_SerieEchelles[CptSerie].Delta != decimal.Zero)
						{
							HeauteurData = System.Convert.ToInt32(((HeauteurMax * (SerieLegende.SeriePrecedante.Valeurs[CptSerie] / _SerieEchelles[CptSerie].Delta)) / (_P100MaxMax + _P100MinMin)));
						}

						int PTXP = SauveX2 - (Largueur / 2);
						int PTYP = PosZero - HeauteurData;
						using (Pen PenLigne = new Pen(Coul, 2))
						{
							Graphics.DrawLine(PenLigne, PTXC, PTYC, PTXP, PTYP);
						}
						Rectangle Rectangle = new Rectangle(PTXP - (Pt / 2), PTYP - (Pt / 2), Pt, Pt);
						// A zero value still gets its segment, which drops to the zero line, and
						// its tooltip, but no circle.
						if (SerieLegende.SeriePrecedante.Valeurs[CptSerie] != decimal.Zero && _Poincon)
						{
							DrawCercle(Graphics, Coul, Stat.HLS_Transform(Coul, 40, -17), Stat.HLS_Transform(Coul, 90, -17), Rectangle);
						}
						AddToolTip(Rectangle, string.Format("{0} : {1}",
							Stat.RetourneLegende(SerieLegende.Series[CptSerie].Name),
							SerieLegende.SeriePrecedante.Valeurs[CptSerie].ToString(SerieLegende.Series[CptSerie].FormatText)));
						if (SerieLegende.SerieSuivante == null)
						{
							Rectangle = new Rectangle(PTXC - (Pt / 2), PTYC - (Pt / 2), Pt, Pt);
							if (SerieLegende.Valeurs[CptSerie] != decimal.Zero && _Poincon)
							{
								DrawCercle(Graphics, Coul, Stat.HLS_Transform(Coul, 40, -17), Stat.HLS_Transform(Coul, 90, -17), Rectangle);
							}
							AddToolTip(Rectangle, string.Format("{0} : {1}",
								Stat.RetourneLegende(SerieLegende.Series[CptSerie].Name),
								SerieLegende.Valeurs[CptSerie].ToString(SerieLegende.Series[CptSerie].FormatText)));
						}
					}
					else
					{
						// A group with no previous neighbour draws its point only when it is also
						// the last group; otherwise the next group draws it.
						if (SerieLegende.SerieSuivante == null)
						{
							int HeauteurData = 0;
							if (_SerieEchelles[CptSerie].Delta != decimal.Zero)
							{
								HeauteurData = System.Convert.ToInt32(((HeauteurMax * (SerieLegende.Valeurs[CptSerie] / _SerieEchelles[CptSerie].Delta)) / (_P100MaxMax + _P100MinMin)));
							}

							int PTX = SauveX2 + (Largueur / 2);
							int PTY = PosZero - HeauteurData;
							Rectangle Rectangle = new Rectangle(PTX - (Pt / 2), PTY - (Pt / 2), Pt, Pt);
							if (SerieLegende.Valeurs[CptSerie] != decimal.Zero && _Poincon)
							{
								DrawCercle(Graphics, Coul, Stat.HLS_Transform(Coul, 40, -17), Stat.HLS_Transform(Coul, 90, -17), Rectangle);
							}
							AddToolTip(Rectangle, string.Format("{0} : {1}",
								Stat.RetourneLegende(SerieLegende.Series[CptSerie].Name),
								SerieLegende.Valeurs[CptSerie].ToString(SerieLegende.Series[CptSerie].FormatText)));
						}
					}
				}
			}

			#endregion
			#region Dessin axe des X
			// The group label uses its own centred StringFormat and brush, created and released on
			// each call.
			StringFormat format = new StringFormat();
			SolidBrush BrushEcriture = new SolidBrush(UserParams.Theme.ParamsCouleurEcriture);
			format.Trimming = StringTrimming.EllipsisCharacter;
			format.HotkeyPrefix = HotkeyPrefix.Show;
			format.LineAlignment = StringAlignment.Center;
			format.Alignment = StringAlignment.Center;
			if (!_RetourLigne)
			{
				format.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap;
			}
			else
			{
				format.FormatFlags = StringFormatFlags.FitBlackBox;
			}
			// The label strip starts at PosY + HeauteurMax, the bottom edge of the plot. It is
			// _Legende high and inset by _Distance on both sides.
			Rectangle Rectangle2 = new Rectangle(SauveX + _Distance, PosY + HeauteurMax, Largueur - (_Distance * 2), _Legende);
			Graphics.DrawString(Stat.RetourneLegende(SerieLegende.Legende), UserParams.Theme.ParamsFontEntete, BrushEcriture, Rectangle2, format);
			AddToolTip(Rectangle2, SerieLegende.Legende);
			format.Dispose();
			BrushEcriture.Dispose();
			#endregion
		}
		/// <summary>
		/// Dessin d'une colone
		/// </summary>
		/// <param name="Graphics">Objet hote de dessin</param>
		/// <param name="Rectangle">Rectangle de la zone du dessin de la colone</param>
		/// <param name="Color">Contour et couleur de fond de la colone</param>
		private void PaintBar(Graphics Graphics, Rectangle Rectangle, Color Color, bool Plus)
		{
			// Any exception from drawing a bar is discarded; that bar is then missing while the
			// rest of the chart goes on.
			try
			{
				if (Plus)
				{
					// Positive bars use the shape with rounded top corners and a flat base resting
					// on the zero line.
					DrawBullP(Graphics, Color, Stat.HLS_Transform(Color, 40, -17), Stat.HLS_Transform(Color, 90, -17), Rectangle);
				}
				else
				{
					// Negative bars use the shape with a flat top and rounded bottom corners. It
					// is moved down 1 px so its top edge sits below the zero line.
					DrawBullM(Graphics, Color, Stat.HLS_Transform(Color, 40, -17), Stat.HLS_Transform(Color, 90, -17), new Rectangle(Rectangle.X, Rectangle.Y + 1, Rectangle.Width, Rectangle.Height));
				}
			}
			catch { }
		}
		/// <summary>
		/// Dessine la zone
		/// </summary>
		/// <param name="limite">Zone du dessin et deuxieme argument (optionnel) si un clip doit être imposé</param>
		private void DrawBull(Graphics g, Color Contour, Color fond1, Color fond2, params Rectangle[] limite)
		{
			// limite[0] is the shape, and an optional limite[1] becomes the clip. The caller's
			// clip is read first and put back at the end.
			Pen Pen = new Pen(Contour);
			Region Clip = g.Clip;
			if (limite.Length > 1)
			{
				g.SetClip(limite[1]);
			}
			Rectangle Rectangle = limite[0];
			// Corner radius is a fifth of the width, at least 2 px and never more than the height:
			// a 70 x 154 bar gets 14, a 70 x 10 bar gets 10.
			int Biau = Rectangle.Width / 5;
			if (Biau < 2)
			{
				//angle minimum
				Biau = 2;
			}
			if (Biau > System.Math.Abs(Rectangle.Height))
			{
				//angle maximum
				Biau = System.Math.Abs(Rectangle.Height);
			}
			GraphicsPath sp = new GraphicsPath();
			// The path runs around a rectangle with four quarter-circle corners of diameter 2 *
			// Biau, kept one pixel inside the right and bottom edges.
			sp.AddLine(Rectangle.X, Rectangle.Y + Biau, Rectangle.X, Rectangle.Y + Rectangle.Height - Biau - 1);
			sp.AddArc(Rectangle.X, Rectangle.Y + Rectangle.Height - ((Biau * 2) + 1), Biau * 2, Biau * 2, 180, -90);
			sp.AddLine(Rectangle.X + Biau, Rectangle.Y + Rectangle.Height - 1, Rectangle.X + Rectangle.Width - Biau - 1, Rectangle.Y + Rectangle.Height - 1);
			sp.AddArc(Rectangle.X + Rectangle.Width - ((Biau * 2) + 1), Rectangle.Y + Rectangle.Height - ((Biau * 2) + 1), Biau * 2, Biau * 2, -270, -90);
			sp.AddLine(Rectangle.X + Rectangle.Width - 1, Rectangle.Y + Rectangle.Height - Biau - 1, Rectangle.X + Rectangle.Width - 1, Rectangle.Y + Biau);
			sp.AddArc(Rectangle.X + Rectangle.Width - ((Biau * 2) + 1), Rectangle.Y, Biau * 2, Biau * 2, 0, -90);
			sp.AddLine(Rectangle.X + Rectangle.Width - Biau - 1, Rectangle.Y, Rectangle.X + Biau, Rectangle.Y);
			sp.AddArc(Rectangle.X, Rectangle.Y, Biau * 2, Biau * 2, -90, -90);

			PathGradientBrush TheBrush = new PathGradientBrush(sp);
			TheBrush.CenterColor = fond1;
			float MonoX = Rectangle.Width / 2 + 1;
			float MonoY = Rectangle.Height / 2 + 1;
			// The gradient centre lies 3/4 of the half-size from the centre, in the direction
			// _Degres. With 270 it lies above the centre: a 70 x 154 shape gets its highlight 58.5
			// px above centre (78 * 3 / 4).
			TheBrush.CenterPoint = _PosPoint(_CalculPoint(_Degres, (MonoX * 3) / 4, (MonoY * 3) / 4), Rectangle);
			Color[] colors = { fond2 };
			TheBrush.SurroundColors = colors;
			g.FillPath(TheBrush, sp);
			// The outline repeats the path segments one by one with the contour pen, drawn over
			// the fill.
			g.DrawLine(Pen, Rectangle.X, Rectangle.Y + Biau, Rectangle.X, Rectangle.Y + Rectangle.Height - Biau - 1);
			g.DrawArc(Pen, Rectangle.X, Rectangle.Y + Rectangle.Height - ((Biau * 2) + 1), Biau * 2, Biau * 2, 180, -90);
			g.DrawLine(Pen, Rectangle.X + Biau, Rectangle.Y + Rectangle.Height - 1, Rectangle.X + Rectangle.Width - Biau - 1, Rectangle.Y + Rectangle.Height - 1);
			g.DrawArc(Pen, Rectangle.X + Rectangle.Width - ((Biau * 2) + 1), Rectangle.Y + Rectangle.Height - ((Biau * 2) + 1), Biau * 2, Biau * 2, -270, -90);
			g.DrawLine(Pen, Rectangle.X + Rectangle.Width - 1, Rectangle.Y + Rectangle.Height - Biau - 1, Rectangle.X + Rectangle.Width - 1, Rectangle.Y + Biau);
			g.DrawArc(Pen, Rectangle.X + Rectangle.Width - ((Biau * 2) + 1), Rectangle.Y, Biau * 2, Biau * 2, 0, -90);
			g.DrawLine(Pen, Rectangle.X + Rectangle.Width - Biau - 1, Rectangle.Y, Rectangle.X + Biau, Rectangle.Y);
			g.DrawArc(Pen, Rectangle.X, Rectangle.Y, Biau * 2, Biau * 2, -90, -90);
			g.Clip = Clip;
			Clip.Dispose();
			TheBrush.Dispose();
			sp.Dispose();
			Pen.Dispose();
		}
		/// <summary>
		/// Dessine la zone petit haut et droit plat
		/// </summary>
		/// <param name="limite">Zone du dessin et deuxieme argument (optionnel) si un clip doit être imposé</param>
		private void DrawBullP(Graphics g, Color Contour, Color fond1, Color fond2, params Rectangle[] limite)
		{
			Pen Pen = new Pen(Contour);
			Region Clip = g.Clip;
			if (limite.Length > 1)
			{
				g.SetClip(limite[1]);
			}
			Rectangle Rectangle = limite[0];
			int Biau = Rectangle.Width / 5;
			if (Biau < 2)
			{
				//angle minimum
				Biau = 2;
			}
			if (Biau > System.Math.Abs(Rectangle.Height))
			{
				//angle maximum
				Biau = System.Math.Abs(Rectangle.Height);
			}
			// Same clip handling and radius rules as DrawBull. The path goes down the left edge,
			// along a flat bottom, up the right edge, then through rounded top-right and top-left
			// corners.
			GraphicsPath sp = new GraphicsPath();
			sp.AddLine(Rectangle.X, Rectangle.Y + Biau, Rectangle.X, Rectangle.Y + Rectangle.Height - Biau - 1);
			sp.AddLine(Rectangle.X, Rectangle.Y + Rectangle.Height - 1, Rectangle.X + Rectangle.Width - 1, Rectangle.Y + Rectangle.Height - 1);
			sp.AddLine(Rectangle.X + Rectangle.Width - 1, Rectangle.Y + Rectangle.Height - 1, Rectangle.X + Rectangle.Width - 1, Rectangle.Y + Biau);
			sp.AddArc(Rectangle.X + Rectangle.Width - ((Biau * 2) + 1), Rectangle.Y, Biau * 2, Biau * 2, 0, -90);
			sp.AddLine(Rectangle.X + Rectangle.Width - Biau - 1, Rectangle.Y, Rectangle.X + Biau, Rectangle.Y);
			sp.AddArc(Rectangle.X, Rectangle.Y, Biau * 2, Biau * 2, -90, -90);
			PathGradientBrush TheBrush = new PathGradientBrush(sp);
			TheBrush.CenterColor = fond1;
			float MonoX = Rectangle.Width / 2 + 1;
			float MonoY = Rectangle.Height / 2 + 1;
			TheBrush.CenterPoint = _PosPoint(_CalculPoint(_Degres, (MonoX * 3) / 4, (MonoY * 3) / 4), Rectangle);
			Color[] colors = { fond2 };
			TheBrush.SurroundColors = colors;
			g.FillPath(TheBrush, sp);

			g.DrawLine(Pen, Rectangle.X, Rectangle.Y + Biau, Rectangle.X, Rectangle.Y + Rectangle.Height - 1);
			g.DrawLine(Pen, Rectangle.X, Rectangle.Y + Rectangle.Height - 1, Rectangle.X + Rectangle.Width - 1, Rectangle.Y + Rectangle.Height - 1);
			g.DrawLine(Pen, Rectangle.X + Rectangle.Width - 1, Rectangle.Y + Rectangle.Height - 1, Rectangle.X + Rectangle.Width - 1, Rectangle.Y + Biau);
			g.DrawArc(Pen, Rectangle.X + Rectangle.Width - ((Biau * 2) + 1), Rectangle.Y, Biau * 2, Biau * 2, 0, -90);
			g.DrawLine(Pen, Rectangle.X + Rectangle.Width - Biau - 1, Rectangle.Y, Rectangle.X + Biau, Rectangle.Y);
			g.DrawArc(Pen, Rectangle.X, Rectangle.Y, Biau * 2, Biau * 2, -90, -90);
			g.Clip = Clip;
			Clip.Dispose();
			TheBrush.Dispose();
			sp.Dispose();
			Pen.Dispose();
		}
		/// <summary>
		/// Dessine la zone petit bas et haut plat
		/// </summary>
		/// <param name="limite">Zone du dessin et deuxieme argument (optionnel) si un clip doit être imposé</param>
		private void DrawBullM(Graphics g, Color Contour, Color fond1, Color fond2, params Rectangle[] limite)
		{
			Pen Pen = new Pen(Contour);
			Region Clip = g.Clip;
			if (limite.Length > 1)
			{
				g.SetClip(limite[1]);
			}
			Rectangle Rectangle = limite[0];
			int Biau = Rectangle.Width / 5;
			if (Biau < 2)
			{
				//angle minimum
				Biau = 2;
			}
			if (Biau > System.Math.Abs(Rectangle.Height))
			{
				//angle maximum
				Biau = System.Math.Abs(Rectangle.Height);
			}
			// Mirror of DrawBullP: a flat top edge with rounded bottom-left and bottom-right
			// corners.
			GraphicsPath sp = new GraphicsPath();
			sp.AddLine(Rectangle.X, Rectangle.Y, Rectangle.X, Rectangle.Y + Rectangle.Height - Biau - 1);
			sp.AddArc(Rectangle.X, Rectangle.Y + Rectangle.Height - ((Biau * 2) + 1), Biau * 2, Biau * 2, 180, -90);
			sp.AddLine(Rectangle.X + Biau, Rectangle.Y + Rectangle.Height - 1, Rectangle.X + Rectangle.Width - Biau - 1, Rectangle.Y + Rectangle.Height - 1);
			sp.AddArc(Rectangle.X + Rectangle.Width - ((Biau * 2) + 1), Rectangle.Y + Rectangle.Height - ((Biau * 2) + 1), Biau * 2, Biau * 2, -270, -90);
			sp.AddLine(Rectangle.X + Rectangle.Width - 1, Rectangle.Y + Rectangle.Height - Biau - 1, Rectangle.X + Rectangle.Width - 1, Rectangle.Y);
			sp.AddLine(Rectangle.X + Rectangle.Width - 1, Rectangle.Y, Rectangle.X, Rectangle.Y);

			PathGradientBrush TheBrush = new PathGradientBrush(sp);
			TheBrush.CenterColor = fond1;
			float MonoX = Rectangle.Width / 2 + 1;
			float MonoY = Rectangle.Height / 2 + 1;
			TheBrush.CenterPoint = _PosPoint(_CalculPoint(_Degres, (MonoX * 3) / 4, (MonoY * 3) / 4), Rectangle);
			Color[] colors = { fond2 };
			TheBrush.SurroundColors = colors;
			g.FillPath(TheBrush, sp);
			g.DrawLine(Pen, Rectangle.X, Rectangle.Y, Rectangle.X, Rectangle.Y + Rectangle.Height - Biau - 1);
			g.DrawArc(Pen, Rectangle.X, Rectangle.Y + Rectangle.Height - ((Biau * 2) + 1), Biau * 2, Biau * 2, 180, -90);
			g.DrawLine(Pen, Rectangle.X + Biau, Rectangle.Y + Rectangle.Height - 1, Rectangle.X + Rectangle.Width - Biau - 1, Rectangle.Y + Rectangle.Height - 1);
			g.DrawArc(Pen, Rectangle.X + Rectangle.Width - ((Biau * 2) + 1), Rectangle.Y + Rectangle.Height - ((Biau * 2) + 1), Biau * 2, Biau * 2, -270, -90);
			g.DrawLine(Pen, Rectangle.X + Rectangle.Width - 1, Rectangle.Y + Rectangle.Height - Biau - 1, Rectangle.X + Rectangle.Width - 1, Rectangle.Y);
			g.DrawLine(Pen, Rectangle.X + Rectangle.Width - 1, Rectangle.Y, Rectangle.X, Rectangle.Y);
			g.Clip = Clip;
			Clip.Dispose();
			TheBrush.Dispose();
			sp.Dispose();
			Pen.Dispose();
		}
		/// <summary>
		/// Dessine la zone cercle
		/// </summary>
		/// <param name="limite">Zone du dessin et deuxieme argument (optionnel) si un clip doit être imposé</param>
		private void DrawCercle(Graphics g, Color Contour, Color fond1, Color fond2, params Rectangle[] limite)
		{
			Pen Pen = new Pen(Contour);
			Region Clip = g.Clip;
			if (limite.Length > 1)
			{
				g.SetClip(limite[1]);
			}
			Rectangle Rectangle = limite[0];
			GraphicsPath sp = new GraphicsPath();
			// The ellipse fills the whole rectangle, and its highlight follows _Degres like the
			// other shapes.
			sp.AddEllipse(Rectangle);

			PathGradientBrush TheBrush = new PathGradientBrush(sp);
			TheBrush.CenterColor = fond1;
			float MonoX = Rectangle.Width / 2 + 1;
			float MonoY = Rectangle.Height / 2 + 1;
			TheBrush.CenterPoint = _PosPoint(_CalculPoint(_Degres, (MonoX * 3) / 4, (MonoY * 3) / 4), Rectangle);
			Color[] colors = { fond2 };
			TheBrush.SurroundColors = colors;
			g.FillPath(TheBrush, sp);

			g.DrawEllipse(Pen, Rectangle);
			g.Clip = Clip;
			Clip.Dispose();
			TheBrush.Dispose();
			sp.Dispose();
			Pen.Dispose();
		}

		/// <summary>
		/// Ajoute une aide au systeme de ToolTip
		/// </summary>
		private void AddToolTip(Rectangle Rectangle, string InfoToolTip)
		{
			// Entries are kept in drawing order, including those for labels that were not drawn.
			InfoToolTip Infos = new InfoToolTip(Rectangle, InfoToolTip);
			_InterneListToolTip.Add(Infos);
		}

		/// <summary>
		/// Cette méthode est utilisé par le control hote pour regénerer la liste des objets à faire apparaitre
		/// </summary>
		public override void GenerationGraph()
		{
			//récupere la liste des séries tenant compte de la couche associée
			_Legendes = _Stat.ReturneSeriesLegende();
			//récupere la liste des echelles de toutes les series
			_Echelle = _Stat.ReturnSeriesEchelle();
			//Calcul du maximum des échelles + et -
			_P100MaxMax = 0;
			_P100MinMin = 0;
			// _P100MaxMax is the largest P100Plus over all scales, and _P100MinMin the largest 1 -
			// P100Plus among scales with a non-zero Min. Scales at 0.8 (Min -200) and 1.0 (Min 0)
			// give 1.0 and 0.2, so OnPaint puts the zero line at 1 / 1.2 of the height.
			foreach (SerieEchelle Echelle in _Echelle.Values)
			{
				decimal P100 = Echelle.P100Plus;
				if (_P100MaxMax < P100)
					_P100MaxMax = P100;
				if (_P100MinMin < (decimal.One - P100) && Echelle.Min != decimal.Zero)
					_P100MinMin = decimal.One - P100;
			}
			//récupere la liste des echelles affectée a chaque serie
			int Cpt = 0;
			// Sized by NbSerie and indexed by position in _Stat.Series. Hidden series keep a null
			// slot, which PaintSerieLegend never reads because it checks Visible first.
			_SerieEchelles = new SerieEchelle[_Stat.NbSerie];
			foreach (Serie Series in _Stat.Series)
			{
				if (Series.Visible)
				{
					// A scale key missing from _Echelle makes the dictionary indexer throw
					// KeyNotFoundException, which ends the generation.
					_SerieEchelles[Cpt] = _Echelle[_Stat.SeriesEchelles[Series]];
				}
				Cpt++;
			}
		}

		/// <summary>
		/// retourne la taille raisonable pour que la grille soit bien visible avec ses données
		/// </summary>
		public override Size MinRegion()
		{
			// Fallback size when there is no Stat or when the computation below fails.
			Size MinSize = new Size(10, 10);
			if (_Stat == null)
				return MinSize;
			try
			{
				if (_Camembert)
				{
					int NbSt = _Stat.NbVisible;
					Size Taille;
					// Same grid rule as OnPaint, with 120 px per cell: 5 series give 3 x 2 cells,
					// so 360 x 240, and 0 series still give one 120 x 120 cell.
					int ColonneElt = (System.Math.Sqrt(NbSt) != System.Math.Truncate(System.Math.Sqrt(NbSt))) ? (int)System.Math.Truncate(System.Math.Sqrt(NbSt)) + 1 : (int)System.Math.Max(System.Math.Truncate(System.Math.Sqrt(NbSt)), 1);
					if (NbSt == 1)
					{
						ColonneElt = 1;
					}
					int LigneElt = ((double)NbSt / (double)ColonneElt == System.Math.Truncate((double)NbSt / (double)ColonneElt)) ? (int)System.Math.Max(System.Math.Truncate((double)NbSt / (double)ColonneElt), 1) : (int)System.Math.Truncate((double)NbSt / (double)ColonneElt) + 1;

					MinSize.Height = LigneElt * 120;
					MinSize.Width = ColonneElt * 120;

				}
				else
				{
					MinSize.Height = _Legende * 8;
					// Bar minimum: 160 px high, and 60 px per scale plus ((10 + 1) * bars per
					// group + 1) per group; 2 scales, 2 bars and 4 groups give 120 + 23 * 4 = 212
					// px. Before GenerationGraph, _Echelle is null and this line throws; the catch
					// then returns 10 wide and 160 high, because the height was already set.
					MinSize.Width = _TailleEchelle * _Echelle.Count + ((_MinLargeurBar + _Bord) * _Stat.NbCoteACote + _Bord) * _Legendes.Count;
				}
			}
			catch { }
			return MinSize;
		}

		/// <summary>
		/// La visibilité de l'echelle
		/// </summary>
		public override bool VisibleEchelle	
		{
			get { return _AfficheEchelle; }
			// Hiding the scales only frees their left columns and suppresses their text.
			// Gridlines, their tooltips, the zero line and the legend are unaffected.
			set { _AfficheEchelle = value; }
		}

		/// <summary>
		/// La visibilité de la légende
		/// </summary>
		public override bool VisibleLegende
		{
			get { return _AfficheLegende; }
			// Read only by the bar layout; pie mode draws its labels and titles regardless.
			set { _AfficheLegende = value; }
		}

		public override string SaveXML()
		{
			// _Stat.SyncroBufferDeForme runs first; then the representation list of _Stat and the
			// pie flag are serialised. No other display setting is saved.
			_Stat.SyncroBufferDeForme();
			SXml Xml = new SXml();
			Xml.List = _Stat._Representations;
			Xml.Camembert = _Camembert;
			return Xml.ToXml();
		}

		public override void LoadXML(string XML)
		{
			// An empty string leaves the current state untouched. A failing load is swallowed and
			// also leaves the state untouched, since both assignments follow the parse.
			if (XML == "")
				return;
			try
			{
				SXml Sxml = SXml.LoadFromXML(XML);
				_Stat._Representations = Sxml.List;
				_Camembert = Sxml.Camembert;
			}
			catch { }
		}





		/// <summary>
		/// The saved form carries exactly the representation list and the pie flag held here.
		/// </summary>
		public class SXml : SerializableXml<SXml>
		{
			public List<Representation> List = new List<Representation>();
			public bool Camembert;
		}

		/// <summary>
		/// Draws one slice and its leader line, and returns the pin point where OnPaint attaches
		/// the slice label.
		/// </summary>
		public PointF _Part(Graphics Graphics, Color Color, Rectangle PRectangle, float AngleStart, float AngleEnd)
		{
			Rectangle Rectangle = PRectangle;
			// The inset is one eighth of the original height, taken before the rectangle is
			// squared.
			int Biau = Rectangle.Height / 8;
			if (Rectangle.Width > Rectangle.Height)
			{
				// Centres a square on the longer side: a 220 x 180 area becomes 180 x 180 starting
				// 20 px in, and the pie is 180 - 2 * 22 = 136 px wide.
				Rectangle.X += (Rectangle.Width - Rectangle.Height) / 2;
				Rectangle.Width = Rectangle.Height;
			}
			else
			{
				Rectangle.Y += (Rectangle.Height - Rectangle.Width) / 2;
				Rectangle.Height = Rectangle.Width;
			}
			RectangleF MonoCamem = new RectangleF(Rectangle.X + Biau, Rectangle.Y + Biau, Rectangle.Width - (Biau * 2), Rectangle.Height - (Biau * 2));
			// A degenerate area still yields a 1 px pie, so the arc calls get a non-empty
			// rectangle.
			if (MonoCamem.Width <= 0) MonoCamem.Width = 1;
			if (MonoCamem.Height <= 0) MonoCamem.Height = 1;
			Color CouleurFond1 = Stat.HLS_Transform(Color, 40, -17);
			Color CouleurFond2 = Stat.HLS_Transform(Color, 90, -17);
			float MonoX = MonoCamem.Width / 2 + 1;
			float MonoY = MonoCamem.Height / 2 + 1;
			PointF Point0 = new PointF(MonoCamem.X + MonoCamem.Width / 2, MonoCamem.Y + MonoCamem.Height / 2);
			// The slice's edge points use the half-size plus 1 px, so they land just outside the
			// arc.
			PointF PointDep = _PosPoint(_CalculPoint(AngleStart, MonoX, MonoY), MonoCamem);
			PointF PointFin = _PosPoint(_CalculPoint(AngleEnd, MonoX, MonoY), MonoCamem);
			// Haut, the highlight at _Degres, becomes the centre of a gradient built on the full
			// circle sp. Each slice therefore shows its own part of one gradient spanning the
			// whole pie.
			PointF Haut = _PosPoint(_CalculPoint(_Degres, (MonoX * 3) / 4, (MonoY * 3) / 4), MonoCamem);
			// The leader line starts at 3/4 radius in the middle of the slice and runs to 10 px
			// beyond the rim. From there it goes horizontally to the pin, which is pushed out to
			// at least the pie's left or right edge.
			PointF Centre = _PosPoint(_CalculPoint(AngleStart + ((AngleEnd - AngleStart) / 2), (MonoX * 3) / 4, (MonoY * 3) / 4), MonoCamem);
			PointF TexteAffiche = _PosPoint(_CalculPoint(AngleStart + ((AngleEnd - AngleStart) / 2), (MonoX) + 10, (MonoY) + 10), MonoCamem);
			PointF Epingle;
			if (TexteAffiche.X > Rectangle.X + (Rectangle.Width / 2))
			{
				Epingle = new PointF(System.Math.Max(Rectangle.X + Rectangle.Width - Biau, TexteAffiche.X), TexteAffiche.Y);
			}
			else
			{
				Epingle = new PointF(System.Math.Min(Rectangle.X + Biau, TexteAffiche.X), TexteAffiche.Y);
			}

			GraphicsPath sp2 = new GraphicsPath();
			// Radial edges are left out only when both angles are 0 or 360. OnPaint starts at 270,
			// so even a single 100 % slice from 270 to 630 gets both edges, lying on the same
			// radius.
			if ((AngleStart != 0 && AngleStart != 360) || (AngleEnd != 0 && AngleEnd != 360))
			{
				sp2.AddLine(Point0, PointDep);
			}
			sp2.AddArc(MonoCamem, AngleStart, AngleEnd - AngleStart);
			if ((AngleStart != 0 && AngleStart != 360) || (AngleEnd != 0 && AngleEnd != 360))
			{
				sp2.AddLine(PointFin, Point0);
			}
			GraphicsPath sp = new GraphicsPath();
			sp.AddArc(MonoCamem, 0, 360);
			PathGradientBrush TheBrush = new PathGradientBrush(sp);
			TheBrush.CenterColor = CouleurFond2;
			TheBrush.CenterPoint = new PointF(Haut.X, Haut.Y);
			Color[] colors = { CouleurFond1 };
			TheBrush.SurroundColors = colors;
			// The brush is shaped on the whole circle but fills only the slice path sp2.
			Graphics.FillPath(TheBrush, sp2);


			//dessin ligne du centre

			Pen PenPointilles = new Pen(Color, 2);
			Pen PenBlanc = new Pen(Color.White, 2);
			Pen PenLine = new Pen(Color.Gray, 1);
			if ((AngleStart != 0 && AngleStart != 360) || (AngleEnd != 0 && AngleEnd != 360))
			{
				// White 2 px radii separate each slice from its neighbours.
				Graphics.DrawLine(PenBlanc, Point0, PointDep);
				Graphics.DrawLine(PenBlanc, PointFin, Point0);
			}
			Graphics.DrawLine(PenLine, Centre, TexteAffiche);
			Graphics.DrawLine(PenLine, TexteAffiche, Epingle);
			PenPointilles.Dispose();
			PenBlanc.Dispose();
			PenLine.Dispose();
			TheBrush.Dispose();
			sp.Dispose();
			sp2.Dispose();
			return Epingle;

		}
		/// <summary>
		/// Calcul la valeur X depuis l'angle sur l'ellipse
		/// </summary>
		private float _CalculX(float Angle, float a, float b)
		{
			// Distance along x to the ellipse with semi-axes a and b in the given direction, from
			// x = a*b / sqrt((a*tan)^2 + b^2). The result is non-negative for positive a and b,
			// and _CalculPoint supplies the sign. With a = b = 10 at 45 degrees it gives 7.07.
			double AngleRadian = Angle * System.Math.PI / 180;
			return System.Convert.ToSingle((a * b / System.Math.Sqrt(System.Math.Pow(a * System.Math.Tan(AngleRadian), 2) + System.Math.Pow(b, 2))));
		}
		/// <summary>
		/// Calcul la valeur Y depuis l'angle sur l'ellipse
		/// </summary>
		private float _CalculY(float Angle, float X)
		{
			double AngleRadian = Angle * System.Math.PI / 180;
			// At 90 or 270 degrees the radian value is not exactly pi/2, so Math.Tan returns a
			// very large finite number. X is then near 0, and X * tan comes out close to b rather
			// than infinite.
			return System.Convert.ToSingle((X * System.Math.Tan(AngleRadian)));
		}

		/// <summary>
		/// Calcul la position de l'ellipse sur l'angle de sa circonférence
		/// </summary>
		/// <returns>position</returns>
		private PointF _CalculPoint(float Angle, float a, float b)
		{
			// Normalises the angle into 0..360: 630 becomes 270, and -90 stays -90 after % and is
			// lifted to 270.
			Angle = Angle % 360;
			if (Angle < 0)
				Angle += 360;
			float X = _CalculX(Angle, a, b),
					Y = _CalculY(Angle, X);
			// Signs follow the GDI+ screen convention, with angles clockwise from the positive x
			// axis and y pointing down. x is negative between 90 and 270 and y negative between
			// 180 and 360, so 270 gives a point straight above the centre.
			if (Angle > 90 && Angle < 270)
				X = -System.Math.Abs(X);
			else
				X = +System.Math.Abs(X);
			if (Angle >= 180 && Angle <= 360)
				Y = -System.Math.Abs(Y);
			else
				Y = +System.Math.Abs(Y);
			return new PointF(X, Y);
		}

		/// <summary>
		/// Retourne les points suitant les calculs et l'offset
		/// </summary>
		/// <returns>Point ajusté</returns>
		private PointF _PosPoint(PointF Point, RectangleF Rectangle)
		{
			// Moves the offset point from the origin to the centre of the rectangle.
			Point.X += Rectangle.X + Rectangle.Width / 2; //XCenter + centrage space en fct dim form
			Point.Y += Rectangle.Y + Rectangle.Height / 2; //YCenter
			return Point;
		}
	}
}
