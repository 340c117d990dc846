/*
 * Restricts what can be typed into a TextBox. The attached CheckType selects integer or decimal
 * format, and CheckPositive forbids a leading minus sign. While a check is active, the TextChanged
 * handler tests the whole text after each edit and removes the just-inserted text if the test
 * fails. Handlers are detached when the box leaves its window and reattached through a one-shot
 * Loaded handler, so reused pages keep their checks.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// TextBox的文本检查
    /// </summary>
    public static class TextChecker
    {
        public static readonly DependencyProperty CheckTypeProperty = DependencyProperty.RegisterAttached(
            "CheckType", typeof(CheckTypeEnum), typeof(TextChecker),
            new FrameworkPropertyMetadata(CheckTypeEnum.None, OnCheckTypeValueChanged));

        public static readonly DependencyProperty CheckPositiveProperty = DependencyProperty.RegisterAttached(
            "CheckPositive", typeof(bool), typeof(TextChecker),
            new FrameworkPropertyMetadata(false, OnCheckPositiveValueChanged));

        /// <summary>
        /// Accepts an optional leading minus followed by digits only. A lone "-" and other partial
        /// input pass, so a number can be typed character by character.
        /// </summary>
        private static readonly Regex intRegex = new Regex("^-?[0-9]*$");
        /// <summary>
        /// A dot is allowed only right after a digit, so "12." and "-1.5" match while ".5", "-.5"
        /// and "1.2.3" do not.
        /// </summary>
        private static readonly Regex floatRegex = new Regex(@"^-?[0-9]*((?<=[0-9])\.)?[0-9]*$");

        private static void OnCheckTypeValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBox textBox)
            {
                if (e.NewValue is CheckTypeEnum type)
                {
                    // Handlers are attached only on the change away from None and removed on the
                    // change back. Switching between Integer and Floating returns early because
                    // the handlers are already in place.
                    if (type == CheckTypeEnum.None)
                    {
                        textBox.TextChanged -= Textbox_TextChanged;
                        textBox.Unloaded -= Textbox_Unloaded;
                    }
                    else if ((CheckTypeEnum)e.OldValue == CheckTypeEnum.None)
                    {
                        textBox.TextChanged += Textbox_TextChanged;
                        textBox.Unloaded += Textbox_Unloaded;
                    }
                    else
                    {
                        return;
                    }
                    SetCheckType(textBox, type);
                }
            }
        }

        private static void OnCheckPositiveValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBox textBox)
            {
                if (e.NewValue is bool check)
                {
                    SetCheckPositive(textBox, check);
                }
            }
        }

        private static void Textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // An empty box is always accepted, and edits that report no changes are ignored.
                if (e.Changes.Count == 0 || string.IsNullOrEmpty(textBox.Text))
                {
                    return;
                }

                CheckTypeEnum checkType = GetCheckType(textBox);
                switch (checkType)
                {
                    case CheckTypeEnum.Integer:
                        //检查是否是整数
                        if (intRegex.IsMatch(textBox.Text))
                        {
                            //是否是正数
                            if (GetCheckPositive(textBox))
                            {
                                //不是负数
                                if (textBox.Text[0] != '-')
                                {
                                    return;
                                }
                            }
                            else
                            {
                                return;
                            }
                        }
                        break;
                    case CheckTypeEnum.Floating:
                        //检查是否是浮点数
                        if (floatRegex.IsMatch(textBox.Text))
                        {
                            //是否是正数
                            if (GetCheckPositive(textBox))
                            {
                                //不是负数
                                if (textBox.Text[0] != '-')
                                {
                                    return;
                                }
                            }
                            else
                            {
                                return;
                            }
                        }
                        break;
                    default:
                        return;
                }

                // Undoes only the first reported change by deleting its inserted characters;
                // deleted characters are not put back. For example, typing "a" after "12" gives
                // "12a" with offset 2 and length 1, which restores "12".
                TextChange change = System.Linq.Enumerable.First(e.Changes);
                // The handler is unhooked while Text is rewritten so the correction does not
                // re-enter the check, and the caret is then moved to the end.
                textBox.TextChanged -= Textbox_TextChanged;
                textBox.Text = textBox.Text.Remove(change.Offset, change.AddedLength);
                textBox.CaretIndex = textBox.Text.Length;
                textBox.TextChanged += Textbox_TextChanged;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs only when the box is no longer in any window. The Loaded handler is removed before
        /// being added, so repeated unloads leave a single subscription.
        /// </summary>
        private static void Textbox_Unloaded(object sender, RoutedEventArgs e)
        {
            //为了重用Frament或者Page,去掉事件绑定
            if (sender is TextBox textBox && Window.GetWindow(textBox) == null)
            {
                textBox.TextChanged -= Textbox_TextChanged;
                textBox.Unloaded -= Textbox_Unloaded;
                textBox.Loaded -= Textbox_Loaded;
                textBox.Loaded += Textbox_Loaded;
            }
        }

        private static void Textbox_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                textBox.Loaded -= Textbox_Loaded;
                // Reattaches only if a check is still set, removing the handlers first so they
                // never stack.
                if (GetCheckType(textBox) != CheckTypeEnum.None)
                {
                    textBox.TextChanged -= Textbox_TextChanged;
                    textBox.Unloaded -= Textbox_Unloaded;
                    textBox.TextChanged += Textbox_TextChanged;
                    textBox.Unloaded += Textbox_Unloaded;
                }
            }
        }

        public static void SetCheckType(UIElement element, CheckTypeEnum type)
        {
            element.SetValue(CheckTypeProperty, type);
        }

        public static CheckTypeEnum GetCheckType(UIElement element)
        {
            return (CheckTypeEnum)element.GetValue(CheckTypeProperty);
        }

        public static void SetCheckPositive(UIElement element, bool value)
        {
            element.SetValue(CheckPositiveProperty, value);
        }

        public static bool GetCheckPositive(UIElement element)
        {
            return (bool)element.GetValue(CheckPositiveProperty);
        }
    }
}
