using System.Collections.Generic;

namespace LANNOLOR.Welrilio.SysCommonModule.BusinessEntities
{
    /// <summary>
    ///     Provides a container for geometries used to create features in a point layer.
    /// </summary>
    public class GeometryContainer
    {
        /// <summary>
        ///     Well-known binary for geometry.
        /// </summary>
        public byte[] WKB;
        /// <summary>
        ///     Name of feature (e.g. node id or catchment id).
        /// </summary>
        public string Name;
        /// <summary>
        ///     Additional column names of the attribute table.
        /// </summary>
        public List<string> ColumnNames = new List<string>();
        /// <summary>
        ///     Additional values for the columns of the attribute table.
        /// </summary>
        public List<string> ColumnValues = new List<string>();
    }
}
