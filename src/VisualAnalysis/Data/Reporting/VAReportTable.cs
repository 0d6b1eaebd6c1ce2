using System;
using System.Collections.Generic;
using System.Linq;

using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Licensing;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Data.Report;

namespace IXRARIX.VisualAnalysis.Data.Reporting {
    /// <summary>
    /// This is a base class that contains extensions for reporting that are specific to
    /// Visual Analysis.
    /// 
    /// Inherits from overarching ReportTable class that is shared across
    /// various projects
    /// </summary>
    public abstract class VAReportTable : ReportTable {

        /// <summary>
        /// Subclasses pass a title, the table group it is listed under, and whether it is a primary
        /// table.
        /// </summary>
        public VAReportTable(string title, IXRARIX.Data.Report.TableGroup group, bool isPrimary = true)
            : base(title, group, isPrimary) { }

        /// <summary>
        /// Visual Analysis tables generate against the richer report interface; testOnly asks only
        /// whether any row would be produced.
        /// </summary>
        protected abstract bool GenerateTable(IVATextReport report, bool testOnly);

        protected virtual bool NeedsDesign {
            get { return false; }
        }

        protected virtual bool NeedsAdvanced {
            get { return false; }
        }

        /// <summary>
        /// The cast yields null for a report that is not an IVATextReport, so subclasses receive
        /// null rather than an exception in that case.
        /// </summary>
        protected override bool GenerateTable(ITextReport report, bool testOnly) {
            return GenerateTable(report as IVATextReport, testOnly);
        }


        /// <summary>
        /// A table needing both design and advanced is hidden if either licence feature is missing;
        /// design is checked first.
        /// </summary>
        public override bool IsAvailableForProductLevel {
            get {
                if (NeedsDesign && (!LicenseeInformation.VAHasDesign))
                    return false;
                else if (NeedsAdvanced && (!LicenseeInformation.VAHasAdvanced))
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Lets a table hide itself when the project has nothing to list, separately from the
        /// licence check.
        /// </summary>
        public abstract bool IsAvailableForProject(IReadOnlyVAProject project);

        /// <summary>
        /// Since lots of tables include many different kinds of objects (like nodes that make up
        /// a truss vs nodes that are part of a rect mat), we need a way for each table to specify
        /// what columns to show for which macro structure type.
        /// 
        /// This implementation may be overridden if needed but the default is to do nothing.
        /// </summary>
        /// <param name="isPlaneStructure">True if plane structure, else 3D</param>
        public virtual void SetPlaneStructureIncludedColumns(bool isPlaneStructure) { }


        /// <summary>
        /// Helper routine that may be called within SetPlaneStructureIncludedColumns to
        /// control which columns are included vs excluded based on the structure type in the
        /// report
        /// </summary>
        /// <param name="isPlaneStructure">True if plane structure, else non-planar</param>
        /// <param name="toInclude">List of columns to include if plane structure is used</param>
        protected void SetColumnsForStructureType(bool isPlaneStructure, IReadOnlyList<string> toInclude) {
            // Do nothing if we're not dealing with a plane structure
            if (!isPlaneStructure)
                return;
            
            // -- Else it's a plane structure

            // Start off with all columns avaialble, get the ones included, then filter
            // to just the columns in the passed toInclude list
            var updated = AvailableColumns
                            .Where(c => IsColumnIncluded(c))
                            .Where(c => toInclude.Contains(c.Header))
                            .ToList();

            // Only narrows the current selection: a column the user had already excluded stays
            // excluded even if it is in toInclude.
            this.IncludedColumns = updated;
        }


    }
}
