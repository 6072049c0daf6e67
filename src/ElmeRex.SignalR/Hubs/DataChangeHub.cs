/*
 * Declares a SignalR hub that defines no server-callable methods of its own.
 */
using Microsoft.AspNetCore.SignalR;
using ElmeRex.SignalR.Models;

namespace ElmeRex.SignalR.Hubs
{
    public class DataChangeHub : Hub
    {
        
    }
}
