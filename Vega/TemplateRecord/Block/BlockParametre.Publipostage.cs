using System.Collections.Generic;

namespace TemplateRecord.Block
{
    /// <summary>
    /// La description d'un assistant fait de blocs : ses titres et ses étapes
    /// </summary>
    public partial class BlockParametre
    {
        public string TitreEnCreation { get; set; } = "";
        public string TitreEnModification { get; set; } = "";
        public string TitreAction { get; set; } = "";

        public List<ParametreIBlock> ListBlock { get; } = new List<ParametreIBlock>();

        /// <summary>
        /// Une étape : son bloc, son titre, sa description et les blocs offerts en option
        /// </summary>
        public partial class ParametreIBlock
        {
            public IBlock Block { get; }
            public string Titre { get; }
            public string Description { get; }
            public string Image { get; }
            public int Options { get; }
            public List<ParametreIBlock> OptionBlock { get; } = new List<ParametreIBlock>();

            /// <summary>
            /// Le bloc de liste montré à côté de l'étape (null : aucun)
            /// </summary>
            public IBlock BlockListe { get; set; }

            public ParametreIBlock(IBlock Block, string Titre, string Description, string Image, int Options, bool b1, bool b2, bool b3, bool b4)
            {
                this.Block = Block;
                this.Titre = Titre;
                this.Description = Description;
                this.Image = Image;
                this.Options = Options;
            }
        }
    }
}
