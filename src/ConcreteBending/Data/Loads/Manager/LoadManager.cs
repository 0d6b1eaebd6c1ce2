/*
 * Keeps a project's service cases, their loads and every factored load combination in step:
 * building-code combinations, custom user combinations, and one generated combination for each
 * service case. Most edits to cases or loads validate names, apply the edit to a collection,
 * record the affected objects in the shared Change, then call RegenerateCombinations. That call
 * rebuilds the code and service-case combinations and refreshes the cached list that
 * FactoredCombinations returns. The same state is saved to and restored from a binary stream in a
 * fixed field order, which DeepClone also uses. Across the edit methods, a non-null
 * Change.ErrorMsg stops further steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Structure.Model;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.Data.Management;
using IXRARIX.Core.Mesher;

namespace IXRARIX.ConcreteBending.Data.Loads.Manager
{
  public class LoadManager : IReadonlyLoadManager
  {
    /// <summary>
    /// Ways of choosing which load sources get default service cases. ServiceCaseGenerationNames
    /// lists display text for these values by position.
    /// </summary>
    public enum ServiceCaseGeneration
    {
      Simple,
      ASCE7,
      ASCE7Skewed
    }

    // this list needs to be the same order as ServiceCaseGeneration
    public static string[] ServiceCaseGenerationNames = new string[] 
    {
      "Simple",
      "ASCE-7 Load Sources",
      "ASCE-7 With Skewed Laterial"
    };

    /// <summary>
    /// Fixed at ASCE7Skewed, so both filters in CreateDefaultServiceCases pass for every load
    /// source.
    /// </summary>
    public ServiceCaseGeneration CurrentServiceCaseGeneration => ServiceCaseGeneration.ASCE7Skewed;

    /// <summary>
    /// Adds the default service cases again, as not included in analysis and not user defined,
    /// through the same Add path and name validation as a new case.
    /// </summary>
    public void SetServiceCaseGeneration(ServiceCaseGeneration gen, Change ch)
    {
      CreateDefaultServiceCases(ch, false, true, true, false);
    }

    #region Initialization
    /// <summary>
    /// Written at both the start and the end of the stream by Write, and compared against by Read
    /// to choose which optional blocks are present.
    /// </summary>
    private const int CurrentVersion = 20170622;

    /// <summary>
    /// Owns the service cases, and through them every load. Its ChangeEvent is hooked to
    /// OnEmptyServiceCase.
    /// </summary>
    private readonly ServiceCaseCollection mServiceCases;
    /// <summary>
    /// Produces building-code combinations from the service cases and the live load reduction
    /// factors, and holds them between regenerations.
    /// </summary>
    private readonly BuildingCodeManager<ServiceCase> mCodeManager;
    /// <summary>
    /// User-defined combinations. They are the only combinations that Modify and Delete act on.
    /// </summary>
    private readonly FactoredCombinationCollection mCustomCombinations;
    /// <summary>
    /// One combination per included, non-empty service case, each with a factor of 1.0. It is
    /// rebuilt on every regeneration.
    /// </summary>
    private readonly List<FactoredCombination> mServiceCaseCombinations;
    /// <summary>
    /// Merged list of code, custom and service-case combinations. RebuildCombinationCache and Read
    /// fill it, and FactoredCombinations returns it.
    /// </summary>
    private readonly List<FactoredCombination> mCachedCombinations;
    /// <summary>
    /// Passed to the code manager when combinations are generated. It is not readonly because Read
    /// replaces the list.
    /// </summary>
    private List<double> mLiveLoadReductionFactors;
    private readonly Criteria mCriteria;

    /// <summary>
    /// When beingCloned is true, the collections stay empty so Read can fill them. Otherwise
    /// default cases and a strength code set are created first. Either way, the combinations are
    /// regenerated once.
    /// </summary>
    public LoadManager(Criteria criteria, Change change, bool beingCloned)
    {
      Debugging.AssertObject(criteria, "criteria sent to LoadManager ctor");
      Debugging.AssertObject(change, "change sent to LoadManager ctor");
      // The factory lambda lets the code manager build its combinations as FactoredCombination,
      // which RebuildCombinationCache asserts later.
      mCodeManager = new BuildingCodeManager<ServiceCase>(criteria, () => new FactoredCombination(), true);
      mCriteria = criteria;
      mServiceCases = new ServiceCaseCollection();
      // Any change reported by the service case collection triggers a regeneration, whose results
      // are added to that event as cascading effects.
      mServiceCases.ChangeEvent += OnEmptyServiceCase;
      mCustomCombinations = new FactoredCombinationCollection();
      mServiceCaseCombinations = new List<FactoredCombination>();
      mCachedCombinations = new List<FactoredCombination>();
      mLiveLoadReductionFactors = new List<double>();

      // Skipping this for clones keeps default cases and code combinations from duplicating the
      // ones that Read loads.
      if(!beingCloned)
      {
        // add empty cases
        CreateDefaultServiceCases(change);

        // create default code combinations
        // they will regenerate everytime something changes, but we want to have
        // some combinations from the start
        mCodeManager.ActivateCode("ASCE 7-16 LRFD", CombinationType.Strength, mServiceCases, mLiveLoadReductionFactors);
      }

      // if we're being cloned, we'll allow the caller to set the criteria before
      // we generate anything
      RegenerateCombinations(change);
    }

    /// <summary>
    /// Copies this manager by writing it to a memory stream and reading it back into a new manager
    /// built for cloning. It then rebuilds the generated plate loads and area-load delegates that
    /// the stream does not carry.
    /// </summary>
    public LoadManager DeepClone(IReadReference project, Criteria criteria, IReadonlyModel model)
    {
      LoadManager result = null;
      using(var ms = new MemoryStream())
      {
        var bw = new BinaryWriter(ms);
        Write(bw);
        // Rewinds so the reader starts at the version stamp that Write put first.
        ms.Seek(0, SeekOrigin.Begin);
        var br = new BinaryReader(ms);
        result = new LoadManager(criteria, new Change(ChangeType.Data), true);
        // Registers the criteria before Read, so references to it in the stream resolve through
        // the project.
        project.SetObject(criteria);
        result.Read(br, project);
      }

      // the service case objects just set are clones in every way shape or form (minus the picture boxes)
      CloneGeneratedLoads(mServiceCases, project);

      // all new ID's where made in Read*(); so we need to clone those
      // as references for all load data that has already been read so we can set the delegates appropriately
      FixDelegates(result, model);

      return result;
    }

    /// <summary>
    /// This stuff is cloned because it uses ISelected*Members which don't 
    /// support the concept of item references or ID's in other objects.
    /// </summary>
    public static void CloneGeneratedLoads(IEnumerable<ServiceCase> serviceCases, IReadReference readReference)
    {
      // Walks the source manager's cases. Each area load is matched to its copy in readReference
      // by ID, and each generated plate load is recreated on the copy with the plate found by ID
      // and the same Core.
      foreach(var sc in serviceCases)
      {
        foreach(var area in sc.AreaLoads)
        {
          var clonedArea = readReference.FindObjectByID<AreaLoad>(area.ID);
          foreach(var plateLoad in area.GeneratePlateLoads)
          {
            var clonedPlateLoad = new GeneratedPlateLoad(readReference.FindObjectByID<Plate>(plateLoad.Plate.ID), plateLoad.Core);
            clonedArea.PrivateProjectAddLoad(clonedPlateLoad);
          }
        }
      }
    }

    /// <summary>
    /// Area loads use the model's geometry generator as their calculator. Only AreaLoad instances
    /// are rebound, and other load types are left as they are.
    /// </summary>
    public static void FixDelegates(LoadManager manager, IReadonlyModel model)
    {
      foreach(var load in manager.AllLoads)
      {
        AreaLoad area = load as AreaLoad;
        if(area != null)
        {
          area.SetCalculatorDelegate(model.AreaLoadGeometryGenerator);
        }
      }
    }

    /// <summary>
    /// Field order here must match Read exactly: version, service cases, service-case combos,
    /// custom combos, code manager, reduction factors, version.
    /// </summary>
    public void Write(BinaryWriter stream)
    {
      stream.Write(CurrentVersion);

      mServiceCases.Write(stream);

      stream.Write(mServiceCaseCombinations.Count);
      foreach(var combo in mServiceCaseCombinations)
      {
        combo.Write(stream);
      }

      stream.Write(mCustomCombinations.Count);
      foreach(var combo in mCustomCombinations)
      {
        combo.Write(stream);
      }

      // The code manager writes its own block. Read gets back any combinations whose code set it
      // no longer knows.
      mCodeManager.Write(stream, true);

      // The count is stored as a 16-bit value, which is why Read reads it back with ReadInt16.
      stream.Write((Int16) mLiveLoadReductionFactors.Count());
      foreach(var factor in mLiveLoadReductionFactors)
      {
        stream.Write(factor);
      }

      // this added for the history db so it can bail if we try to open a
      // file saved with a different version of the app
      stream.Write(CurrentVersion);
    }

    /// <summary>
    /// Restores the state that Write saved. Every combination it reads is registered with the
    /// project by ID and added to the cache in stream order, so the cache is filled directly here
    /// rather than by RebuildCombinationCache.
    /// </summary>
    public void Read(BinaryReader stream, IReadReference project)
    {
      // The returned version decides which optional blocks follow. For example, a stream older
      // than the live-load threshold reads no factors, so the factor list stays empty.
      int version = ReadFile.CheckVersion(stream, "LoadManager", CurrentVersion);

      mServiceCases.Read(stream, project);

      // Older streams carry five node lists and several scalar settings after the service cases.
      // They are read and dropped only so the next field lines up.
      if(version < 20160512)
      {
        var unusedNodeList = new DataCollection<Node>();
        unusedNodeList.Read(stream, project); // added
        unusedNodeList.Read(stream, project); // removed
        unusedNodeList.Read(stream, project); // updated
        unusedNodeList.Read(stream, project); // combined
        unusedNodeList.Read(stream, project); // split
        stream.ReadInt32(); // minimum
        stream.ReadInt32(); // maximum
        stream.ReadInt32(); // vertical
        stream.ReadString(); // CombinationPrefix
        stream.ReadBoolean(); // WarnForBadNodes
        stream.ReadBoolean(); // WarnForUnusedNodes
        stream.ReadBoolean(); // WarnForSplitNodes
        stream.ReadInt32(); // Min LL
      }

      // Reads one combination from the stream, caches it and registers it with the project so
      // later ID lookups find it. Because of this, the cache must be cleared before the loops
      // below run.
      Func<FactoredCombination> factory = () =>
      {
        FactoredCombination combo = new FactoredCombination();
        combo.Read(stream, project);
        mCachedCombinations.Add(combo);
        project.SetObject(combo);
        return combo;
      };

      // when the building codes are created, the iteration number is used to calculate the name
      // but when we read it in, it doesn't know which iteration that name came from
      // so the name is re-iterated and has an error about being a duplicate and adds all of the loads to the change
      // this will only slow things down, but... whatever

      mCachedCombinations.Clear();
      mServiceCaseCombinations.Clear();
      // Each count is followed by exactly that many combinations, matching the loops in Write.
      int serviceCaseCount = stream.ReadInt32();
      for(int i = 0; i < serviceCaseCount; ++i)
      {
        var equ = factory();
        mServiceCaseCombinations.Add(equ);
      }

      mCustomCombinations.Clear();
      int combinationCaseCount = stream.ReadInt32();
      for(int i = 0; i < combinationCaseCount; ++i)
      {
        var equ = factory();
        mCustomCombinations.Add(equ);
      }

      List<BaseFactoredCombination<ServiceCase>> unknownCombinations;
      // Combinations whose code set no longer exists are turned into custom combos named as
      // before, with " (Custom)" on the code name and the same cases and factors.
      mCodeManager.Read(stream, project, out unknownCombinations);
      // enable the old building code(s) as custom
      foreach(var oldCode in unknownCombinations)
      {
        var newCombo = new FactoredCombination(oldCode.Name,
          oldCode.CodeName + " (Custom)",
          oldCode.CombinationType, false, oldCode.IncludeInAnalysis);

        foreach(var casePair in oldCode.CasesAndFactors)
        {
          newCombo.AddServiceCase(casePair.Key, casePair.Value);
        }
        // Keeping the old ID lets anything that referred to the old combination resolve to the new
        // one.
        newCombo.PrivateProjectSetID(oldCode.ID);

        // don't just go setting my ids unless you set it in the combo as well
        project.SetObject(newCombo);

        mCustomCombinations.Add(newCombo);
        mCachedCombinations.Add(newCombo);
      }
      if(unknownCombinations.Any())
      {
        project.SetWarning("A building code set was not found in the current list.  The cases have been converted to custom factored cases.");
      }

      // Code combinations restored by the code manager also have to be resolvable by ID and
      // present in the cache.
      foreach(var equ in mCodeManager.CodeCombinations)
      {
        var combo = equ as FactoredCombination;
        Debugging.AssertObject(combo, "code manager made unknown combo type");
        project.SetObject(combo);
        mCachedCombinations.Add(combo);
      }

      // this version stamp is here cause git doesn't seem to want to allow for a merge without removing
      // any options being defaulted, removing the Live Load Reduction section stamp, and keeping this one
      // so we'll default it to the 20151022 values if they aren't there
      mLiveLoadReductionFactors = new List<double>();
      // Files below this version have no factor block, so the list stays empty.
      if(version >= 20151022)
      {
        Int16 factorCount = stream.ReadInt16();
        for(int i = 0; i < factorCount; ++i)
        {
          double percentage = stream.ReadDouble();
          mLiveLoadReductionFactors.Add(percentage);
        }
      }

      // Checks the closing stamp that Write appends against the version read at the start.
      ReadFile.DoubleCheckVersion(stream, version);
    }

    /// <summary>
    /// Registers every object that this manager writes, by ID: service cases, all three kinds of
    /// combination, and every load.
    /// </summary>
    public ReadReference BuildReadReference()
    {
      var writableData = mServiceCases.Concat<BaseData>(mServiceCaseCombinations)
                            .Concat(mCustomCombinations).Concat(mCodeManager.CodeCombinations)
                            .Concat(AllLoads);
      var result = new ReadReference();
      foreach(var wd in writableData)
      {
        result.SetObject(wd);
      }
      return result;
    }

    #endregion Save & Restore

    #region Non-Combos
    public IReadOnlyList<ServiceCase> ServiceCases => mServiceCases;
    /// <summary>
    /// The name is checked against service cases, code combos and custom combos. An error already
    /// on the change also blocks the add.
    /// </summary>
    public void Add(ServiceCase sc, Change change)
    {
      ValidateAddedName(sc.Name, change);
      if(change.ErrorMsg == null)
      {
        mServiceCases.Add(sc, change);
      }
    }

    public void Remove(ServiceCase toRemove, Change change)
    {
      Remove(new List<ServiceCase> {toRemove}, change);
    }

    /// <summary>
    /// For each case, custom combos that use it lose it. A combo that would be left with no cases
    /// is deleted rather than modified. The case is then removed, its loads are recorded as
    /// removed, and combinations are regenerated. The method returns at the first error, and cases
    /// already handled stay removed.
    /// </summary>
    public void Remove(IEnumerable<ServiceCase> toRemoveList, Change change)
    {
      foreach(ServiceCase toRemove in toRemoveList)
      {
        ModificationSet<FactoredCombination> toModify = new ModificationSet<FactoredCombination>();
        List<FactoredCombination> toDelete = new List<FactoredCombination>();
        // if they contain our load case, remove it (delete the combination if it would be empty)
        foreach(var oldCombination in mCustomCombinations.Where(c => c.ContainsServiceCase(toRemove)))
        {
          // The edit is made on a copy so Modify can pair original and template.
          var newCombination = new FactoredCombination(oldCombination);
          newCombination.RemoveServiceCase(toRemove);
          // For example, a combo of 1.2 × Dead alone, when Dead is removed, has no entries left
          // and goes to toDelete.
          if(!newCombination.CasesAndFactors.Any())
          {
            toDelete.Add(oldCombination);
          }
          else
          {
            toModify.Add(new ModificationPair<FactoredCombination>(oldCombination, newCombination));
          }
        }
        // Modifications run before deletions, and both run before the case itself goes away, so no
        // remaining combo refers to it.
        if(toModify.Any())
        {
          Modify(toModify, change);
        }

        if(change.ErrorMsg != null)
        {
          return;
        }

        if(toDelete.Any())
        {
          Delete(toDelete, change);
        }
        if(change.ErrorMsg != null)
        {
          return;
        }

        // remove the case and its loads (the load change objects will have nothing in the Added list)
        if(mServiceCases.Remove(toRemove, change) && change.ErrorMsg == null)
        {
          // make sure data event is fired off
          change.RemoveRange(toRemove.Loads);
          // Removing a case drops its service-case combo and changes what the code manager
          // generates.
          RegenerateCombinations(change);
        }

        if(change.ErrorMsg != null)
        {
          return;
        }
      }
    }

    /// <summary>
    /// The user-defined flag must match, as asserted here and checked again by
    /// ServiceCaseCollection. The name is validated only when it actually changes.
    /// </summary>
    public void Modify(ServiceCase original, ServiceCase template, Change change)
    {
      Debugging.AssertCondition(original.IsUserDefined == template.IsUserDefined, "can not change userdefined");
      string origName = original.Name;
      ValidateChangedName(origName, template.Name, change);

      if(change.ErrorMsg == null)
      {
        mServiceCases.Modify(original, template, change);
        if(change.ErrorMsg == null)
        {
          RegenerateCombinations(change);
        }
      }
    }

    /// <summary>
    /// Sets IncludeInAnalysis on each case. ErrorMsg then becomes the first non-null IsValid result
    /// among the cases, or null, which decides whether combinations are regenerated.
    /// </summary>
    public void Modify(IEnumerable<ServiceCase> serviceCases, bool includeInAnalysis, Change change)
    {
      Debugging.AssertCondition(serviceCases.All(c => c != null), "serviceCases sent to Modify has one or more null service case");
      DataUtilities.ModifyData(serviceCases, sc => sc.IncludeInAnalysis = includeInAnalysis, change);
      change.ErrorMsg = serviceCases.Select(sc => sc.IsValid()).FirstOrDefault(e => e != null);
      if(change.ErrorMsg == null)
      {
        RegenerateCombinations(change);
      }
    }

    /// <summary>
    /// Adds one service case per load source, from Dead_Loads through LastLoadSource, named from
    /// the source's short name. It stops at the first add that fails.
    /// </summary>
    private void CreateDefaultServiceCases(Change change,
      bool includeInAnalysis = false,
      bool includeInBuildingCode = true,
      bool useSWforDL = true,
      bool isUserDefined = false)
    {
      for(LoadSource source = LoadSource.Dead_Loads; source <= LoadUtilities.LastLoadSource; source++)
      {
        // Skewed-direction sources are kept only in skewed mode. Simple mode keeps only dead,
        // live, seismic and wind sources.
        if(CurrentServiceCaseGeneration == ServiceCaseGeneration.ASCE7Skewed || !LoadUtilities.IsSkewedDirectionLoadSource(source))
        {
          if(CurrentServiceCaseGeneration != ServiceCaseGeneration.Simple ||
              source == LoadSource.Dead_Loads || source == LoadSource.Live_Loads ||
              LoadUtilities.IsSeismic(source) || LoadUtilities.IsWind(source))
          {
            // alwaysAddNumber is false, so the name is generated from the short name without
            // forcing a number.
            var sc = new ServiceCase(NextName(LoadUtilities.LoadSourceNameShort(source), false),
                                     source,
                                     includeInAnalysis,
                                     includeInBuildingCode,
                                     isUserDefined);
            Add(sc, change);
            if(change.ErrorMsg != null)
            {
              return;
            }
          }
        }
      }
    }

    /// <summary>
    /// Runs on ChangeEvent from the service case collection. It regenerates combinations into a
    /// private Change, and each object in that Change raises a notification that is attached to the
    /// triggering event as a cascading effect.
    /// </summary>
    private void OnEmptyServiceCase(object s, DataChangeEventArgs e)
    {
      Change change = new Change(ChangeType.Data);
      // this has the strange side effect of changing the system.
      // it would be nice if there was a separate class that deleted empty service cases
      RegenerateCombinations(change);
      foreach(var added in change.Added)
      {
        // Added objects are announced with NotifyModify, the same as modified ones.
        DataChangeEventArgs args = added.NotifyModify();
        e.CascadingEffects.Add(args);
      }
      foreach(var removed in change.Removed)
      {
        DataChangeEventArgs args = removed.NotifyDelete();
        e.CascadingEffects.Add(args);
      }
      foreach(var updated in change.Modified)
      {
        DataChangeEventArgs args = updated.NotifyModify();
        e.CascadingEffects.Add(args);
      }
    }
    #endregion Non-Combos

    #region Building Code Combinations
    /// <summary>
    /// Cached collection of building code combos and service case combos and custom combos
    /// </summary>
    public IEnumerable<FactoredCombination> FactoredCombinations => mCachedCombinations;

    /// <summary>
    /// Works with the cached collection of building code combos and service case combos
    /// </summary>
    public IEnumerable<FactoredCombination> CombinationsByType(CombinationType type)
    {
      // ToList gives a snapshot, so later cache rebuilds do not change the result.
      return FactoredCombinations.Where(c => c.CombinationType == type).ToList();
    }

    // custom combinations
    #region User Custom Combos
    //custom case (combo via GUI)
    public void AddCustomCombination(FactoredCombination customCombo)
    {
      // This overload skips name validation and Change tracking. It stores the combo as given and
      // only refreshes the cache.
      mCustomCombinations.Add(customCombo);
      RebuildCombinationCache();
    }

    /// <summary>
    /// Unlike the overload without a Change, this one forces the combo to custom, validates its
    /// name and records it in the change.
    /// </summary>
    public void AddCustomCombination(FactoredCombination customCombo, Change change)
    {
      InternalAdd(customCombo, change);
      if(change.ErrorMsg == null)
      {
        RebuildCombinationCache();
      }
    }

    //custom case (combo via GUI)
    public void AddCustomCombinations(IEnumerable<FactoredCombination> combos, Change change)
    {
      // Returns at the first error, and combos added before it stay in the collection.
      foreach(var customCombo in combos)
      {
        InternalAdd(customCombo, change);
        if(change.ErrorMsg != null)
        {
          return;
        }
      }
      RebuildCombinationCache();
    }

    /// <summary>
    /// Copies each combination as a custom one named "&lt;old name&gt; (custom)". NextName adjusts
    /// that name only if it collides with an existing name.
    /// </summary>
    public void ConvertToCustom(IEnumerable<FactoredCombination> cases, Change change)
    {
      List<FactoredCombination> combos = new List<FactoredCombination>();
      foreach(var oldCombo in cases)
      {
        var combo = new FactoredCombination(oldCombo);
        combo.Name = NextName(oldCombo.Name + " (custom)", false);
        combo.CodeName = "Custom";
        combo.IsAutoGenerated = false;
        combos.Add(combo);
      }
      AddCustomCombinations(combos, change);
    }

    /// <summary>
    /// Each inner list becomes one custom combination named after its first tuple's string, so
    /// every inner list needs at least one entry. Combinations left with no usable cases are
    /// dropped.
    /// </summary>
    public void Add(List<List<Tuple<string, ServiceCase, double>>> combinations, Change change)
    {
      List<FactoredCombination> combos = new List<FactoredCombination>();
      foreach(var combination in combinations)
      {
        FactoredCombination combo =
          MakeCustomCombo(combination[0].Item1, combination.Select(p => new Tuple<ServiceCase, double>(p.Item2, p.Item3)));
        if(combo.CasesAndFactors.Any())
        {
          combos.Add(combo);
        }
      }

      AddCustomCombinations(combos, change);
    }

    /// <summary>
    /// Builds a NoDesign custom combination. Pairs with a null case or a factor that IsZero reports
    /// as zero are skipped, so 0.0 × Live is never added.
    /// </summary>
    private FactoredCombination MakeCustomCombo(string caseName, IEnumerable<Tuple<ServiceCase, double>> casesAndFactors)
    {
      var combo = new FactoredCombination(caseName, "Custom", CombinationType.NoDesign, false, true);
      foreach(var pair in casesAndFactors)
      {
        if(pair.Item1 != null && !pair.Item2.IsZero())
        {
          combo.AddServiceCase(pair.Item1, pair.Item2);
        }
      }
      return combo;
    }

    /// <summary>
    /// Forcing CodeName to "Custom" and IsAutoGenerated to false lets the combo pass ValidateCustom
    /// on later edits.
    /// </summary>
    private void InternalAdd(FactoredCombination customCombo, Change change)
    {
      customCombo.CodeName = "Custom";
      customCombo.IsAutoGenerated = false;
      EnforceServiceCases(customCombo);
      ValidateAddedName(customCombo.Name, change);

      if(change.ErrorMsg == null)
      {
        mCustomCombinations.Add(customCombo, change);
      }
    }

    /// <summary>
    /// Original and template names are captured with ToList before any validation. Each rename is
    /// checked against current names, and the first error stops the batch before anything is
    /// modified.
    /// </summary>
    public void Modify(ModificationSet<FactoredCombination> cases, Change change)
    {
      foreach(var pair in cases)
      {
        EnforceServiceCases(pair.Template);
      }
      foreach(var namePair in cases.Select(p => new { OriginalName = p.Original.Name, TemplateName = p.Template.Name }).ToList())
      {
        ValidateChangedName(namePair.OriginalName, namePair.TemplateName, change);
        if(change.ErrorMsg != null)
        {
          return;
        }
      }
      mCustomCombinations.Modify(cases, change);
      if(change.ErrorMsg == null)
      {
        RebuildCombinationCache();
      }
    }

    /// <summary>
    /// A rename is checked for uniqueness only when the name differs from the original.
    /// </summary>
    public void Modify(FactoredCombination original, FactoredCombination template, Change change)
    {
      EnforceServiceCases(template);
      // Don't enforce name chages, all combos can be renamed
      string origName = original.Name;
      ValidateChangedName(origName, template.Name, change);
      if(change.ErrorMsg == null)
      {
        mCustomCombinations.Modify(original, template, change);
        if(change.ErrorMsg == null)
        {
          RebuildCombinationCache();
        }
      }
    }

    /// <summary>
    /// Only custom combinations can be removed here. It stops at the first failed removal without
    /// refreshing the cache.
    /// </summary>
    public void Delete(IEnumerable<FactoredCombination> cases, Change change)
    {
      foreach(var combo in cases)
      {
        mCustomCombinations.Remove(combo, change);
        if(change.ErrorMsg != null)
        {
          return;
        }
      }
      RebuildCombinationCache();
    }

    // ReSharper disable once InconsistentNaming
    private void EnforceServiceCases(FactoredCombination customCombo)
    {
      // Only asserts that every case in the combo belongs to this manager. Nothing is changed.
      Debugging.AssertCondition(customCombo.CasesAndFactors.All(c =>
          mServiceCases.Contains(c.Key)), "custom combo with reference to unknown service case?");
    }
    #endregion User Custom Combos

    // generated combinations
    #region ASCE 7 combinations
    private void RegenerateCombinations(Change change)
    {
      // Hookup/name equations (combos)
      // They have a hard time refactoring it since mCodeManager holds onto the objects between changes.
      change.RemoveRange(mCodeManager.CodeCombinations);
      // this will delete the old combos and make the new ones with re-initialized names
      mCodeManager.RegenerateBuildingCodeEquations(mServiceCases, mLiveLoadReductionFactors);
      // need to fix names
      var hash = new NameComparer(GetNames(false));
      // Generated names are made unique against service cases, custom combos and code combos
      // renamed earlier in this loop. Each name is tried as-is first, then through the pattern
      // "<name> ({0})" with a counter starting at 1.
      foreach(FactoredCombination combo in mCodeManager.CodeCombinations)
      {
        combo.Name = NameGenerator.Generate(combo.Name, combo.Name + " ({0})", name => !hash.Contains(name, false), 1);
        hash.Add(combo.Name, false);
        change.Add(combo);
      }

      // 1-for-1 generated service case equations
      UpdateServiceCaseCombinations(change);

      //Cache the combos
      RebuildCombinationCache();
    }

    /// <summary>
    /// Cache order is code combos, then custom, then service-case combos. The code manager's items
    /// must be FactoredCombination, which the ctor's factory guarantees.
    /// </summary>
    private void RebuildCombinationCache()
    {
      mCachedCombinations.Clear();
      foreach(var equ in mCodeManager.CodeCombinations)
      {
        var combo = equ as FactoredCombination;
        Debugging.AssertObject(combo, "realCombo in FactoredCombinations");
        mCachedCombinations.Add(combo);
      }

      mCachedCombinations.AddRange(mCustomCombinations);
      mCachedCombinations.AddRange(mServiceCaseCombinations);
    }

    /// <summary>
    /// Every existing service-case combination is recorded as removed before the list is rebuilt,
    /// so the change lists both the old and the new sets.
    /// </summary>
    private void UpdateServiceCaseCombinations(Change change)
    {
      change.RemoveRange(mServiceCaseCombinations);

      mServiceCaseCombinations.Clear();
      foreach(var serviceCase in mServiceCases)
      {
        // Cases left out of analysis or holding no loads get no combination. Adding the first load
        // to a case creates one on the next regeneration.
        if(serviceCase.IncludeInAnalysis && !serviceCase.IsEmpty)
        {
          // The combo takes the case's own name. GetNames never includes these combos, so that
          // name does not count as taken.
          var combo = new FactoredCombination(serviceCase.Name, "Service Case", CombinationType.NoDesign, true, true);
          combo.AddServiceCase(serviceCase, 1.0);
          mServiceCaseCombinations.Add(combo);

          change.Add(combo);
        }
      }
    }

    public IEnumerable<string> BuildingCodeNames => mCodeManager.BuildingCodeNames;

    public bool IsCodeEnabled(string codeName)
    {
      return mCodeManager.IsBuildingCodeEnabled(codeName);
    }

    /// <summary>
    /// The self-weight setting comes from the criteria's project type, so it is updated before the
    /// combinations are regenerated from the cases.
    /// </summary>
    public void OnCriteriaModified(Change change)
    {
      CheckSelfWeight();
      RegenerateCombinations(change);
    }

    /// <summary>
    /// Dead-load cases exclude self weight for NoSelfWeight projects and use the vertical direction
    /// otherwise. The ID check is suspended only around the assignment.
    /// </summary>
    private void CheckSelfWeight()
    {
      foreach(ServiceCase x in mServiceCases.Where(x => x.LoadSource == LoadSource.Dead_Loads))
      {
        x.PrivateProjectSuppressIDCheck(true);
        x.SelfWeightType = mCriteria.ProjectType == ETProjectType.NoSelfWeight ? ServiceCase.SelfWeight.Exclude : ServiceCase.SelfWeight.VerticalDirection;
        x.PrivateProjectSuppressIDCheck(false);
      }
    }

    /// <summary>
    /// Disabling runs before enabling. The cache still holds the disabled code's combos at that
    /// point, so they can be recorded as removed. The final regeneration then replaces every code
    /// combination.
    /// </summary>
    public void ModifyActiveBldgCodes(IEnumerable<string> toEnable, IEnumerable<string> toDisable, Change change)
    {
      foreach(var code in toDisable)
      {
        if(IsCodeEnabled(code))
        {
          mCodeManager.DisableBuildingCode(code);
          change.RemoveRange(FactoredCombinations.Where(equ => equ.CodeName == code));
        }
      }
      foreach(var code in toEnable)
      {
        if(!IsCodeEnabled(code))
        {
          mCodeManager.EnableBuildingCode(code, mServiceCases, mLiveLoadReductionFactors);
          change.AddRange(mCodeManager.CodeCombinations.Where(equ => equ.CodeName == code));
        }
      }
      RegenerateCombinations(change);
    }

    public void ShowCombinationEditor(Change change)
    {
      // CB shows the editor first and reaches here only after it saved.
      RegenerateCombinations(change);
    }
    #endregion

    #endregion

    #region names
    /// <summary>
    /// Only loads are added. Cases and combinations are not selectable here.
    /// </summary>
    public void AddAllSelectableObjects(List<BaseData> all)
    {
      all.AddRange(AllLoads);
    }

    public IEnumerable<Load> SelectedLoads => AllLoads.Where(l => l.IsSelected);
    /// <summary>
    /// Built fresh on each call as a list from all service cases, so callers get a snapshot.
    /// </summary>
    public IEnumerable<Load> AllLoads => mServiceCases.SelectMany(sc => sc.Loads).ToList();
    /// <summary>
    /// A number is always appended, using the collection prefix for ServiceCase or
    /// FactoredCombination.
    /// </summary>
    public string NextCaseName<T>() where T : BaseData
    {
      return NextName(Prefix<T>(), true);
    }
    /// <summary>
    /// Checks against names from service cases, code combos and custom combos.
    /// </summary>
    private string NextName(string baseName, bool alwaysAddNumber)
    {
      return NextName(baseName, alwaysAddNumber, GetNames(true));
    }
    private string NextName(string baseName, bool alwaysAddNumber, IEnumerable<string> existingNames)
    {
      return NameGenerator.Generate(baseName, existingNames, false, alwaysAddNumber);
    }
    /// <summary>
    /// Only these two types have a prefix. Any other T throws.
    /// </summary>
    private string Prefix<T>() where T : BaseData
    {
      if(typeof(T) == typeof(ServiceCase))
      {
        return mServiceCases.NamePrefix;
      }
      if(typeof(T) == typeof(FactoredCombination))
      {
        return mCustomCombinations.NamePrefix;
      }
      throw new IXRARIXException("Add new case type?");
    }

    /// <summary>
    /// An error already on the change is kept, and the name is not checked.
    /// </summary>
    private void ValidateAddedName(string addedName, Change change)
    {
      change.ErrorMsg = change.ErrorMsg ?? ValidateAddedName(addedName);
    }

    private void ValidateChangedName(string oldName, string newName, Change change)
    {
      change.ErrorMsg = change.ErrorMsg ?? ValidateChangedName(oldName, newName);
    }

    /// <summary>
    /// An unchanged name is accepted, so an item can keep its own name without being flagged as a
    /// duplicate of itself.
    /// </summary>
    private string ValidateChangedName(string oldName, string newName)
    {
      if(!NameComparer.AreEqual(oldName, newName, false, false))
      {
        return ValidateAddedName(newName);
      }
      return null;
    }

    private string ValidateAddedName(string name)
    {
      if(NameComparer.WouldDuplicate(GetNames(true), name, false, false))
      {
        return "Names must be unique.";
      }
      return null;
    }

    /// <summary>
    /// Service-case combos are never listed. Code combos are listed only when includedGenerated is
    /// true, which RegenerateCombinations avoids because it is naming those combos itself.
    /// </summary>
    private List<string> GetNames(bool includedGenerated)
    {
      var all = new List<BaseData>();
      all.AddRange(mServiceCases);
      if(includedGenerated)
      {
        all.AddRange(mCodeManager.CodeCombinations);
      }
      all.AddRange(mCustomCombinations);

      return all.Select(d => d.Name).ToList();
    }
    #endregion

    /// <summary>
    /// Collects messages for display. There is at most one message for invalid member loads, one
    /// per combination whose factors are all zero, and one per area load with a parent that is
    /// valid yet has zero or negative area.
    /// </summary>
    public IEnumerable<string> Problems()
    {
      var problemList = new List<string>();

      foreach(var load in AllLoads)
      {
        MemberLoad beamLoad = load as MemberLoad;
        if(beamLoad != null && beamLoad.IsValid() != null)
        {
          problemList.Add("Bad beam loads exist.");
          break;
        }
      }

      // A combination with factors such as {Dead: 0, Live: 0}, or with no cases at all, is
      // reported.
      foreach(var combination in FactoredCombinations)
      {
        bool hasLoadFactors = false;
        foreach(var serviceCase in combination.CasesAndFactors)
        {
          if(!serviceCase.Value.IsZero())
          {
            hasLoadFactors = true;
          }
        }
        if(!hasLoadFactors)
        {
          problemList.Add("Case " + combination.Name + " has no cases with load factors that are not zero.  Remove them.");
        }
      }

      foreach(AreaLoad loadArea in AllLoads.Where(l => l is AreaLoad))
      {
        if(loadArea.Parent != null)
        {
          // Only valid loads are checked for area, so an invalid load is not reported twice.
          if(loadArea.IsValid() == null && loadArea.LoadArea <= 0 )
          {
            problemList.Add(loadArea.Name + " for case " + loadArea.Parent.Name + " does not lie on the concret boundary. Please delete it or move it onto the boundary.");
          }
        }
      }

      return problemList;
    }

    #region Loads
    /// <summary>
    /// Attaches the load to its own parent case without a Change or regeneration. A load with no
    /// parent is ignored.
    /// </summary>
    public void AddLoad<T>(T load) where T : Load, new()
    {
      // can't add the load because it doesn't have a parent case
      if(load.Parent != null)
      {
        load.Parent.AddLoad(load);
      }
    }

    /// <summary>
    /// Regeneration follows because a case that was empty now gets a service-case combination.
    /// </summary>
    public void AddLoad<T>(T load, LoadCase sc, Change change) where T : Load, new()
    {
      Debugging.AssertCondition(AllLoadCases.Contains(sc), "can't add load to unknown case");
      sc.AddLoad(load, change);
      if(change.ErrorMsg == null)
      {
        RegenerateCombinations(change);
      }
    }

    public void AddLoads<T>(IEnumerable<T> loads, LoadCase sc, Change change) where T : Load, new()
    {
      Debugging.AssertCondition(AllLoadCases.Contains(sc), "can't add load to unknown case");
      sc.AddLoads(loads, change);

      if(change.ErrorMsg == null)
      {
        RegenerateCombinations(change);
      }
    }

    /// <summary>
    /// No regeneration here. When the template is an all-boundaries area load, the parent case
    /// recomputes its full-boundary values. The cast assumes the parent is a ServiceCase, which is
    /// the only kind AllLoadCases yields.
    /// </summary>
    public void ModifyLoad<T>(T original, T template, Change change) where T : Load, new()
    {
      LoadCase parentCase = original.Parent;
      Debugging.AssertObject(parentCase, "service case needed for ModifyLoad");
      Debugging.AssertCondition(AllLoadCases.Contains(parentCase), "can't modify load in unknown case.");
      parentCase.ModifyLoad(original, template, change);
      if(change.ErrorMsg != null)
      {
        return;
      }

      if(template is AreaLoad && (template as AreaLoad).Type == AreaLoad.AreaLoadType.AllBoundariesLoad)
      {
        ((ServiceCase)parentCase).UpdateFullBoundaryValues();
      }
    }

    public void ModifyLoads<T>(ModificationSet<T> loads, Change change) where T : Load, new()
    {
      // Each parent case receives only its own pairs. Full-boundary values are refreshed per case
      // when any template in the group is an all-boundaries area load.
      foreach(var caseGroup in loads.GroupBy(p => p.Original.Parent))
      {
        LoadCase parentCase = caseGroup.Key;
        Debugging.AssertCondition(AllLoadCases.Contains(parentCase), "can't modify load in unknown case.");
        ModificationSet<T> loadsForCase = new ModificationSet<T>(caseGroup);
        parentCase.ModifyLoads(loadsForCase, change);
        if(change.ErrorMsg != null)
        {
          return;
        }

        if(caseGroup.Where(pair => pair.Template is AreaLoad)
                    .Select(t => t.Template as AreaLoad)
                    .Where(al => al.Type == AreaLoad.AreaLoadType.AllBoundariesLoad)
                    .Any())
        {
          ((ServiceCase)parentCase).UpdateFullBoundaryValues();
        }
      }
    }

    /// <summary>
    /// Forwards to the case, then regenerates, since the case's load content may change.
    /// </summary>
    public void SetFullBoundaryLoad(ServiceCase sc, bool hasFullLoad, double pressure, double mx, double my,
                                    Func<AreaLoad, IEnumerable<IMeshArea>> geometryGenerator, Change change)
    {
      Debugging.AssertCondition(AllLoadCases.Contains(sc), "can't add load to unknown case");
      sc.SetFullBoundaryLoad(hasFullLoad, pressure, mx, my, geometryGenerator, change);

      if(change.ErrorMsg == null)
      {
        RegenerateCombinations(change);
      }
    }

    /// <summary>
    /// Each load is cloned and scaled, then the set is applied as modifications through
    /// ManagingCollection. The error function always returns null, and the combinations are not
    /// regenerated.
    /// </summary>
    public void ScaleLoads(IEnumerable<Load> loads, double factor, double increment, Change change)
    {
      Debugging.AssertObject(loads, "Loads passed to ScaleLoads");
      var changes = loads.Select(original =>
                          {
                            var template = original.Clone();
                            template.Scale(factor, increment);
                            return ModificationPair.Create(original, template);
                          }).ToModificationSet();
      Func<string> ErrorMsg = () => null;
      ManagingCollection.ModifyData(changes, change, AllLoads, "ScaleLoads", ErrorMsg);
    }

    #region CopyLoads
    /// <summary>
    /// Presents the service cases as LoadCase, lazily, for membership asserts.
    /// </summary>
    private IEnumerable<LoadCase> AllLoadCases
    {
      get
      {
        foreach(var sc in mServiceCases)
        {
          yield return sc;
        }
      }
    }

    /// <summary>
    /// This is only for "selected" loads - where the loads change 
    /// </summary>
    public void CopyLoadsToOtherObjects(LoadToObjectCopier data, Change change, out bool wasSuperimposed)
    {
      // Point and area copies are validated before they are applied. A point copy that lands on a
      // point already loaded in the same case is added to that load instead. Member loads go
      // through MergeMemberLoads. The method returns at the first error.
      Debugging.AssertObject(data, "data sent to LoadManager.CopyLoadsToOtherObjects");
      wasSuperimposed = false;

      foreach(var copySet in data.LoadPointCopySets)
      {
        PointLoad source = copySet.Item1;
        List<LoadPoint> bulkCopies = copySet.Item2;
        if(source != null && bulkCopies != null && bulkCopies.Any())
        {
          List<PointLoad> copiedLoads = new List<PointLoad>();
          List<Tuple<PointLoad, PointLoad>> superimposedLoads = new List<Tuple<PointLoad, PointLoad>>();
          foreach(var loadPoint in bulkCopies)
          {
            PointLoad copy = new PointLoad(source,loadPoint);
            change.ErrorMsg = copy.IsValid();
            if(change.ErrorMsg != null)
            {
              return;
            }

            // Looks only at loads already in the source's case, so targets added earlier in this
            // batch are not matched.
            var sameLoadPointSameCase = source.Parent.NodeLoads.Where(nl => nl.Element == loadPoint);
            if(sameLoadPointSameCase != null && sameLoadPointSameCase.Count() > 0)
            {
              Debugging.AssertCondition(sameLoadPointSameCase.Count() == 1, "should only be one");
              foreach(var kvp in sameLoadPointSameCase)
              {
                copy = new PointLoad(kvp);
                // For example, an existing Fz of -10 and a source Fz of -5 give a replacement load
                // with Fz = -15. All six components add the same way.
                copy.Fx += source.Fx;
                copy.Fy += source.Fy;
                copy.Fz += source.Fz;
                copy.Mx += source.Mx;
                copy.My += source.My;
                copy.Mz += source.Mz;
                superimposedLoads.Add(new Tuple<PointLoad,PointLoad>(kvp,copy));
              }
            }
            else
            {
              copiedLoads.Add(copy);
            }
          }
          // New loads are added before superimposed loads are modified, each through the public
          // path that regenerates or refreshes.
          if(copiedLoads.Count > 0)
          {
            AddLoads(copiedLoads, source.Parent, change);
          }
          if(superimposedLoads.Count > 0)
          {
            foreach(var mod in superimposedLoads)
            {
              ModifyLoad(mod.Item1,mod.Item2,change);
              if(change.ErrorMsg != null)
              {
                return;
              }
              wasSuperimposed = true;
            }
          }
        }
      }
      
      foreach(var copySet in data.MemberCopySets)
      {
        MemberLoad source = copySet.Item1;
        List<Member> bulkCopies = copySet.Item2;
        if(source != null && bulkCopies != null && bulkCopies.Any())
        {
          foreach(var member in bulkCopies)
          {
            MemberLoad copy = new MemberLoad(source);
            copy.Element = member;
            change.ErrorMsg = copy.IsValid();
            if(change.ErrorMsg != null)
            {
              return;
            }
            if(MergeMemberLoads(copy,change)) wasSuperimposed = true;
          }
        }
      }

      // Area copies are never merged. Each target area gets its own new load in the source's case.
      foreach(var copySet in data.AreaCopySets)
      {
        AreaLoad source = copySet.Item1;
        List<Area> bulkCopies = copySet.Item2;
        if(source != null && bulkCopies != null && bulkCopies.Any())
        {
          List<AreaLoad> copiedLoads = new List<AreaLoad>();
          foreach(var area in bulkCopies)
          {
            AreaLoad copy = new AreaLoad(source,area);
            change.ErrorMsg = copy.IsValid();
            if(change.ErrorMsg != null)
            {
              return;
            }
            copiedLoads.Add(copy);
          }
          AddLoads(copiedLoads, source.Parent, change);
        }
      }
    }


    /// <summary>
    /// For each target case, point loads are superimposed on or added to that case, member loads
    /// are merged, and area loads are always added. Each group runs only if no error is set.
    /// </summary>
    public void CopyLoadsToOtherCases(IEnumerable<Load> loads, List<ServiceCase> toCases, Change change, out bool wasSuperimposed)
    {
      Debugging.AssertObject(toCases, "data sent to LoadManager.CopyLoadsToOtherCases");
      wasSuperimposed = false;

      foreach(var toCase in toCases)
      {
        List<PointLoad> copiedLoads = loads.Select(l=>l as PointLoad).Where(p => p != null).Select(p=>new PointLoad(p)).ToList();
        if(copiedLoads.Any())
        {
          List<PointLoad> copiedNewLoads = new List<PointLoad>();
          List<Tuple<PointLoad, PointLoad>> superimposedLoads = new List<Tuple<PointLoad, PointLoad>>();
          foreach(var nl in copiedLoads)
          {
            PointLoad nodeLoad = new PointLoad(nl);
            nodeLoad.Parent = toCase;
            // Matches by element within the target case. A matching existing load is replaced by
            // the sum, as in CopyLoadsToOtherObjects.
            var sameNodeSameCase = toCase.NodeLoads.Where(nol => nol.Element == nl.Element);
            if(sameNodeSameCase != null && sameNodeSameCase.Count() > 0)
            {
              Debugging.AssertCondition(sameNodeSameCase.Count() == 1, "should only be one");
              foreach(var nol in sameNodeSameCase)
              {
                nodeLoad = new PointLoad(nol);
                nodeLoad.Fx += nl.Fx;
                nodeLoad.Fy += nl.Fy;
                nodeLoad.Fz += nl.Fz;
                nodeLoad.Mx += nl.Mx;
                nodeLoad.My += nl.My;
                nodeLoad.Mz += nl.Mz;
                superimposedLoads.Add(new Tuple<PointLoad,PointLoad>(nol,nodeLoad));
              }
            }
            else copiedNewLoads.Add(nl);
          }
          if(copiedNewLoads.Count > 0)
            AddLoads(copiedNewLoads, toCase, change);
          if(superimposedLoads.Count > 0)
          {
            foreach(var mod in superimposedLoads)
            {
              ModifyLoad(mod.Item1, mod.Item2, change);
              if(change.ErrorMsg != null)
              {
                return;
              }
              wasSuperimposed = true;
            }
          }
        }
        if(change.ErrorMsg == null)
        {
          // Each copy is given the target case as parent before MergeMemberLoads, which finds its
          // case from Parent.
          List<MemberLoad> members = loads.Select(l=>l as MemberLoad).Where(l=>l!=null).Select(l=>new MemberLoad(l)).ToList();
          if(members.Any())
          {
            foreach(var ml in members)
            {
              MemberLoad member = new MemberLoad(ml);
              member.Parent = toCase;

              change.ErrorMsg = member.IsValid();
              if(change.ErrorMsg != null)
              {
                return;
              }
              if(MergeMemberLoads(member,change)) wasSuperimposed = true;
            }
          }
          if(change.ErrorMsg == null)
          {
            List<AreaLoad> areas = loads.Select(l=>l as AreaLoad).Where(l=>l!= null).Select(l=>new AreaLoad(l)).ToList();
            if(areas.Any())
              AddLoads(areas, toCase, change);
          }
        }
      }
    }

    /// <summary>
    /// Adds any member load already on the same element in the same case to the new load and replaces
    /// that load with it; adds the new load when there is none.
    /// Returns true if a load was superimposed.
    /// </summary>
    private bool MergeMemberLoads(MemberLoad newLoad, Change change)
    {
      // At most one existing load per element and case is expected. That load absorbs the new one
      // through Add, then ModifyLoad replaces the existing load with the combined load.
      LoadCase parentCase = newLoad.Parent;
      List<MemberLoad> copiedNewLoads = new List<MemberLoad>();
      List<Tuple<MemberLoad, MemberLoad>> superimposedLoads = new List<Tuple<MemberLoad, MemberLoad>>();
      var sameElementSameCase = parentCase.MemberLoads.Where(mol => mol.Element == newLoad.Element);
      if(sameElementSameCase != null && sameElementSameCase.Count() > 0)
      {
        Debugging.AssertCondition(sameElementSameCase.Count() == 1, "should only be one");
        foreach(var mol in sameElementSameCase)
        {
          // The existing load's values are added into newLoad, which then becomes the template
          // that replaces it.
          newLoad.Add(mol);
          superimposedLoads.Add(Tuple.Create(mol, newLoad));
        }
      }
      else
      {
        copiedNewLoads.Add(newLoad);
      }

      bool wasSuperimposed = false;
      if(copiedNewLoads.Count > 0)
      {
        AddLoads(copiedNewLoads, parentCase, change);
      }
      if(superimposedLoads.Count > 0)
      {
        foreach(var mod in superimposedLoads)
        {
          ModifyLoad(mod.Item1, mod.Item2, change);
          if(change.ErrorMsg != null)
          {
            return false;
          }
          wasSuperimposed = true;
        }
      }
      return wasSuperimposed;
    }
    #endregion
    #endregion

    #region Move, rotate
    /// <summary>
    /// Shifts area-load centers by (moveX, moveY) with no vertical change.
    /// </summary>
    public void Move(bool onlySelected, double moveX, double moveY, Change change)
    {
      Move(onlySelected, c => c.WithAdd(moveX, moveY, 0), change);
    }

    /// <summary>
    /// Rotates centers about aboutPoint around the global Z axis by angle.
    /// </summary>
    public void Rotate(IPoint3D aboutPoint, double angle, bool onlySelected, Change change)
    {
      Move(onlySelected, c => c.WithRotateAbout(aboutPoint, angle, Vector3D.GlobalZ), change);
    }

    /// <summary>
    /// Only area loads are moved. Area-specific and all-boundaries area loads keep their place, and
    /// onlySelected limits the move to selected loads.
    /// </summary>
    private void Move(bool onlySelected, Func<IPoint3D, IPoint3D> newCenter, Change change)
    {
      ModificationSet<AreaLoad> changes = mServiceCases.SelectMany(sc => sc.AreaLoads).Where(load => load.IsSelected || !onlySelected)
        .Where(load => load.Type != AreaLoad.AreaLoadType.AreaSpecificLoad && load.Type != AreaLoad.AreaLoadType.AllBoundariesLoad)
        .Select(load => ModificationPair.Create(load, new AreaLoad(load) { Center = newCenter(load.Center) })).ToModificationSet();
      if(changes.Any())
      {
        ModifyLoads(changes, change);
      }
    }
    #endregion

    #region Case collections
    /// <summary>
    /// Managing collection with a fixed default name prefix. Its pairwise Validate always passes.
    /// </summary>
    private class CaseCollection<T> : ManagingCollection<T>, IManagingCollection where T : BaseData, new()
    {
      private readonly string mDefaultPrefix;

      public CaseCollection(string name) : base(name)
      {
        mDefaultPrefix = name;
      }

      protected CaseCollection(string prefix, string name) : base(name)
      {
        mDefaultPrefix = prefix;
      }

      protected override string DefaultPrefix => mDefaultPrefix;

      protected override string Validate(T iObject, T jObject)
      {
        return null;
      }
    }

    /// <summary>
    /// Custom combinations use the prefix "Custom Combination" and the collection name "Factored
    /// Combination".
    /// </summary>
    private class FactoredCombinationCollection : CaseCollection<FactoredCombination>
    {
      public FactoredCombinationCollection() : base("Custom Combination", "Factored Combination")
      {
      }

      /// <summary>
      /// The edit is applied only when ValidateCustom accepts the pair.
      /// </summary>
      public override void Modify(FactoredCombination original, FactoredCombination template, Change change)
      {
        if(ValidateCustom(original, template, change))
        {
          base.Modify(original, template, change);
        }
      }

      /// <summary>
      /// All stops at the first rejected pair, so the change holds that pair's message and nothing
      /// in the set is modified.
      /// </summary>
      public override void Modify(ModificationSet<FactoredCombination> data, Change change)
      {
        if(data.All(d => ValidateCustom(d.Original, d.Template, change)))
        {
          base.Modify(data, change);
        }
      }

      private static bool ValidateCustom(FactoredCombination original, FactoredCombination template, Change change)
      {
        Debugging.AssertObject(original, "original sent to FactoredCombinationCollection.Modify");
        Debugging.AssertObject(template, "template sent to FactoredCombinationCollection.Modify");
        if(original.IsAutoGenerated != template.IsAutoGenerated)
        {
          change.ErrorMsg = "Factored combinations cases can't change from autogenerated to custom (or vice versa).";
          return false;
        }
        if(template.IsAutoGenerated)
        {
          change.ErrorMsg = "Only custom factored combinations can be modified.";
          return false;
        }
        return true;
      }
    }

    /// <summary>
    /// Service cases use "Service Case" as both prefix and collection name.
    /// </summary>
    private class ServiceCaseCollection : CaseCollection<ServiceCase>
    {
      public ServiceCaseCollection() : base("Service Case", "Service Case")
      {
      }

      public override void Modify(ServiceCase original, ServiceCase template, Change change)
      {
        if(CheckTypeChange(original, template, change))
        {
          base.Modify(original, template, change);
        }
      }

      public override void Modify(ModificationSet<ServiceCase> data, Change change)
      {
        if(data.All(d => CheckTypeChange(d.Original, d.Template, change)))
        {
          base.Modify(data, change);
        }
      }

      /// <summary>
      /// A case cannot switch between user defined and generated. A mismatch sets the error and
      /// blocks the edit.
      /// </summary>
      private bool CheckTypeChange(ServiceCase original, ServiceCase template, Change change)
      {
        Debugging.AssertObject(original, "original sent to ServiceCaseCollection.Modify");
        Debugging.AssertObject(template, "template sent to ServiceCaseCollection.Modify");
        if(original.IsUserDefined != template.IsUserDefined)
        {
          change.ErrorMsg = "Service cases can't change from user defined to custom (or vice versa).";
          return false;
        }
        return true;
      }

      protected override string Validate(ServiceCase iObject, ServiceCase jObject)
      {
        return null;
      }

      /// <summary>
      /// Only a modification that leaves the case empty is passed on as a notification from this
      /// collection. Every other referenced-object notification is ignored.
      /// </summary>
      protected override void OnReferenceNotification(object sender, DataChangeEventArgs args)
      {
        ServiceCase serviceCase = sender as ServiceCase;
        if(serviceCase != null && args.State == DataState.Modified && serviceCase.IsEmpty)
        {
          NotifyModify(args);
        }
      }
    }
    #endregion
  }
}
