/*
 * Plain data carriers for widget creation. ResolveWidgetData describes a widget to be resolved
 * from a menu context, with its arguments, tab title and window options. AddWidgetData pairs an
 * already created element with its menu context and identifier.
 */
using Puzzle.Predefine.Domains.Menu;
using System;
using System.Windows;

namespace Puzzle.Predefine.Domains
{
    public class ResolveWidgetData
    {
        public MenuContext MenuContext { get; set; }
        public Guid Guid { get; set; }

        public object WidgetArgs { get; set; }

        public string TabTitle { get; set; }

        /// <summary>
        /// Defaults to true, so a new widget is selected unless a caller opts out.
        /// </summary>
        public bool IsSelect { get; set; } = true;

        public int AddType { get; set; }

        /// <summary>
        /// 是否从已经加载的widget中分离
        /// </summary>
        public bool IsDetach { get; set; }

        /// <summary>
        /// 是否顶窗
        /// </summary>
        public bool Topmost { get; set; }

        /// <summary>
        /// 启动参数
        /// </summary>
        public string StartUpParam { get; set; }
    }

    public class AddWidgetData
    {
        public FrameworkElement Widget { get; set; }

        public MenuContext MenuContext { get; set; }

        public Guid Guid { get; set; }

        /// <summary>
        /// Widget的特殊需求!! 如果不需要在加载后set select,
        /// 则需要设置为false!
        /// </summary>
        public bool NeedSelectAfterAdd { get; set; } = true;
    }
}
