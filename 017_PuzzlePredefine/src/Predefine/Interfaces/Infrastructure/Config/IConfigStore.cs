/*
 * Declares configuration storage. Callers set a file path per type and a store mode. Private
 * configs are saved and read by key, either as typed ConfigDataBase objects or as raw strings, and
 * the string read is asynchronous. Public configs are typed only and readable by key or by type
 * alone. Note that SavePublicConfig takes the data before the key.
 */
using System.Threading.Tasks;

namespace Predefine.Interfaces.Infrastructure.Config
{
    public interface IConfigStore
    {
        void SetConfigFilePath<T>(string path);

        void SetConfigStoreMode(Puzzle.Predefine.Enum.ConfigStoreModeEnum mode);

        void SavePrivateConfig<T>(string key, T configData) where T : Predefine.Domains.Infrastructure.ConfigData.ConfigDataBase, new();

        T GetPrivateConfig<T>(string key) where T : Predefine.Domains.Infrastructure.ConfigData.ConfigDataBase, new();

        void SavePrivateConfig(string key, string data);

        Task<string> GetPrivateConfig(string key);

        void SavePublicConfig<T>(T configData, string key) where T : Predefine.Domains.Infrastructure.ConfigData.ConfigDataBase, new();

        T GetPublicConfig<T>(string key) where T : Predefine.Domains.Infrastructure.ConfigData.ConfigDataBase, new();

        T GetPublicConfig<T>() where T : Predefine.Domains.Infrastructure.ConfigData.ConfigDataBase, new();
    }
}
