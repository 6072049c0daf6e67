/*
 * Command-line tool for managing the service. It reads a command word and an optional parameter,
 * then takes one of three paths. Reset, help and migration run inside this process. Install,
 * uninstall, start, stop and restart become lines of the form "ElmeRex.Server.exe <verb>", which
 * are run one by one through cmd.exe. Reset and migration stop the service before they touch its
 * files and start it again afterwards. All server paths are resolved from this tool's own base
 * directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElmeRex.Configuration;
using ElmeRex.Context.Models;
using ElmeRex.Context;
using System.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace ElmeRex.Server.CmdUtil {
    class Program {
        /// <summary>
        /// These are the same file names the server's Program passes to KestrelHostService,
        /// resolved here against the server directory.
        /// </summary>
        const string appExternalConfigPath = "app-ext-config.json";
        const string hostExternalConfigPath = "host-ext-config.json";

        /// <summary>
        /// Only args[0] and args[1] are read, and any further arguments are ignored. With no
        /// arguments the manual is printed, but an empty command string only prints an error.
        /// </summary>
        static void Main(string[] args) {
            if (args.Length == 0) {
                Console.WriteLine("Неверное число параметров");
                PrintManual();
                return;
            }

            string command = args[0];
            if (string.IsNullOrEmpty(command)) {
                Console.WriteLine("Пустая команда");
                return;
            }

            // Only the migration command uses the parameter, as the path of the version 1 server
            // folder.
            string parameter = args.Length > 1
                ? args[1]
                : null;

            // The command is trimmed and then matched case-sensitively, so "Start" is Undefined.
            CommandTypeEnum commandType = ParseCommand(command.Trim());
            if (commandType == CommandTypeEnum.Undefined) {
                Console.WriteLine("Команда не распознана");
                return;
            }

            if (commandType == CommandTypeEnum.ResetConfig) {
                ResetConfig();
                return;
            }

            if (commandType == CommandTypeEnum.Help) {
                PrintManual();
                return;
            }

            if (commandType == CommandTypeEnum.Migration) {
                if (string.IsNullOrEmpty(parameter)) {
                    Console.WriteLine("Укажите путь до папки с сервером версии 1 в [params]");
                    return;
                }
                Migrate(parameter);
                return;
            }

            // Only install, uninstall, start, stop and restart reach this point, because every
            // other command returned above.
            var cmds = TranslateToCmdInstructions(commandType);
            ExecuteCmdConveyer(cmds);
        }

        private static CommandTypeEnum ParseCommand(string command) {
            switch (command) {
                case "install":
                    return CommandTypeEnum.Install;
                case "uninstall":
                    return CommandTypeEnum.Uninstall;
                case "start":
                    return CommandTypeEnum.Start;
                case "stop":
                    return CommandTypeEnum.Stop;
                case "restart":
                    return CommandTypeEnum.Restart;
                case "reset":
                    return CommandTypeEnum.ResetConfig;
                case "help":
                    return CommandTypeEnum.Help;
                case "migration":
                    return CommandTypeEnum.Migration;
                default:
                    return CommandTypeEnum.Undefined;
            }
        }

        /// <summary>
        /// The exe path is quoted so an install directory containing spaces stays one argument for
        /// cmd.exe. Restart yields two lines, stop then start. Any other command yields an empty
        /// list, which runs nothing.
        /// </summary>
        private static IEnumerable<string> TranslateToCmdInstructions(CommandTypeEnum command) {
            string serverExePath = Path.Combine(GetServerDirectory(), "ElmeRex.Server.exe");
            List<string> cmds = new List<string>();

            switch (command) {
                case CommandTypeEnum.Install:
                    cmds.Add($"\"{serverExePath}\" install");
                    break;
                case CommandTypeEnum.Uninstall:
                    cmds.Add($"\"{serverExePath}\" uninstall");
                    break;
                case CommandTypeEnum.Start:
                    cmds.Add($"\"{serverExePath}\" start");
                    break;
                case CommandTypeEnum.Stop:
                    cmds.Add($"\"{serverExePath}\" stop");
                    break;
                case CommandTypeEnum.Restart:
                    cmds.Add($"\"{serverExePath}\" stop");
                    cmds.Add($"\"{serverExePath}\" start");
                    break;
            }

            return cmds;
        }

        /// <summary>
        /// "/c" makes cmd.exe run the line and exit. With UseShellExecute false the child shares
        /// this console. WaitForExit makes the steps strictly sequential, so restart's start begins
        /// only after the stop process has ended.
        /// </summary>
        private static void ExecuteCmd(string commandText) {
            var psi = new ProcessStartInfo {
                FileName = "cmd.exe",
                Arguments = "/c " + commandText,
                UseShellExecute = false
            };
            var proc = new Process {
                StartInfo = psi
            };
            proc.Start();
            proc.WaitForExit();
        }

        private static void ExecuteCmdConveyer(IEnumerable<string> commands) {
            foreach (var cmd in commands) ExecuteCmd(cmd);
        }

        /// <summary>
        /// The service is stopped first. The host config and then the app config are rewritten with
        /// defaults, each saved before the service starts again.
        /// </summary>
        private static void ResetConfig() {
            ExecuteCmdConveyer(TranslateToCmdInstructions(CommandTypeEnum.Stop));

            var hostConfigHelper = new HostConfigHelper(Path.Combine(GetServerDirectory(), hostExternalConfigPath));
            hostConfigHelper.EnsureCreated();
            hostConfigHelper.SetDefault();
            hostConfigHelper.Save();

            var appConfigHelper = new AppConfigHelper(Path.Combine(GetServerDirectory(), appExternalConfigPath));
            appConfigHelper.EnsureCreated();
            appConfigHelper.SetAllDefault();
            appConfigHelper.Save();

            ExecuteCmdConveyer(TranslateToCmdInstructions(CommandTypeEnum.Start));
        }

        /// <summary>
        /// The tool's own folder is taken as the server folder, so ElmeRex.Server.exe, both config
        /// files and database.db are looked up beside the tool.
        /// </summary>
        private static string GetServerDirectory() {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        private static void PrintManual() {
            Console.WriteLine("Использование: piranos <command> [params]");
            Console.WriteLine("Где <command> одна из обязательных команд, [params] - параметры команды.");
            Console.WriteLine("Список команд:");
            Console.WriteLine("install\t\tУстановить PiranOS сервис");
            Console.WriteLine("uninstall\tУдалить PiranOS сервис");
            Console.WriteLine("start\t\tЗапустить PiranOS сервис");
            Console.WriteLine("stop\t\tОстановить PiranOS сервис");
            Console.WriteLine("restart\t\tПерезапусить PiranOS сервис");
            Console.WriteLine("reset\t\tСбросить параметры PiranOS сервиса до значений по умолчанию");
            Console.WriteLine("migration\tМиграция БД с версии 1 на такущею версию");
            Console.WriteLine("help\t\tВывести мануал");
        }

        /// <summary>
        /// All version 1 data is read into memory before the service is stopped. A missing data
        /// folder therefore returns while the service is still running.
        /// </summary>
        private static void Migrate(string v1Path) {
            var data = Path.Combine(v1Path, "data");
            if (!Directory.Exists(data)) {
                Console.WriteLine("Не удалось найти папку с данными " + data);
                return;
            }

            V1DbHelper v1 = new V1DbHelper(data);
            var secureObjs = v1.ReadSecureObjects();
            var piranComplexes = v1.ReadPiranVideoComplexes();
            var bspComplexes = v1.ReadBspVideoComplexes();

            foreach (var secureObj in secureObjs) {
                // These Where queries are lazy, so each runs during the foreach loops below and
                // compares against secureObj.Id as it is at that moment.
                var relatedPiranComplexes = piranComplexes.Where(item => item.SecureObjectId == secureObj.Id);
                var relatedBspComplexes = bspComplexes.Where(item => item.SecureObjectId == secureObj.Id);
                secureObj.VideoComplexes = new List<VideoComplexModel>();
                foreach (var v in relatedPiranComplexes) {
                    // Setting Id to 0 leaves the key unset, so the new database assigns a fresh
                    // one on insert.
                    v.Id = 0;
                    secureObj.VideoComplexes.Add(v);
                }
                foreach (var b in relatedBspComplexes) {
                    b.Id = 0;
                    secureObj.VideoComplexes.Add(b);
                }
                // This must come after both loops. Zeroing it earlier would make the lazy filters
                // match complexes whose SecureObjectId is 0.
                secureObj.Id = 0;
            }

            ExecuteCmdConveyer(TranslateToCmdInstructions(CommandTypeEnum.Stop));

            string path = Path.Combine(GetServerDirectory(), "database.db");
            var connectionStr = $"Data Source={path}";
            // The target is the SQLite file database.db in the server directory.
            var builder = new DbContextOptionsBuilder().UseSqlite(connectionStr);
            using var context = new ElmeRexContext(builder.Options);
            // One transaction covers every object and its complexes. Either all are inserted or,
            // after a rollback, none are.
            using (IDbContextTransaction transaction = context.Database.BeginTransaction()) {
                try {
                    context.AddRange(secureObjs);
                    context.SaveChanges();
                    transaction.Commit();
                }
                catch (Exception ex) {
                    transaction.Rollback();
                    Console.WriteLine("Не удалось произвести миграцию " + ex.Message);
                    // The service is started on the failure path too, so every path after the stop
                    // brings it back.
                    ExecuteCmdConveyer(TranslateToCmdInstructions(CommandTypeEnum.Start));
                    return;
                }
            }

            ExecuteCmdConveyer(TranslateToCmdInstructions(CommandTypeEnum.Start));

            // The counts cover every complex read from version 1, for example 3 Piran plus 2 Bsp
            // gives 5.
            int migratedComplexes = piranComplexes.Count() + bspComplexes.Count();
            Console.WriteLine($"Мигрировано {secureObjs.Count()} объектов наблюдения и {migratedComplexes} видеокомплексов");
        }
    }
}
