/*
 * Keeps the six DSC calibration selections on the calibration data tab and the candidate lists for
 * four of them, and pushes the chosen set back to the shared model. Each selection setter raises
 * its change notification and then rebuilds Model.SelectedCalibrations. The Kcell and Tcell
 * setters first recompute the direct and reversing heat-capacity lists, which depend on those two
 * choices. UpdateLists filters Kcell and Tcell candidates against the calibrations active on the
 * instrument's cortex, InitializeSelected seeds the selections from the cortex or from fallbacks,
 * and UpdateSelectedCalSets applies a saved set by GUID. OnSetCalibration checks a Kcell for
 * single-sample instruments before the base class acts on it.
 */
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;
using CalroVex.InstrumentMercuryDsc.Nodes;
using System.Collections.Generic;
using System.Linq;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonViewModels.ViewModel.CalibrationViewModels;
using CalroVex.PrismUtility;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonViewModels.ViewModel;
using CalroVex.InstrumentMercuryDsc;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.MercuryCommonPublicInterfaces.CalibrationViewInterfaces;
using CalroVex.InstrumentMercury;
using CalroVex.ThermalResources.Properties;
using ICal = CalroVex.MercuryCommonCalibrationService.ICalibrationSummaryBase;

namespace CalroVex.MercuryDscViewModels.ViewModels.Calibrations
{
  /// <summary>
  /// The base class supplies Model, InstrumentService, SelectedCalSet, LastUnsetCal and
  /// ValidateLastUnsetCal, and declares the hooks overridden here. This type decides which
  /// calibrations of each DSC type are offered and selected.
  /// </summary>
  public class DscCalibrationDataTabViewModel : BaseCalibrationDataTabViewModel, IDscCalibrationDataTabViewModel
  {
    /// <summary>
    /// Current choice per calibration type; null means nothing is chosen for that type, and it is
    /// then left out of Model.SelectedCalibrations.
    /// </summary>
    private ICal _selectedTzeroCalData;
    private ICal _selectedKcellData;
    private ICal _selectedTempCalData;
    private ICal _selectedDirectHeatCap;
    private ICal _selectedRevHeatCap;
    private ICal _selectedT1CalData;

    /// <summary>
    /// Candidate lists for display. They stay null until UpdateLists or UpdateHeatCpList assigns
    /// them, and InitializeSelected treats null the same as empty.
    /// </summary>
    private List<ICal> _availableKCellData;
    private List<ICal> _availableTempCalData;
    private List<ICal> _availableDirectCpData;
    private List<ICal> _availableRevHeatCpData;


    /// <summary>
    /// Class constructor
    /// </summary>
    public DscCalibrationDataTabViewModel() : base()
    {
    }

    /// <summary>
    /// Setting T1 refreshes no candidate list here; the Kcell and Tcell lists only take it into
    /// account the next time UpdateLists runs.
    /// </summary>
    public ICal SelectedT1CalData
    {
      get { return _selectedT1CalData; }
      set
      {
        _selectedT1CalData = value;
        RaisePropertyChanged("SelectedT1CalData");
        UpdateSelectedCalibrations();
      }
    }

    /// <summary>
    /// Like T1, the Tzero choice gates the Kcell and Tcell lists only through UpdateLists, not at
    /// once.
    /// </summary>
    public ICal SelectedTzeroCalData
    {
      get { return _selectedTzeroCalData; }
      set
      {
        _selectedTzeroCalData = value;
        RaisePropertyChanged("SelectedTzeroCalData");
        UpdateSelectedCalibrations();
      }
    }

    /// <summary>
    /// UpdateHeatCpList runs before UpdateSelectedCalibrations so the heat-capacity lists are
    /// rebuilt against this Kcell choice. Existing heat-capacity selections are not cleared even if
    /// they drop out of the new lists.
    /// </summary>
    public ICal SelectedKcellData
    {
      get { return _selectedKcellData; }
      set
      {
        _selectedKcellData = value;
        RaisePropertyChanged("SelectedKcellData");
        UpdateHeatCpList();
        UpdateSelectedCalibrations();


      }
    }

    /// <summary>
    /// Same order as SelectedKcellData: the direct and reversing Cp lists are rebuilt first, then
    /// the model's selection is refreshed.
    /// </summary>
    public ICal SelectedTempCalData
    {
      get { return _selectedTempCalData; }
      set
      {
        _selectedTempCalData = value;
        RaisePropertyChanged("SelectedTempCalData");
        UpdateHeatCpList();
        UpdateSelectedCalibrations();
      }
    }

    /// <summary>
    /// Collects the non-null selections in a fixed order (Tzero, T1, Tcell, Kcell, direct Cp,
    /// reversing Cp) and hands the model a new list on every call. For example, with only Tzero and
    /// Kcell set, the model receives a two-item list in that order.
    /// </summary>
    protected override void UpdateSelectedCalibrations()
    {
      var selectedCals = new List<ICal>();
      if (SelectedTzeroCalData != null)
        selectedCals.Add(SelectedTzeroCalData);
      if (SelectedT1CalData != null)
        selectedCals.Add(SelectedT1CalData);
      if (SelectedTempCalData != null)
        selectedCals.Add(SelectedTempCalData);
      if (SelectedKcellData != null)
        selectedCals.Add(SelectedKcellData);
      if (SelectedDirectHeatCap != null)
        selectedCals.Add(SelectedDirectHeatCap);
      if (SelectedRevHeatCap != null)
        selectedCals.Add(SelectedRevHeatCap);

      ((ICalSetManagement)Model).SelectedCalibrations = selectedCals;
    }

    /// <summary>
    /// Leaf selections: no list here depends on them, so only the model's selection is refreshed.
    /// </summary>
    public ICal SelectedDirectHeatCap
    {
      get { return _selectedDirectHeatCap; }
      set
      {
        _selectedDirectHeatCap = value;
        RaisePropertyChanged("SelectedDirectHeatCap");
        UpdateSelectedCalibrations();
      }
    }

    public ICal SelectedRevHeatCap
    {
      get { return _selectedRevHeatCap; }
      set
      {
        _selectedRevHeatCap = value;
        RaisePropertyChanged("SelectedRevHeatCap");
        UpdateSelectedCalibrations();
      }
    }

    public List<ICal> AvailableKCellData
    {
      get { return _availableKCellData; }
      set
      {
        _availableKCellData = value;
        RaisePropertyChanged("AvailableKCellData");
      }
    }

    public List<ICal> AvailableTempCalData
    {
      get { return _availableTempCalData; }
      set
      {
        _availableTempCalData = value;
        RaisePropertyChanged("AvailableTempCalData");
      }
    }

    public List<ICal> AvailableDirectCpData
    {
      get
      {
        return _availableDirectCpData;
      }
      set
      {
        _availableDirectCpData = value;
        RaisePropertyChanged("AvailableDirectCpData");
      }
    }

    public List<ICal> AvailableRevHeatCpData
    {
      get
      {
        return _availableRevHeatCpData;
      }
      set
      {
        _availableRevHeatCpData = value;
        RaisePropertyChanged("AvailableRevHeatCpData");
      }
    }


    /// <summary>
    /// Returns without touching any list when the model has no calibrations, so the previous lists
    /// stay in place.
    /// </summary>
    protected override void UpdateLists()
    {
      if (Model.AllCalibrations == null)
        return;

      var kcellListTmp = new List<ICal>();
      // Multi-sample instruments get every Kcell calibration. Otherwise a Kcell is offered only if
      // it was built on the Tzero or T1 calibration active on the cortex, and only while the
      // matching selection is non-null. The comparison uses the cortex's GUID, not the selected
      // calibration's. Example: a Kcell whose Tzero dependency equals the cortex's current Tzero
      // GUID is listed once SelectedTzeroCalData is set, even if a different Tzero is the one
      // selected.
      foreach (ICal calibration in Model.AllCalibrations.Where(item => (item.InstrumentResponse.CalibrationType == CalibrationTypes.KcellCalibration)))
      {
        if (((DSCInstrument)Model.Instrument).IsMultiSample)
        {
          kcellListTmp.Add(calibration);
        }
        else
        {
          // The Tzero test comes first and the T1 dependency is tried only if it fails, so a
          // calibration that passes either test is added exactly once.
          if (calibration.Dependencies.ContainsKey(CalibrationTypes.TzeroCalibration) &&
            SelectedTzeroCalData != null && InstrumentService.Cortex.Calibrations.ContainsKey(CalibrationTypes.TzeroCalibration) &&
            InstrumentService.Cortex.Calibrations[CalibrationTypes.TzeroCalibration].GUID == calibration.Dependencies[CalibrationTypes.TzeroCalibration])
          {
            kcellListTmp.Add(calibration);
          }
          else if (calibration.Dependencies.ContainsKey(CalibrationTypes.T1cellConstant) &&
            SelectedT1CalData != null && InstrumentService.Cortex.Calibrations.ContainsKey(CalibrationTypes.T1cellConstant) &&
            InstrumentService.Cortex.Calibrations[CalibrationTypes.T1cellConstant].GUID == calibration.Dependencies[CalibrationTypes.T1cellConstant])
          {
            kcellListTmp.Add(calibration);
          }
        }
      }
      AvailableKCellData = kcellListTmp;

      var heatCalListTmp = new List<ICal>();
      // Tcell candidates follow the same rules as the Kcell list above.
      foreach (ICal calibration in Model.AllCalibrations.Where(item => (item.InstrumentResponse.CalibrationType == CalibrationTypes.TcellConstant)))
      {
        if (((DSCInstrument)Model.Instrument).IsMultiSample)
        {
          heatCalListTmp.Add(calibration);
        }
        else
        {
          if (calibration.Dependencies.ContainsKey(CalibrationTypes.TzeroCalibration) &&
            SelectedTzeroCalData != null && InstrumentService.Cortex.Calibrations.ContainsKey(CalibrationTypes.TzeroCalibration) &&
            InstrumentService.Cortex.Calibrations[CalibrationTypes.TzeroCalibration].GUID == calibration.Dependencies[CalibrationTypes.TzeroCalibration])
          {
            heatCalListTmp.Add(calibration);
          }
          else if (calibration.Dependencies.ContainsKey(CalibrationTypes.T1cellConstant) &&
            SelectedT1CalData != null && InstrumentService.Cortex.Calibrations.ContainsKey(CalibrationTypes.T1cellConstant) &&
            InstrumentService.Cortex.Calibrations[CalibrationTypes.T1cellConstant].GUID == calibration.Dependencies[CalibrationTypes.T1cellConstant])
          {
            heatCalListTmp.Add(calibration);
          }
        }
      }
      AvailableTempCalData = heatCalListTmp;
      // The heat-capacity lists depend on the Tcell and Kcell choices, so they are rebuilt last.
      UpdateHeatCpList();
    }

    /// <summary>
    /// Seeds all six selections in dependency order: T1 and Tzero first, then Kcell and Tcell, then
    /// the two heat-capacity types. The Kcell and Tcell setters rebuild the heat-capacity lists, so
    /// the emptiness checks for direct and reversing Cp below can see lists filtered against the
    /// choices just made. Each setter also rewrites Model.SelectedCalibrations, so it is reassigned
    /// several times during one call.
    /// </summary>
    protected override void InitializeSelected()
    {
      IMercuryCortex cortex = InstrumentService.Cortex;

      // While the cortex is offline nothing is selected, and earlier selections stay as they were.
      if (!cortex.IsOnline)
      {
        return;
      }

      // When the cortex has an active T1, it is selected only if the model holds a calibration
      // with its GUID. Otherwise the selection is left unchanged and there is no fallback.
      if (cortex.Calibrations.ContainsKey(CalibrationTypes.T1cellConstant))
      {
        // The two conditions are independent: some T1 calibration exists, and some calibration of
        // any type carries the cortex's T1 GUID.
        if (Model.AllCalibrations.Any(x => x.InstrumentResponse.CalibrationType.Equals(CalibrationTypes.T1cellConstant)
          && Model.AllCalibrations.Any(m => m.InstrumentResponse.GUID == cortex.Calibrations[CalibrationTypes.T1cellConstant].GUID)))
        {
          var t1List = new List<ICal>(Model.AllCalibrations.Where(item => (item.InstrumentResponse.CalibrationType == CalibrationTypes.T1cellConstant)));
          SelectedT1CalData = t1List.First(x => x.InstrumentResponse.GUID == cortex.Calibrations[CalibrationTypes.T1cellConstant].GUID);
        }
      }
      else
      {
        // No active T1 on the cortex: reuse LastUnsetCal when ValidateLastUnsetCal returns true
        // for this type, else take the first T1 in the model, which is null if there is none.
        SelectedT1CalData = ValidateLastUnsetCal(CalibrationTypes.T1cellConstant) ? LastUnsetCal :
                       Model.AllCalibrations.FirstOrDefault(x => x.InstrumentResponse.CalibrationType.Equals(CalibrationTypes.T1cellConstant));
      }

      // Tzero follows the same active-or-fallback pattern as T1.
      if (cortex.Calibrations.ContainsKey(CalibrationTypes.TzeroCalibration))
      {
        if (Model.AllCalibrations.Any(x => x.InstrumentResponse.CalibrationType.Equals(CalibrationTypes.TzeroCalibration)
          && Model.AllCalibrations.Any(m => m.InstrumentResponse.GUID == cortex.Calibrations[CalibrationTypes.TzeroCalibration].GUID)))
        {
          var zeroList = new List<ICal>(Model.AllCalibrations.Where(item => (item.InstrumentResponse.CalibrationType == CalibrationTypes.TzeroCalibration)));
          SelectedTzeroCalData = zeroList.First(x => x.InstrumentResponse.GUID == cortex.Calibrations[CalibrationTypes.TzeroCalibration].GUID);
        }
      }
      else
      {
        SelectedTzeroCalData = ValidateLastUnsetCal(CalibrationTypes.TzeroCalibration) ? LastUnsetCal :
                       Model.AllCalibrations.FirstOrDefault(x => x.InstrumentResponse.CalibrationType.Equals(CalibrationTypes.TzeroCalibration));
      }

      // The Kcell lookup adds a type-filtered GUID check before First, so a GUID that belongs only
      // to another type leaves the selection unchanged.
      if (cortex.Calibrations.ContainsKey(CalibrationTypes.KcellCalibration))
      {
        if (Model.AllCalibrations.Any(x => x.InstrumentResponse.CalibrationType.Equals(CalibrationTypes.KcellCalibration)
          && Model.AllCalibrations.Any(m => m.InstrumentResponse.GUID == cortex.Calibrations[CalibrationTypes.KcellCalibration].GUID)))
        {
          var kCellList = Model.AllCalibrations.Where(x => x.InstrumentResponse.CalibrationType.Equals(CalibrationTypes.KcellCalibration));
          if (kCellList.Any(x => x.InstrumentResponse.GUID == cortex.Calibrations[CalibrationTypes.KcellCalibration].GUID))
          {
            SelectedKcellData = kCellList.First(x => x.InstrumentResponse.GUID == cortex.Calibrations[CalibrationTypes.KcellCalibration].GUID);
          }
        }
      }
      else
      {
        // There are no calibrations avaliable to be chosen
        if (AvailableKCellData == null || AvailableKCellData.Count == 0)
        {
          SelectedKcellData = null;
        }
        else
        {
          // The fallback draws from every Kcell calibration in the model, not only from those in
          // AvailableKCellData.
          SelectedKcellData = ValidateLastUnsetCal(CalibrationTypes.KcellCalibration) ? LastUnsetCal :
                       Model.AllCalibrations.FirstOrDefault(x => x.InstrumentResponse.CalibrationType.Equals(CalibrationTypes.KcellCalibration));
        }
      }

      if (cortex.Calibrations.ContainsKey(CalibrationTypes.TcellConstant))
      {
        if (Model.AllCalibrations.Any(x => x.InstrumentResponse.CalibrationType.Equals(CalibrationTypes.TcellConstant)
          && Model.AllCalibrations.Any(m => m.InstrumentResponse.GUID == cortex.Calibrations[CalibrationTypes.TcellConstant].GUID)))
        {
          var heatCalList = Model.AllCalibrations.Where(x => x.InstrumentResponse.CalibrationType.Equals(CalibrationTypes.TcellConstant));
          // FirstOrDefault means a GUID that matches no Tcell calibration sets the selection to
          // null instead of leaving it unchanged.
          SelectedTempCalData = heatCalList.FirstOrDefault(x => x.InstrumentResponse.GUID == cortex.Calibrations[CalibrationTypes.TcellConstant].GUID);
        }
      }
      else
      {
        // There are no calibrations avaliable to be chosen
        if (AvailableTempCalData == null || AvailableTempCalData.Count == 0)
        {
          SelectedTempCalData = null;
        }
        else
        {
          SelectedTempCalData = ValidateLastUnsetCal(CalibrationTypes.TcellConstant) ? LastUnsetCal :
                        Model.AllCalibrations.FirstOrDefault(x => x.InstrumentResponse.CalibrationType.Equals(CalibrationTypes.TcellConstant));
        }
      }

      if (cortex.Calibrations.ContainsKey(CalibrationTypes.DirectHeatCapacity))
      {
        if (Model.AllCalibrations.Any(x => x.InstrumentResponse.CalibrationType.Equals(CalibrationTypes.DirectHeatCapacity)
          && Model.AllCalibrations.Any(m => m.InstrumentResponse.GUID == cortex.Calibrations[CalibrationTypes.DirectHeatCapacity].GUID)))
        {
          // The heat-capacity lookups match on GUID alone across all calibrations, without
          // filtering by type.
          SelectedDirectHeatCap = Model.AllCalibrations.First(x => x.InstrumentResponse.GUID == cortex.Calibrations[CalibrationTypes.DirectHeatCapacity].GUID);
        }
      }
      else
      {
        // AvailableDirectCpData holds whatever the last Tcell or Kcell setter, or UpdateLists,
        // built. A list that is empty for the current choices forces null even if LastUnsetCal
        // would qualify.
        if (AvailableDirectCpData == null || AvailableDirectCpData.Count == 0)
        {
          SelectedDirectHeatCap = null;
        }
        else
        {
          SelectedDirectHeatCap = ValidateLastUnsetCal(CalibrationTypes.DirectHeatCapacity) ? LastUnsetCal :
                        Model.AllCalibrations.FirstOrDefault(x => x.InstrumentResponse.CalibrationType.Equals(CalibrationTypes.DirectHeatCapacity));
        }
      }

      // Reversing Cp mirrors the direct heat-capacity handling.
      if (cortex.Calibrations.ContainsKey(CalibrationTypes.RevHeatCapacity))
      {
        if (Model.AllCalibrations.Any(x => x.InstrumentResponse.CalibrationType.Equals(CalibrationTypes.RevHeatCapacity)
          && Model.AllCalibrations.Any(m => m.InstrumentResponse.GUID == cortex.Calibrations[CalibrationTypes.RevHeatCapacity].GUID)))
        {
          SelectedRevHeatCap = Model.AllCalibrations.First(x => x.InstrumentResponse.GUID == cortex.Calibrations[CalibrationTypes.RevHeatCapacity].GUID);
        }
      }
      else
      {
        if (AvailableRevHeatCpData == null || AvailableRevHeatCpData.Count == 0)
        {
          SelectedRevHeatCap = null;
        }
        else
        {
          SelectedRevHeatCap = ValidateLastUnsetCal(CalibrationTypes.RevHeatCapacity) ? LastUnsetCal :
                       Model.AllCalibrations.FirstOrDefault(x => x.InstrumentResponse.CalibrationType.Equals(CalibrationTypes.RevHeatCapacity));
        }
      }
    }

    /// <summary>
    /// Applies a saved calibration set. Each entry pairs a calibration type with a GUID and is
    /// resolved against the model by both. An entry with no match clears that selection to null,
    /// types absent from the set keep their current selection, and types outside the switch are
    /// ignored.
    /// </summary>
    protected override void UpdateSelectedCalSets()
    {
      if (SelectedCalSet == null)
      {
        return;
      }

      // Entries are applied in the set's own order, and each setter fires its side effects, so
      // Kcell or Tcell entries rebuild the Cp lists partway through the loop.
      foreach (var cal in SelectedCalSet.Calibrations)
      {
        ICal cortBaseCal = null;

        if (Model.AllCalibrations.Any(x => x.InstrumentResponse.GUID == cal.Value && x.InstrumentResponse.CalibrationType == cal.Key))
        {
          cortBaseCal = Model.AllCalibrations.FirstOrDefault(x => x.InstrumentResponse.GUID == cal.Value && x.InstrumentResponse.CalibrationType == cal.Key);
        }

        switch (cal.Key)
        {
          case CalibrationTypes.T1cellConstant:
            SelectedT1CalData = cortBaseCal;
            break;
          case CalibrationTypes.TzeroCalibration:
            SelectedTzeroCalData = cortBaseCal;
            break;
          case CalibrationTypes.TcellConstant:
            SelectedTempCalData = cortBaseCal;
            break;
          case CalibrationTypes.KcellCalibration:
            SelectedKcellData = cortBaseCal;
            break;
          case CalibrationTypes.DirectHeatCapacity:
            SelectedDirectHeatCap = cortBaseCal;
            break;
          case CalibrationTypes.RevHeatCapacity:
            SelectedRevHeatCap = cortBaseCal;
            break;
        }
      }
    }

    /// <summary>
    /// Rebuilds the direct and reversing heat-capacity candidates. A calibration is offered only
    /// when a Tcell and a Kcell are both selected, the cortex has both types active, and the
    /// calibration's Tcell and Kcell dependency GUIDs equal the cortex's active GUIDs. Example:
    /// with SelectedKcellData null, both lists are assigned as empty lists, not null.
    /// </summary>
    private void UpdateHeatCpList()
    {
      var directCpListTmp = new List<ICal>();
      foreach (ICal heatCal in Model.AllCalibrations.Where(item => (item.InstrumentResponse.CalibrationType == CalibrationTypes.DirectHeatCapacity)))
      {
        // The && chain short-circuits, so the Dependencies lookups are reached only after the
        // selection and cortex checks pass.
        if ((SelectedTempCalData != null) && (SelectedKcellData != null) && 
            InstrumentService.Cortex.Calibrations.ContainsKey(CalibrationTypes.TcellConstant) &&
            InstrumentService.Cortex.Calibrations.ContainsKey(CalibrationTypes.KcellCalibration) &&
            (heatCal.Dependencies[CalibrationTypes.TcellConstant] == InstrumentService.Cortex.Calibrations[CalibrationTypes.TcellConstant].GUID) &&
            (heatCal.Dependencies[CalibrationTypes.KcellCalibration] == InstrumentService.Cortex.Calibrations[CalibrationTypes.KcellCalibration].GUID))
        {
          directCpListTmp.Add(heatCal);
        }
      }
      AvailableDirectCpData = directCpListTmp;

      // Reversing Cp uses the same filter.
      var revHeatCpListTmp = new List<ICal>();
      foreach (ICal heatCal in Model.AllCalibrations.Where(item => (item.InstrumentResponse.CalibrationType == CalibrationTypes.RevHeatCapacity)))
      {
        if ((SelectedTempCalData != null) && (SelectedKcellData != null) &&
            InstrumentService.Cortex.Calibrations.ContainsKey(CalibrationTypes.TcellConstant) &&
            InstrumentService.Cortex.Calibrations.ContainsKey(CalibrationTypes.KcellCalibration) &&
            (heatCal.Dependencies[CalibrationTypes.TcellConstant] == InstrumentService.Cortex.Calibrations[CalibrationTypes.TcellConstant].GUID) &&
            (heatCal.Dependencies[CalibrationTypes.KcellCalibration] == InstrumentService.Cortex.Calibrations[CalibrationTypes.KcellCalibration].GUID))
        {
          revHeatCpListTmp.Add(heatCal);
        }
      }
      AvailableRevHeatCpData = revHeatCpListTmp;
    }

    #region BaseCalibrationDataTabViewModel Override
    /// <summary>
    /// A Kcell on a single-sample instrument is checked against the heat-flow type the cortex
    /// reports before the base class acts on it. Multi-sample instruments, null arguments and other
    /// calibration types go straight to the base.
    /// </summary>
    protected override void OnSetCalibration(object arg)
    {
      if (!((DSCInstrument)Model.Instrument).IsMultiSample && arg != null && ((ICal)arg).InstrumentResponse != null && ((ICal)arg).InstrumentResponse.CalibrationType == CalibrationTypes.KcellCalibration)
      {
        // The as casts leave response or cortexNode null on a type mismatch. A null cortexNode
        // skips every check and a null response skips the value checks, so in both cases the
        // calibration passes.
        DSCCmdGetCellConstantCalibrationResponse response = (((ICal)arg).InstrumentResponse) as DSCCmdGetCellConstantCalibrationResponse;
        DSCCortexNode cortexNode = InstrumentService.Cortex as DSCCortexNode;
        bool calValid = true;
        string message = "";
        if (cortexNode != null)
        {
          // Each heat-flow type checks its own field of the Kcell entry and its own validity flag;
          // heat-flow types not listed here are not checked.
          switch (cortexNode.HeatFlowType)
          {
            case MercuryHeatFlowType.DscT1cell:
              if (response != null)
              {
                // A cell constant equal to 1 is rejected with the OffsetCannotBeZero message.
                if (response.KcellEntry.KCellT1.Equals(1))
                {
                  message = string.Format(CalroVex.ThermalResources.Properties.Resources.OffsetCannotBeZero, CalroVex.ThermalResources.Properties.Resources.CellConstant);
                  calValid = false;
                }
              }

              // The range check runs after the value check and overwrites its message, so when
              // both fail the out-of-range text is the one logged.
              if (response != null && !response.T1valid)
              {
                message = string.Format(CalroVex.ThermalResources.Properties.Resources.ValueIsOutOfRange, CalroVex.ThermalResources.Properties.Resources.KCell);
                calValid = false;
              }
              break;
            // Same pair of checks, using the T4 field and the T4valid flag.
            case MercuryHeatFlowType.DscT4FlexCell:
              if (response != null)
              {
                if (response.KcellEntry.KCellT4.Equals(1))
                {
                  message = string.Format(CalroVex.ThermalResources.Properties.Resources.OffsetCannotBeZero, CalroVex.ThermalResources.Properties.Resources.CellConstant);
                  calValid = false;
                }
              }

              if (response != null && !response.T4valid)
              {
                message = string.Format(CalroVex.ThermalResources.Properties.Resources.ValueIsOutOfRange, CalroVex.ThermalResources.Properties.Resources.KCell);
                calValid = false;
              }
              break;
            // The dual and single variants share the T4P field and the T4Pvalid flag.
            case MercuryHeatFlowType.DscT4PCellDual:
            case MercuryHeatFlowType.DscT4PCellSingle:
              if (response != null)
              {
                if (response.KcellEntry.KCellT4P.Equals(1))
                {
                  message = string.Format(CalroVex.ThermalResources.Properties.Resources.OffsetCannotBeZero, CalroVex.ThermalResources.Properties.Resources.CellConstant);
                  calValid = false;
                }
              }

              if (response != null && !response.T4Pvalid)
              {
                message = string.Format(CalroVex.ThermalResources.Properties.Resources.ValueIsOutOfRange, CalroVex.ThermalResources.Properties.Resources.KCell);
                calValid = false;
              }
              break;
          }
        }

        // An invalid calibration is logged with error code 2008 and dropped; returning here means
        // base.OnSetCalibration never receives it.
        if (!calValid)
        {
          NotificationService.LogErrorMessage(2008, message);
          return;
        }
      }

      base.OnSetCalibration(arg);
    }
    #endregion
  }
}
