/*
 * Fills a WPF Selector from an enum type. Setting the attached EnumTypeItemsSource to an enum Type
 * builds a list of display-text and value pairs from the enum's values, skips those whose field
 * carries IgnoreAttribute, and binds the result as the ItemsSource. Display text is localized
 * through an ILanguageSupport, resolved once from the service locator when a provider is
 * configured. The per-field ignore flags are cached across calls.
 */
using CommonServiceLocator;
using Puzzle.Predefine.Interfaces.Culture;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// Selector附加属性
    /// </summary>
    public static class SelectorAttachedProperty
    {
        /// <summary>
        /// Maps each enum type's field names to whether they carry IgnoreAttribute. Reflection runs
        /// once per name, and every read and write happens under a lock on this dictionary.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, bool>> ignoreMap = new Dictionary<Type, Dictionary<string, bool>>();

        public static readonly DependencyProperty EnumTypeItemsSourceProperty = DependencyProperty.RegisterAttached(
            "EnumTypeItemsSource", typeof(Type), typeof(SelectorAttachedProperty),
            new FrameworkPropertyMetadata(null, OnEnumTypeItemsSourceValueChanged));

        /// <summary>
        /// Stays null if no locator provider is set when the class is first used; enum names are
        /// then shown unlocalized, and the service is not looked up again later.
        /// </summary>
        private static readonly ILanguageSupport languageSupport;

        static SelectorAttachedProperty()
        {
            if (ServiceLocator.IsLocationProviderSet)
            {
                languageSupport = ServiceLocator.Current.GetInstance<ILanguageSupport>();
            }
        }

        /// <summary>
        /// 回调函数
        /// </summary>
        private static void OnEnumTypeItemsSourceValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Selector selector)
            {
                // Null clears the items. A value that is not a Type, or a Type that is not an
                // enum, leaves the Selector unchanged.
                if (e.NewValue == null)
                {
                    selector.ItemsSource = null;
                }
                else
                {
                    if (e.NewValue is Type type)
                    {
                        if (type.IsEnum)
                        {
                            Array array = System.Enum.GetValues(type);

                            List<Tuple<string, object>> list = new List<Tuple<string, object>>();
                            foreach (object o in array)
                            {
                                string str = o.ToString();
                                if (!IsIgnore(type, str))
                                {
                                    if (languageSupport != null)
                                    {
                                        // The lookup key is the enum's full type name, a dot and
                                        // the member name; for example, member Buy of a type
                                        // Ns.Side gives "Ns.Side.Buy".
                                        str = languageSupport.GetString(new string[]
                                        {
                                            type.FullName + "." + str
                                        });
                                    }

                                    list.Add(new Tuple<string, object>(str, o));
                                }
                            }

                            //fill the combobox's itemsource
                            selector.DisplayMemberPath = "Item1";
                            // Item1 is the shown text and Item2 the enum value, so SelectedValue
                            // reads and writes the enum value itself rather than the text.
                            selector.SelectedValuePath = "Item2";

                            selector.ItemsSource = list;
                        }
                    }
                }
            }
        }

        private static bool IsIgnore(Type type, string field)
        {
            lock (ignoreMap)
            {
                if (!ignoreMap.ContainsKey(type))
                {
                    ignoreMap.Add(type, new Dictionary<string, bool>());
                }

                if (!ignoreMap[type].ContainsKey(field))
                {
                    IgnoreAttribute attribute = type.GetField(field).GetCustomAttributes(typeof(IgnoreAttribute), true).Cast<IgnoreAttribute>().FirstOrDefault();

                    ignoreMap[type].Add(field, attribute != null);
                }

                return ignoreMap[type][field];
            }
        }

        public static void SetEnumTypeItemsSource(UIElement element, Type type)
        {
            element.SetValue(EnumTypeItemsSourceProperty, type);
        }

        public static Type GetEnumTypeItemsSource(UIElement element)
        {
            return element.GetValue(EnumTypeItemsSourceProperty) as Type;
        }
    }

    public class IgnoreAttribute : Attribute
    {
    }
}
