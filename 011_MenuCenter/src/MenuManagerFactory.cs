/*
 * Creates named MenuManager instances through its ThreadSafeFactory base, which receives
 * GetMenuManager as the builder for a given name. The parameterless FetchMenuManager uses the
 * fixed name "MenuManager" as the main menu.
 */
using Puzzle.Predefine;
using Puzzle.Predefine.Interfaces.Menu;

namespace MenuCenter
{
    public class MenuManagerFactory : ThreadSafeFactory<string, IMenuManager>, IMenuManagerFactory
    {
        private static readonly string _defaultMainMenuName_ = "MenuManager";

        public MenuManagerFactory() : base(GetMenuManager)
        {
        }

        /// <summary>
        /// Passes the requested name on as the menu name that the new manager reports from
        /// GetMenuName.
        /// </summary>
        private static IMenuManager GetMenuManager(string name)
        {
            return new MenuManager(name);
        }

        public IMenuManager FetchMenuManager(string menuName)
        {
            // Whether a new manager is built or an existing one returned is decided by the base
            // class's Fetch.
            return base.Fetch(menuName);
        }

        public string GetMainMenuName()
        {
            return _defaultMainMenuName_;
        }

        public IMenuManager FetchMenuManager()
        {
            return FetchMenuManager(GetMainMenuName());
        }
    }
}
