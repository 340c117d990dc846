/*
 * Starts the shell's Prism container and module catalog. It checks that the language and log
 * services resolve and work, and that every module is listed after the modules it depends on.
 */
using System.IO;
using System.Linq;
using CommonServiceLocator;
using I4Framework;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Culture;
using Xunit;

namespace Tests.Shell
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel with one another.
    /// </summary>
    [Collection("Prop")]
    public class PrismHostTests
    {
        [Fact]
        public void HostServicesResolveAndEachModuleComesAfterTheModulesItNeeds()
        {
            global::Shell.PrismHost.CreateContainer();
            // A key with no translation comes back as the key itself.
            Assert.Equal("Shell.NoSuchKey", ServiceLocator.Current.GetInstance<ILanguageSupport>().GetString("Shell.NoSuchKey"));
            ServiceLocator.Current.GetInstance<ICommonLogsFactory>().GetInstance().Info("host log line");
            // The logged line must reach the file at Func.LogFilePath.
            Assert.Contains("host log line", File.ReadAllText(Func.LogFilePath));

            IModuleInfo[] modules = global::Shell.PrismHost.CreateCatalog().Modules.ToArray();
            var names = modules.Select(m => m.ModuleName).ToList();
            Assert.Equal("EarlyInitializeModule", names[0]);
            foreach (IModuleInfo module in modules)
                foreach (string needed in module.DependsOn)
                    Assert.InRange(names.IndexOf(needed), 0, names.IndexOf(module.ModuleName) - 1);
        }
    }
}
