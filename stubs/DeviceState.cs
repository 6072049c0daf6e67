// Part of the device stand-ins (stubs/BspCamera, stubs/PiranController): one JSON file per device
// holds its state. The stand-in reads it again on every request, so a user changes a device while it
// runs by editing the file; a missing file is written with the defaults.
using System.IO;
using System.Text.Json;

namespace ElmeRex.Stubs
{
    public static class DeviceState
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { WriteIndented = true };
        private static readonly object FileLock = new object();

        public static T Load<T>(string path, T defaults)
        {
            lock (FileLock)
            {
                if (!File.Exists(path))
                    Write(path, defaults);
                return JsonSerializer.Deserialize<T>(File.ReadAllText(path));
            }
        }

        public static void Save<T>(string path, T state)
        {
            lock (FileLock)
            {
                Write(path, state);
            }
        }

        /// <summary>
        /// Writes a new file and renames it over the old one, so a reader never sees half a file.
        /// </summary>
        private static void Write<T>(string path, T state)
        {
            File.WriteAllText(path + ".new", JsonSerializer.Serialize(state, Options));
            File.Move(path + ".new", path, true);
        }
    }
}
