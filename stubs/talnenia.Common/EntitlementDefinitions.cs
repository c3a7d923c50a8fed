/*
 * Stand-in for the talnenia.EntitlementDefinitions namespace of talnenia.Common: the answer codes
 * of the licence server, of which the stand-in client only ever gives Refused.
 */
namespace talnenia.EntitlementDefinitions
{
    public static class Entitlements
    {
        public enum EntitlementErrorCode
        {
            OperationSuccessful,
            Refused
        }
    }
}
