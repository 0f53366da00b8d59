/*
 * Tests the calibration data tab view model. Start builds a chain of calibration summaries, each
 * recording the GUIDs of the ones it was made on. It puts one current set on the cortex and gives
 * all of them to the host's calibration service. The tests then check which summaries each list
 * offers against what is current, how SetCalibrationCommand changes the cortex and the lists, how
 * choosing a calibration set changes only the selections, and when a cell constant response is
 * refused. The nested Calibration type is a minimal IMercuryCalibration with its own GUID.
 */
using System;
using System.ComponentModel;
using System.Linq;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryDscViewModels.ViewModels.Calibrations;
using Xunit;
using ICal = CalroVex.MercuryCommonCalibrationService.ICalibrationSummaryBase;

namespace CalroVex.MercuryDscViewModels.Tests
{
    public class CalibrationDataTabTests
    {
        private ModuleHost _host;
        private IDscCalibrationDataTabViewModel _tab;
        /// <summary>
        /// Fields without a suffix are current. Old ones are made on _tzeroOld or on calibrations
        /// made on it. T1 ones are made on _t1.
        /// </summary>
        private CalibrationSummary _tzero, _tzeroOld, _t1, _kcell, _kcellOld, _kcellT1, _temp, _tempOld, _tempT1, _direct, _directOld, _rev, _revOld;

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void J33_ListsHoldTheCalibrationsMadeOnTheCurrentOnes(bool multiSample)
        {
            Start(multiSample);

            // Single-sample lists keep only calibrations made on a current one. _kcellOld, made on
            // _tzeroOld, is left out, while _kcellT1 stays because _t1 is current. The
            // multi-sample lists include the Old ones too.
            Assert.Equal(multiSample ? new ICal[] { _kcell, _kcellOld, _kcellT1 } : new ICal[] { _kcell, _kcellT1 }, _tab.AvailableKCellData);
            Assert.Equal(multiSample ? new ICal[] { _temp, _tempOld, _tempT1 } : new ICal[] { _temp, _tempT1 }, _tab.AvailableTempCalData);
            // The heat capacity lists hold only those made on the current temperature and cell
            // constant calibrations.
            Assert.Equal(new ICal[] { _direct }, _tab.AvailableDirectCpData);
            Assert.Equal(new ICal[] { _rev }, _tab.AvailableRevHeatCpData);
            // The strict Equivalent compares the selection with exactly the six calibrations
            // placed on the cortex.
            Assert.Equivalent(new ICal[] { _tzero, _t1, _kcell, _temp, _direct, _rev }, _host.Calibration.SelectedCalibrations, true);
        }

        [Fact]
        public void J33_SettingACalibrationAppliesItAndTheListsFollow()
        {
            Start(false);
            var command = ((DscCalibrationDataTabViewModel)_tab).SetCalibrationCommand;
            // Removing T1 from the cortex drops _kcellT1 and _tempT1 from the lists checked below.
            _host.Instrument.Cortex.Calibrations.Remove(CalibrationTypes.T1cellConstant);

            // Executing with a summary writes its InstrumentResponse instance to the cortex and
            // selects the summary.
            command.Execute(_tzeroOld);

            Assert.Same(_tzeroOld.InstrumentResponse, _host.Instrument.Cortex.Calibrations[CalibrationTypes.TzeroCalibration]);
            Assert.Same(_tzeroOld, _tab.SelectedTzeroCalData);
            // With _tzeroOld current, only calibrations made on it remain in the K cell and
            // temperature lists. The direct list still shows _direct, because the current
            // temperature and cell constant have not changed yet.
            Assert.Equal(new ICal[] { _kcellOld }, _tab.AvailableKCellData);
            Assert.Equal(new ICal[] { _tempOld }, _tab.AvailableTempCalData);
            Assert.Equal(new ICal[] { _direct }, _tab.AvailableDirectCpData);
            command.Execute(_kcellOld);
            // Once _kcellOld replaces _kcell, no heat capacity calibration matches. Each was made
            // either on the current pair or on both Old ones.
            Assert.Empty(_tab.AvailableDirectCpData.Concat(_tab.AvailableRevHeatCpData));
            int directShown = 0, revShown = 0;
            ((INotifyPropertyChanged)_tab).PropertyChanged += (sender, args) =>
            {
                // Each counter keeps the list count seen at the latest change event for that list.
                // (1, 1) therefore shows that a notification was raised and that the list was
                // already updated when it was.
                directShown = args.PropertyName == "AvailableDirectCpData" ? _tab.AvailableDirectCpData.Count : directShown;
                revShown = args.PropertyName == "AvailableRevHeatCpData" ? _tab.AvailableRevHeatCpData.Count : revShown;
            };
            command.Execute(_tempOld);
            Assert.Equal(new ICal[] { _directOld }, _tab.AvailableDirectCpData);
            Assert.Equal(new ICal[] { _revOld }, _tab.AvailableRevHeatCpData);
            Assert.Equal((1, 1), (directShown, revShown));
            Assert.Equal(new ICal[] { _tzeroOld, _kcellOld, _tempOld }, new[] { _tab.SelectedTzeroCalData, _tab.SelectedKcellData, _tab.SelectedTempCalData });
        }

        [Fact]
        public void J33_ACalibrationSetSelectsItsCalibrations()
        {
            Start(false);
            var set = new CalibrationSet();
            foreach (var cal in new[] { _tzeroOld, _kcellOld, _tempOld, _directOld, _revOld })
            {
                // The set maps each calibration type to the GUID of the Old calibration of that
                // type. T1 is not in it.
                set.Calibrations[cal.InstrumentResponse.CalibrationType] = cal.InstrumentResponse.GUID;
            }

            ((DscCalibrationDataTabViewModel)_tab).SelectedCalSet = set;

            // Types in the set are selected by GUID, and T1, absent from the set, keeps _t1.
            Assert.Equal(new ICal[] { _tzeroOld, _t1, _kcellOld, _tempOld, _directOld, _revOld },
                new[] { _tab.SelectedTzeroCalData, _tab.SelectedT1CalData, _tab.SelectedKcellData, _tab.SelectedTempCalData, _tab.SelectedDirectHeatCap, _tab.SelectedRevHeatCap });
            Assert.Equivalent(new ICal[] { _tzeroOld, _t1, _kcellOld, _tempOld, _directOld, _revOld }, _host.Calibration.SelectedCalibrations, true);
            // Choosing a set leaves the cortex unchanged: it still holds the current Tzero.
            Assert.Same(_tzero.InstrumentResponse, _host.Instrument.Cortex.Calibrations[CalibrationTypes.TzeroCalibration]);
        }

        [Theory]
        [InlineData(MercuryHeatFlowType.DscT1cell, 1.2f, true, true)]
        [InlineData(MercuryHeatFlowType.DscT1cell, 1f, true, false)]
        [InlineData(MercuryHeatFlowType.DscT1cell, 1.2f, false, false)]
        [InlineData(MercuryHeatFlowType.DscT4FlexCell, 1.2f, true, true)]
        [InlineData(MercuryHeatFlowType.DscT4FlexCell, 1f, true, false)]
        [InlineData(MercuryHeatFlowType.DscT4FlexCell, 1.2f, false, false)]
        [InlineData(MercuryHeatFlowType.DscT4PCellSingle, 1.2f, true, true)]
        [InlineData(MercuryHeatFlowType.DscT4PCellSingle, 1f, true, false)]
        [InlineData(MercuryHeatFlowType.DscT4PCellDual, 1.2f, false, false)]
        [InlineData(MercuryHeatFlowType.DSC, 1f, false, true)]
        public void J33_ACellConstantIsRefusedWhenItsValueForTheCellIsOneOrInvalid(MercuryHeatFlowType heatFlowType, float value, bool valid, bool applied)
        {
            _host = new ModuleHost(heatFlowType: heatFlowType);
            // For the plain DSC type all three values take the row's value. Other types put 1 in
            // the fields that do not belong to their cell.
            var others = heatFlowType == MercuryHeatFlowType.DSC ? value : 1f;
            // The >= comparison covers the dual as well as the single T4P cell through the enum
            // order. Only the flag for the host's own cell can be valid, and for plain DSC none
            // is.
            var response = new DSCCmdGetCellConstantCalibrationResponse
            {
                KcellEntry = new KcellEntry
                {
                    KCellT1 = heatFlowType == MercuryHeatFlowType.DscT1cell ? value : others,
                    KCellT4 = heatFlowType == MercuryHeatFlowType.DscT4FlexCell ? value : others,
                    KCellT4P = heatFlowType >= MercuryHeatFlowType.DscT4PCellSingle ? value : others
                },
                T1valid = heatFlowType == MercuryHeatFlowType.DscT1cell && valid,
                T4valid = heatFlowType == MercuryHeatFlowType.DscT4FlexCell && valid,
                T4Pvalid = heatFlowType >= MercuryHeatFlowType.DscT4PCellSingle && valid
            };
            var tab = (DscCalibrationDataTabViewModel)_host.Resolve<IDscCalibrationDataTabViewModel>();

            tab.SetCalibrationCommand.Execute(new CalibrationSummary(response));

            // Rows expect the response on the cortex only when its cell's value is not 1 and its
            // flag is valid. The plain DSC row is applied even though every flag is false and
            // every value is 1.
            Assert.Equal(applied, _host.Instrument.Cortex.Calibrations.TryGetValue(CalibrationTypes.KcellCalibration, out var onCortex) && onCortex == response);
            // A refused response is logged as error 2008 instead of being applied.
            Assert.Equal(!applied, _host.Logged(NotificationLevel.Error, 2008));
        }

        [Theory]
        [InlineData(MercuryHeatFlowType.DscT1cell)]
        [InlineData(MercuryHeatFlowType.DscT4FlexCell)]
        [InlineData(MercuryHeatFlowType.DscT4PCellSingle)]
        public void J33_ACellConstantOfAnotherResponseTypeIsApplied(MercuryHeatFlowType heatFlowType)
        {
            _host = new ModuleHost(heatFlowType: heatFlowType);
            // A Kcell calibration that is not a cell constant response is applied for every cell
            // type.
            var response = new Calibration(CalibrationTypes.KcellCalibration);
            var tab = (DscCalibrationDataTabViewModel)_host.Resolve<IDscCalibrationDataTabViewModel>();

            tab.SetCalibrationCommand.Execute(new CalibrationSummary(response));

            Assert.Same(response, _host.Instrument.Cortex.Calibrations[CalibrationTypes.KcellCalibration]);
        }

        private void Start(bool multiSample)
        {
            _host = new ModuleHost(multiSample);
            _tab = _host.Resolve<IDscCalibrationDataTabViewModel>();
            _tzero = Cal(CalibrationTypes.TzeroCalibration);
            _tzeroOld = Cal(CalibrationTypes.TzeroCalibration);
            _t1 = Cal(CalibrationTypes.T1cellConstant);
            _kcell = Cal(CalibrationTypes.KcellCalibration, _tzero);
            _kcellOld = Cal(CalibrationTypes.KcellCalibration, _tzeroOld);
            _kcellT1 = Cal(CalibrationTypes.KcellCalibration, _t1);
            _temp = Cal(CalibrationTypes.TcellConstant, _tzero);
            _tempOld = Cal(CalibrationTypes.TcellConstant, _tzeroOld);
            _tempT1 = Cal(CalibrationTypes.TcellConstant, _t1);
            _direct = Cal(CalibrationTypes.DirectHeatCapacity, _temp, _kcell);
            _directOld = Cal(CalibrationTypes.DirectHeatCapacity, _tempOld, _kcellOld);
            _rev = Cal(CalibrationTypes.RevHeatCapacity, _temp, _kcell);
            _revOld = Cal(CalibrationTypes.RevHeatCapacity, _tempOld, _kcellOld);
            // Only the six current calibrations go on the cortex, keyed by type. The calibration
            // service receives all thirteen.
            foreach (var current in new[] { _tzero, _t1, _kcell, _temp, _direct, _rev })
            {
                _host.Instrument.Cortex.Calibrations[current.InstrumentResponse.CalibrationType] = current.InstrumentResponse;
            }

            _host.Calibration.AllCalibrations = new[]
            {
                _tzero, _tzeroOld, _t1, _kcell, _kcellOld, _kcellT1, _temp, _tempOld, _tempT1, _direct, _directOld, _rev, _revOld
            };
        }

        private static CalibrationSummary Cal(CalibrationTypes type, params CalibrationSummary[] madeOn)
        {
            // K cell summaries wrap a cell constant response with a T4P value of 1.1 and a valid
            // T4P flag. The nested initializer sets KCellT4P on the KcellEntry the response
            // already holds rather than creating a new one. Every other type uses the test
            // Calibration.
            var summary = new CalibrationSummary(type == CalibrationTypes.KcellCalibration
                ? new DSCCmdGetCellConstantCalibrationResponse { KcellEntry = { KCellT4P = 1.1f }, T4Pvalid = true }
                : (IMercuryCalibration)new Calibration(type));
            foreach (var made in madeOn)
            {
                // Dependencies are keyed by the parent's calibration type, so a summary holds at
                // most one parent per type.
                summary.Dependencies[made.InstrumentResponse.CalibrationType] = made.InstrumentResponse.GUID;
            }

            return summary;
        }

        private sealed class Calibration : IMercuryCalibration
        {
            public Calibration(CalibrationTypes type)
            {
                CalibrationType = type;
            }

            public CalibrationTypes CalibrationType { get; }

            /// <summary>
            /// A new GUID per instance lets sets and dependencies tell calibrations of the same
            /// type apart.
            /// </summary>
            public Guid GUID { get; } = Guid.NewGuid();

            public object Clone()
            {
                // The shallow copy keeps the type and the GUID.
                return MemberwiseClone();
            }
        }
    }
}
