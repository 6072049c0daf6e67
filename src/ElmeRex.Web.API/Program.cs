/*
 * Declares this assembly's static, parameterless Main entry point.
 */
namespace ElmeRex.Web.API
{
    public class Program
    {
        public static void Main()
        {
        }
    }
}
