/*
 * Result codes stored by their int values, from None=0 to Passed=4.
 */
namespace Pulse.Apps.Tasks
{
    public enum TaskResultCode
    {
        None,

        Failed,

        Incomplete,

        Complete,

        Passed
    }
}
