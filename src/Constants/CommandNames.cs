/*
 * Adds this module's command identifiers to the inherited shared command names; each constant's
 * value equals its own name.
 */
using LANNOLOR.Welrilio.Infrastructure.Interface.Interface;

namespace LANNOLOR.Welrilio.SysCommonModule.Constants
{
    public class CommandNames : Interface.Constants.CommandNames
    {
        public const string CreatDB = "CreatDB";
        public const string ViewLog = "ViewLog";
        public const string ViewToolbars = "ViewToolbars";
        public const string ViewValidation = "ViewValidation";
    }
}
