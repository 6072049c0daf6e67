/*
 * Lists the kinds of data change, numbered from one so the default zero matches none.
 */
namespace ElmeRex.SignalR.Models
{
    public enum DataChangedAction
    {
        Create = 1,
        Update = 2,
        Delete = 3,
        Restore = 4
    }
}
