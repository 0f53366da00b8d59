/*
 * Checks the manufacturing page's edit-and-apply cycle. The page edits a copy of the instrument's
 * settings, and Apply is enabled only while an edit is pending and the instrument is connected.
 * Applying puts the copy on the instrument and writes the settings file. A failed write returns
 * both the instrument and the page to the instrument's values, and a change on the instrument
 * replaces the page's copy.
 */
using System;
using System.IO;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.MercuryDscViewModels.ViewModels;
using Xunit;

namespace CalroVex.MercuryDscViewModels.Tests
{
    public class MfgPageTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own host, container and
        /// instrument.
        /// </summary>
        private readonly ModuleHost _host = new ModuleHost();

        /// <summary>
        /// The cast runs on every read, so this follows the instrument even after its Settings
        /// object is replaced.
        /// </summary>
        private DSCInstrumentSettings OnInstrument => (DSCInstrumentSettings)_host.Instrument.Settings;

        [Fact]
        public void J43_AnEditEnablesApplyWhichPutsTheCopyOnTheInstrumentAndWritesTheFile()
        {
            var page = _host.Resolve<IDscMfgPageViewModel>();
            try
            {
                Assert.False(page.ApplyCommand.CanExecute(null));
                page.Settings.MaximumTemperature = 600;
                // The edit stays on the page's copy, and the instrument keeps 725 until Apply.
                Assert.Equal(725f, OnInstrument.MaximumTemperature);
                _host.Instrument.IsConnected = false;
                Assert.False(page.ApplyCommand.CanExecute(null));
                _host.Instrument.IsConnected = true;
                Assert.True(page.ApplyCommand.CanExecute(null));

                page.ApplyCommand.Execute(null);

                Assert.False(page.ApplyCommand.CanExecute(null));
                Assert.Equal(600f, OnInstrument.MaximumTemperature);
                // The page keeps its own object after Apply, yet a later change on the instrument
                // still shows up in it.
                Assert.NotSame(page.Settings, OnInstrument);
                OnInstrument.MinimumTemperature = -120;
                Assert.Equal(-120f, page.Settings.MinimumTemperature);
                // Starting from fresh settings and loading the file gives 600 back, which shows
                // that Apply wrote the file.
                _host.Instrument.Settings = new DSCInstrumentSettings();
                Assert.True(_host.Instrument.LoadSettingsFile());
                Assert.Equal(600f, OnInstrument.MaximumTemperature);
            }
            finally
            {
                // Removes the file that Apply wrote at the instrument's settings path.
                File.Delete(_host.Instrument.SettingsFilePath);
            }
        }

        [Fact]
        public void J43_AFailedWriteReloadsTheSettings()
        {
            // The GUID-named folder is never created, so writing the settings file here is
            // expected to fail.
            _host.Instrument.SettingsFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "settings.txt");
            var page = _host.Resolve<IDscMfgPageViewModel>();
            page.Settings.MaximumTemperature = 600;

            page.ApplyCommand.Execute(null);

            // After the failed write, the instrument and the page both hold 725 again and the edit
            // is gone.
            Assert.Equal(725f, OnInstrument.MaximumTemperature);
            Assert.Equal(725f, page.Settings.MaximumTemperature);
        }

        [Fact]
        public void J43_AChangeOfTheInstrumentSettingsGivesAFreshCopy()
        {
            var page = _host.Resolve<IDscMfgPageViewModel>();
            var copy = page.Settings;

            OnInstrument.MinimumTemperature = -90;

            // Changing one value on the instrument makes the page swap in a new copy that carries
            // the new value.
            Assert.NotSame(copy, page.Settings);
            Assert.Equal(-90f, page.Settings.MinimumTemperature);
            // The fresh copy starts with no pending edit, and a change to any property, here the
            // tray size, enables Apply.
            Assert.False(page.ApplyCommand.CanExecute(null));
            page.Settings.AutoSamplerTraySize = 50;
            Assert.True(page.ApplyCommand.CanExecute(null));
        }
    }
}
