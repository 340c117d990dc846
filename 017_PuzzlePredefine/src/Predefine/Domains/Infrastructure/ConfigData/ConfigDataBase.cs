namespace Predefine.Domains.Infrastructure.ConfigData
{
    /// <summary>Base of a settings record kept by IConfigStore.</summary>
    public abstract class ConfigDataBase
    {
    }

    /// <summary>A settings record stored as JSON.</summary>
    public abstract class ConfigJsonData : ConfigDataBase
    {
    }
}
