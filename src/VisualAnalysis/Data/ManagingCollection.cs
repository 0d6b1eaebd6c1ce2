/*
 * Applies a batch of edits to items already in a collection as one step. For each pair, the
 * template's values are copied onto its original and checked, and a collection-wide check runs
 * last. Only if every check passes are the edited originals recorded in the change. On any error,
 * every original touched so far gets its earlier values back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Meshing;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.Data.Management;

namespace IXRARIX.VisualAnalysis.Data
{
	public static class ManagingCollection
	{
		public static void ModifyData<T>(ModificationSet<T> data, Change change, IEnumerable<T> collection, string specificFunctionName, Func<string> finalValidation) where T : BaseData
		{
			// Slots are filled in order; the array is only handed on when no error occurred, and
			// then every slot is filled.
			BaseData[] array = new BaseData[data.Count];
			int num = 0;
			var backups = new List<Tuple<T, T>>();
			foreach (ModificationPair<T> current in data)
			{
				T original = current.Original;
				T template = current.Template;
				Debugging.AssertObject(original, "original sent to " + specificFunctionName);
				Debugging.AssertObject(template, "template sent to " + specificFunctionName);
				Debugging.AssertCondition(collection.Contains(original), "unknown original sent to " + specificFunctionName);
				// The template is checked before the original is touched, so a bad template needs
				// no backup and leaves its original unchanged.
				change.ErrorMsg = template.IsValid();
				if (change.ErrorMsg != null)
				{
					break;
				}
				// The original is overwritten before it is checked; it is backed up first so that any
				// error restores the earlier values.
				T backup = (T)Activator.CreateInstance(original.GetType());
				backup.PrivateProjectAssignment(original);
				backups.Add(Tuple.Create(original, backup));
				original.PrivateProjectAssignment(template);
				change.ErrorMsg = original.IsValid();
				if (change.ErrorMsg != null)
				{
					break;
				}
				array[num++] = original;
			}
			// The final check sees the collection with all edits applied, so rules between items
			// judge the new values.
			if (change.ErrorMsg == null)
			{
				change.ErrorMsg = finalValidation();
				if (change.ErrorMsg == null)
				{
					change.ModifyRange(array);
				}
			}
			if (change.ErrorMsg != null)
			{
				// Restoring newest first means that if the same original appears twice, its
				// earliest backup is applied last, so it ends with its values from before the
				// call.
				backups.Reverse();
				foreach (var entry in backups)
				{
					entry.Item1.PrivateProjectAssignment(entry.Item2);
				}
			}
		}
	}
	}
