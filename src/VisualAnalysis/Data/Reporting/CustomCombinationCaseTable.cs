/*
 * Builds the "Custom Combination Cases" project report table, one row per custom combination with
 * its name, the display name of its combination type, and a text list of its non-zero case
 * factors. IsAvailableForProject offers the table whenever the load manager holds any service
 * cases.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Loads;
using System;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
   class CustomCombinationCaseTable : VAReportTable
   {
      public CustomCombinationCaseTable()
         :base("Custom Combination Cases", TableGroup.Project, true)
      {
         AddTableColumn("Name", true);

         AddTableColumn("Combination Type", true);
         AddTableColumn("Cases and Factors", true);

         ResetTableDefaults();
      }

      public const string TITLE = "Custom Combination Cases";

      public override string Description
      {
         get
         {
            return "Displays one row per custom combination load case, with input information.";
         }
      }

      public override ReportTable CloneDefault()
      {
         return new CustomCombinationCaseTable();
      }

      public override Type DataType
      {
         get { return typeof(FactoredCombination); }
      }

      protected override bool GenerateTable(IVATextReport report, bool testOnly)
      {
         var result = false;

         foreach(var ccc in report.CustomCombinations)
         {
            if (testOnly)
               return true;

            var row = AddRow(ccc);
            var i = 0;
            row.AddCell(i++, ccc.Name);
            row.AddCell(i++, ccc.CombinationType.GetNiceName());
            var s = "";
            // Appends each factor and case name as "factor name, "; factors for which IsZero holds
            // are left out.
            foreach (var serviceCase in ccc.CasesAndFactors.Keys)
            {
               var d = ccc.Factor(serviceCase);
               if (!d.IsZero())
                  s += $"{d} {serviceCase.Name}, ";
            }
            // Trims the trailing ", " and ends with a period, e.g. factors 1.2 and 1.6 on cases A
            // and B give "1.2 A, 1.6 B."; when every factor is zero the length check skips the
            // trim and the cell is just ".".
            if (s.Length >= 2)
               s = s.Substring(0, s.Length - 2);
            s += ".";
            
            row.AddCell(i++, s);

            result = true;
         }

         return result;
      }

      public override bool IsAvailableForProject(IReadOnlyVAProject project)
      {
         if (project.LoadManager.ServiceCases.Any())
            return true;
         return false;
      }

   }
}
