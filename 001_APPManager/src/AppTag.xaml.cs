using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using I4Framework;
using Newtonsoft.Json.Linq;

namespace APPManager
{
    /// <summary>
    /// The tag icons of an app tile: slots image0 to image9, each with its tag's name as tooltip
    /// (AppListItemBig2 copies them to the info page by these names).
    /// </summary>
    public partial class AppTag : UserControl
    {
        public string appid = "";

        public AppTag()
        {
            InitializeComponent();
        }

        /// <summary>The app list's "tags" array: one object a tag, with its name and icon URL.</summary>
        public void StartLoadTag(JArray tags)
        {
            for (int i = 0; i <= 9; i++)
            {
                Image image = (Image)FindName("image" + i);
                JObject tag = tags != null && i < tags.Count ? tags[i] as JObject : null;
                image.ToolTip = tag == null ? null : (string)(tag["name"] ?? tag["NAME"]);
                string icon = tag == null ? null : (string)(tag["icon"] ?? tag["ICON"]);
                try
                {
                    image.Source = string.IsNullOrEmpty(icon) ? null : new BitmapImage(new Uri(icon, UriKind.RelativeOrAbsolute));
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[StartLoadTag] " + appid + " " + ex.Message);
                    image.Source = null;
                }
            }
        }
    }
}
