namespace LANNOLOR.Welrilio.SysCommonModule.Interface.Constants
{
    /// <summary>
    /// Base of the module's UIExtensionSiteNames; the module's own names are added by Constants.UIExtensionSiteNames.
    /// </summary>
    public class UIExtensionSiteNames
    {
    }
}
