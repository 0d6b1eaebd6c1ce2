/*
 * Provides one lazily created selection of Change records whose base-class hooks build
 * ChangeType.Selection changes, record items through Change.Modify, and read visibility and names
 * from each item.
 */
using IXRARIX.Data.Management;
using System;

namespace IXRARIX.VisualAnalysis.Data
{
	public class VASelection : Selection<Change>
	{
		/// <summary>
		/// Lazy's default mode is thread-safe, so concurrent first calls to Instance create just
		/// one selection.
		/// </summary>
		private static Lazy<VASelection> mInstance = new(() => new VASelection());
		private VASelection() { }

		public static VASelection Instance { get { return mInstance.Value; } }

		protected override Change BuildSelectionChange()
		{
			return new(ChangeType.Selection);
		}

		protected override bool IsGraphicsVisible(IXRARIX.Data.BaseData item)
		{
			return item.IsGraphicsVisible;
		}

		protected override void Modify(Change change, IXRARIX.Data.BaseData item)
		{
			change.Modify(item);
		}

		protected override string? PrefixName(IXRARIX.Data.BaseData item)
		{
			var objData = item as Results.Result;
			if (objData != null)
			{
				// For a Result, the name of its DataObject wins, falling back to the item's own
				// name when that is null.
				return objData.DataObject.Name ?? item.Name;
			}

			return item.Name;
		}
	}
}
