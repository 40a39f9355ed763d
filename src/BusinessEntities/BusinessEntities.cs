/*
 * Declares an empty internal class with no fields or methods.
 */
namespace LANNOLOR.Welrilio.SysCommonModule.BusinessEntities
{
    class BusinessEntities
    {
    }
}
