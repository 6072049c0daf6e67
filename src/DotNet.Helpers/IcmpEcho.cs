using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace DotNet.Helpers
{
    /// <summary>
    /// Reachability is reported as a bool only; errors and timeouts both come back as false.
    /// </summary>
    public class IcmpEcho
    {
        /// <summary>
        /// 发送Icmp数据报文
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="timeout">回显应答(Echo Reply)等待的超时时间(以ms为单位)</param>
        /// <returns>返回的结果如果为true则返回可达，否则不可达</returns>
        public Task<bool> SendAsync(string ip,int timeout)
        {
           // Runs the blocking ping on a pool thread, so parse and ping exceptions surface through
           // the returned task.
           return Task.Run<bool>(()=>
           {
               return Send(ip,timeout);
           });
        }

        /// <summary>
        /// 发送Icmp数据报文
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="timeout">回显应答(Echo Reply)等待的超时时间(以ms为单位)</param>
        /// <returns>返回的结果如果为true则返回可达，否则不可达</returns>
        public bool Send(string ip, int timeout)
        {
            // Throws on text that is not an address rather than returning false.
            return Send(IPAddress.Parse(ip), timeout);
        }

        /// <summary>
        /// 发送Icmp数据报文
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="timeout">回显应答(Echo Reply)等待的超时时间(以ms为单位)</param>
        /// <returns>返回的结果如果为true则返回可达，否则不可达</returns>
        public bool Send(IPAddress ip, int timeout)
        {
            using Ping pingSender = new Ping();
            // Throws if the timeout is negative.
            PingReply reply = pingSender.Send(ip, timeout);
            if (reply!=null)
            {
                if (reply.Status == IPStatus.Success)//回显应答成功
                    return true;
                else
                    return false;
            }
            else
            {
                // Any status other than Success, such as TimedOut, counts as unreachable.
                return false;
            }
        }
    }
}
