namespace LANNOLOR.Welrilio.SysCommonModule.Constants
{
    /// <summary>
    ///     Contains the names of the standard layers, including in-memory layers
    /// </summary>
    public class LayerNames
    {
        /// <summary>
        ///     Name of the Nodes open GIS layer
        /// </summary>
        public const string NodesLayer = "NodesLayer";
        /// <summary>
        ///     Name of the links open GIS layer
        /// </summary>
        public const string LinksLayer = "LinksLayer";
        /// <summary>
        ///     Name of the catchments open GIS layer
        /// </summary>
        public const string CatchmentsLayer = "CatchmentsLayer";
        /// <summary>
        ///     Name of the catchment connections open GIS layer
        /// </summary>
        public const string CatchConnsLayer = "CatchConnsLayer";
        /// <summary>
        ///     Name of the nodes in memory open GIS layer
        /// </summary>
        public const string NodesInMemoryLayer = "NodesInMemoryLayer";
        /// <summary>
        ///     Name of the links in memory open GIS layer
        /// </summary>
        public const string LinksInMemoryLayer = "LinksLayerInMemory";
        /// <summary>
        ///     Name of the catchments in memory open GIS layer
        /// </summary>
        public const string CatchmentsInMemoryLayer = "CatchmentsInMemoryLayer";
        /// <summary>
        ///     Name of the catchment connections in memory open GIS layer
        /// </summary>
        public const string CatchConnsInMemoryLayer = "CatchConnsInMemoryLayer";
        /// <summary>
        ///     Name of the validation error open GIS layer
        /// </summary>
        public const string ValidationErrorsLayer = "ValidationErrorsLayer";
        /// <summary>
        ///     Name of the validation warning open GIS layer
        /// </summary>
        public const string ValidationWarningsLayer = "ValidationWarningsLayer";
    }
}
