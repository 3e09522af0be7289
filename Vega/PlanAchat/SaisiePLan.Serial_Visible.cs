/*
 * Wraps a list of boolean flags in a nested class whose generic base class takes the class itself
 * as its type argument.
 */
namespace PlanAchat
{
    using System.Collections.Generic;

    using TemplateObjet;

    public partial class SaisiePLan : AvForm.VForm
    {
        public class Serial_Visible : SerializableXml<Serial_Visible>
        {
            public List<bool> Visible;
            public Serial_Visible(List<bool> Visible)
            {
                // Keeps the caller's list reference, so later changes to that list show here.
                this.Visible = Visible;
            }
            /// <summary>
            /// The parameterless constructor starts with an empty list, so Visible is never null
            /// here.
            /// </summary>
            public Serial_Visible()
            {
                this.Visible = new List<bool>();
            }
        }
    }
}
