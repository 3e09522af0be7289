/*
 * Represents one report field and turns its raw values into printable text, according to its field
 * type, text transformation, label format and render culture. Before Format, OrderKey or
 * SearchLibelle can resolve Reference or Enum values, the shared __ReferencesLibs dictionary has
 * to be filled. For Enum this is done by Init through LoadLibs, and for Reference by
 * ConsolidateData or LoadAllRefs. Those methods read labels over SQL, and a second quarantine
 * query marks matching entries as Deleted. For RefPhoto, ConsolidateData instead caches photos in
 * _TmpPhotoData, which Dispose releases. The GetLibelle event can replace the label found for any
 * key during formatting and ordering.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Xml.Serialization;
using LoadResources;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;
using VReport.Constantes;
using VReport.ReportDatas;
using VReport.Utilitaires;
using DataSet = VReport.ReportDatas.DataSet;

namespace VReport.Configuration
{
	[Serializable]
	public abstract class ElementParameter : IAutoObject, ICloneable, System.IComparable
	{
		/// <summary>
		/// Label entry for one key: the displayed text, the value it sorts by, and a Deleted flag
		/// that the quarantine pass sets on keys flagged in the database.
		/// </summary>
		public class ElementLib
		{
			public string Libelle;
			public object Order;
			public bool Deleted;
			public ElementLib(object Order, string Libelle)
			{
				this.Libelle = Libelle;
				this.Order = Order;
			}
			public ElementLib(object Order, string Libelle, bool Deleted)
				: this(Order, Libelle)
			{
				this.Deleted = Deleted;
			}
			public override string ToString()
			{
				return string.Format("{0} ({1})", Libelle, Order);
			}
			/// <summary>
			/// Entries whose Order is not IComparable sort after all others, so orders 3, null, 1
			/// come out as 1, 3, null.
			/// </summary>
			public static int Sorter(ElementLib e1, ElementLib e2)
			{
				System.IComparable order1 = e1.Order as System.IComparable;
				System.IComparable order2 = e2.Order as System.IComparable;
				if (order1 == null && order2 == null)
				{
					return 0;
				}
				if (order1 == null)
				{
					return 1;
				}
				if (order2 == null)
				{
					return -1;
				}
				return order1.CompareTo(order2);
			}
		}
		/// <summary>
		/// Receives the entry SearchLibelle found, possibly null, by reference. A handler may
		/// replace it, and Format and OrderKey then use the replacement.
		/// </summary>
		public delegate void GetLibelleHandler(ElementParameter Source, object Data, ref ElementLib Libelle);
		public IParamsValues UserParams;
		public TextTransformations TextTransformation;
		public Type EnumType;
		public CultureInfo MoneyCulture;
		public bool DataAreDiff;
		[XmlIgnore]
		[NonClone]
		public int DataIndex;
		[XmlIgnore]
		[NonClone]
		public BiggestValueInfo BiggestValue;
		[XmlIgnore]
		[NonClone]
		private Dictionary<object, ElementLib> __ReferencesLibs;
		[XmlIgnore]
		[NonClone]
		protected TmpPhotosFile _TmpPhotoData;
		[XmlIgnore]
		private bool _LibsAllLoaded;
		[XmlIgnore]
		[NonClone]
		public object Tag;
		/// <summary>
		/// When true, Format prefixes "+" to strictly positive numeric values of the Money,
		/// UnitPrice, Percentage, Quantity, Decimal and default types. Zero and negative values
		/// keep the plain format.
		/// </summary>
		[XmlIgnore]
		public bool resolvedDataAreDiff;
		public bool IsDecimal
		{
			get
			{
				if (Type == ElementFieldType.Money || Type == ElementFieldType.UnitPrice || Type == ElementFieldType.Multiplic || Type == ElementFieldType.Percentage || Type == ElementFieldType.Quantity || Type == ElementFieldType.Decimal)
				{
					return true;
				}
				return false;
			}
		}
		/// <summary>
		/// Accepts exactly the same six field types as IsDecimal.
		/// </summary>
		public bool IsEvolutionComputable
		{
			get
			{
				if (Type == ElementFieldType.Money || Type == ElementFieldType.UnitPrice || Type == ElementFieldType.Multiplic || Type == ElementFieldType.Percentage || Type == ElementFieldType.Quantity || Type == ElementFieldType.Decimal)
				{
					return true;
				}
				return false;
			}
		}
		[XmlIgnore]
		public virtual int NbDataUsed
		{
			get
			{
				return 1;
			}
		}
		/// <summary>
		/// Braced GUID string, which ToString falls back to when Title renders empty.
		/// </summary>
		public string UID = Guid.NewGuid().ToString("B");
		public LocalizableString Title = new LocalizableString();
		public ElementFieldType Type = ElementFieldType.Texte;
		public ReportLibFormat LibFormat = ReportLibFormat.Longest;
		public string LibRequest = "";
		public string QuaRequest = "";
		[XmlIgnore]
		public CultureInfo RenderCulture = LoadPack.CurrentCulture;
		[XmlIgnore]
		[NonClone]
		public string CompleteLocalizedTitle = "";
		public ElementParameter()
		{
		}
		/// <summary>
		/// Releases the photo cache when the object is collected, if Dispose was not called
		/// earlier.
		/// </summary>
		~ElementParameter()
		{
			Dispose();
		}
		public void Dispose()
		{
			if (_TmpPhotoData != null)
			{
				_TmpPhotoData.Dispose();
			}
		}
		public ElementParameter(ElementFieldType Type)
		{
			this.Type = Type;
		}
		/// <summary>
		/// RenderCulture must be assigned before LoadLibs, because enum descriptions are localized
		/// with it.
		/// </summary>
		internal virtual void Init(CultureInfo RenderCulture, ContexteMetier ctx, int DataIndex)
		{
			UserParams = ctx.UserParams;
			this.DataIndex = DataIndex;
			this.RenderCulture = RenderCulture;
			LoadLibs(ctx);
		}
		/// <summary>
		/// Shallow copy: the clone shares the label dictionary, Title and UserParams with the
		/// original. Only the photo cache is cut, because a clone's finalizer would otherwise
		/// dispose a cache the original still uses.
		/// </summary>
		public object Clone()
		{
			ElementParameter clone = (ElementParameter)MemberwiseClone();
			clone._TmpPhotoData = null;
			return clone;
		}
		public override string ToString()
		{
			string text = Title.ToString();
			if (text == "")
			{
				text = UID;
			}
			return text;
		}
		public int CompareTo(object obj)
		{
			return AutoObject.StaticCompareTo(this, obj);
		}
		/// <summary>
		/// The analysis table is ignored; this is the same shallow Clone.
		/// </summary>
		public object Clone(Hashtable Analyse)
		{
			return Clone();
		}
		public int CompareTo(Hashtable Analyse, object obj)
		{
			return AutoObject.StaticCompareTo(Analyse, this, obj);
		}
		public virtual string GetCompleteLegend(CultureInfo Culture)
		{
			return LoadPack.Translate("Elément d'édition");
		}
		public event GetLibelleHandler GetLibelle;
		/// <summary>
		/// Keys are compared with object equality, so a boxed Int32 5 and a boxed Int64 5 are
		/// different keys. Returns null when the key is absent. The dictionary must already have
		/// been loaded.
		/// </summary>
		public ElementLib SearchLibelle(object Key)
		{
			if (__ReferencesLibs.ContainsKey(Key))
			{
				return __ReferencesLibs[Key];
			}
			return null;
		}
		/// <summary>
		/// Sort key for a value. Reference values sort by their label's Order, or "" when no label
		/// exists. Enum values sort by their Int32 value, and every other type sorts by the raw
		/// data.
		/// </summary>
		public virtual object OrderKey(object Data)
		{
			switch (Type)
			{
			default:
				return Data;
			case ElementFieldType.Reference:
			{
				ElementLib elementLib = SearchLibelle(Data);
				if (this.GetLibelle != null)
				{
					this.GetLibelle(this, Data, ref elementLib);
				}
				if (elementLib == null)
				{
					return "";
				}
				return elementLib.Order;
			}
			case ElementFieldType.Enum:
				return Convert.ToInt32(Data);
			}
		}
		/// <summary>
		/// UnitPrice allows List instead of Sum, unlike the other numeric types. Types not listed
		/// allow only Invariant.
		/// </summary>
		public static object[] GetCompatibleAgregatModes(ElementFieldType Type)
		{
			switch (Type)
			{
			case ElementFieldType.Bool:
			case ElementFieldType.Reference:
			case ElementFieldType.Enum:
			case ElementFieldType.CodeBon:
				return new object[]
				{
					VReportAgregatMode.Invariant,
					VReportAgregatMode.List
				};
			case ElementFieldType.Money:
			case ElementFieldType.Quantity:
			case ElementFieldType.Decimal:
			case ElementFieldType.Percentage:
			case ElementFieldType.Multiplic:
				return new object[]
				{
					VReportAgregatMode.Average,
					VReportAgregatMode.Invariant,
					VReportAgregatMode.Maximum,
					VReportAgregatMode.Minimum,
					VReportAgregatMode.Sum
				};
			case ElementFieldType.UnitPrice:
				return new object[]
				{
					VReportAgregatMode.Average,
					VReportAgregatMode.Invariant,
					VReportAgregatMode.Maximum,
					VReportAgregatMode.Minimum,
					VReportAgregatMode.List
				};
			case ElementFieldType.Date:
				return new object[]
				{
					VReportAgregatMode.Invariant,
					VReportAgregatMode.List,
					VReportAgregatMode.Maximum,
					VReportAgregatMode.Minimum
				};
			case ElementFieldType.Texte:
				return new object[]
				{
					VReportAgregatMode.Invariant,
					VReportAgregatMode.List,
					VReportAgregatMode.Maximum,
					VReportAgregatMode.Minimum
				};
			case ElementFieldType.Image:
			case ElementFieldType.RefPhoto:
				return new object[]
				{
					VReportAgregatMode.Invariant,
					VReportAgregatMode.Minimum
				};
			}
			return new object[]
			{
				VReportAgregatMode.Invariant
			};
		}
		/// <summary>
		/// IsColumn adds the icon choices for Bool and Enum. Numeric types only offer None and
		/// EncodedPrice.
		/// </summary>
		public static object[] GetCompatibleTextTransformations(ElementFieldType Type, bool IsColumn)
		{
			switch (Type)
			{
			case ElementFieldType.Bool:
				if (IsColumn)
				{
					return new object[]
					{
						TextTransformations.None,
						TextTransformations.Upper,
						TextTransformations.Lower,
						TextTransformations.Capitalize,
						TextTransformations.CapitalizeAllWords,
						TextTransformations.IconizeNo,
						TextTransformations.IconizeYes,
						TextTransformations.IconizeYesNo
					};
				}
				return new object[]
				{
					TextTransformations.None,
					TextTransformations.Upper,
					TextTransformations.Lower,
					TextTransformations.Capitalize,
					TextTransformations.CapitalizeAllWords
				};
			case ElementFieldType.Money:
			case ElementFieldType.UnitPrice:
			case ElementFieldType.Quantity:
			case ElementFieldType.Decimal:
			case ElementFieldType.Percentage:
			case ElementFieldType.Multiplic:
				return new object[]
				{
					TextTransformations.None,
					TextTransformations.EncodedPrice
				};
			case ElementFieldType.Texte:
				return new object[]
				{
					TextTransformations.None,
					TextTransformations.Upper,
					TextTransformations.Lower,
					TextTransformations.Capitalize,
					TextTransformations.CapitalizeAllWords,
					TextTransformations.EAN13
				};
			case ElementFieldType.Reference:
			case ElementFieldType.Date:
				return new object[]
				{
					TextTransformations.None,
					TextTransformations.Upper,
					TextTransformations.Lower,
					TextTransformations.Capitalize,
					TextTransformations.CapitalizeAllWords
				};
			case ElementFieldType.Enum:
				if (IsColumn)
				{
					return new object[]
					{
						TextTransformations.None,
						TextTransformations.Upper,
						TextTransformations.Lower,
						TextTransformations.Capitalize,
						TextTransformations.CapitalizeAllWords,
						TextTransformations.Iconize
					};
				}
				return new object[]
				{
					TextTransformations.None,
					TextTransformations.Upper,
					TextTransformations.Lower,
					TextTransformations.Capitalize,
					TextTransformations.CapitalizeAllWords
				};
			default:
				return new object[]
				{
					TextTransformations.None
				};
			}
		}
		/// <summary>
		/// An empty symbol drops the custom money culture. Otherwise RenderCulture is cloned only
		/// when the stored symbol differs, and the number of decimals comes from UserParams, so
		/// Init must have run first.
		/// </summary>
		public void SetMoneySymbole(string Symbole)
		{
			if (Symbole == "")
			{
				MoneyCulture = null;
				return;
			}
			if (MoneyCulture == null || MoneyCulture.NumberFormat.CurrencySymbol != Symbole)
			{
				MoneyCulture = (CultureInfo)RenderCulture.Clone();
				MoneyCulture.NumberFormat.CurrencySymbol = Symbole.Trim();
				MoneyCulture.NumberFormat.CurrencyDecimalDigits = UserParams.Comportement.TailleDecimal;
			}
		}
		/// <summary>
		/// Finds the first Monday of the year and steps back a week if it falls after January 3,
		/// then adds NoSemaine weeks. For example, if January 1 is a Friday, the first Monday is
		/// January 4 (day 4), so the base moves back to December 28 of the previous year.
		/// </summary>
		private DateTime WeekToDate(int Year, int NoSemaine)
		{
			DateTime dateTime = new DateTime(Year, 1, 1, 0, 0, 0);
			while (dateTime.DayOfWeek != DayOfWeek.Monday)
			{
				dateTime = dateTime.AddDays(1.0);
			}
			if (dateTime.DayOfYear > 3)
			{
				dateTime = dateTime.AddDays(-7.0);
			}
			return dateTime.AddDays(NoSemaine * 7);
		}
		/// <summary>
		/// Lowercases the whole string, then uppercases its first character, so "LUNDI" becomes
		/// "Lundi". An empty string is returned empty.
		/// </summary>
		public static string UcFirst(string Donnee)
		{
			string text = Donnee.ToLower();
			if (text.Length > 0)
			{
				text = char.ToUpper(text[0]) + text.Substring(1);
			}
			return text;
		}
		/// <summary>
		/// The icon transformations are not handled here, so they return the text unchanged.
		/// </summary>
		public virtual string TransformText(string Txt)
		{
			if (TextTransformation == TextTransformations.None)
			{
				return Txt;
			}
			switch (TextTransformation)
			{
			case TextTransformations.Capitalize:
				return FormatString.Style(Txt);
			case TextTransformations.CapitalizeAllWords:
				return FormatString.StylePrenom(Txt);
			case TextTransformations.EAN13:
				return Ean13.FormatEan(Txt);
			case TextTransformations.EncodedPrice:
				return ProcedureFormatage.PrixAchatCode(UserParams, null, Txt);
			case TextTransformations.Lower:
				return Txt.ToLower();
			case TextTransformations.Upper:
				return Txt.ToUpper();
			}
			return Txt;
		}
		public virtual bool Iconized()
		{
			// Unsigned subtraction makes this true only for IconizeNo and the three enum values
			// that follow it. Any value below IconizeNo wraps to a large number and fails the
			// test.
			if ((uint)(TextTransformation - TextTransformations.IconizeNo) <= 3u)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// The icon modes return an icon resource name, or "" where no icon is shown. The other
		/// modes return localized yes/no text: a short O/N, a sentence built from the lowercased
		/// name or title, or Oui/Non by default.
		/// </summary>
		public virtual string IconizeOrTranslate(bool Value)
		{
			if (TextTransformation == TextTransformations.IconizeNo)
			{
				if (Value)
				{
					return "";
				}
				return "Annuler16";
			}
			else if (TextTransformation == TextTransformations.IconizeYes)
			{
				if (Value)
				{
					return "Coche16";
				}
				return "";
			}
			else if (TextTransformation != TextTransformations.IconizeYesNo)
			{
				switch (LibFormat)
				{
				case ReportLibFormat.Shortest:
					if (Value)
					{
						return TransformText(LoadPack.Translate(RenderCulture, "O"));
					}
					return TransformText(LoadPack.Translate(RenderCulture, "N"));
				case ReportLibFormat.Complete:
				{
					string text;
					if (this is VisualElementParameter)
					{
						text = ((VisualElementParameter)this).Name[RenderCulture].ToLower();
					}
					else
					{
						text = Title[RenderCulture].ToLower();
					}
					if (Value)
					{
						return TransformText(LoadPack.StringLangFormat(RenderCulture, "Est un(e) {0}", text));
					}
					return TransformText(LoadPack.StringLangFormat(RenderCulture, "N'est pas un(e) {0}", text));
				}
				default:
					if (Value)
					{
						return TransformText(LoadPack.Translate(RenderCulture, "Oui"));
					}
					return TransformText(LoadPack.Translate(RenderCulture, "Non"));
				}
			}
			else
			{
				if (Value)
				{
					return "Coche16";
				}
				return "Annuler16";
			}
		}
		/// <summary>
		/// Null and DBNull give an empty string. The markers "¤" (translated as "Autres") and "-"
		/// are handled before the type switch, so they never reach the numeric or date conversions
		/// below.
		/// </summary>
		public virtual PrintableString Format(object Data)
		{
			if (Data == null || Data is DBNull)
			{
				return new PrintableString("");
			}
			if (Data is string)
			{
				if ((string)Data == "¤")
				{
					return new PrintableString(LoadPack.Translate(RenderCulture, "Autres"));
				}
				if ((string)Data == "-")
				{
					return new PrintableString("-");
				}
			}
			switch (Type)
			{
			case ElementFieldType.Reference:
			{
				// A missing label shows as "?? " followed by the key. The Deleted flag set by the
				// quarantine pass is passed on to the printable string.
				ElementLib elementLib = SearchLibelle(Data);
				if (this.GetLibelle != null)
				{
					this.GetLibelle(this, Data, ref elementLib);
				}
				if (elementLib == null)
				{
					return new PrintableString("?? " + Data.ToString());
				}
				return new PrintableString(TransformText(elementLib.Libelle), elementLib.Deleted);
			}
			case ElementFieldType.Enum:
			{
				// Converted to Int32 because LoadLibs stores enum labels under Int32 keys.
				int valeur = Convert.ToInt32(Data);
				ElementLib elementLib = SearchLibelle(valeur);
				if (this.GetLibelle != null)
				{
					this.GetLibelle(this, valeur, ref elementLib);
				}
				if (elementLib == null)
				{
					return new PrintableString("?? " + Data.ToString());
				}
				return new PrintableString(TransformText(elementLib.Libelle));
			}
			case ElementFieldType.CodeBon:
			{
				long codeBon = 0L;
				if (Data != null)
				{
					codeBon = Convert.ToInt64(Data);
				}
				// The low 14 bits form the first part and the remaining high bits form the
				// zero-padded second part. For example, 16389 = 1×16384 + 5 gives "5-000001".
				return new PrintableString(string.Format("{0}-{1:000000}", codeBon & 0x3FFFL, codeBon >> 14));
			}
			case ElementFieldType.Image:
				if (Data is string)
				{
					return new PrintableString((string)Data);
				}
				return new PrintableString(Convert.ToString(Data));
			case ElementFieldType.Texte:
				if (Data is string)
				{
					return new PrintableString(TransformText((string)Data));
				}
				return new PrintableString(TransformText(Convert.ToString(Data)));
			case ElementFieldType.Date:
				// Shortest shows only the short date. Other formats append the weekday name with
				// its first letter capitalized.
				switch (LibFormat)
				{
				case ReportLibFormat.Shortest:
					return new PrintableString(TransformText(((DateTime)Data).ToString("d", RenderCulture)));
				default:
					return new PrintableString(TransformText(((DateTime)Data).ToString("d", RenderCulture) + " - " + UcFirst(((DateTime)Data).ToString("dddd", RenderCulture))));
				}
			case ElementFieldType.Bool:
				if (!(Data is bool))
				{
					Data = Convert.ToBoolean(Data);
				}
				return new PrintableString(IconizeOrTranslate((bool)Data));
			case ElementFieldType.Money:
			case ElementFieldType.UnitPrice:
				// Only strictly positive values take the "+" branch when resolvedDataAreDiff is
				// set. Negative values already carry their own sign.
				if (!resolvedDataAreDiff || decimal.Zero >= Convert.ToDecimal(Data))
				{
					if (TextTransformation == TextTransformations.EncodedPrice)
					{
						// The group separator is removed so that the encoded-price routine gets
						// plain digits, for example "1234" rather than "1 234".
						CultureInfo cultureInfo = (CultureInfo)RenderCulture.Clone();
						cultureInfo.NumberFormat.NumberGroupSeparator = "";
						return new PrintableString(TransformText(string.Format(cultureInfo, "{0:n0}", Data)));
					}
					if (MoneyCulture != null)
					{
						return new PrintableString(TransformText(string.Format(MoneyCulture, "{0:c}", Data)));
					}
					if (LibFormat == ReportLibFormat.Longest)
					{
						// Longest uses the user's decimal count, so a setting of 3 yields the
						// format "{0:n3}". The other label formats round the display to whole
						// units.
						return new PrintableString(TransformText(string.Format(RenderCulture, "{0:n" + UserParams.Comportement.TailleDecimal + "}", Data)));
					}
					return new PrintableString(TransformText(string.Format(RenderCulture, "{0:n0}", Data)));
				}
				if (TextTransformation == TextTransformations.EncodedPrice)
				{
					return new PrintableString(TransformText("+" + string.Format(RenderCulture, "{0:n0}", Data)));
				}
				if (MoneyCulture != null)
				{
					return new PrintableString(TransformText("+" + string.Format(MoneyCulture, "{0:c}", Data)));
				}
				if (LibFormat == ReportLibFormat.Longest)
				{
					return new PrintableString("+" + TransformText(string.Format(RenderCulture, "{0:n" + UserParams.Comportement.TailleDecimal + "}", Data)));
				}
				return new PrintableString(TransformText("+" + string.Format(RenderCulture, "{0:n0}", Data)));
			case ElementFieldType.Percentage:
				if (!resolvedDataAreDiff || decimal.Zero >= Convert.ToDecimal(Data))
				{
					// The p2 format multiplies by 100, so 0.125 renders as 12.50 % in the
					// culture's layout.
					return new PrintableString(TransformText(string.Format(RenderCulture, "{0:p2}", Data)));
				}
				return new PrintableString(TransformText("+" + string.Format(RenderCulture, "{0:p2}", Data)));
			case ElementFieldType.Quantity:
				if (!resolvedDataAreDiff || decimal.Zero >= Convert.ToDecimal(Data))
				{
					return new PrintableString(TransformText(string.Format(RenderCulture, "{0:n0}", Data)));
				}
				return new PrintableString(TransformText("+" + string.Format(RenderCulture, "{0:n0}", Data)));
			case ElementFieldType.Heure:
			{
				DateTime dateTime = default(DateTime);
				DateTime now = DateTime.Now;
				// The data is an hour of the day placed on January 1 of the current year and shown
				// as a short time. Values outside 0–23 make the DateTime constructor throw.
				dateTime = new DateTime(now.Year, 1, 1, Convert.ToInt32(Data), 0, 0);
				return new PrintableString(TransformText(dateTime.ToString("t", RenderCulture)));
			}
			case ElementFieldType.Trimestre:
			{
				// Expects "year-quarter" text. For quarter 2 in the long form, the start month is
				// January plus 3 months, which is April, and the end month is April plus 2, which
				// is June.
				string[] parties = ((string)Data).Split(new char[]
				{
					'-'
				});
				int trimestre = Convert.ToInt32(parties[1].Trim());
				switch (LibFormat)
				{
				case ReportLibFormat.Shortest:
					return new PrintableString(TransformText(LoadPack.StringLangFormat(RenderCulture, "Trime. {0}/{1}", trimestre, parties[0])));
				default:
				{
					DateTime debutAnnee = new DateTime(Convert.ToInt32(parties[0].Trim()), 1, 1);
					DateTime debutTrimestre = debutAnnee.AddMonths((trimestre - 1) * 3);
					return new PrintableString(TransformText(LoadPack.StringLangFormat(RenderCulture, "Trimestre {0}/{1} : de {2} à {3}", trimestre, parties[0], debutTrimestre.ToString("MMMM", RenderCulture), debutTrimestre.AddMonths(2).ToString("MMMM", RenderCulture))));
				}
				}
			}
			case ElementFieldType.Semaine:
				try
				{
					// The value is the SQL date of the week's first day, and the range ends 6 days
					// later. Any parse or cast failure shows "inconnu".
					DateTime debutSemaine = StringSQL.FromSQLDateTime((string)Data);
					switch (LibFormat)
					{
					case ReportLibFormat.Shortest:
						return new PrintableString(TransformText(LoadPack.StringLangFormat(RenderCulture, "Du {0} au {1}", debutSemaine.ToString("d", RenderCulture), debutSemaine.AddDays(6.0).ToString("d", RenderCulture))));
					default:
						return new PrintableString(TransformText(LoadPack.StringLangFormat(RenderCulture, "Semaine du {0} au {1}", debutSemaine.ToString("d", RenderCulture), debutSemaine.AddDays(6.0).ToString("d", RenderCulture))));
					}
				}
				catch
				{
					return new PrintableString("inconnu");
				}
			case ElementFieldType.Quinzaine:
				try
				{
					// The same scheme as Semaine, but the range ends 13 days after the start,
					// covering two weeks.
					DateTime debutQuinzaine = StringSQL.FromSQLDateTime((string)Data);
					switch (LibFormat)
					{
					case ReportLibFormat.Shortest:
						return new PrintableString(TransformText(LoadPack.StringLangFormat(RenderCulture, "Du {0} au {1}", debutQuinzaine.ToString("d", RenderCulture), debutQuinzaine.AddDays(13.0).ToString("d", RenderCulture))));
					default:
						return new PrintableString(TransformText(LoadPack.StringLangFormat(RenderCulture, "Semaines du {0} au {1}", debutQuinzaine.ToString("d", RenderCulture), debutQuinzaine.AddDays(13.0).ToString("d", RenderCulture))));
					}
				}
				catch
				{
					return new PrintableString("inconnu");
				}
			case ElementFieldType.Mois:
				// Month is the only case that leaves the switch and reaches the month formatting
				// below.
				break;
			case ElementFieldType.Decimal:
			default:
				// Decimal and any unlisted type are shown with the user's decimal count.
				if (!resolvedDataAreDiff || decimal.Zero >= Convert.ToDecimal(Data))
				{
					return new PrintableString(TransformText(string.Format(RenderCulture, "{0:n" + UserParams.Comportement.TailleDecimal + "}", Data)));
				}
				return new PrintableString(TransformText("+" + string.Format(RenderCulture, "{0:n" + UserParams.Comportement.TailleDecimal + "}", Data)));
			}
			try
			{
				// Month text such as "Y-03" becomes "03/Y" in Shortest form. Otherwise it becomes
				// the localized month-and-year pattern. Text without '-' gives "?".
				if (Data is string)
				{
					string[] parties = ((string)Data).Split(new char[]
					{
						'-'
					});
					if (parties.Length > 1)
					{
						switch (LibFormat)
						{
						case ReportLibFormat.Shortest:
							return new PrintableString(TransformText(parties[1] + "/" + parties[0]));
						default:
						{
							DateTime debutAnnee = new DateTime(Convert.ToInt32(parties[0].Trim()), 1, 1);
							DateTime mois = debutAnnee.AddMonths(Convert.ToInt32(parties[1].Trim()) - 1);
							return new PrintableString(TransformText(mois.ToString("Y", RenderCulture)));
						}
						}
					}
					return new PrintableString("?");
				}
				// Numeric month data from 1 to 12 maps to a translated name, abbreviated in
				// Shortest form. Any other number gives "?".
				switch (LibFormat)
				{
				case ReportLibFormat.Shortest:
					switch (Convert.ToInt32(Data))
					{
					case 1:
						return new PrintableString(LoadPack.Translate(RenderCulture, "Jan."));
					case 2:
						return new PrintableString(LoadPack.Translate(RenderCulture, "Fév."));
					case 3:
						return new PrintableString(LoadPack.Translate(RenderCulture, "Mar."));
					case 4:
						return new PrintableString(LoadPack.Translate(RenderCulture, "Avr."));
					case 5:
						return new PrintableString(LoadPack.Translate(RenderCulture, "Mai."));
					case 6:
						return new PrintableString(LoadPack.Translate(RenderCulture, "Jui."));
					case 7:
						return new PrintableString(LoadPack.Translate(RenderCulture, "Jul."));
					case 8:
						return new PrintableString(LoadPack.Translate(RenderCulture, "Aoû."));
					case 9:
						return new PrintableString(LoadPack.Translate(RenderCulture, "Sep."));
					case 10:
						return new PrintableString(LoadPack.Translate(RenderCulture, "Oct."));
					case 11:
						return new PrintableString(LoadPack.Translate(RenderCulture, "Nov."));
					case 12:
						return new PrintableString(LoadPack.Translate(RenderCulture, "Déc."));
					default:
						return new PrintableString("?");
					}
				default:
					switch (Convert.ToInt32(Data))
					{
					case 1:
						return new PrintableString(LoadPack.Translate(RenderCulture, "Janvier"));
					case 2:
						return new PrintableString(LoadPack.Translate(RenderCulture, "Février"));
					case 3:
						return new PrintableString(LoadPack.Translate(RenderCulture, "Mars"));
					case 4:
						return new PrintableString(LoadPack.Translate(RenderCulture, "Avril"));
					case 5:
						return new PrintableString(LoadPack.Translate(RenderCulture, "Mai"));
					case 6:
						return new PrintableString(LoadPack.Translate(RenderCulture, "Juin"));
					case 7:
						return new PrintableString(LoadPack.Translate(RenderCulture, "Juillet"));
					case 8:
						return new PrintableString(LoadPack.Translate(RenderCulture, "Août"));
					case 9:
						return new PrintableString(LoadPack.Translate(RenderCulture, "Septembre"));
					case 10:
						return new PrintableString(LoadPack.Translate(RenderCulture, "Octobre"));
					case 11:
						return new PrintableString(LoadPack.Translate(RenderCulture, "Novembre"));
					case 12:
						return new PrintableString(LoadPack.Translate(RenderCulture, "Décembre"));
					default:
						return new PrintableString("?");
					}
				}
			}
			catch
			{
				return new PrintableString("inconnu");
			}
		}
		/// <summary>
		/// Loads labels only for the values actually present in Set, or in the detail values of
		/// MasterColumnForDetail. Each call recreates the dictionary, which replaces earlier
		/// labels. It does nothing once LoadAllRefs has succeeded.
		/// </summary>
		public void ConsolidateData(ContexteMetier ctx, DataSet Set, ColumnParameter MasterColumnForDetail = null)
		{
			if (_LibsAllLoaded)
			{
				return;
			}
			switch (Type)
			{
			case ElementFieldType.Reference:
				__ReferencesLibs = new Dictionary<object, ElementLib>();
				if (LibRequest != "")
				{
					List<object> valeurs = null;
					List<object> valeursDifferentes;
					if (MasterColumnForDetail != null)
					{
						valeursDifferentes = Set.GetDifferentColumnsDetailsValues(MasterColumnForDetail);
					}
					else
					{
						valeursDifferentes = Set.GetDifferentValues(this);
					}
					if (valeursDifferentes != null)
					{
						valeurs = new List<object>();
						foreach (object item in valeursDifferentes)
						{
							if (item != null)
							{
								string text = Convert.ToString(item);
								// Blank, "0" and the "-" and "¤" markers are not real keys, so
								// they are left out of the WHERE list.
								if (text != "" && text != "0" && text != "-" && text != "¤")
								{
									valeurs.Add(item);
								}
							}
						}
					}
					MethodInfo TransformProc;
					string LibRequest = this.LibRequest;
					// This call sits outside any try block, so an unsupported formatting procedure
					// propagates to the caller. LoadAllRefs catches the same case and logs it.
					ExtractTransformProc(out TransformProc, ref LibRequest);
					SQLQuery[] queries;
					// The query is restricted to the present values only when they are known and
					// number fewer than 10000. Otherwise the full label query runs.
					if (valeurs != null && valeurs.Count < 10000)
					{
						string champCle = "";
						int profondeur = 0;
						// Extracts the key expression, which is the first top-level select item.
						// For "SELECT DISTINCT ON (t.id) t.id, t.ordre, t.nom FROM t", the
						// parenthesized DISTINCT ON group is skipped, and the text up to the next
						// top-level comma gives " t.id".
						int pos = LibRequest.IndexOf("select distinct", 0, StringComparison.CurrentCultureIgnoreCase);
						if (pos >= 0)
						{
							pos += "select distinct".Length;
							bool virguleAvantParenthese = false;
							while (pos < LibRequest.Length && LibRequest[pos] != '(')
							{
								// A comma before any '(' means there is no DISTINCT ON group, so
								// scanning restarts just after "select distinct". For example,
								// "select distinct a, b" yields " a".
								if (LibRequest[pos] == ',')
								{
									pos = LibRequest.IndexOf("select distinct", 0, StringComparison.CurrentCultureIgnoreCase) + "select distinct".Length;
									virguleAvantParenthese = true;
									break;
								}
								pos++;
							}
							if (!virguleAvantParenthese)
							{
								pos++;
								profondeur = 1;
								while (profondeur > 0 && pos < LibRequest.Length)
								{
									switch (LibRequest[pos])
									{
									case '(':
										profondeur++;
										break;
									case ')':
										profondeur--;
										break;
									}
									pos++;
								}
							}
						}
						else
						{
							pos = LibRequest.IndexOf("select ", 0, StringComparison.CurrentCultureIgnoreCase) + 7;
						}
						profondeur = 0;
						// Copies characters until a comma at depth 0. Commas inside parentheses,
						// such as those in function arguments, stay in the key expression.
						for (int i = pos; i < LibRequest.Length; i++)
						{
							switch (LibRequest[i])
							{
							case ',':
								if (profondeur == 0)
								{
									i = LibRequest.Length;
									continue;
								}
								break;
							case '(':
								profondeur++;
								break;
							case ')':
								profondeur--;
								break;
							}
							champCle += LibRequest[i];
						}
						// SQLQuery.GetQueriesForWhere fills the appended WHERE placeholder from
						// the key expression and the filtered values.
						queries = SQLQuery.GetQueriesForWhere(LibRequest + " WHERE {0}", champCle, valeurs);
					}
					else
					{
						queries = new SQLQuery[]
						{
							new SQLQuery(0, LibRequest)
						};
					}
					// If no queries are produced, nothing is read and the dictionary stays empty.
					if (queries.Length != 0)
					{
						try
						{
							SQLDirectReader libReader = new SQLDirectReader(ctx.Pool, queries);
							// The order of the entries matters: LibReader_DatasTraitment reads
							// index 0 as the transform method, 1 as the dictionary and 2 as the
							// user parameters.
							libReader.ContextData = new object[]
							{
								TransformProc,
								__ReferencesLibs,
								UserParams
							};
							libReader.DatasTraitment += LibReader_DatasTraitment;
							libReader.Execute(ctx.ProgressTraitment);
						}
						catch (Exception ex)
						{
							// On failure, only a warning is logged. Labels read before the error
							// remain, and missing ones later format as "?? key".
							ctx.ProgressTraitment.Logs.Warning(ex, "Erreur lors de la rétribution des libellés pour «{0}», vous n'aurez aucun libellé !", ToString());
						}
					}
					// The quarantine pass runs after the labels are loaded, because it only flags
					// entries that already exist.
					if (!Set.Report.SkipQuarantaine)
					{
						try
						{
							string resolvedQuaRequest = GetResolvedQuaRequest();
							if (resolvedQuaRequest != "")
							{
								SQLDirectReader quarantaineReader = new SQLDirectReader(ctx.Pool, resolvedQuaRequest);
								quarantaineReader.ContextData = new object[]
								{
									__ReferencesLibs
								};
								quarantaineReader.DatasTraitment += QuarantaineReader_DatasTraitment;
								quarantaineReader.Execute(ctx.ProgressTraitment);
							}
						}
						catch (Exception ex)
						{
							ctx.ProgressTraitment.Logs.Warning(ex, "Erreur lors de la rétribution des quarantaines pour «{0}», vous n'aurez aucun marqueur de quarantaine !", ToString());
						}
					}
				}
				break;
			case ElementFieldType.RefPhoto:
			{
				// The photo size comes from the user parameter. DISTINCT ON combined with ORDER BY
				// s.index keeps one photo per sequence, the one with the lowest index, so each
				// sequence key is added to photosList only once.
				_TmpPhotoData = new TmpPhotosFile((PhotoSize)UserParams.GetInt32("ParamsDiversLocalPhotoSize"));
				string requete = "SELECT DISTINCT ON (s.no_sequencephoto) s.no_sequencephoto, s.index, p.no_photo FROM listesequencephoto AS s LEFT JOIN photo AS p ON (p.no_photo = s.no_photo) WHERE p.no_photo > 0 AND ({0}) ORDER BY s.no_sequencephoto, s.index ASC, p.no_photo ASC";
				List<object> sequences = new List<object>();
				List<object> valeursDifferentes;
				if (MasterColumnForDetail != null)
				{
					valeursDifferentes = Set.GetDifferentColumnsDetailsValues(MasterColumnForDetail);
				}
				else
				{
					valeursDifferentes = Set.GetDifferentValues(this);
				}
				foreach (object item in valeursDifferentes)
				{
					if (item != null)
					{
						string text = Convert.ToString(item);
						// Unlike the Reference branch, "¤" is not filtered out here.
						if (text != "" && text != "0" && text != "-")
						{
							sequences.Add(item);
						}
					}
				}
				SQLQuery[] queriesForWhere = SQLQuery.GetQueriesForWhere(requete, "s.no_sequencephoto", sequences);
				if (queriesForWhere.Length != 0)
				{
					try
					{
						Dictionary<string, string> photosList = new Dictionary<string, string>();
						SQLDirectReader photosReader = new SQLDirectReader(ctx.Pool, queriesForWhere);
						photosReader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
						{
							while (SqlDataResult.DataReader.Read())
							{
								photosList.Add(SqlDataResult.DataReader.GetString(0), SqlDataResult.DataReader.GetString(2));
							}
						};
						photosReader.Execute(ctx.ProgressTraitment);
						// Photos are cached after the reader has finished, rather than inside the
						// row callback.
						foreach (KeyValuePair<string, string> photo in photosList)
						{
							_TmpPhotoData.CachePhoto(ctx, photo.Key, photo.Value);
						}
					}
					catch (Exception ex)
					{
						ctx.Logs.Warning(ex, "Erreur lors de la rétribution des photos pour «{0}», vous n'aurez aucune photo !", ToString());
					}
				}
				break;
			}
			}
		}
		/// <summary>
		/// Returns the first non-blank trimmed text from column Pos onward. For example, "" in
		/// column 2 and "Nord" in column 3 gives "Nord". When every column is blank, it returns "".
		/// </summary>
		public static string GetLibFromQueryResults(IDataReader Reader, int Pos)
		{
			do
			{
				string text = Reader.GetString(Pos);
				if (text != null)
				{
					text = text.Trim();
					if (text != "")
					{
						return text;
					}
				}
				Pos++;
			}
			while (Reader.FieldCount > Pos);
			return "";
		}
		/// <summary>
		/// A request that does not start with SELECT must look like "(Name, SELECT …)". The first
		/// and last characters are dropped, and the text splits at the first comma into a
		/// ProcedureFormatage method name and the real query. That query is returned through
		/// LibRequest. An unknown name throws NotSupportedException.
		/// </summary>
		private void ExtractTransformProc(out MethodInfo TransformProc, ref string LibRequest)
		{
			TransformProc = null;
			// Reads the field, not the ref parameter, so the parameter's incoming value only
			// matters when the request is a plain SELECT.
			string text = this.LibRequest.Trim().Replace("\n", " ").Replace("\r", " ");
			if (!text.ToUpper().StartsWith("SELECT "))
			{
				string procedure = "";
				string[] parties = text.Substring(1, text.Length - 2).Split(new char[]
				{
					','
				}, 2);
				if (parties.Length == 2)
				{
					procedure = parties[0].Trim();
					LibRequest = parties[1].Trim();
					TransformProc = typeof(ProcedureFormatage).GetMethod(procedure);
				}
				if (TransformProc == null)
				{
					throw new NotSupportedException(LoadPack.StringFormat("La procédure de formatage «{0}» n'est pas supportée par cette version !", procedure));
				}
			}
		}
		/// <summary>
		/// A full SELECT is returned as is, but lowercased. Any other value is taken as a table
		/// name, so "articles" becomes "SELECT no_articles FROM articles WHERE quarantaine &lt;&gt;
		/// 0". The alias double_monnaie maps to the monnaies table.
		/// </summary>
		public string GetResolvedQuaRequest()
		{
			if (QuaRequest == "" || QuaRequest == null)
			{
				return "";
			}
			string text = QuaRequest.Replace('\n', ' ').Replace('\r', ' ').Trim()
				.ToLower();
			if (text.StartsWith("select "))
			{
				return text;
			}
			if (text == "double_monnaie")
			{
				text = "monnaies";
			}
			return $"SELECT no_{text} FROM {text} WHERE quarantaine <> 0";
		}
		/// <summary>
		/// Reads every label without filtering by data. The _LibsAllLoaded flag is set only when
		/// that read succeeds, and after that ConsolidateData skips its filtered reload.
		/// Non-Reference types go to LoadLibs, which acts only on Enum.
		/// </summary>
		public void LoadAllRefs(ContexteMetier ctx, DataSet Set)
		{
			if (Type == ElementFieldType.Reference)
			{
				__ReferencesLibs = new Dictionary<object, ElementLib>();
				if (LibRequest != "")
				{
					try
					{
						string LibRequest = this.LibRequest;
						MethodInfo TransformProc;
						ExtractTransformProc(out TransformProc, ref LibRequest);
						SQLDirectReader libReader = new SQLDirectReader(ctx.Pool, LibRequest);
						libReader.ContextData = new object[]
						{
							TransformProc,
							__ReferencesLibs,
							UserParams
						};
						libReader.DatasTraitment += LibReader_DatasTraitment;
						libReader.Execute(ctx.ProgressTraitment);
						_LibsAllLoaded = true;
					}
					catch (Exception ex)
					{
						ctx.Logs.Warning(ex, "Erreur lors de la rétribution des libellés pour «{0}», vous n'aurez aucun libellé !", ToString());
					}
					if (!Set.Report.SkipQuarantaine)
					{
						try
						{
							string resolvedQuaRequest = GetResolvedQuaRequest();
							if (resolvedQuaRequest != "")
							{
								SQLDirectReader quarantaineReader = new SQLDirectReader(ctx.Pool, resolvedQuaRequest);
								quarantaineReader.ContextData = new object[]
								{
									__ReferencesLibs
								};
								quarantaineReader.DatasTraitment += QuarantaineReader_DatasTraitment;
								quarantaineReader.Execute(ctx.ProgressTraitment);
							}
						}
						catch (Exception ex)
						{
							ctx.Logs.Warning(ex, "Erreur lors de la rétribution des quarantaines pour «{0}», vous n'aurez aucun marqueur de quarantaine !", ToString());
						}
					}
				}
			}
			else
			{
				LoadLibs(ctx);
			}
		}
		/// <summary>
		/// Column 0 of each row is a key. Only keys already in the dictionary are flagged, and they
		/// match only if the key type read here equals the type of the label keys.
		/// </summary>
		private void QuarantaineReader_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
		{
			Dictionary<object, ElementLib> dictionary = (Dictionary<object, ElementLib>)Reader.ContextDatas[0];
			while (SqlDataResult.DataReader.Read())
			{
				Reader.CancelCheck();
				object key = SqlDataResult.DataReader.GetValue(0);
				if (dictionary.ContainsKey(key))
				{
					dictionary[key].Deleted = true;
				}
			}
		}
		/// <summary>
		/// Enum labels are keyed by Int32, and Order keeps the enum value itself. When Iconized,
		/// the label is an icon name instead of the localized description. A null EnumType or a
		/// repeated underlying value throws, and the error is logged as a warning.
		/// </summary>
		public void LoadLibs(ContexteMetier ctx)
		{
			if (Type == ElementFieldType.Enum)
			{
				__ReferencesLibs = new Dictionary<object, ElementLib>();
				try
				{
					Array values = Enum.GetValues(EnumType);
					foreach (object obj in values)
					{
						ElementLib value = null;
						if (Iconized())
						{
							value = new ElementLib(obj, EnumDescription.ReturnIcon(obj), Deleted: false);
						}
						else
						{
							value = new ElementLib(obj, EnumDescription.ReturnDescription(RenderCulture, obj));
						}
						__ReferencesLibs.Add(Convert.ToInt32(obj), value);
					}
				}
				catch (Exception ex)
				{
					ctx.ProgressTraitment.Logs.Warning(ex, "Erreur lors de la rétribution des libellés pour «{0}», vous n'aurez aucun libellé !", ToString());
				}
			}
		}
		/// <summary>
		/// Column 0 is the key, column 1 the order, and the label comes from column 2 onward. A
		/// null or empty order falls back to the label, so those entries sort alphabetically. The
		/// first row for a key wins.
		/// </summary>
		private void LibReader_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
		{
			MethodInfo methodInfo = (MethodInfo)Reader.ContextDatas[0];
			Dictionary<object, ElementLib> dictionary = (Dictionary<object, ElementLib>)Reader.ContextDatas[1];
			IParamsValues paramsValues = (IParamsValues)Reader.ContextDatas[2];
			while (SqlDataResult.DataReader.Read())
			{
				Reader.CancelCheck();
				object cle = SqlDataResult.DataReader.GetValue(0);
				object ordre = SqlDataResult.DataReader.GetValue(1);
				string libFromQueryResults = GetLibFromQueryResults(SqlDataResult.DataReader, 2);
				if (ordre == null || (ordre is string && (string)ordre == ""))
				{
					ordre = libFromQueryResults;
				}
				if (methodInfo == null)
				{
					if (!dictionary.ContainsKey(cle))
					{
						dictionary.Add(cle, new ElementLib(ordre, libFromQueryResults));
					}
					continue;
				}
				// With a transform method, all columns from index 2 are passed as one array. The
				// static method is invoked with the user parameters, null and that array, and its
				// result must be a string.
				object[] donnees = new object[SqlDataResult.DataReader.FieldCount - 2];
				for (int i = 0; i < donnees.Length; i++)
				{
					donnees[i] = SqlDataResult.DataReader.GetValue(2 + i);
				}
				if (!dictionary.ContainsKey(cle))
				{
					dictionary.Add(cle, new ElementLib(ordre, (string)methodInfo.Invoke(null, new object[]
					{
						paramsValues,
						null,
						donnees
					})));
				}
			}
		}
		/// <summary>
		/// The complete title is simply Title rendered in the given culture. ResolveTitle caches it
		/// in CompleteLocalizedTitle.
		/// </summary>
		public static string ComputeCompleteTitle(CultureInfo renderCulture, ElementParameter element)
		{
			return element.Title[renderCulture];
		}
		public virtual void ResolveTitle(VReport ParentReport)
		{
			CompleteLocalizedTitle = ComputeCompleteTitle(RenderCulture, this);
		}
	}
}
