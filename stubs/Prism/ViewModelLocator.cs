// Stand-in for Prism's Prism.Mvvm.ViewModelLocator: AutoWireViewModel sets a view's DataContext
// to its view model found by name ("X.Views.NameView" -> "X.ViewModels.NameViewModel").
using CommonServiceLocator;
using System;
using System.Windows;

[assembly: System.Windows.Markup.XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: System.Windows.Markup.XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism.Mvvm
{
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty =
            DependencyProperty.RegisterAttached("AutoWireViewModel", typeof(bool?), typeof(ViewModelLocator),
                new PropertyMetadata(null, (d, e) => { if ((bool?)e.NewValue == true) AutoWire(d as FrameworkElement); }));

        public static void SetAutoWireViewModel(DependencyObject obj, bool? value) => obj.SetValue(AutoWireViewModelProperty, value);

        /// <summary>The view model type for a view type by the naming rule, or null when there is none.</summary>
        static Type GetViewModelType(Type viewType)
        {
            string name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            name += name.EndsWith("View") ? "Model" : "ViewModel";
            return viewType.Assembly.GetType(name);
        }

        static void AutoWire(FrameworkElement view)
        {
            if (view == null) return;
            Type vmType = GetViewModelType(view.GetType());
            if (vmType == null) return;
            view.DataContext = ServiceLocator.IsLocationProviderSet
                ? ServiceLocator.Current.GetInstance(vmType)
                : Activator.CreateInstance(vmType, true);
        }
    }
}
