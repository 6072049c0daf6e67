/*
 * Hashes a string's UTF-8 bytes with MD5 on a thread-pool task and returns the digest as lowercase
 * hex.
 */
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace DotNet.Helpers
{
    public class Md5HashHelper
    {
        // Hash计算MD5异步
        /// <summary>
        ///  [参考代码](https://learn.microsoft.com/zh-cn/dotnet/api/system.security.cryptography.md5?view=net-9.0)
        /// 这段代码是指将 MD5 计算包装在异步操作中并返回结果。
        /// </summary>
        public Task<string> CalculateHashAsync(string input)
        {
            // Exceptions, such as a null input, surface through the returned task.
            return Task.Run<string>(() =>
            {
                // A fresh instance per call means concurrent calls share no hasher state.
                using (MD5 md5Hash = MD5.Create())
                {
                    // 将输入字符串转换为字节数组并计算哈希数据  
                    byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));
                    // 创建一个新的Stringbuilder来收集字节并创建字符串  
                    StringBuilder sBuilder = new StringBuilder();
                    // 循环遍历哈希数据的每一个字节并格式化为十六进制字符串  
                    for (int i = 0; i < data.Length; i++)
                    {
                        // "x2" pads each byte to two lowercase digits, e.g. 10 becomes "0a", so
                        // the 16-byte digest always gives 32 characters.
                        sBuilder.Append(data[i].ToString("x2"));
                    }
                    // 返回十六进制字符串  
                    return sBuilder.ToString();
                }
            });
           
        }
    }
}
