/*
 * Holds an administrator password hash string, which stays null unless assigned.
 */
namespace ElmeRex.Configuration
{
    public class SecurityConfigModel
    {
        public string AdminPasswordHash { get; set; }
    }
}
