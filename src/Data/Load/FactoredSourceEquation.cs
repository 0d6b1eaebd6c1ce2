/*
 * Holds one named load-combination equation as a factor per load source, plus per-property
 * validation messages that a data-binding view reads through IDataErrorInfo. Short-named
 * properties each read and write one source through Factor and SetFactor. The static
 * name-to-source map drives both writing and reading XML, so element names match the property
 * names. Directional wind, seismic and wind-on-ice sources resolve to their PosX entry on lookup,
 * so one stored factor answers for every direction. IsValid gathers all checks and returns the
 * first message found, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml.Linq;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Load
{
   #region FactoredSourceEquation
   public class FactoredSourceEquation : INotifyPropertyChanged, IDataErrorInfo
   {
      #region Constructors
      public FactoredSourceEquation(string name)
      {
         Debugging.AssertString(name, "name is required");
         mName = name;
         mLoadFactors = new Dictionary<LoadSource, double>();
         mDataErrors = new Dictionary<string, string>();
      }

      /// <summary>
      /// Copies both dictionaries entry by entry, so later edits to either equation's factors or
      /// errors do not reach the other; PropertyChanged subscribers are not carried over.
      /// </summary>
      public FactoredSourceEquation(FactoredSourceEquation toCopy)
      {
         Debugging.AssertObject(toCopy, "toCopy sent to FactoredSourceEquation");
         mName = toCopy.mName;
         mLoadFactors = new Dictionary<LoadSource, double>();
         foreach (KeyValuePair<LoadSource, double> pair in toCopy.mLoadFactors)
            mLoadFactors.Add(pair.Key, pair.Value);
         mDataErrors = new Dictionary<string, string>();
         foreach (KeyValuePair<string, string> pair in toCopy.mDataErrors)
            mDataErrors.Add(pair.Key, pair.Value);
      }

      /// <summary>
      /// Starts with no factors, so IsEmpty is true and IsValid reports the missing non-zero
      /// factors until one is set.
      /// </summary>
      public FactoredSourceEquation()
      {
         mName = "New Equ";
         mLoadFactors = new Dictionary<LoadSource, double>();
         mDataErrors = new Dictionary<string, string>();
      }
      #endregion

      #region Methods
      /// <summary>
      /// A stored factor of zero counts as not included. For example, with W = 1.6,
      /// Includes(Wind_NegY_Loads) maps to Wind_PosX_Loads and returns true.
      /// </summary>
      public bool Includes(LoadSource source)
      {
         LoadSource mappedSource = MappedSource(source);
         return mLoadFactors.ContainsKey(mappedSource) && mLoadFactors[mappedSource] > 0.0;
      }

      /// <summary>
      /// Returns 0.0 for any source with no stored entry, after the same directional mapping as
      /// Includes.
      /// </summary>
      public double Factor(LoadSource source)
      {
         LoadSource mappedSource = MappedSource(source);
         double factor = 0.0;
         if (mLoadFactors.ContainsKey(mappedSource))
            factor = mLoadFactors[mappedSource];
         return factor;
      }

      /// <summary>
      /// Checks run in a fixed order and stop at the first message: recorded binding errors, then a
      /// blank name, then negative factors, then the count of directional sources, then emptiness.
      /// </summary>
      public string IsValid()
      {
         string errorDetails = null;
         foreach (string error in mDataErrors.Values)
         {
            if (error != null)
            {
               errorDetails = error;
               break;
            }
         }
         if (errorDetails == null && string.IsNullOrWhiteSpace(mName))
            errorDetails = "Equation names cannot be empty.";
         if (errorDetails == null)
         {
            // Counts positive factors on the three PosX keys; each key occurs once in the
            // dictionary, so the count is at most 3.
            int directions = 0;
            foreach (KeyValuePair<LoadSource, double> kvp in mLoadFactors)
            {
               if (kvp.Value < 0.0)
               {
                  errorDetails = "Load factors must be positive, " + LoadUtilities.LoadSourceNameShort(kvp.Key);
                  break;
               }
               else if (kvp.Value > 0.0)
               {
                  if (kvp.Key == LoadSource.Wind_PosX_Loads) 
                     directions += 1;
                  if (kvp.Key == LoadSource.Wind_On_Ice_PosX_Loads) 
                     directions += 1;
                  if (kvp.Key == LoadSource.Seismic_PosX_Loads) 
                     directions += 1;
               }
            }
            // For example, W = 0.5 and Wi = 0.5 give directions = 2, which is rejected even though
            // both factors are valid on their own.
            if (errorDetails == null && directions > 1)
               errorDetails = "Combination equations can only have one directional load source, E, W, or Wi.";
         }
         // Runs last, so an all-zero equation with no other problem gets this message.
         if (errorDetails == null && IsEmpty)
            errorDetails = "The equation has no non-zero load factors.";
         return errorDetails;
      }
      #endregion

      #region Properties
      public string Name
      {
         // A blank value keeps the old name and records an error under "Name" for the binding to
         // show; PropertyChanged is raised only when the name actually changes.
         set
         {
            if (!string.IsNullOrWhiteSpace(value))
            {
               mName = value;
               ClearError("Name");
               OnPropertyChanged("Name");
            }
            else
               SetError("Name", "Equation names cannot be empty");
         }
         get { return mName; }
      }

      /// <summary>
      /// Setting null goes through SetError, which removes the "Name" error entirely.
      /// </summary>
      public string NameError
      {
         get { return GetError("Name"); }
         set { SetError("Name", value); }
      }

      /// <summary>
      /// Each factor property stores through SetFactor with its own name as the error key, so a
      /// negative entry is kept and flagged under that name; these setters raise no
      /// PropertyChanged.
      /// </summary>
      public double D
      {
         set { SetFactor(LoadSource.Dead_Loads, value, "D"); }
         get { return Factor(LoadSource.Dead_Loads); }
      }

      public double L
      {
         set { SetFactor(LoadSource.Live_Loads, value, "L"); }
         get { return Factor(LoadSource.Live_Loads); }
      }

      public double Lpa
      {
         set { SetFactor(LoadSource.Live_Assembly_Loads, value, "Lpa"); }
         get { return Factor(LoadSource.Live_Assembly_Loads); }
      }

      public double Lr
      {
         set { SetFactor(LoadSource.Roof_Loads, value, "Lr"); }
         get { return Factor(LoadSource.Roof_Loads); }
      }

      public double R
      {
         set { SetFactor(LoadSource.Rain_Loads, value, "R"); }
         get { return Factor(LoadSource.Rain_Loads); }
      }

      public double S
      {
         set { SetFactor(LoadSource.Snow_Loads, value, "S"); }
         get { return Factor(LoadSource.Snow_Loads); }
      }

      public double H
      {
         set { SetFactor(LoadSource.Earth_Loads, value, "H"); }
         get { return Factor(LoadSource.Earth_Loads); }
      }

      public double F
      {
         set { SetFactor(LoadSource.Fluid_Loads, value, "F"); }
         get { return Factor(LoadSource.Fluid_Loads); }
      }

      public double Fa
      {
         set { SetFactor(LoadSource.Flood_Loads, value, "Fa"); }
         get { return Factor(LoadSource.Flood_Loads); }
      }

      public double T
      {
         set { SetFactor(LoadSource.Self_Straining_Loads, value, "T"); }
         get { return Factor(LoadSource.Self_Straining_Loads); }
      }

      /// <summary>
      /// Reading W also answers for every other wind direction, since Factor maps them all to this
      /// one stored key.
      /// </summary>
      public double W
      {
         set { SetFactor(LoadSource.Wind_PosX_Loads, value, "W"); }
         get { return Factor(LoadSource.Wind_PosX_Loads); }
      }

      public double E
      {
         set { SetFactor(LoadSource.Seismic_PosX_Loads, value, "E"); }
         get { return Factor(LoadSource.Seismic_PosX_Loads); }
      }

      public double Di
      {
         set { SetFactor(LoadSource.Ice_Weight_Loads, value, "Di"); }
         get { return Factor(LoadSource.Ice_Weight_Loads); }
      }

      public double Wi
      {
         set { SetFactor(LoadSource.Wind_On_Ice_PosX_Loads, value, "Wi"); }
         get { return Factor(LoadSource.Wind_On_Ice_PosX_Loads); }
      }

      public double Other
      {
         set { SetFactor(LoadSource.Other_Loads, value, "Other"); }
         get { return Factor(LoadSource.Other_Loads); }
      }

      /// <summary>
      /// True both when the dictionary is empty and when every stored factor is zero.
      /// </summary>
      public bool IsEmpty
      {
         get { return mLoadFactors.Any(pair => pair.Value > 0.0) == false; }
      }
      #endregion

      #region Serialization
      /// <summary>
      /// Only positive factors are written, so zero factors are omitted. For example, D = 1.2 and L
      /// = 1.6 give child elements Name, D and L under Equation.
      /// </summary>
      public XElement Write()
      {
         XElement xEquation = new XElement("Equation");
         xEquation.Add(new XElement("Name", mName));
         foreach (KeyValuePair<string, LoadSource> pair in mLoadSourceMap)
         {
            double factor = Factor(pair.Value);
            if (factor > 0.0)
               xEquation.Add(new XElement(pair.Key, factor));
         }
         return xEquation;
      }

      /// <summary>
      /// Every mapped source gets an entry, with a missing element stored as 0.0. A negative value
      /// throws, naming the equation and the element, instead of being flagged like a property
      /// edit.
      /// </summary>
      public FactoredSourceEquation(XElement xEquation)
      {
         mName = XML.ParseString(xEquation, "Name", false);
         mLoadFactors = new Dictionary<LoadSource, double>();
         mDataErrors = new Dictionary<string, string>();
         foreach (KeyValuePair<string, LoadSource> pair in mLoadSourceMap)
         {
            double? temp = XML.ParseNullDouble(xEquation, pair.Key);
            double factor = temp == null ? 0.0 : (double)temp;
            if (factor < 0.0)
               throw new IXRARIXException(string.Format("Load factors must be positive (equation: {0}, factor: {1})", mName, pair.Key));
            else
               SetFactor(pair.Value, factor, pair.Key);
         }
      }
      #endregion

      #region Private Methods
      /// <summary>
      /// The value is stored even when negative, so the bound field still shows what was entered.
      /// The error under propName is what IsValid and the indexer then report. The assertion keeps
      /// stored keys within the map that Write and the XML constructor iterate.
      /// </summary>
      private void SetFactor(LoadSource source, double factor, string propName)
      {
         Debugging.AssertCondition(mLoadSourceMap.Values.Contains(source), "we should only be setting factors on the LoadSources we actually store");
         mLoadFactors[source] = factor;
         if (factor < 0.0)
         {
            SetError(propName, "Load Factors must be positive.");
         }
         else
         {
            ClearError(propName);
         }
      }

      /// <summary>
      /// Any non-PosX direction of the wind, seismic or wind-on-ice family resolves to that
      /// family's PosX source; every other source is returned unchanged.
      /// </summary>
      private LoadSource MappedSource(LoadSource source)
      {
         LoadSource mappedSource = source;
         switch (source)
         {
            case LoadSource.Wind_NegX_Loads:
            case LoadSource.Wind_PosY_Loads:
            case LoadSource.Wind_NegY_Loads:
            case LoadSource.Wind_PosZ_Loads:
            case LoadSource.Wind_NegZ_Loads:
            case LoadSource.Wind_PosXPosY_Loads:
            case LoadSource.Wind_PosXNegY_Loads:
            case LoadSource.Wind_NegXPosY_Loads:
            case LoadSource.Wind_NegXNegY_Loads:
            case LoadSource.Wind_PosYPosZ_Loads:
            case LoadSource.Wind_PosYNegZ_Loads:
            case LoadSource.Wind_NegYPosZ_Loads:
            case LoadSource.Wind_NegYNegZ_Loads:
            case LoadSource.Wind_PosZPosX_Loads:
            case LoadSource.Wind_PosZNegX_Loads:
            case LoadSource.Wind_NegZPosX_Loads:
            case LoadSource.Wind_NegZNegX_Loads:
               mappedSource = LoadSource.Wind_PosX_Loads;
               break;
            case LoadSource.Seismic_NegX_Loads:
            case LoadSource.Seismic_PosY_Loads:
            case LoadSource.Seismic_NegY_Loads:
            case LoadSource.Seismic_PosZ_Loads:
            case LoadSource.Seismic_NegZ_Loads:
               mappedSource = LoadSource.Seismic_PosX_Loads;
               break;
            case LoadSource.Wind_On_Ice_NegX_Loads:
            case LoadSource.Wind_On_Ice_PosY_Loads:
            case LoadSource.Wind_On_Ice_NegY_Loads:
            case LoadSource.Wind_On_Ice_PosZ_Loads:
            case LoadSource.Wind_On_Ice_NegZ_Loads:
               mappedSource = LoadSource.Wind_On_Ice_PosX_Loads;
               break;
         }
         return mappedSource;
      }
      #endregion

      #region Notifications
      public event PropertyChangedEventHandler PropertyChanged;

      private void OnPropertyChanged(string info)
      {
         if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(info));
      }
      #endregion

      #region Error Handling
      /// <summary>
      /// The whole-object error is always null; per-property messages come only from the indexer.
      /// </summary>
      public string Error { get { return null; } }

      /// <summary>
      /// Returns the message recorded for the named property, or null when it has none.
      /// </summary>
      public string this[string propertyName]
      {
         get { return GetError(propertyName); }
      }

      private string GetError(string propName)
      {
         return mDataErrors.ContainsKey(propName) ? mDataErrors[propName] : null;
      }

      /// <summary>
      /// A null message removes the entry, a known key is overwritten, and a new key is added.
      /// </summary>
      private void SetError(string propName, string error)
      {
         if (error == null)
         {
            ClearError(propName);
         }
         else if (mDataErrors.ContainsKey(propName))
         {
            mDataErrors[propName] = error;
         }
         else
         {
            mDataErrors.Add(propName, error);
         }
      }

      /// <summary>
      /// Remove does nothing when the key is absent, so clearing an unflagged property is harmless.
      /// </summary>
      private void ClearError(string propName)
      {
         mDataErrors.Remove(propName);
      }
      #endregion

      #region Fields
      string mName;
      /// <summary>
      /// Holds only sources from mLoadSourceMap, as SetFactor asserts; zero entries are allowed and
      /// count as absent for Includes and IsEmpty.
      /// </summary>
      readonly Dictionary<LoadSource, double> mLoadFactors;
      /// <summary>
      /// Maps a property name such as "Name" or "Lpa" to its current validation message.
      /// </summary>
      readonly Dictionary<string, string> mDataErrors;
      /// <summary>
      /// Shared by all instances. Each key is at once an XML element name, a property name and an
      /// error key, so a new source needs an entry here and a matching property.
      /// </summary>
      static readonly Dictionary<string, LoadSource> mLoadSourceMap = new Dictionary<string, LoadSource>()
         {
            { "D", LoadSource.Dead_Loads },
            { "L", LoadSource.Live_Loads },
            { "Lpa", LoadSource.Live_Assembly_Loads },
            { "Lr", LoadSource.Roof_Loads },
            { "R", LoadSource.Rain_Loads },
            { "S", LoadSource.Snow_Loads },
            { "H", LoadSource.Earth_Loads },
            { "F", LoadSource.Fluid_Loads },
            { "Fa", LoadSource.Flood_Loads },
            { "T", LoadSource.Self_Straining_Loads },
            { "W", LoadSource.Wind_PosX_Loads },
            { "E", LoadSource.Seismic_PosX_Loads },
            { "Di", LoadSource.Ice_Weight_Loads },
            { "Wi", LoadSource.Wind_On_Ice_PosX_Loads },
            { "Other", LoadSource.Other_Loads }
         };
      #endregion
   }
   #endregion
}
