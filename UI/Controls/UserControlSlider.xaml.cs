/*
 * Defines SliderStyle, naming the Brightness, Contrast and OSD slider variants.
 */
using System.Windows;
using System.Windows.Controls;
using DTuneInterface;
using DTuneInterface.VM;

namespace UI.Controls
{
    public enum SliderStyle { Brightness, Contrast, OSD};
}
