using System.Collections.Generic;
using System.Linq;
using VReport.Configuration;

namespace VReport.ReportDatas
{
    /// <summary>
    /// Les données d'un rapport : ses lignes, une valeur par élément (à l'indice DataIndex de l'élément)
    /// </summary>
    public class DataSet
    {
        public VReport Report { get; }
        public List<object[]> Rows { get; } = new List<object[]>();

        public DataSet(VReport Report)
        {
            this.Report = Report;
        }

        /// <summary>
        /// Les valeurs différentes de l'élément
        /// </summary>
        public List<object> GetDifferentValues(ElementParameter Element)
        {
            return Rows.Select(r => r[Element.DataIndex]).Distinct().ToList();
        }

        public List<object> GetDifferentColumnsDetailsValues(ColumnParameter MasterColumn)
        {
            return GetDifferentValues(MasterColumn);
        }
    }
}
