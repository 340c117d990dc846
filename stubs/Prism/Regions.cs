// Stand-in for Prism's regions (Prism.Regions): a control marked with the RegionName attached
// property hosts the views registered for that name. Every host of a name gets its own instance
// of each view, whichever of the two comes first. Views are built through ServiceLocator.Current
// when it is set (the host points it at the container), else by their parameterless constructor.
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
    }

    public class RegionManager : IRegionManager
    {
        static readonly Dictionary<string, List<Type>> _views = new Dictionary<string, List<Type>>();
        static readonly Dictionary<string, List<WeakReference<DependencyObject>>> _hosts = new Dictionary<string, List<WeakReference<DependencyObject>>>();
        static readonly object _lock = new object();

        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager),
                new PropertyMetadata(null, (d, e) => AddHost((string)e.NewValue, d)));

        public static void SetRegionName(DependencyObject regionTarget, string regionName) => regionTarget.SetValue(RegionNameProperty, regionName);

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            List<DependencyObject> hosts;
            lock (_lock)
            {
                Get(_views, regionName).Add(viewType);
                hosts = LiveHosts(regionName);
            }
            foreach (DependencyObject host in hosts)
                Show(host, viewType);
            return this;
        }

        static void AddHost(string regionName, DependencyObject host)
        {
            if (string.IsNullOrEmpty(regionName)) return;
            List<Type> views;
            lock (_lock)
            {
                Get(_hosts, regionName).Add(new WeakReference<DependencyObject>(host));
                views = Get(_views, regionName).ToList();
            }
            foreach (Type viewType in views)
                Show(host, viewType);
        }

        static List<DependencyObject> LiveHosts(string regionName)
        {
            List<WeakReference<DependencyObject>> refs = Get(_hosts, regionName);
            refs.RemoveAll(r => !r.TryGetTarget(out _));
            return refs.Select(r => { r.TryGetTarget(out var h); return h; }).ToList();
        }

        static List<T> Get<T>(Dictionary<string, List<T>> map, string key)
        {
            if (!map.TryGetValue(key, out var list)) map[key] = list = new List<T>();
            return list;
        }

        /// <summary>A ContentControl shows its first view; an ItemsControl or Panel lists them all.</summary>
        static void Show(DependencyObject host, Type viewType)
        {
            host.Dispatcher.Invoke(() =>
            {
                switch (host)
                {
                    case ContentControl cc when cc.Content == null:
                        cc.Content = CreateView(viewType);
                        break;
                    case ItemsControl ic:
                        ic.Items.Add(CreateView(viewType));
                        break;
                    case Panel panel:
                        panel.Children.Add((UIElement)CreateView(viewType));
                        break;
                }
            });
        }

        static object CreateView(Type viewType) => ServiceLocator.IsLocationProviderSet
            ? ServiceLocator.Current.GetInstance(viewType)
            : Activator.CreateInstance(viewType);
    }
}
