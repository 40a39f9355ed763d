namespace LANNOLOR.Welrilio.SysCommonModule.Interface.Constants
{
    /// <summary>
    /// Base of the module's WorkspaceNames; the module's own names are added by Constants.WorkspaceNames.
    /// </summary>
    public class WorkspaceNames
    {
    }
}
