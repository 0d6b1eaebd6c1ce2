/*
 * Wraps a ServiceCase for display in a property inspector, and every getter reads straight from
 * the wrapped case. The setters never change the wrapped case: each one discards any pending
 * Template and, when the value really changes, stores a copy of the case carrying just that one
 * change. Callers read that copy from Template and drop it with ClearTemplates. The overrides hide
 * IncludeInAnalysis, supply display names for load sources, and lock Name, Source and PatternID on
 * internal cases.
 */
using System;
using System.Collections.Generic;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data.Load;
using IXRARIX.Data.Management;

namespace IXRARIX.ConcreteBending.Dialogs.LC
   {
   public class UIServiceCase : IXRARIX.Data.UIObject
      {
      /// <summary>
      /// mOriginal is the case being shown. mTemplate, when not null, is a modified copy holding
      /// the last edit, so only one pending change exists at a time.
      /// </summary>
      private ServiceCase mOriginal;
      private ServiceCase mTemplate;

      public UIServiceCase ( ServiceCase sc )
         : base ()
         {
         this.mOriginal = sc;
         }

      [System.ComponentModel.Browsable ( false )]
      public ServiceCase WrappedCase
         {
         get { return this.mOriginal; }
         // The setter asserts a non-null case before replacing it; an existing Template is kept
         // and still refers to a copy of the previous case.
         set { Debugging.AssertObject ( value, "value sent to UIServiceCase.WrappedCase" );  this.mOriginal = value; }
         }

      [System.ComponentModel.Browsable ( false )]
      public ServiceCase Template
         {
         get { return this.mTemplate; }
         }

      public void ClearTemplates ()
         {
         this.mTemplate = null;
         }

      [System.ComponentModel.DisplayName ( "Name" )]
      [System.ComponentModel.Category ( "Service Case" )]
      [System.ComponentModel.Description ( "Case Name" )]
      public string Name
         {
         get
            {
            return this.mOriginal.Name;
            }
         set
            {
            // Leading spaces are trimmed; a name that is empty after trimming, or equal to the
            // current one, leaves Template null and the edit is dropped.
            this.mTemplate = null;
            string newValue = value.TrimStart ( ' ' );
            if (newValue.Length > 0 && newValue != this.Name)
               {
               this.mTemplate = new ServiceCase ( this.mOriginal );
               this.mTemplate.Name = newValue;
               }
            }
         }

      [System.ComponentModel.Description ( "The source of loading that will be used for this case." )]
      [System.ComponentModel.Category ( "Service Case" )]
      [System.ComponentModel.DisplayName ( "Load Source" )]
      public LoadSource Source
         {
         get
            {
            return this.mOriginal.LoadSource;
            }
         set
            {
            this.mTemplate = null;
            // Choosing the current source again leaves Template null, so no change is pending.
            if (value != this.Source)
               {
               this.mTemplate = new ServiceCase ( this.mOriginal );
               this.mTemplate.LoadSource = value;
               }
            }
         }

      [System.ComponentModel.Description ( "Should this service case be included in the analysis?" )]
      [System.ComponentModel.DisplayName ( "Include in Analysis" )]
      [System.ComponentModel.Category ( "Options" )]
      public bool IncludeInAnalysis
         {
         get
            {
            return this.mOriginal.IncludeInAnalysis;
            }
         }

      [System.ComponentModel.Description ( "Should this service case be used in building code combinations?" )]
      [System.ComponentModel.Category ( "Options" )]
      [System.ComponentModel.DisplayName ( "Include in Building Code Comb." )]
      public bool IncludeInBuildingCode
         {
         get
            {
            return this.mOriginal.IncludeInBuildingCodes;
            }
         set
            {
            this.mTemplate = null;
            if (value != this.IncludeInBuildingCode)
               {
               this.mTemplate = new ServiceCase ( this.mOriginal );
               this.mTemplate.IncludeInBuildingCodes = value;
               }
            }
         }

      [System.ComponentModel.Category ( "Options" )]
      [IntValueRange ( 100, 1 )]
      [System.ComponentModel.Description ( "Pattern loading is handled by assigining a unique ID.  Automatic building-code load combinations are grouped by pattern ID." )]
      [System.ComponentModel.DisplayName ( "Pattern ID" )]
      public int PatternID
         {
         get
            {
            return this.mOriginal.LoadPattern;
            }
         set
            {
            this.mTemplate = null;
            if (this.PatternID != value)
               {
               this.mTemplate = new ServiceCase ( this.mOriginal );
               this.mTemplate.LoadPattern = value;
               }
            }
         }

      public override bool Visible ( string propertyName, string categoryName )
         {
         // IncludeInAnalysis has no setter and is hidden here; ServiceCaseTab changes it through
         // Controller.ModifyServiceCases.
         if (propertyName == "IncludeInAnalysis")
            return false;

         return base.Visible ( propertyName, categoryName );
         }

      /// <summary>
      /// Built once and shared by every instance. The loop relies on LoadSource values being
      /// contiguous from Dead_Loads through LoadUtilities.LastLoadSource.
      /// </summary>
      private static Dictionary<string, Enum> mLoadSourceMap = null;
      public override IReadOnlyDictionary<string, Enum> EnumConverter ( string propertyName )
         {
         if (propertyName == "Source")
            {
            // The map is filled on the first request and reused afterwards; it maps the long
            // display name of each load source to its enum value.
            if (mLoadSourceMap == null)
               {
               mLoadSourceMap = new Dictionary<string, Enum> ();
               for (LoadSource ls = LoadSource.Dead_Loads; ls <= LoadUtilities.LastLoadSource; ls++)
                  mLoadSourceMap.Add ( LoadUtilities.LoadSourceNameLong ( ls ), ls );
               }
            return mLoadSourceMap;
            }
         return base.EnumConverter ( propertyName );
         }

      public override bool IsPropertyReadOnly ( string propertyName )
         {
         // Name and Source can be edited only on user-defined cases.
         if (propertyName == "Source" || propertyName == "Name")
            return !this.mOriginal.IsUserDefined;

         // PatternID is also locked on directional cases, even when they are user-defined.
         if (propertyName == "PatternID")
            return !this.mOriginal.IsUserDefined || this.mOriginal.IsDirectional;

         return base.IsPropertyReadOnly ( propertyName );
         }
      }
   }
