/*
 * Defines the parameter catalogue: categories, parameters with their type, default value and
 * storage location, and dependencies that make one parameter editable only when a master parameter
 * holds a given boolean. ParamsSet only collects these. AddParam indexes parameters by name,
 * ignoring case, while categories and dependencies are kept in the order they were added, with no
 * duplicate check.
 */
using System.Collections.Generic;

namespace TemplateObjet.ParamsControl
{
    public enum ParamType
    {
        Boolean,
        Int,
        /// <summary>
        /// These aliases share the underlying value: Integer equals Int, and Text and PARAM_STRING
        /// equal String. Comparing or switching on them cannot tell them apart.
        /// </summary>
        Integer = Int,
        String,
        Text = String,
        PARAM_STRING = String,
        Password
    }

    /// <summary>
    /// Où la valeur d'un paramètre est gardée
    /// </summary>
    public enum ParamLocation
    {
        User,
        /// <summary>
        /// Here is an alias of User and compares equal to it.
        /// </summary>
        Here = User,
        Bellow,
        Machine,
        PROFILE
    }

    public class ParamCategory
    {
        public string Parent { get; }
        public string Name { get; }
        public string Label { get; }
        public string Icon { get; }

        public ParamCategory(string Parent, string Name, string Label, string Icon)
        {
            this.Parent = Parent;
            this.Name = Name;
            this.Label = Label;
            this.Icon = Icon;
        }

        /// <summary>
        /// Le rang de la catégorie parmi ses sœurs
        /// </summary>
        public int Order { get; }

        /// <summary>
        /// Order is set only by this constructor; the shorter one leaves it at 0.
        /// </summary>
        public ParamCategory(string Parent, string Name, int Order, string Label, string Icon) : this(Parent, Name, Label, Icon)
        {
            this.Order = Order;
        }
    }

    public class Param
    {
        public string Category { get; }
        public string Name { get; }
        public string Label { get; }
        public ParamType Type { get; }
        public object DefaultValue { get; }
        public ParamLocation Location { get; }
        public string Help { get; }

        public Param(string Category, string Name, string Label, ParamType Type, object DefaultValue, ParamLocation Location, string Help)
        {
            this.Category = Category;
            this.Name = Name;
            this.Label = Label;
            this.Type = Type;
            this.DefaultValue = DefaultValue;
            this.Location = Location;
            this.Help = Help;
        }

        /// <summary>
        /// Le rang du paramètre dans sa catégorie
        /// </summary>
        public int Order { get; }

        /// <summary>
        /// As with ParamCategory, Order stays 0 when the shorter constructor is used.
        /// </summary>
        public Param(string Category, string Name, int Order, string Label, ParamType Type, object DefaultValue, ParamLocation Location, string Help)
            : this(Category, Name, Label, Type, DefaultValue, Location, Help)
        {
            this.Order = Order;
        }
    }

    /// <summary>
    /// Un paramètre n'est modifiable que si son maître a la valeur donnée
    /// </summary>
    public class ParamDependency
    {
        public string Param { get; }
        public string MasterParam { get; }
        public bool EnabledWhen { get; }

        public ParamDependency(string Param, string MasterParam, bool EnabledWhen)
        {
            this.Param = Param;
            this.MasterParam = MasterParam;
            this.EnabledWhen = EnabledWhen;
        }
    }

    /// <summary>
    /// Le catalogue des paramètres que déclarent les plug-ins
    /// </summary>
    public class ParamsSet
    {
        public List<ParamCategory> Categories { get; } = new List<ParamCategory>();
        public Dictionary<string, Param> Params { get; } = new Dictionary<string, Param>(System.StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Dependencies are appended as given, so the same pair can appear twice.
        /// </summary>
        public List<ParamDependency> Dependencies { get; } = new List<ParamDependency>();

        public void AddCategory(ParamCategory Category)
        {
            Categories.Add(Category);
        }

        public void AddParam(Param Param)
        {
            // A later Param with the same name in any casing replaces the earlier one instead of
            // throwing, so adding "Taille" and then "taille" leaves one entry.
            Params[Param.Name] = Param;
        }

        public void AddDependency(ParamDependency Dependency)
        {
            Dependencies.Add(Dependency);
        }
    }
}
