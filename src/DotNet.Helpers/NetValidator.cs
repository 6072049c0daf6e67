using System;
using System.Linq;

namespace DotNet.Helpers
{
    public class NetValidator
    {
        /// <summary>
        /// 验证IPv4地址格式是否合法的函数，
        /// 这个函数先检查IP地址是否为null,接着再检查是不是正好 xxx.xxx.xxx.xxx，
        /// 最后检查第一个数不能为0。<br />   
        /// 如果你不喜欢在各个地方都检查如果是广播地址要干嘛干嘛，可以考虑把这个验证做得更彻底。
        /// </summary>
        /// <param name="ipAddress">IPv4Address地址</param>
        /// <returns>合法性</returns>
        public bool ValidateIPv4Format(string ipAddress)
        {
            // 入参不能为空
            if (string.IsNullOrEmpty(ipAddress))
                return false;
            string[] ipBytes = ipAddress.Split('.');
            //要么是 4 个数组成，就是 xxx.xxx.xxx.xxx 的格式
            if (ipBytes.Length != 4)
                return false;

            //每一个数转换为byte类型，继续检查最终是不是真的是数
            foreach (string byteStr in ipBytes)
            {
                byte b;
                // TryParse also accepts surrounding whitespace and a leading plus sign, so " 1"
                // and "+1" pass as parts.
                if (!byte.TryParse(byteStr, out b))
                    return false;
            }

            //第一个数不能为0，好弱智啊，检查1下，根据约定其他的值可以验证，但是第一个数不能为0
            if (byte.Parse(ipBytes[0]) == 0)
                return false;

            // Any address with a nonzero first part is accepted, including broadcast and loopback
            // addresses.
            return true;
        }

        /// <summary>
        /// 验证 子网掩码 格式是否合法的函数，
        /// 验证 192.168.3.101 255.255.255.0 这种匹配的子网掩码
        /// 这个函数先检查 subnetMask 是否为null, 接着再检查是不是正好   xxx.xxx.xxx.xxx  
        /// </summary>
        /// <param name="subnetMask">子网掩码</param>
        /// <returns>合法性</returns>
        public bool ValidateIPv4SubnetMaskFormat(string subnetMask)
        {
            // 入参不能为空
            if (string.IsNullOrEmpty(subnetMask))
                return false;
            string[] netMaskBytes = subnetMask.Split('.');
            //要么是 4 个数组成，就是 xxx.xxx.xxx.xxx 的格式
            if (netMaskBytes.Length != 4)
                return false;

            //每一个数转换为byte类型，继续检查最终是不是真的是数
            foreach (string ipByteStr in netMaskBytes)
            {
                byte b;
                if (!byte.TryParse(ipByteStr, out b))
                    return false;
            }

            // This runs only after the string has exactly four byte-sized parts, so the conversion
            // cannot throw here.
            return IsSubnetMaskUnbrokenAndNonZero(subnetMask);
        }

        /// <summary>
        /// 查找某个 host IP 地址 是不是一个广播地址
        /// 这种方式可适用于： 192.168.3.101 
        /// </summary>
        /// <param name="ipAddress">待查询的IPv4地址</param>
        /// <returns></returns>
        public bool IsHostIPBroadcast(string ipAddress)
        { return IsHostIPBroadcast(ipAddress, "0.0.0.0"); }

        /// <summary>
        /// 验证指定的 Host IP 地址是不是一个 子网广播地址  
        /// <br/>  
        /// Argument：方法参数 <br/>  
        /// 这种方式可适用于： 192.168.3.101 255.255.255.0 这种匹配的子网掩码
        /// </summary>
        /// <param name="ipAddress">待查询的IPv4地址</param>
        /// <param name="subnetMask">子网掩码</param>
        /// <returns>子网掩码是否符合制定的子网广播类型</returns>
        public bool IsHostIPBroadcast(string ipAddress, string subnetMask)
        {
            // 先把 ip 和 subnetmask 转换为对应的 uint 数值
            uint ipUint = ConvertNetParameterStringToUInt(ipAddress);
            uint subnetUint = ConvertNetParameterStringToUInt(subnetMask);

            return (((ipUint & ~subnetUint) == ~subnetUint));
        }

        /// <summary>
        /// 查找某个 host IP 地址 是不是全零地址 
        /// 这种方式可适用于： 192.168.3.101 
        /// </summary>
        /// <param name="ipAddress">待查询的IPv4地址</param>
        /// <returns></returns>
        public bool IsHostIPZero(string ipAddress)
        { return IsHostIPZero(ipAddress, "0.0.0.0"); }

        /// <summary>
        /// 验证指定的 Host IP 地址的主机部分是否全为零（即网络地址）  
        /// <br/>  
        /// Argument：方法参数 <br/>  
        /// 这种方式可适用于： 192.168.3.101 255.255.255.0 这种匹配的子网掩码
        /// </summary>
        /// <param name="ipAddress">待查询的IPv4地址</param>
        /// <param name="subnetMask">子网掩码</param>
        /// <returns>主机部分是否全为零</returns>
        public bool IsHostIPZero(string ipAddress, string subnetMask)
        {
            // 先把 ip 和 subnetmask 转换为对应的 uint 数值
            uint ipUint = ConvertNetParameterStringToUInt(ipAddress);
            uint subnetUint = ConvertNetParameterStringToUInt(subnetMask);

            return ((ipUint & (~subnetUint)) == 0);
        }

        // 判断 子网掩码（subnetMask）是否连续而且非零
        private bool IsSubnetMaskUnbrokenAndNonZero(string subnetMask)
        {
            uint hsmUint = ConvertNetParameterStringToUInt(subnetMask);

            // An all-zero mask would pass the contiguity test, because ~0 + 1 wraps to 0, so it is
            // rejected here.
            if (hsmUint == 0)                   // 如果等于 0 直接返回， 0 是不对的
                return false;

            uint tempSubnetMask = ~hsmUint;     // 先取反
            uint tempSubnetMask2 = tempSubnetMask + 1;  // 再加一

            return ((tempSubnetMask & tempSubnetMask2) == 0);   // 然后按位与；如果 ==0 就是连续的，否则就不是
        }

        /// <summary>
        /// 转换为点分 IP 格式转换为 注意不是用 BitConvert 里面的 ToUInt32 来做的，BitConvert的 ToInt32 方法是： 
        /// 将指定的 4 个字节的有符号整数（ byte 位数组）  在指定的位置转换为一个 32 位有符号整数。  
        /// BitConverter.ToUInt32(netmaskArray, netmaskArray.Length - 4); <br/>
        /// </summary>
        /// <param name="netParameter">被转换的网络参数（IP或子网掩码）字符串</param>
        /// <returns>转换后的数值</returns>
        private uint ConvertNetParameterStringToUInt(string netParameter)
        {
            return BitConverter.ToUInt32(netParameter.Split('.').Select(strByte => byte.Parse(strByte)).ToArray().Reverse().ToArray(), 0);
        }
    }
}
