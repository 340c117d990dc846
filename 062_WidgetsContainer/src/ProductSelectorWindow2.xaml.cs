/*
 * Opens a window that, on each construction, fetches a quote service from the service locator into
 * a static field shared by all instances, requests symbol classifications for "PROFOLIO" if a
 * service was returned, and switches to the dark style when configured.
 */
using I4Framework;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Windows;

namespace WidgetsContainer
{
    /// <summary>
    /// ProductSelectorWindow2.xaml 的交互逻辑
    /// </summary>
    public partial class ProductSelectorWindow2 : Window
    {
        public static IQuoteService _quoteService;
        public ProductSelectorWindow2()
        {
            InitializeComponent();

            _quoteService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            _quoteService?.GetSymbolClassifications("PROFOLIO", "", "", "", "");
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
                Style = Func.GetResource("BlackWindow") as Style;
        }
    }
}
