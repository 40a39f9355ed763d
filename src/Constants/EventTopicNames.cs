/*
 * Adds two event broker topic strings, for binding and for configuring map tools, to the inherited
 * topic names.
 */
using LANNOLOR.Welrilio.Infrastructure.Interface.Interface;

namespace LANNOLOR.Welrilio.SysCommonModule.Constants
{
    public class EventTopicNames : Interface.Constants.EventTopicNames
    {
        public const string MapToolBinding = "topic://MapComponent/MapToolBinding";
        public const string MapToolConfiguring = "topic://MapComponent/MapToolConfiguring";
    }
}
