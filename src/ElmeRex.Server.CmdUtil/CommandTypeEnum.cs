/*
 * Lists the kinds of command the command-line utility can be asked to run.
 */
namespace ElmeRex.Server.CmdUtil {
    public enum CommandTypeEnum {
        Undefined,
        Install,
        Uninstall,
        Start,
        Stop,
        Restart,
        ResetConfig,
        Help,
        Migration
    }
}
