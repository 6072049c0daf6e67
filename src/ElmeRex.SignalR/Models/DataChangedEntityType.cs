/*
 * Lists the entity kinds a change can concern; the default zero names none of them.
 */
namespace ElmeRex.SignalR.Models
{
    public enum DataChangedEntityType
    {
        SecureObject = 1,
        VideoComplex = 2,
        VideoComplexState = 3
    }
}
