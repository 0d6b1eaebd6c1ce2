using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Preferences;
using IXRARIX.Core.Interfaces;
using System.IO;

namespace IXRARIX.Data.Load
{
	// manages a collection of CombinationEquations
	// notifies when the combination equations are modified
	public class BuildingCodeManager<TServiceCase> where TServiceCase : class, IServiceCase
	{
		/// <summary>
		/// Comma-separated list of code names; EnablePreferredCombos splits it, trims each entry
		/// and enables each entry that is a known code.
		/// </summary>
		public static readonly StringPreference DefaultBuildingCodes = new StringPreference("Building Codes", "ASCE 7-16 LRFD", null);

		/// <summary>
		/// Multiplier on the orthogonal seismic term in level-3 equations, matching the "+30%" put
		/// into those equation names.
		/// </summary>
		private const double OrthoSeismicFactor = 0.3;

		/// <summary>
		/// Shared output list: generation appends to it, DisableBuildingCode prunes it by code
		/// name, and CodeCombinations hands it out directly.
		/// </summary>
		private readonly List<BaseFactoredCombination<TServiceCase>> mCombinationEquations;
		/// <summary>
		/// Names of enabled codes in the order they were enabled; RegenerateBuildingCodeEquations
		/// rebuilds the combinations in this order.
		/// </summary>
		private readonly List<string> mActiveBuildingCodes;
		private readonly ICodeCombinationCriteria mCriteria;
		/// <summary>
		/// Creates each new combination, so Read and generation can produce a caller-chosen
		/// subclass of BaseFactoredCombination.
		/// </summary>
		private readonly Func<BaseFactoredCombination<TServiceCase>> mComboFactory;
		/// <summary>
		/// When true, AddCombinationEquation skips the single-case pruning that keeps only the
		/// larger factor.
		/// </summary>
		private bool mIsNonLinearAnalysis = false;

		#region File I/O

		/// <summary>
		/// Read compares the stored version with this value and skips fields that older streams
		/// lack, so any change to the layout below must change this value and add a matching branch
		/// in Read.
		/// </summary>
		const Int32 k_CombinationWriteVersion = 20150729;
		/// <summary>
		/// Layout: version, code count, code names, nonlinear flag, writeCombos flag, then (only
		/// when that flag is set) a combination count and each combination.
		/// </summary>
		public void Write(BinaryWriter stream, bool writeCombos = false)
		{
			stream.Write(k_CombinationWriteVersion);

			stream.Write(mActiveBuildingCodes.Count);
			foreach (string bc in mActiveBuildingCodes)
				stream.Write(bc);

			stream.Write(mIsNonLinearAnalysis);
			// The flag itself is written so that Read knows whether a combination block follows.
			stream.Write(writeCombos);
			if (writeCombos)
			{
				stream.Write(mCombinationEquations.Count);
				foreach (BaseFactoredCombination<TServiceCase> c in mCombinationEquations)
					c.Write(stream);
			}
		}
		/// <summary>
		/// Fields are read in the same order Write puts them; the combination block is read only
		/// for versions above the second threshold and only when its flag is true.
		/// </summary>
		public void Read(BinaryReader stream, IReadReference project, out List<BaseFactoredCombination<TServiceCase>> missingCases)
		{
			// The stored version number picks which optional fields below are present.
			Int32 version = ReadFile.CheckVersion(stream, "BuildingCodeManager", k_CombinationWriteVersion);

			Int32 numAct = stream.ReadInt32();
			// Replaces the enabled codes rather than merging, and drops saved names that are no
			// longer among the known building codes.
			mActiveBuildingCodes.Clear();
			for (int i = 0; i < numAct; i++)
			{
				string code = stream.ReadString();
				if (BuildingCodes.Combos.BuildingCodeNames.Any(bc => bc == code))
					mActiveBuildingCodes.Add(code);
			}

			// Streams at or below the first version threshold have no nonlinear flag, so they load
			// as linear analysis.
			mIsNonLinearAnalysis = false;
			if (version > 20120321)
				mIsNonLinearAnalysis = stream.ReadBoolean();

			mCombinationEquations.Clear();
			// Always assigned, even when no combinations are stored, so callers get an empty list
			// instead of null.
			missingCases = new List<BaseFactoredCombination<TServiceCase>>();
			if (version > 20140122 && stream.ReadBoolean())
			{
				Int32 size = stream.ReadInt32();
				for (int i = 0; i < size; i++)
				{
					// Each stored combination is read whatever its code, so the stream stays in
					// step; only the keep or set-aside choice depends on the name.
					BaseFactoredCombination<TServiceCase> bt = mComboFactory();
					bt.Read(stream, project);
					string code = bt.CodeName;

					// Combinations whose code name is not known go to missingCases instead of the
					// active list.
					if (BuildingCodes.Combos.BuildingCodeNames.Any(bc => bc == code))
						mCombinationEquations.Add(bt);
					else
						missingCases.Add(bt);
				}
			}
		}
		#endregion
		/// <summary>
		/// Uses plain BaseFactoredCombination instances for every combination it creates.
		/// </summary>
		public BuildingCodeManager(ICodeCombinationCriteria criteria, bool isNonLinearAnalysis)
		{
			Debugging.AssertObject(criteria, "criteria in BuildingCodeManager");
			mCombinationEquations = new List<BaseFactoredCombination<TServiceCase>>();
			mActiveBuildingCodes = new List<string>();
			mCriteria = criteria;
			mComboFactory = () => new BaseFactoredCombination<TServiceCase>();
			mIsNonLinearAnalysis = isNonLinearAnalysis;
		}

		public BuildingCodeManager(ICodeCombinationCriteria criteria, Func<BaseFactoredCombination<TServiceCase>> comboFactory, bool isNonLinearAnalysis)
		{
			Debugging.AssertObject(criteria, "criteria in BuildingCodeManager");
			Debugging.AssertObject(comboFactory, "comboFactory in BuildingCodeManager");
			mCombinationEquations = new List<BaseFactoredCombination<TServiceCase>>();
			mActiveBuildingCodes = new List<string>();
			mCriteria = criteria;
			mComboFactory = comboFactory;
			mIsNonLinearAnalysis = isNonLinearAnalysis;
		}

		/// <summary>
		/// Returns the live list, so a caller's changes affect this manager directly.
		/// </summary>
		public List<BaseFactoredCombination<TServiceCase>> CodeCombinations { get { return mCombinationEquations; } }
		public bool IsNonLinearAnalysis { get { return mIsNonLinearAnalysis; } set { mIsNonLinearAnalysis = value; } }
		public bool NeedNotionalLoadCases { get { return mCriteria.NeedNotionalLoadCases; } }
		/// <summary>
		/// A fresh copy of the known names on each call.
		/// </summary>
		public List<string> BuildingCodeNames { get { return BuildingCodes.Combos.BuildingCodeNames.ToList(); } }

		public CombinationType CodeCombinationType(string codeName)
		{
			// The name must be known; the assertion states this before the lookup.
			Debugging.AssertCondition(BuildingCodes.Combos.BuildingCodeNames.Contains(codeName), "code name not contained in building code list");
			return BuildingCodes.Combos.BuildingCode(codeName).CombinationType;
		}

		// will recreate all code combinations based on the active codes
		public void RegenerateBuildingCodeEquations(IEnumerable<TServiceCase> serviceCases, IEnumerable<double> liveLoadReductions)
		{
			// Clears first, then regenerates each enabled code against the new service cases and
			// reductions.
			mCombinationEquations.Clear();
			foreach (string bc in mActiveBuildingCodes)
				GenerateBuildingCodeEquations(bc, serviceCases, liveLoadReductions);
		}

		/// <summary>
		/// Clears both the enabled names and their combinations, so the two lists stay in step.
		/// </summary>
		public void ClearAllActiveBuildingCodes()
		{
			mActiveBuildingCodes.Clear();
			mCombinationEquations.Clear();
		}

		public bool IsBuildingCodeEnabled(string codeName)
		{
			return mActiveBuildingCodes.Contains(codeName);
		}

		public void EnableBuildingCode(string codeName, IEnumerable<TServiceCase> serviceCases, IEnumerable<double> liveLoadReductions)
		{
			// Does nothing for a code already enabled or not among the known names, so repeated
			// calls do not duplicate combinations.
			if (!mActiveBuildingCodes.Contains(codeName) && BuildingCodeNames.Contains(codeName))
			{
				mActiveBuildingCodes.Add(codeName);
				GenerateBuildingCodeEquations(codeName, serviceCases, liveLoadReductions);
			}
		}

		public void EnableFirstBuildingCode(IEnumerable<TServiceCase> serviceCases, IEnumerable<double> liveLoadReductions)
		{
			// FirstOrDefault returns null on an empty list, in which case nothing is enabled.
			string code = BuildingCodes.Combos.BuildingCodeNames.FirstOrDefault();
			if (code != null)
				EnableBuildingCode(code, serviceCases, liveLoadReductions);
		}

		/// <summary>
		/// Names in the preference that are unknown or already enabled are skipped quietly by
		/// EnableBuildingCode.
		/// </summary>
		public void EnablePreferredCombos(IEnumerable<TServiceCase> serviceCases, IEnumerable<double> liveLoadReductions)
		{
			try
			{
				string[] strings = DefaultBuildingCodes.Text.Split(',');
				foreach (string code in strings)
					EnableBuildingCode(code.Trim(), serviceCases, liveLoadReductions);
			}
			catch
			{
				// On any exception every known code is disabled, including ones this call had
				// already enabled, leaving no preferred codes active.
				foreach (string bc in BuildingCodeNames)
					DisableBuildingCode(bc);
			}
		}

		public void DisableBuildingCode(string codeName)
		{
			if (mActiveBuildingCodes.Contains(codeName))
			{
				mActiveBuildingCodes.Remove(codeName);
				RemoveBuildingCodeEquations(codeName);
			}
		}

		/// <summary>
		/// Walks backwards so RemoveAt does not shift entries still to be checked.
		/// </summary>
		private void RemoveBuildingCodeEquations(string codeName)
		{
			for (int i = mCombinationEquations.Count - 1; i >= 0; i--)
				if (mCombinationEquations[i].CodeName == codeName)
					mCombinationEquations.RemoveAt(i);
		}

		/// <summary>
		/// Enables the named code when SingleOrFalse finds it among the known names; otherwise it
		/// falls back to the first enabled equation set of comboType.
		/// </summary>
		public void ActivateCode(string codeName, CombinationType comboType, IEnumerable<TServiceCase> serviceCases, IEnumerable<double> llReductions)
		{
			string code = null;
			if (BuildingCodes.Combos.BuildingCodeNames.SingleOrFalse(c => c == codeName, out code))
				EnableBuildingCode(code, serviceCases, llReductions);
			else
				ActivateCode(comboType, serviceCases, llReductions);
		}

		private void ActivateCode(CombinationType comboType, IEnumerable<TServiceCase> serviceCases, IEnumerable<double> llReductions)
		{
			// Only enabled equation sets are considered; if none has the requested type, nothing
			// is enabled.
			BuildingCodeEquationSet first = BuildingCodes.Combos.AllEquationSets.Where(bc => bc.IsEnabled).FirstOrDefault(c => c.CombinationType == comboType);

			if (first != null)
				EnableBuildingCode(first.Name, serviceCases, llReductions);
		}

		// private functions

		// generates the entire combination equation from a building code
		private void GenerateBuildingCodeEquations(string codeName, IEnumerable<TServiceCase> serviceCases, IEnumerable<double> liveLoadReductions)
		{
			Debugging.AssertString(codeName, "codeName in GenerateBuildingCodeEquations");

			// get the building code
			var be = BuildingCodes.Combos.BuildingCode(codeName);

			// An unknown name gives a null lookup, and the method then returns without adding
			// anything.
			if (Debugging.CheckAndReturnOnFailure(be != null))
				return;

			// create the equation sets
			foreach (var equation in be.Equations)
				GenerateCombinationEquations(equation, be.Name, be.CombinationType, serviceCases, liveLoadReductions);
		}

		/// <summary>
		/// Builds one template combination from the matching service cases, splits it by live-load
		/// pattern, adds reduced copies, then routes each result to the plain, seismic or wind
		/// path.
		/// </summary>
		private void GenerateCombinationEquations(FactoredSourceEquation baseEquation, string codeName, CombinationType type, IEnumerable<TServiceCase> serviceCases, IEnumerable<double> liveLoadReductions)
		{
			Debugging.AssertObject(baseEquation, "baseEquation in GenerateCombinationEquation");
			Debugging.AssertString(codeName, "codeName in GenerateCombinationEquation");

			// These flags choose the output path at the end; a pattern case also switches on the
			// per-pattern split.
			bool found_wind = false, found_seismic = false, found_live_patterns = false;

			// remake the base equation
			BaseFactoredCombination<TServiceCase> equation = mComboFactory();
			equation.Name = baseEquation.Name;
			equation.CodeName = codeName;
			equation.CombinationType = type;
			equation.IncludeInAnalysis = true;
			equation.IsAutoGenerated = true;

			// add cases to equation, remembering seismic, live, and wind
			foreach (TServiceCase sc in serviceCases)
			{
				// Empty cases and cases excluded from building codes are never added, even when
				// the code equation lists their source.
				if (!sc.IsEmpty && sc.IncludeInBuildingCodes)
				{
					if (baseEquation.Includes(sc.LoadSource))
					{
						if (LoadUtilities.IsSeismic(sc.LoadSource))
						{
							found_seismic = true;
							// Seismic and wind cases go in with factor 0; the seismic and wind
							// generators later set the factor only for the direction each equation
							// is built for.
							equation.AddServiceCase(sc, 0.0);
						}
						else if (LoadUtilities.IsWind(sc.LoadSource))
						{
							if (!sc.IsEmpty)
								found_wind = true;

							equation.AddServiceCase(sc, 0.0);
						}
						else
						{
							if (sc.IsLoadPattern)
								found_live_patterns = true;

							// Other sources take the code factor directly; for example, a live
							// case in a 1.2D+1.6L equation gets 1.6.
							equation.AddServiceCase(sc, baseEquation.Factor(sc.LoadSource));
						}
					}
				}
			}

			// skip if we don't have any non-essential cases
			if (equation.CasesAndFactors.Count == 0)
				return;

			// Always returns at least the template or its pattern-free copy. Example: patterns 1
			// and 2 with one reduction ratio, all holding live load, give 3 equations plus 3
			// reduced copies, 6 in total.
			var allConditions = CreatePatternedLiveLoadEquations(baseEquation, equation, found_live_patterns);

			// generate the live load reduction combos
			if (liveLoadReductions.Any())
				CreateLiveLoadReductionEquations(allConditions, liveLoadReductions);

			// if there are no seismic or wind or live load reduction combos, then we save time and just add it in
			foreach (var eq in allConditions)
			{
				// A combination holding both seismic and wind is only flagged by an assertion and
				// is not added.
				if (!found_seismic && !found_wind)
					AddCombinationEquation(eq);
				else if (found_seismic && !found_wind)
					CreateSeismicEquations(baseEquation, eq);
				else if (!found_seismic & found_wind)
					CreateWindEquations(baseEquation, eq);
				else
					Debugging.AssertCondition(false, "wind and seismic in the same combination!");
			}
		}

		// add in a combination equation to the list if it doesn't already exist
		private void AddCombinationEquation(BaseFactoredCombination<TServiceCase> caseToAdd)
		{
			// Keeps at most one copy of each effective equation per code name; for linear
			// analysis, single-case combinations on the same case keep only the larger positive
			// factor.
			Debugging.AssertObject(caseToAdd, "caseToAdd in AddCombinationEquation");

			// Combinations with no cases or an empty effective equation are dropped.
			if (caseToAdd.CasesAndFactors.Count == 0 || caseToAdd.EffectiveEquation == "")
				return;

			// check for exact duplicates
			for (int i = mCombinationEquations.Count - 1; i >= 0; i--)
			{
				BaseFactoredCombination<TServiceCase> ce = mCombinationEquations[i];

				// Only combinations of the same code are compared, so two codes can each keep an
				// identical equation.
				if (ce.CodeName == caseToAdd.CodeName)
				{
					// remove exact duplicates
					if (ce.EffectiveEquation == caseToAdd.EffectiveEquation)
						return;

					// only do this check for linear analysis
					if (!mIsNonLinearAnalysis && ce.CasesAndFactors.Count == 1 && caseToAdd.CasesAndFactors.Count == 1)
					{
						foreach (TServiceCase sc in ce.CasesAndFactors.Keys)
						{
							// Both factors must be positive. Example: existing 1.4D and new 1.2D
							// keep 1.4D; a new 1.6D replaces it.
							if (ce.CasesAndFactors[sc] > 0.0 && caseToAdd.CasesAndFactors.ContainsKey(sc) && caseToAdd.CasesAndFactors[sc] > 0.0)
							{
								if (caseToAdd.CasesAndFactors[sc] > ce.CasesAndFactors[sc])
								{
									// The replacement is appended at the end instead of put back
									// at index i, so list order changes.
									mCombinationEquations.RemoveAt(i);
									mCombinationEquations.Add(caseToAdd);
								}
								// Returns either way once the shared case is found, so the new
								// combination is never added in addition to the old one.
								return;
							}
						}
					}
				}
			}

			// Reached only when no combination of the same code matched in either check.
			mCombinationEquations.Add(caseToAdd);
		}

		// set factor for a case
		private static void SetFactor(BaseFactoredCombination<TServiceCase> eq, LoadSource ls, double factor)
		{
			// Sets the factor on every case in eq whose load source is ls, since several service
			// cases can share one source.
			Debugging.AssertObject(eq, "eq in SetFactor");

			for (int i = 0; i < eq.CasesAndFactors.Count; i++)
			{
				if (eq.CasesAndFactors.ElementAt(i).Key.LoadSource == ls)
					eq.SetFactor(eq.CasesAndFactors.ElementAt(i).Key, factor);
			}
		}

		// generates equations for live load patterns
		private static List<BaseFactoredCombination<TServiceCase>> CreatePatternedLiveLoadEquations(FactoredSourceEquation baseEquation, BaseFactoredCombination<TServiceCase> original, bool haveLiveLoadPatterns)
		{
			// Each pattern equation keeps every non-pattern case plus only the cases of one
			// pattern number; one more equation has no pattern cases at all.
			Debugging.AssertObject(baseEquation, "baseEquation in CreatePatternedLiveLoadEquations");
			Debugging.AssertObject(original, "original in CreatePatternedLiveLoadEquations");

			// results (at least 1)
			List<BaseFactoredCombination<TServiceCase>> equations = new List<BaseFactoredCombination<TServiceCase>>();

			// if there are no live load patterns, then we just add the combo and return
			if (!haveLiveLoadPatterns)
			{
				// Without patterns the template itself is returned, not a copy.
				equations.Add(original);
				return equations;
			}

			// Pattern numbers in the order they are first found among the template's cases, each
			// only once.
			List<int> patternsNeeded = new List<int>();

			// collect the pattern numbers needed
			foreach (TServiceCase sc in original.CasesAndFactors.Keys)
			{
				// if it is a load pattern, and we've not added in its pattern number, add it now
				if (sc.IsLoadPattern && !patternsNeeded.Contains(sc.LoadPattern))
					patternsNeeded.Add(sc.LoadPattern);
			}

			// create the described equations
			foreach (int onePattern in patternsNeeded)
			{
				// Cases are removed from a copy while iterating the original's keys, so the loop
				// never changes the collection it walks.
				BaseFactoredCombination<TServiceCase> patternEquation = CopyCombination(original);

				// remove all live load patterns except the one we care about right now
				foreach (TServiceCase sc in original.CasesAndFactors.Keys)
					if (sc.IsLoadPattern && sc.LoadPattern != onePattern)
						patternEquation.RemoveServiceCase(sc);

				// name it accordingly
				patternEquation.Name = string.Format("{0}(#{1})", original.Name, onePattern);
				// Example: template "D+L" with pattern 3 gives "D+L(#3)".
				equations.Add(patternEquation);
			}

			// create the equation without any load patterns
			BaseFactoredCombination<TServiceCase> tempEquation = CopyCombination(original);

			// remove all live load patterns
			foreach (var sc in original.CasesAndFactors.Keys)
				if (sc.IsLoadPattern)
					tempEquation.RemoveServiceCase(sc);

			// add this equation to the full result list
			equations.Add(tempEquation);

			// Checks the count: one equation per pattern number plus the one without patterns.
			Debugging.AssertCondition(patternsNeeded.Count + 1 == equations.Count, "one equation should exist for each pattern number along with the patternless equation");

			return equations;
		}

		// if applicable create extra equations for the live load reduction
		// equations should be the result of CreatePatternedLiveLoadEquations
		private static void CreateLiveLoadReductionEquations(List<BaseFactoredCombination<TServiceCase>> equations, IEnumerable<double> liveLoadReductions)
		{
			// Appends reduced copies to the given list in place, after all originals; equations
			// without a Live_Loads case get no copy.
			Debugging.AssertObject(equations, "equations in CreateLiveLoadReductionEquations");

			// ReSharper disable PossibleMultipleEnumeration
			if (!liveLoadReductions.Any())
				return;

			// Copies are collected separately and added after the loops, so the list is not
			// changed while it is being iterated.
			List<BaseFactoredCombination<TServiceCase>> results = new List<BaseFactoredCombination<TServiceCase>>();

			foreach (double ratio in liveLoadReductions)
			{
				foreach (BaseFactoredCombination<TServiceCase> eq in equations)
				{
					if (eq.CasesAndFactors.Keys.Any(sc => sc.LoadSource == LoadSource.Live_Loads))
					{
						// only make a reduced equation if there is a live load case
						BaseFactoredCombination<TServiceCase> reducedEq = CopyCombination(eq);
						foreach (TServiceCase sc in eq.CasesAndFactors.Keys)
						{
							if (sc.LoadSource == LoadSource.Live_Loads)
							{
								double factor = reducedEq.Factor(sc);
								// Each live factor is scaled by (1 - ratio). Example: 1.6 with
								// ratio 0.4 becomes 0.96.
								reducedEq.SetFactor(sc, factor * (1 - ratio));
								reducedEq.SetLLReductionFactor(ratio);
							}
						}
						// Example: ratio 0.4 appends " **40% LL Reduction**".
						reducedEq.Name = string.Format("{0} **{1}% LL Reduction**", reducedEq.Name, 100 * ratio);
						results.Add(reducedEq);
					}
				}
			}
			// ReSharper restore PossibleMultipleEnumeration

			if (results.Count > 0)
				equations.AddRange(results);
		}

		// create all the building code seismic combination equations for a combination
		private void CreateSeismicEquations(FactoredSourceEquation baseEquation, BaseFactoredCombination<TServiceCase> template)
		{
			// Picks one of three levels from the seismic design category and the code or
			// combination type, then calls the level generator for each seismic direction present
			// in the template.
			Debugging.AssertObject(baseEquation, "baseEquation in CreateSeismicEquations");
			Debugging.AssertObject(template, "template in CreateSeismicEquations");

			// deflection, allowable and AASHTO combinations only get the plain directional seismic equations
			bool deflOrAllow = template.CodeName.Contains("AASHTO") || template.CombinationType == CombinationType.Deflections || template.CombinationType == CombinationType.AllowableAndDeflections;

			// determine how many seismic equations to create
			if (mCriteria.SeismicDesignCategory == SeismicDesignCategory.A || deflOrAllow)
			{
				// Relies on the seismic sources being contiguous in LoadSource, from
				// Seismic_PosX_Loads through Seismic_NegZ_Loads.
				for (var ls = LoadSource.Seismic_PosX_Loads; ls <= LoadSource.Seismic_NegZ_Loads; ls++)
					if (template.ContainsSource(ls))
						GenerateSeismic_Level1(ls, baseEquation, template);
			}
			else if ((mCriteria.SeismicDesignCategory == SeismicDesignCategory.B) || ((mCriteria.SeismicDesignCategory == SeismicDesignCategory.C) && !mCriteria.Type5Irregularity))
			{
				// Category B, or C without Type5Irregularity, gets the two level-2 equations per
				// direction but no orthogonal ones.
				for (var ls = LoadSource.Seismic_PosX_Loads; ls <= LoadSource.Seismic_NegZ_Loads; ls++)
					if (template.ContainsSource(ls))
						GenerateSeismic_Level2(ls, baseEquation, template);
			}
			else
			{
				// determine vertical direction
				LSDirection vertDir = LSDirection.LSD_Z;

				// Any VerticalDirection other than X or Y counts as Z.
				if (mCriteria.VerticalDirection == Cartesian.X)
					vertDir = LSDirection.LSD_X;
				else if (mCriteria.VerticalDirection == Cartesian.Y)
					vertDir = LSDirection.LSD_Y;

				// generate the equations
				for (var ls = LoadSource.Seismic_PosX_Loads; ls <= LoadSource.Seismic_NegZ_Loads; ls++)
				{
					if (template.ContainsSource(ls))
					{
						// The higher categories also get level-2 equations, and non-vertical
						// directions add level-3 orthogonal pairs on top.
						GenerateSeismic_Level2(ls, baseEquation, template);

						// vertical seismic doesn't get the orthogonal treatment
						if (LoadUtilities.SourceDirection(ls) != vertDir)
						{
							// Index 0 gives the positive orthogonal source and 1 gives the
							// negative one, so each horizontal direction gets up to two level-3
							// pairs.
							for (int i = 0; i <= 1; i++)
							{
								LoadSource ls2 = FindOrthogonalSource(ls, mCriteria.VerticalDirection, i);

								// The orthogonal source must be in a different direction and
								// present in the template.
								if (LoadUtilities.SourceDirection(ls) != LoadUtilities.SourceDirection(ls2) && template.ContainsSource(ls2))
									GenerateSeismic_Level3(ls, ls2, baseEquation, template);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Produces a single equation with the code factor on the main seismic source; dead load is
		/// left as in the template.
		/// </summary>
		private void GenerateSeismic_Level1(LoadSource mainLS, FactoredSourceEquation baseEquation, BaseFactoredCombination<TServiceCase> template)
		{
			Debugging.AssertObject(template, "template in GenerateSeismic_Level1");
			Debugging.AssertObject(baseEquation, "baseEquation in GenerateSeismic_Level1");

			// Every generator works on a copy, so the template stays unchanged for the later
			// directions and levels.
			BaseFactoredCombination<TServiceCase> eq = CopyCombination(template);

			// seismic main case is just its normal value
			double mainFactor = baseEquation.Factor(mainLS);
			SetFactor(eq, mainLS, mainFactor);

			// Example: template "1.2D+E" and a direction named "+X" give "1.2D+E »+X".
			eq.Name = template.Name + " »" + LoadUtilities.DirectionalName(mainLS);

			AddCombinationEquation(eq);
		}

		/// <summary>
		/// Produces two equations, one with the main factor times Rho and one marked IsSeismicOS
		/// with it times Omega; both add Ev to the dead factor.
		/// </summary>
		private void GenerateSeismic_Level2(LoadSource mainLS, FactoredSourceEquation baseEquation, BaseFactoredCombination<TServiceCase> template)
		{
			Debugging.AssertObject(template, "template in GenerateSeismic_Level2");
			Debugging.AssertObject(baseEquation, "baseEquation in GenerateSeismic_Level2");

			double mainFactor = baseEquation.Factor(mainLS);
			double deadFactor = baseEquation.Factor(LoadSource.Dead_Loads);

			BaseFactoredCombination<TServiceCase> eq1 = CopyCombination(template);

			// Example: dead 1.2 in a Strength combination at category D with SDS 1.0 gives 1.2 +
			// 0.2 = 1.4.
			SetFactor(eq1, LoadSource.Dead_Loads, deadFactor + Ev(baseEquation, template.CombinationType));
			// Example: main factor 1.0 with RhoX 1.3 gives 1.3.
			SetFactor(eq1, mainLS, mainFactor * Rho(mainLS));

			eq1.Name = template.Name + " »" + LoadUtilities.DirectionalName(mainLS);

			AddCombinationEquation(eq1);

			// create the second equation with the omega factor
			BaseFactoredCombination<TServiceCase> eq2 = CopyCombination(template);

			SetFactor(eq2, LoadSource.Dead_Loads, deadFactor + Ev(baseEquation, template.CombinationType));
			SetFactor(eq2, mainLS, mainFactor * Omega(mainLS));

			eq2.Name = template.Name + " »" + LoadUtilities.DirectionalName(mainLS) + ":Ω";
			// Marks the Omega variant so it can be told apart from the Rho equation, whose name
			// lacks ":Ω".
			eq2.IsSeismicOS = true;

			AddCombinationEquation(eq2);
		}

		/// <summary>
		/// Like level 2, but also adds the orthogonal source at 0.3 times the main code factor,
		/// scaled by the orthogonal direction's own Rho or Omega.
		/// </summary>
		private void GenerateSeismic_Level3(LoadSource mainLS, LoadSource orthoLS, FactoredSourceEquation baseEquation, BaseFactoredCombination<TServiceCase> template)
		{
			Debugging.AssertObject(template, "template in GenerateSeismic_Level3");
			Debugging.AssertObject(baseEquation, "baseEquation in GenerateSeismic_Level3");
			Debugging.AssertCondition(mainLS != orthoLS, "same main and orthogonal direction in  GenerateSeismic_Level3");

			double mainFactor = baseEquation.Factor(mainLS);
			double deadFactor = baseEquation.Factor(LoadSource.Dead_Loads);

			BaseFactoredCombination<TServiceCase> eq1 = CopyCombination(template);

			SetFactor(eq1, LoadSource.Dead_Loads, deadFactor + Ev(baseEquation, template.CombinationType));
			SetFactor(eq1, mainLS, mainFactor * Rho(mainLS));
			// Example: main factor 1.0, RhoX 1.3, RhoY 1.0 with Y orthogonal gives X at 1.3 and Y
			// at 0.3.
			SetFactor(eq1, orthoLS, OrthoSeismicFactor * mainFactor * Rho(orthoLS));

			eq1.Name = template.Name + " »(" + LoadUtilities.DirectionalName(mainLS) + "+30%" + LoadUtilities.DirectionalName(orthoLS) + ")";

			AddCombinationEquation(eq1);

			// create the second equation with the omega factor
			BaseFactoredCombination<TServiceCase> eq2 = CopyCombination(template);

			SetFactor(eq2, LoadSource.Dead_Loads, deadFactor + Ev(baseEquation, template.CombinationType));
			SetFactor(eq2, mainLS, mainFactor * Omega(mainLS));
			// Uses the main source's code factor but the orthogonal direction's Omega, so unequal
			// OmegaX and OmegaY give different terms.
			SetFactor(eq2, orthoLS, OrthoSeismicFactor * mainFactor * Omega(orthoLS));

			eq2.Name = template.Name + " »(" + LoadUtilities.DirectionalName(mainLS) + "+30%" + LoadUtilities.DirectionalName(orthoLS) + "):Ω";
			eq2.IsSeismicOS = true;

			AddCombinationEquation(eq2);
		}

		// Get the Ev factor, this returns the right thing for Level 3 seismic (where it is the same on both horizontal components)
		private double Ev(FactoredSourceEquation eq, CombinationType eqType)
		{
			// A dead factor below 1.0 flips the sign. Example: dead 0.9, Strength, category D, SDS
			// 1.0 gives -0.2, so dead becomes 0.7.
			double scaleFactor = eq.Factor(LoadSource.Dead_Loads) < 1.0 ? -1.0 : 1.0;
			double redundancyFactor = DetermineRho(eq, eqType);
			return scaleFactor * redundancyFactor * mCriteria.SDS;
		}

		// returns the coefficient applied to SDS for the vertical seismic effect
		private double DetermineRho(FactoredSourceEquation eq, CombinationType eqType)
		{
			// Categories A and B add no vertical term, so Ev is 0 and dead factors stay unchanged.
			if (mCriteria.SeismicDesignCategory == SeismicDesignCategory.A || mCriteria.SeismicDesignCategory == SeismicDesignCategory.B)
				return 0.0;

			// For non-Strength types the coefficient depends on whether the equation has a
			// positive live factor: 0.105 with live, 0.14 without.
			if (eqType != CombinationType.Strength)
				return eq.Factor(LoadSource.Live_Loads) > 0.0 ? 0.105 : 0.14;

			return 0.2;
		}

		// returns the omega value for a given load source
		private double Omega(LoadSource ls)
		{
			// Chooses X, Y or Z values by the source's axis; any other direction only triggers an
			// assertion and returns 0.
			switch (LoadUtilities.SourceDirection(ls))
			{
				case LSDirection.LSD_X: return mCriteria.OmegaX;
				case LSDirection.LSD_Y: return mCriteria.OmegaY;
				case LSDirection.LSD_Z: return mCriteria.OmegaZ;
				default:
					Debugging.AssertCondition(false, "skewed seismic direction!");
					return 0.0;
			}
		}

		// returns the rho value for a given load source
		private double Rho(LoadSource ls)
		{
			switch (LoadUtilities.SourceDirection(ls))
			{
				case LSDirection.LSD_X: return mCriteria.RhoX;
				case LSDirection.LSD_Y: return mCriteria.RhoY;
				case LSDirection.LSD_Z: return mCriteria.RhoZ;
				default:
					Debugging.AssertCondition(false, "skewed seismic direction!");
					return 0.0;
			}
		}

		// finds the next orthogonal direction (based on vertical direction)
		private static LoadSource FindOrthogonalSource(LoadSource _seismic, Cartesian _vertical, int _index0or1)
		{
			// Returns the positive (index 0) or negative (index 1) source on a horizontal axis
			// other than the axis of _seismic.
			Debugging.AssertRangeCondition(_index0or1 >= 0, _index0or1 <= 1, "index in FindOrthoganalSource");

			// Example: an X source with vertical Z gives Seismic_PosY_Loads or Seismic_NegY_Loads,
			// and with vertical Y it gives the Z pair.
			switch (_seismic)
			{
			case LoadSource.Seismic_PosX_Loads:
			case LoadSource.Seismic_NegX_Loads:
				if (Cartesian.Y == _vertical)
				{
					if (_index0or1 == 0)
						return LoadSource.Seismic_PosZ_Loads;
				
					return LoadSource.Seismic_NegZ_Loads;
				}
			
				if (_index0or1 == 0)
					return LoadSource.Seismic_PosY_Loads;
			
				return LoadSource.Seismic_NegY_Loads;

			case LoadSource.Seismic_PosY_Loads:
			case LoadSource.Seismic_NegY_Loads:
				if (Cartesian.Z == _vertical)
				{
					if (_index0or1 == 0)
						return LoadSource.Seismic_PosX_Loads;
				
					return LoadSource.Seismic_NegX_Loads;
				}
			
				if (_index0or1 == 0)
					return LoadSource.Seismic_PosZ_Loads;
			
				return LoadSource.Seismic_NegZ_Loads;

			case LoadSource.Seismic_PosZ_Loads:
			case LoadSource.Seismic_NegZ_Loads:
				if (Cartesian.X == _vertical)
				{
					if (_index0or1 == 0)
						return LoadSource.Seismic_PosY_Loads;
				
					return LoadSource.Seismic_NegY_Loads;
				}
			
				if (_index0or1 == 0)
					return LoadSource.Seismic_PosX_Loads;
			
				return LoadSource.Seismic_NegX_Loads;
			}
		
			// Non-seismic input triggers an assertion and returns the input, which the caller then
			// skips because its direction matches.
			Debugging.AssertCondition(false, "bad load source in findOrthogonalSource");
			return _seismic;
		}

		// creates the wind equations, which are rotated
		private void CreateWindEquations(FactoredSourceEquation baseEquation, BaseFactoredCombination<TServiceCase> template)
		{
			// Makes one copy per wind source in the template, with that source at its code factor
			// and every other wind source left at 0.
			Debugging.AssertObject(baseEquation, "baseEquation in CreateWindEquations");
			Debugging.AssertObject(template, "template in CreateWindEquations");

			// create the north, south, east, and west equations
			foreach (var dir in LoadUtilities.AllWindSources)
			{
				if (template.ContainsSource(dir))
				{
					// direction of this wind load
					LoadUtilities.SourceDirection(dir);

					// copy main term
					BaseFactoredCombination<TServiceCase> eq = CopyCombination(template);

					// Only the current wind source gets its factor; the other wind cases keep the
					// 0 given when the template was built.
					double mainFactor = baseEquation.Factor(dir);
					SetFactor(eq, dir, mainFactor);

					eq.Name = template.Name + " »" + LoadUtilities.DirectionalName(dir);

					AddCombinationEquation(eq);
				}
			}
		}

		// do a deepish copy of a combination
		private static BaseFactoredCombination<TServiceCase> CopyCombination(BaseFactoredCombination<TServiceCase> template)
		{
			// Clone gives each generated equation its own copy, so setting factors or names on it
			// does not change the template.
			var clone = template.Clone();
			Debugging.AssertObject(clone, "bad conversion to generic type, this should never happen");
			return clone;
		}
	}
}
