namespace LANNOLOR.Welrilio.SysCommonModule.Interface.Constants
{
    /// <summary>
    /// Base of the module's EventTopicNames; the module's own names are added by Constants.EventTopicNames.
    /// </summary>
    public class EventTopicNames
    {
    }
}
