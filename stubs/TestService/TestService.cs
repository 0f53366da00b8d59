// Replacement for the maker's test service: creates tests with a procedure and segments, and holds the global segment limits.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonTestService.Model;
using CalroVex.MercuryDSCTestService;

namespace CalroVex.MercuryCommonTestService
{
    public class TestService : ITestService
    {
        private IEnumerable<ISegment> _segmentSource = new List<ISegment>
        {
            new RampSegment(),
            new IsoThermalSegment(null, null, 0)
        };

        public TestService(IApplicationService applicationService)
        {
            ApplicationService = applicationService ?? throw new ArgumentNullException(nameof(applicationService));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IApplicationService ApplicationService { get; }

        public ITriosPluginDelegate TriosPluginDelegate { get; } = new TriosPluginDelegate();

        public IEnumerable<ISegment> SegmentSource
        {
            get => _segmentSource;
            set
            {
                _segmentSource = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SegmentSource)));
            }
        }

        public ITest CreateTest(MercuryTestStatus status)
        {
            return new DscTest { Status = status };
        }

        public ITest CreateNew(ITest template)
        {
            return template == null ? new DscTest() : (ITest)template.Clone();
        }

        public List<ITest> DeepCloneTests(List<ITest> tests)
        {
            if (tests == null)
            {
                throw new ArgumentNullException(nameof(tests));
            }

            return tests.Select(test => (ITest)test.Clone()).ToList();
        }
    }

    public class TriosPluginDelegate : ITriosPluginDelegate
    {
        private static readonly Dictionary<MercuryProcedureType, string> TestTypeNames =
            new Dictionary<MercuryProcedureType, string>
            {
                { MercuryProcedureType.TempCal_DSC, "Temperature Calibration" },
                { MercuryProcedureType.TempVer_DSC, "Temperature Verification" },
                { MercuryProcedureType.Calibration_Dsc, "Cell Constant Calibration" },
                { MercuryProcedureType.VerificationDsc, "Cell Constant Verification" }
            };

        public string GetTestTypeName(MercuryProcedureType procedureType)
        {
            return TestTypeNames.TryGetValue(procedureType, out var name) ? name : procedureType.ToString().Replace('_', ' ');
        }
    }
}
