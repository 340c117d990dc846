using System.IO;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// The trade risk disclosure (RiskDisclosure_&lt;culture&gt;.txt beside the program or under
    /// Files), shown from the help page (type 1).
    /// </summary>
    public class RiskDisclosureWindow : Window
    {
        public RiskDisclosureWindow(int type)
        {
            string path = Prop.AppRootPath + "RiskDisclosure_" + Prop.AppCulture + ".txt";
            if (!File.Exists(path)) path = Prop.AppRootPath + "Files\\RiskDisclosure_" + Prop.AppCulture + ".txt";
            Title = Func.GetResource("RiskDisclosureWindow.Title", "Risk Disclosure").ToString();
            Width = 600;
            Height = 500;
            Content = new TextBox
            {
                Text = File.Exists(path) ? File.ReadAllText(path) : "",
                IsReadOnly = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
        }
    }
}
