namespace LANNOLOR.Welrilio.SysCommonModule.Interface.Constants
{
    /// <summary>
    /// Base of the module's CommandNames; the module's own names are added by Constants.CommandNames.
    /// </summary>
    public class CommandNames
    {
    }
}
