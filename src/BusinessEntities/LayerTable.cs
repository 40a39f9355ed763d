/*
 * Groups a layer name with its table and column names in one plain struct.
 */
namespace LANNOLOR.Welrilio.SysCommonModule.BusinessEntities
{
    public struct LayerTable
    {
        public string layerName;
        public string tableName;
        public string idColumnName;
        public string simpleTableName;
        public string textColumnName;
    }
}
