using System;
using System.Collections.Generic;

namespace EmbeddedHttpServer.Utils
{
	/// <summary>
	/// par default gère la base 36 (les chiffres de 0 à 9 et les lettres minuscules )
	/// Digits : série de characteres utilisé dans la base
	/// </summary>
	public class BaseConverter
	{
		/// <summary>
		/// construit un convertisseur pour une valeur de base quelquonque suppérieure à 1
		/// il est aussi possible de personnaliser les chiffres utilisés par la base
		/// </summary>
		/// <param name="digits">ensembles de caractères qui représentent les chiffres de la base de niveau 0 à n-1 (la taille de la chaine - 1 correspond à la valeur maximale des chiffres)</param>
		/// <param name="prefix">préfixe à placer systématiquement (permet de mieux discrimé le type de variable derrière)</param>
		public BaseConverter(string digits = "0123456789abcdefghijklmnopqrstuvwxyz", string prefix = null)
		{
			_Digits = digits; _Radix = _Digits.Length; _Prefix = prefix;
			if (_Prefix != null)
			{ _Zero = _Prefix + Convert.ToString(_Digits[0]); }
			else { _Zero = Convert.ToString(_Digits[0]); }
			// Add throws on a repeated character, so every digit must be unique. Digits needs at
			// least two characters for the Encode loop to end.
			int i = 0; foreach (char c in _Digits) _RevertDigits.Add(c, i++);
			// One power per output character of the largest value, with the prefix counted. Base
			// 36 without a prefix gives 7 entries, 36^0 to 36^6.
			_Pows = new uint[Encode(UInt32.MaxValue).Length];
			for (i = 0; i < _Pows.Length; i++) { _Pows[i] = (uint)Math.Pow(_Radix, i); }
		}

		/// <summary>
		/// cette méthode ne peut pas être asynchrone car sinon les résultats peuvent être mélangés entre threades demandeurs
		/// </summary>
		/// <param name="valueToEncode"> valeur à encoder</param>
		/// <returns>la valeur codée dans la base</returns>
		public string Encode(uint valueToEncode)
		{
			// Needed because the loop below emits nothing for 0.
			if (valueToEncode == 0)
				return _Zero;

			long l = valueToEncode;
			int i = 31;
			// 32 slots cover the worst case of base 2, which gives 32 digits for a uint.
			char[] buf = new char[32];
			// on convertie le nombre dans la base souhaité
			while (l != 0)
			{
				// Digits fill from the right, least significant first. For example, 100 in base 36
				// is 2*36 + 28, which gives "2s".
				int digit = (int)(l % _Radix);
				buf[i--] = _Digits[digit];
				l /= _Radix;
			}
			if (_Prefix != null)
			{ return _Prefix + new string(buf, i + 1, 32 - i - 1); }
			else { return new string(buf, i + 1, 32 - i - 1); }
		}

		/// <summary>
		/// décode une valeur automatiquement (méthode synchrone pour éviter les problèmes d'asynchronismes bizarres)
		/// </summary>
		/// <param name="decodedString">chaine de caractère encodée à convertir</param>
		/// <returns>la valeur converti en entier</returns>
		public uint Decode(string decodedString)
		{
			uint result = 0;
			int i = 0;
			try
			{
				//en cas de multiple entrée le dictionnaire ne peut plus être
				// utilisé car il partage le tableau précédemment généré
				lock (_RevertDigits)
				{
					int start = 0;
					if (_Prefix != null) { start = _Prefix.Length; }
					// Reads from the last character, so the i-th character from the end is
					// weighted by _Pows[i]. Characters before start are skipped and not compared
					// with the prefix.
					for (int j = decodedString.Length - 1; j >= start; j--)
					{ result += (uint)(_RevertDigits[decodedString[j]] * _Pows[i++]); }
				}
			}
			catch (KeyNotFoundException) { throw new ArgumentException(); }
			return result;
		}

		private readonly string _Digits;        //caractère utilisé pour encoder les chiffres de la version 36 c'est a dire tout l'alphabet
		private readonly string _Zero;           //valeur du zéro après décomposition
		private readonly int _Radix;       //base 36
		private readonly string _Prefix;         //toujours placé en tête de la chaine encodée
		private readonly uint[] _Pows;
		private readonly Dictionary<char, int> _RevertDigits = new Dictionary<char, int>();
	}
}
