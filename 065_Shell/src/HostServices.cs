// The services the Prism host hands the modules (they resolve them and nothing in the parts
// implements them): texts, logs, the one quote and order service behind their factories, styles.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Infrastructure.Style;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using static I4Framework.Define;

namespace Shell
{
    /// <summary>Each key's text from the application resources, else the key itself.</summary>
    public class LanguageSupport : ILanguageSupport
    {
        public string GetString(params string[] keys) =>
            string.Concat(keys.Select(key => Func.GetResource(key, null) as string ?? key));
    }

    /// <summary>The modules' log: lines go to I4Framework's log file.</summary>
    public class CommonLogs : ICommonLogs
    {
        static void Write(LogStatus status, object sender, string message) => Func.SystemLogger(status, sender, message);

        public void Debug(string message) => Write(LogStatus.DEBUG, null, message);
        public void Debug(object sender, string message) => Write(LogStatus.DEBUG, sender, message);
        public void Info(string message) => Write(LogStatus.INFO, null, message);
        public void Warn(string message) => Write(LogStatus.WARN, null, message);
        public void Error(string message) => Write(LogStatus.ERROR, null, message);
        public void Error(object sender, string message) => Write(LogStatus.ERROR, sender, message);
        public void Error(object sender, Exception exception) => Write(LogStatus.EXCEPTION, sender, exception.ToString());
        public void Fatal(string message) => Write(LogStatus.FATAL, null, message);
        public void RunAt(string place) => Write(LogStatus.TRACE, null, "[RunAt] " + place);
    }

    /// <summary>One file log for all (FILE is the only kind).</summary>
    public class CommonLogsFactory : ICommonLogsFactory
    {
        readonly ICommonLogs _log = new CommonLogs();

        public ICommonLogs GetInstance() => _log;

        public ICommonLogs GetInstance(CommonLogsTypeEnum type) => _log;
    }

    public class QuoteServiceFactory : IQuoteServiceFactory
    {
        readonly IQuoteService _service;

        public QuoteServiceFactory(IQuoteService service) => _service = service;

        public IQuoteService FetchQuoteService() => _service;
    }

    public class OrderServiceFactory : IOrderServiceFactory
    {
        readonly IOrderService _service;

        public OrderServiceFactory(IOrderService service) => _service = service;

        public IOrderService FetchOrderService() => _service;
    }

    /// <summary>The widget styles (Styles.xaml); templates by key; no menu icons.</summary>
    public class StyleManager : IStyleManager
    {
        ResourceDictionary _styles;

        public ResourceDictionary GetResourceDictionary() =>
            _styles ??= new ResourceDictionary { Source = new Uri("/Shell;component/src/Styles.xaml", UriKind.Relative) };

        public object GetIcon(MenuGroup menuGroup) => null;

        public ControlTemplate GetControlTemplate(string key) => GetResourceDictionary()[key] as ControlTemplate;
    }
}
