using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CommonServiceLocator;
using I4Framework;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Infrastructure;
using Puzzle.Predefine.Interfaces.Services;

namespace Tests.TCoreQuoteService
{
    /// <summary>An interface whose properties keep what is set and whose other members do nothing.</summary>
    public class Fake : DispatchProxy
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static T Of<T>() => DispatchProxy.Create<T, Fake>();

        /// <summary>Gives a get-only property of the fake a value.</summary>
        public void Set(string name, object value) => values[name] = value;

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name.StartsWith("set_")) { values[method.Name.Substring(4)] = args[0]; return null; }
            if (method.Name.StartsWith("get_") && values.TryGetValue(method.Name.Substring(4), out object v)) return v;
            if (method.ReturnType == typeof(ICommonLogs)) return Of<ICommonLogs>();
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }

    /// <summary>
    /// The host services the program's start hands the services (container as service locator),
    /// over a settings folder of their own; Prop paths are process-wide, so users join the "Prop"
    /// collection.
    /// </summary>
    public static class Host
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "tcq_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        public static readonly Prism.Ioc.Container Container = new Prism.Ioc.Container();

        static Host()
        {
            Directory.CreateDirectory(Dir);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { Directory.Delete(Dir, true); } catch (IOException) { } };
            Container.RegisterInstance(typeof(ICommonLogsFactory), Fake.Of<ICommonLogsFactory>());
            Container.RegisterInstance(typeof(IEventPlatformFactory), new EventPlatformFactory());
            Container.RegisterInstance(typeof(IDedicatedEventServiceFactory), new DedicatedEventServiceFactory());
            Container.RegisterInstance(typeof(IGobalSetting), Fake.Of<IGobalSetting>());
        }

        public static void Use()
        {
            Prop.AppRootPath = Prop.AppGlobalRootPath = Prop.AppManagerPath = Dir;
            ServiceLocator.SetLocatorProvider(() => Container);
        }
    }
}
