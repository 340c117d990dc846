/*
 * Makes Ctrl plus mouse wheel pan the chart and a plain wheel zoom it, raising one event before
 * and one after each wheel step.
 */
using System;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;

namespace M2UIControl.Providers
{
    internal class SciChartMouseWheelZoomModifier : MouseWheelZoomModifier
    {
        public event Action OnScrolling;
        public event Action OnScrolled;

        ///--------------------------------------------------------------------------
        ///<summary>
        ///서버 주기 마우스 휠 동작을 위해 ctrl + 이벤트 시 통지 이벤트 추가
        ///</summary>
        public override void OnModifierMouseWheel(ModifierMouseArgs e)
        {
            if (e.Modifier is MouseModifier.Ctrl)
                ActionType = ActionType.Pan;
            else
                ActionType = ActionType.Zoom;

            // The modifier is cleared only after the action is chosen, so the base handler gets
            // the event with no modifier.
            e.Modifier = MouseModifier.None;

            OnScrolling?.Invoke();
            // Listeners run before and after this call.
            base.OnModifierMouseWheel(e);
            OnScrolled?.Invoke();
        }
    }
}
