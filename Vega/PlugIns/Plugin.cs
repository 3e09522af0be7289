using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using IOLicence;
using logger;
using TemplateObjet.ParamsControl;

namespace PlugIns
{
    /// <summary>
    /// Une entrée qu'offre un plug-in (menu, onglet, tâche…), réservée aux détenteurs d'un de ses droits
    /// </summary>
    public class PluginEntry
    {
        public string Title { get; protected set; }
        public CSTRights[] Rights { get; protected set; } = new CSTRights[0];
        public Plugin Plugin { get; internal set; }

        /// <summary>
        /// Sans droit demandé l'entrée est libre ; sinon il faut en détenir un
        /// </summary>
        public bool IsAllowed(Rights UserRights)
        {
            return Rights.Length == 0 || Rights.Any(r => UserRights[r]);
        }
    }

    /// <summary>
    /// Un module chargé par le gestionnaire de plug-ins
    /// </summary>
    public abstract class Plugin
    {
        protected abstract string GetName();

        protected virtual PluginEntry[] GetEntries()
        {
            return new PluginEntry[0];
        }

        /// <summary>
        /// Le spécifique de licence dont le module a besoin ; null ou "" : aucun
        /// </summary>
        protected virtual string GetSpecificsNeed()
        {
            return null;
        }

        protected virtual int GetPriority()
        {
            return 0;
        }

        public string Name => GetName();
        public string SpecificsNeed => GetSpecificsNeed();
        public int Priority => GetPriority();

        public PluginEntry[] Entries
        {
            get
            {
                PluginEntry[] entries = GetEntries() ?? new PluginEntry[0];
                foreach (PluginEntry entry in entries)
                    entry.Plugin = this;
                return entries;
            }
        }

        /// <summary>
        /// Le module est utilisable : la licence accorde son spécifique
        /// </summary>
        public bool IsGranted(IOLicence.IOLicence Licence)
        {
            return string.IsNullOrEmpty(SpecificsNeed) || (Licence != null && Licence.HaveSpecific(SpecificsNeed));
        }

        public virtual void SetParamsList(ParamsSet Params)
        {
        }

        public virtual void ApplyParams(IParamsValues ParamsValues)
        {
        }

        /// <summary>
        /// Traite un message entre fenêtres (args[0] : son nom) ; true s'il est traité
        /// </summary>
        public virtual bool MsgActionProcess(object msgWindow, string[] args, MsgActionEndCallback endCallback)
        {
            return false;
        }
    }

    /// <summary>
    /// Charge les modules des assemblages d'un dossier
    /// </summary>
    public class PluginManager
    {
        public delegate void LoadedPluginEventHandler(PluginManager Manager, string Filename);

        private readonly List<Plugin> _Plugins = new List<Plugin>();

        public static PluginManager DefaultManager { get; } = new PluginManager();

        /// <summary>
        /// Les modules chargés, par priorité décroissante
        /// </summary>
        public IEnumerable<Plugin> Plugins
        {
            get
            {
                lock (_Plugins)
                    return _Plugins.OrderByDescending(p => p.Priority).ToArray();
            }
        }

        /// <summary>
        /// Crée une instance de chaque classe de module des assemblages du dossier (une seule fois chacune) ;
        /// un fichier qui n'est pas un assemblage .NET est ignoré
        /// </summary>
        public void LookForPlugins(string Directory, string SearchPattern, bool Executables, LoadedPluginEventHandler OnLoaded, bool Recursive, string[] Excluded)
        {
            foreach (string file in System.IO.Directory.GetFiles(Directory, SearchPattern))
            {
                if (Excluded != null && Excluded.Contains(Path.GetFileName(file), StringComparer.OrdinalIgnoreCase))
                    continue;
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetTypes();
                }
                catch (Exception ex) when (ex is BadImageFormatException || ex is FileLoadException || ex is ReflectionTypeLoadException || ex is FileNotFoundException)
                {
                    continue;
                }
                int found = 0;
                foreach (Type type in types.Where(t => t.IsPublic && !t.IsAbstract && typeof(Plugin).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null))
                {
                    lock (_Plugins)
                    {
                        if (_Plugins.Any(p => p.GetType() == type))
                            continue;
                        try
                        {
                            _Plugins.Add((Plugin)Activator.CreateInstance(type));
                            found++;
                        }
                        catch (Exception ex)
                        {
                            ULog.AppLog.Warning(ex, "Module {0} non chargé", type.FullName);
                        }
                    }
                }
                if (found > 0)
                    OnLoaded?.Invoke(this, file);
            }
        }

        public void SetParamsList(ParamsSet Set)
        {
            foreach (Plugin plugin in Plugins)
                plugin.SetParamsList(Set);
        }

        public void ApplyOptions(IParamsValues Values)
        {
            foreach (Plugin plugin in Plugins)
                plugin.ApplyParams(Values);
        }

        /// <summary>
        /// Les entrées d'un type des modules que la licence accorde
        /// </summary>
        public IEnumerable<T> Entries<T>(IOLicence.IOLicence Licence) where T : PluginEntry
        {
            return Plugins.Where(p => p.IsGranted(Licence)).SelectMany(p => p.Entries).OfType<T>();
        }

        /// <summary>
        /// Confie le message aux modules, par priorité, jusqu'au premier qui le traite
        /// </summary>
        public bool MsgActionProcess(object msgWindow, string[] args, MsgActionEndCallback endCallback)
        {
            return Plugins.Any(p => p.MsgActionProcess(msgWindow, args, endCallback));
        }
    }
}
