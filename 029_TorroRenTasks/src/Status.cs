/*
 * Outcome values a task run can end with.
 */
namespace TorroRen.Tasks
{
    public enum Status
    {
        Success,
        Failed,
        Cancelled,
        Expired
    }
}
