/*
 * Renumbers a filtered set of items by giving each a prefix plus a running number, in an order set
 * by their 3D locations. Run filters with the RenameData's Include, sorts the items, renames each
 * and reports it to the change tracker, then checks the whole collection for duplicate names.
 * Options builds the type choices that RenameData offers in its drop-down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Management {
public class Rename {

    /// <summary>
    /// Returns null on success, or a message if names now clash; items are renamed either way, so a
    /// clash is only reported and not undone.
    /// </summary>
    public static string Run<T>(RenameData renamer, IEnumerable<T> collection, Func<T, IPoint3D> loc, ITrackingChange change, string typeName = null) where T :BaseData, new() {
        var count = renamer.StartNumber;

        // Materialized once so the rename loop and the Any check below both work on the same
        // sorted items.
        var changed = ApplyOrder(collection.Where(d => renamer.Include(d, typeName))).ToArray();

        foreach(var dataItem in changed) {
            // With prefix "B", start 1 and increment 2, three items get B1, B3 and B5.
            dataItem.PrivateProjectRename($"{renamer.Prefix}{count}");
            change.Modify(dataItem);

            count += renamer.Increment;
        }
        // The duplicate check covers the whole collection, so a new name can also clash with an
        // item that was filtered out.
        if (changed.Any() && NameComparer.ContainsDuplicates(collection)) {
            return "Renaming created duplicate names";
        }
        return null;

        // The keys are passed most significant first, so the enum name lists the fastest-changing
        // axis first: X_Y_Z sorts by Z, then Y, then X.
        IReadOnlyList<T> ApplyOrder(IEnumerable<T> items) {
            switch (renamer.Order) {
            case NameOrder.X_Y_Z:
                return Sort(items, p => p.Z, p => p.Y, p => p.X);
            case NameOrder.X_Z_Y:
                return Sort(items, p => p.Y, p => p.Z, p => p.X);
            case NameOrder.Y_X_Z:
                return Sort(items, p => p.Z, p => p.X, p => p.Y);
            case NameOrder.Y_Z_X:
                return Sort(items, p => p.X, p => p.Z, p => p.Y);
            case NameOrder.Z_X_Y:
                return Sort(items, p => p.Y, p => p.X, p => p.Z);
            case NameOrder.Z_Y_X:
                return Sort(items, p => p.X, p => p.Y, p => p.Z);
            // Polar orders sort along the named axis, then by angle around it, then by distance
            // from it.
            case NameOrder.Polar_X:
                return Sort(items, p => p.X, p => p.CylindricalTheta(Cartesian.X), p => p.CylindricalRadius(Cartesian.X));
            case NameOrder.Polar_Y:
                return Sort(items, p => p.Y, p => p.CylindricalTheta(Cartesian.Y), p => p.CylindricalRadius(Cartesian.Y));
            case NameOrder.Polar_Z:
                return Sort(items, p => p.Z, p => p.CylindricalTheta(Cartesian.Z), p => p.CylindricalRadius(Cartesian.Z));
            default:
                throw new IXRARIXException("Add a new NameOrder?");
            }
        }

        // Each location is computed once per item; OrderBy is stable, so items with equal keys
        // keep their input order.
        IReadOnlyList<T> Sort(IEnumerable<T> items, Func<IPoint3D, double> first, Func<IPoint3D, double> second, Func<IPoint3D, double> third)
            => items.ToArray()
                    .Select(i => new { Item = i, Location = loc(i) })
                    .OrderBy(x => first(x.Location), DoubleUtility.Comparer)
                    .ThenBy(x => second(x.Location), DoubleUtility.Comparer)
                    .ThenBy(x => third(x.Location), DoubleUtility.Comparer)
                    .Select(x => x.Item)
                    .ToArray();
    }

    public static IEnumerable<string> Options(params (IEnumerable<BaseData>, string)[] data) {
        // All "Selected" entries come before all "All" entries, and null results for sets with no
        // match are dropped.
        return Enumerable.Concat(Test(d => d.IsSelected, "Selected"), Test(d => true, "All")).Where(i => i != null);

        // With (beams, "Beams") and (nodes, "Nodes") where one beam is selected, the result is
        // "Selected Beams", "All Beams", "All Nodes"; an empty set produces no entry.
        IEnumerable<string> Test(Func<BaseData, bool> predicate, string prefix) => data.Select(set => !set.Item1.Any(predicate) ? null : prefix + " " + set.Item2);
    }
}
}
