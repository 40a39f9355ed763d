/*
 * Subclasses the shared UI extension site names without adding members.
 */
using LANNOLOR.Welrilio.Infrastructure.Interface.Interface;

namespace LANNOLOR.Welrilio.SysCommonModule.Constants
{
    public class UIExtensionSiteNames : Interface.Constants.UIExtensionSiteNames
    {
    }
}
