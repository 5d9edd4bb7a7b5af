/*
 * CloudScriptRevisionOption sets its values 0 to 2 explicitly, and ContinentCode numbers its codes
 * 0 to 6 in declaration order.
 */
namespace PlayFab.ClientModels
{
    public enum CloudScriptRevisionOption
    {
        Live = 0,
        Latest = 1,
        Specific = 2,
    }

    public enum ContinentCode
    {
        AF,
        AN,
        AS,
        EU,
        NA,
        OC,
        SA,
    }
}
