// Stand-in for AvalonDock's XmlLayoutSerializer: writes the manager's layout as the XML that 002
// reads back (LayoutRoot, RootPanel, pane groups, panes, anchorables, FloatingWindows).
using System.Globalization;
using System.IO;
using System.Xml;

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
    public class XmlLayoutSerializer
    {
        private readonly DockingManager manager;

        public XmlLayoutSerializer(DockingManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// This stub offers only Serialize and writes a fixed subset: groups, panes, and each
        /// anchorable's texts and floating bounds. AvalonDock's serializer can also Deserialize,
        /// and it writes more state, such as hidden and selected content.
        /// </summary>
        public void Serialize(TextWriter writer)
        {
            using (XmlWriter xml = XmlWriter.Create(writer, new XmlWriterSettings { Indent = true }))
            {
                LayoutRoot root = manager.Layout;
                xml.WriteStartElement("LayoutRoot");
                WriteGroup(xml, "RootPanel", root.RootPanel.Orientation, root.RootPanel.Children);
                xml.WriteStartElement("FloatingWindows");
                foreach (LayoutFloatingWindow window in root.FloatingWindows)
                {
                    var anchorableWindow = window as LayoutAnchorableFloatingWindow;
                    if (anchorableWindow == null || anchorableWindow.RootPanel == null) continue;
                    xml.WriteStartElement("LayoutAnchorableFloatingWindow");
                    WriteGroup(xml, "RootPanel", anchorableWindow.RootPanel.Orientation, anchorableWindow.RootPanel.Children);
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
                xml.WriteEndElement();
            }
        }

        private static void WriteGroup(XmlWriter xml, string name, System.Windows.Controls.Orientation orientation, System.Collections.IEnumerable children)
        {
            xml.WriteStartElement(name);
            xml.WriteAttributeString("Orientation", orientation.ToString());
            foreach (object child in children)
            {
                if (child is LayoutAnchorablePaneGroup group) WriteGroup(xml, "LayoutAnchorablePaneGroup", group.Orientation, group.Children);
                else if (child is LayoutAnchorablePane pane) WritePane(xml, pane);
            }
            xml.WriteEndElement();
        }

        private static void WritePane(XmlWriter xml, LayoutAnchorablePane pane)
        {
            xml.WriteStartElement("LayoutAnchorablePane");
            foreach (LayoutAnchorable anchorable in pane.Children)
            {
                xml.WriteStartElement("LayoutAnchorable");
                WriteText(xml, "Title", anchorable.Title);
                WriteText(xml, "ComponentName", anchorable.ComponentName);
                WriteText(xml, "ContentId", anchorable.ContentId);
                WriteText(xml, "UserSetting", anchorable.UserSetting);
                WriteText(xml, "LeftTitle", anchorable.LeftTitle);
                WriteText(xml, "RightTitle", anchorable.RightTitle);
                WriteText(xml, "FloatingLeft", anchorable.FloatingLeft.ToString(CultureInfo.InvariantCulture));
                WriteText(xml, "FloatingTop", anchorable.FloatingTop.ToString(CultureInfo.InvariantCulture));
                WriteText(xml, "FloatingWidth", anchorable.FloatingWidth.ToString(CultureInfo.InvariantCulture));
                WriteText(xml, "FloatingHeight", anchorable.FloatingHeight.ToString(CultureInfo.InvariantCulture));
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
        }

        private static void WriteText(XmlWriter xml, string name, string value)
        {
            // Null or empty values are left out, not written as empty attributes, so a reader must
            // treat a missing attribute as empty.
            if (!string.IsNullOrEmpty(value)) xml.WriteAttributeString(name, value);
        }
    }
}
