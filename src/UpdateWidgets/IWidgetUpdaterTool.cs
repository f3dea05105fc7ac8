/*
 * Contract for updating widgets from parsed options, returning an exit code.
 */
using System.ComponentModel.DataAnnotations;

namespace Zenranix.MelroDex.UpdateWidgets
{
    interface IWidgetUpdaterTool
    {
        int Update(UpdateWidgetsOptions options);
    }
}
