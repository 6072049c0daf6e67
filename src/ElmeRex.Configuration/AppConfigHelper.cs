/*
 * Keeps the application settings in one JSON file and edits them fluently: PrepareChange loads the
 * file into the held model, each setter changes that model and returns the same instance for
 * chaining, and Save writes the model back. The setters and Save act on whatever model the last
 * load, default reset or EnsureCreated left, so calling a setter first dereferences a null model.
 * File reads and writes are serialized through a lock that every instance in the process shares.
 */
using System.IO;
using Newtonsoft.Json;

namespace ElmeRex.Configuration
{
  public class AppConfigHelper
  {
    /// <summary>
    /// Static, so every helper instance takes the same lock around file access; it does not guard
    /// the in-memory model.
    /// </summary>
    private static object _fileLock = new object();
    private readonly string _path;
    private AppConfigModel _appConfig;

    public AppConfigHelper(string path)
    {
      _path = path;
    }

    public AppConfigHelper PrepareChange()
    {
      Load();
      return this;
    }

    public AppConfigHelper SetAdminPasswordHash(string hash)
    {
      _appConfig.Security.AdminPasswordHash = hash;
      return this;
    }

    public AppConfigHelper SetHardwareResponseTimeout(int timeout)
    {
      _appConfig.Hardware.Network.ResponseTimeout = timeout;
      return this;
    }

    public AppConfigHelper SetDeleteOldLogs(bool value)
    {
      _appConfig.CleanUpDbService.DeleteOldLogs = value;
      return this;
    }

    public AppConfigHelper SetComplexAutoReloading(bool value)
    {
      _appConfig.ComplexAutoReloading.ReloadComplexAutomatically = value;
      return this;
    }

    public AppConfigHelper SetComplexAutoReloadingTimeout(int value)
    {
      _appConfig.ComplexAutoReloading.ReloadTimeoutMinutes = value;
      return this;
    }

    /// <summary>
    /// Returns void, so it ends a chain, and nothing is written until Save is called.
    /// </summary>
    public void SetAllDefault()
    {
      _appConfig = GetDefaultConfig();
    }

    public AppConfigHelper SetWithoutPasswordDefault()
    {
      // Keeps the loaded model so its admin password hash survives the reset to defaults; a model
      // must already be loaded.
      var temp = _appConfig;

      _appConfig = GetDefaultConfig();
      _appConfig.Security.AdminPasswordHash = temp.Security.AdminPasswordHash;

      return this;
    }

    public AppConfigModel GetConfig()
    {
      // Rereads the file on every call, so unsaved changes made through the setters are replaced.
      Load();

      return _appConfig;
    }

    public void Save()
    {
      var json = JsonConvert.SerializeObject(_appConfig);

      lock (_fileLock)
      {
        File.WriteAllText(_path, json);
      }
    }

    public void EnsureCreated()
    {
      if (!File.Exists(_path))
      {
        _appConfig = GetDefaultConfig();
        Save();
      }
    }

    private void Load()
    {
      lock (_fileLock)
      {
        string fileContent = File.ReadAllText(_path);
        _appConfig = JsonConvert.DeserializeObject<AppConfigModel>(fileContent);
      }

      // A file without the auto-reloading section deserializes it as null, so only that section is
      // filled from defaults (reload on, 10 minutes).
      if (_appConfig.ComplexAutoReloading == null)
      {
        var defaultConfig = GetDefaultConfig();
        _appConfig.ComplexAutoReloading = defaultConfig.ComplexAutoReloading;
      }
   }

    private AppConfigModel GetDefaultConfig()
    {
      return new AppConfigModel()
      {
        CleanUpDbService = new CleanUpDbServiceModel()
        {
          DeleteOldLogs = true
        },
        Hardware = new HardwareModel()
        {
          Network = new NetworkModel()
          {
            ResponseTimeout = 500
          }
        },
        Security = new SecurityConfigModel()
        {
          AdminPasswordHash = "8fbec1e44d3e52c221e902323868ec57"
        },
        ComplexAutoReloading = new ComplexAutoReloadingModel()
        {
          ReloadComplexAutomatically = true,
          ReloadTimeoutMinutes = 10
        }
      };
    }
  }
}
