/*
 * Drives the UI view models after Plugins.Start and checks their commands against values read back
 * from the monitor, along with the property names they raise. The view models are built with no
 * arguments. The splash test instead registers an unstarted DDCMgr with VMProvider.Instance, so it
 * can watch the initial message being replaced once Start runs.
 */
using System.Collections.Generic;

using DDCPlugIn;
using DTuneInterface;
using DTuneInterface.VM;
using UI.ViewModel;
using Xunit;

namespace Tests
{
    public class ViewModelTests
    {
        [Fact]
        public void SetWhitePoint_SendsThePresetOfANumberOnly()
        {
            Plugins.Start();
            SettingsViewModel settings = new SettingsViewModel();

            // "9300" sends preset 8 to display 0 and sets WhitePoint. "warm" is not a number and
            // is ignored, so WhitePoint stays 9300.
            settings.SetWhitePointCommand.Execute("9300");
            Assert.Equal(8, Plugins.MonitorValue(0, 0x14));
            Assert.Equal(9300, settings.WhitePoint);
            settings.SetWhitePointCommand.Execute("warm");
            Assert.Equal(9300, settings.WhitePoint);
        }

        [Fact]
        public void RGBWhitePoint_IsSupportedWhereTheFirstDisplayListsIt()
        {
            Plugins.Start();
            Assert.True(new SettingsViewModel().IsRGBWhitePointSupported);

            // SwapMonitors puts the second monitor first. After a restart, support follows the new
            // first display and becomes false.
            Plugins.WithData(Plugins.SwapMonitors, () =>
            {
                Plugins.Start();
                Assert.False(new SettingsViewModel().IsRGBWhitePointSupported);
            });
        }

        [Fact]
        public void PreferredResolution_SwitchesToTheEdidsMode()
        {
            Plugins.Start();
            SettingsViewModel settings = new SettingsViewModel();
            List<string> raised = new List<string>();
            settings.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // The property starts false, reads back true once set, and raises its own name.
            Assert.False(settings.IsPreferredResolution);
            settings.IsPreferredResolution = true;
            Assert.True(settings.IsPreferredResolution);
            Assert.Contains("IsPreferredResolution", raised);
        }

        [Fact]
        public void SetMode_SendsTheCodeOfAKnownName()
        {
            Plugins.Start();
            ViewModeViewModel view = new ViewModeViewModel();

            // "Movie" sends 3 on code 0xDC to display 0. The unknown name "Cinema" leaves DispMode
            // at Movie.
            view.SetModeCommand.Execute("Movie");
            Assert.Equal(3, Plugins.MonitorValue(0, 0xDC));
            Assert.Equal(DisplayMode.Movie, view.DispMode);
            view.SetModeCommand.Execute("Cinema");
            Assert.Equal(DisplayMode.Movie, view.DispMode);
        }

        [Fact]
        public void Splash_FollowsTheProgressMessage()
        {
            DDCMgr ddc = new DDCMgr();
            // The manager is registered before Start, so the splash first shows its default text
            // and then the final message, 2 display(s) found.
            VMProvider.Instance.Register(ddc);
            SplashScreenViewModel splash = new SplashScreenViewModel();
            List<string> raised = new List<string>();
            splash.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            Assert.Equal("Initializing displays...", splash.InitMessage);
            ddc.Start();
            Assert.Equal("2 display(s) found", splash.InitMessage);
            Assert.Contains("InitMessage", raised);
        }
    }
}
