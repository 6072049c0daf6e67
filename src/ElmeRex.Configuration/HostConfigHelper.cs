/*
 * Keeps the host's port in a JSON file using the same flow as the application settings:
 * PrepareChange or GetConfig loads the file, SetPort or SetDefault changes the held model, and
 * Save writes it back under a static lock shared by all instances.
 */
using Newtonsoft.Json;
using System.IO;

namespace ElmeRex.Configuration
{
  public class HostConfigHelper
  {
    private static object _fileLock = new object();
    private readonly string _path;
    private HostConfigModel _hostConfig;

    public HostConfigHelper(string path)
    {
      _path = path;
    }

    public HostConfigModel GetConfig()
    {
      // Rereads the file on every call, discarding unsaved changes.
      Load();

      return _hostConfig;
    }

    public HostConfigHelper PrepareChange()
    {
      Load();

      return this;
    }

    public HostConfigHelper SetPort(int port)
    {
      _hostConfig.Port = port;

      return this;
    }

    public HostConfigHelper SetDefault()
    {
      _hostConfig = GetDefaultConfig();

      return this;
    }

    public void Save()
    {
      var json = JsonConvert.SerializeObject(_hostConfig);
      
      lock (_fileLock)
      {
        File.WriteAllText(_path, json);
      }
    }

    public void EnsureCreated()
    {
      // Writes the default port 5000 only when no file exists yet; an existing file is left
      // unchanged.
      if (!File.Exists(_path))
      {
        _hostConfig = GetDefaultConfig();
        Save();
      }
    }

    private void Load()
    {
      lock (_fileLock)
      {
        string fileContent = File.ReadAllText(_path);
        _hostConfig = JsonConvert.DeserializeObject<HostConfigModel>(fileContent);
      }
    }

    private HostConfigModel GetDefaultConfig()
    {
      return new HostConfigModel()
      {
        Port = 5000
      };
    }
  }
}
