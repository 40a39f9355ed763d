/*
 * Adds the navigation bar workspace name to the inherited shared workspace names.
 */
using LANNOLOR.Welrilio.Infrastructure.Interface.Interface;

namespace LANNOLOR.Welrilio.SysCommonModule.Constants
{
    public class WorkspaceNames : Interface.Constants.WorkspaceNames
    {

        public const string NavBarWorkspace = "NavBarWorkspace";
    }
}
