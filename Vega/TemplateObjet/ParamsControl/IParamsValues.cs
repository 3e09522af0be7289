/*
 * Exposes a user's parameter values by name, with typed readers, behaviour settings, theme and
 * chart colours. ParamsValues first looks a name up in its own Values dictionary. If the name is
 * not there, it falls back to the DefaultValue of the matching Param in its ParamsSet catalogue,
 * or to an empty string when the catalogue lacks that name. GetInt32 and GetBool then parse that
 * string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// Paramètres de comportement
    /// </summary>
    public class ParamsComportement
    {
        public bool ADispo { get; set; }
        public int TailleDecimal { get; set; } = 2;
        public string CollectionDefaut { get; set; } = "";
    }

    /// <summary>
    /// Les valeurs des paramètres d'un utilisateur
    /// </summary>
    public interface IParamsValues
    {
        string No_Profil { get; }
        ParamsComportement Comportement { get; }
        ParamsComportement LocalComportement { get; }
        string GetString(string Name);
        int GetInt32(string Name);
        bool GetBool(string Name);

        /// <summary>
        /// Mode brouillon : le réplicateur est isolé
        /// </summary>
        bool Drafting { get; set; }

        ParamsTheme Theme { get; }
        ParamsGraphs Graphs { get; }
    }

    /// <summary>
    /// Les valeurs des paramètres : celles qui sont données, sinon les valeurs par défaut du catalogue
    /// </summary>
    public class ParamsValues : IParamsValues
    {
        public ParamsSet Set { get; }
        /// <summary>
        /// Keys ignore case, so "Foo" and "foo" name the same value. An entry here overrides the
        /// catalogue default.
        /// </summary>
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ParamsValues() : this(new ParamsSet())
        {
        }

        public ParamsValues(ParamsSet Set)
        {
            this.Set = Set;
        }

        public string GetString(string Name)
        {
            if (Values.TryGetValue(Name, out string value))
                return value;
            // Defaults are formatted with the invariant culture, so a default of 1.5 becomes "1.5"
            // whatever the machine culture is.
            return Set.Params.TryGetValue(Name, out Param param) ? Convert.ToString(param.DefaultValue, CultureInfo.InvariantCulture) : "";
        }

        public int GetInt32(string Name)
        {
            string value = GetString(Name);
            // An unknown name gives "" and so 0. Any other text that is not an integer makes
            // Convert.ToInt32 throw.
            return value == "" ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public bool GetBool(string Name)
        {
            string value = GetString(Name);
            // Only "1" or "true" in any casing counts as true, so "0", "" and "yes" all give
            // false.
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        public string No_Profil { get; set; } = "";
        public ParamsComportement Comportement { get; set; } = new ParamsComportement();
        public ParamsComportement LocalComportement { get; set; } = new ParamsComportement();
        public bool Drafting { get; set; }
        public ParamsTheme Theme { get; set; } = new ParamsTheme();
        public ParamsGraphs Graphs { get; set; } = new ParamsGraphs();
    }
}
