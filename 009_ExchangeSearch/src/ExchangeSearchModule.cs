/*
 * Sets up the module when Prism initializes it: a shared quote service is cached in a static
 * property, and the two search views are registered into regions named after MenuGroupItems
 * values.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using ExchangeSearch.Views;
using I4Framework;
using Puzzle.Predefine.Domains;
using CommonServiceLocator;

namespace ExchangeSearch
{
    public class ExchangeSearchModule : IModule
    {
        public static IQuoteService QuoteService { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Fetched once and then kept for the process; ClassTypeSearchViewModel reads this
            // static to query an exchange's classifications.
            if (QuoteService == null)
                QuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();

            var regionManager = containerProvider.Resolve<IRegionManager>();
            regionManager.RegisterViewWithRegion(MenuGroupItems.市場交易.ToString(), typeof(ExchangeSearchView));
            regionManager.RegisterViewWithRegion(MenuGroupItems.金融商品.ToString(), typeof(ClassTypeSearchView));
        }


        public void RegisterTypes(IContainerRegistry containerRegistry)
        {

        }
    }
}
