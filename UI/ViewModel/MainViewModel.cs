/*
 * Declares enums naming the panel kinds and the view's tabs, including Unset.
 */
using DTuneInterface.VM;

namespace UI.ViewModel
{
    public enum PanelType { Brightness, Volume };
    public enum UIViewTab { Unset, Mode, Adjust, Settings, Options }
}
