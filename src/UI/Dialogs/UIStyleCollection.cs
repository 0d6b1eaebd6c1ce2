/*
 * Holds the editable copies of unit styles shown in the units dialog, together with the current
 * style, and raises PropertyChanged for "Styles" and "CurrentStyle" so bound controls refresh. It
 * is filled with one UIStyle per UnitStyle. AddStyle copies an existing style into a custom one
 * under a generated unique name, and DeleteStyle removes a style only if it is custom. The list
 * itself keeps insertion order, while Styles returns a sorted snapshot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Core.Units.Support;
using IXRARIX.Core.Utility;

namespace IXRARIX.UI.Dialogs
{
	internal class UIStyleCollection :
		List<UIStyle>,
		INotifyPropertyChanged
	{
		private UIStyle mCurrentStyle;

		/// <summary>
		/// When adding new custom styles, we don't allow the user to
		/// select one if it's name is not unique.  We automatically generate
		/// unique names by just incrementing the style counter here.
		/// </summary>
		private int mAddedStyleCount;

		internal UIStyleCollection(
			UnitStyleCollection ustyles,
			UnitMap unitMap,
			string currentStyleName)
		{
			Debugging.AssertObject(
				ustyles,
				"The unit styles were null.");
			Debugging.AssertCondition(
				ustyles.UnitStyleList.Count() > 0,
				"The unit styles were empty.");
			Debugging.AssertObject(
				currentStyleName,
				"The current style name was null or empty");

			foreach (var st in ustyles.UnitStyleList)
			{
				Add(new UIStyle(st, unitMap));
			}
			// An unknown currentStyleName does not fail here; GetStyle falls back to the first
			// style.
			mCurrentStyle = GetStyle(currentStyleName);
			// Starting at 1 makes the first added style "Custom Style 1".
			mAddedStyleCount = 1;
        }

        /// <summary>
        /// Builds a new collection on every get, with built-in styles first (false sorts before
        /// true) and then by name. Edits to the snapshot do not reach this list; the "Styles"
        /// notification makes bindings read it again.
        /// </summary>
        public ObservableCollection<UIStyle> Styles
        {
            get
            {
                return new ObservableCollection<UIStyle>(
					this.OrderBy(s => s.IsCustomStyle).ThenBy(s => s.StyleName));
            }
        }

		public UIStyle CurrentStyle
		{
			get { return mCurrentStyle; }
		}

		internal UIStyle GetStyle(string styleName)
		{
			Debugging.AssertObject(
				styleName,
				"The requested style name is null.");
			var styToFind = Find(s => s.StyleName == styleName);
			Debugging.CheckCondition(styToFind != null);
			// A missing name returns the first style in insertion order rather than null; an empty
			// collection would throw here.
			return styToFind ?? this[0];
		}

		internal void AddStyle(UIStyle baseStyle)
		{
			Debugging.AssertObject(
				baseStyle,
				"The requested base style is null.");
			var newStyle = new UIStyle(
				string.Format("Custom Style {0}", mAddedStyleCount),
				baseStyle,
				true);
			Debugging.AssertObject(
				newStyle,
				"Unable to create the new style.");
			// Bumps the counter until no existing name matches, ignoring case and surrounding
			// spaces. If "custom style 1" exists, the copy becomes "Custom Style 2". Renaming
			// works because the copy is created with isCustom true, and the StyleName setter
			// changes only custom styles.
			while (!StyleNameIsUnique(newStyle.StyleName))
			{
				++mAddedStyleCount;
				newStyle.StyleName = string.Format("Custom Style {0}", mAddedStyleCount);
			}
			Add(newStyle);
			SetCurrentStyle(newStyle);
			OnPropertyChanged("Styles");
		}

		internal void DeleteStyle(UIStyle style)
		{
			Debugging.AssertObject(
				style,
				"The style to delete is null.");
			// Matches by name, not by reference, so the first style with that name is the one
			// removed.
			var indexToDelete = FindIndex(s => s.StyleName == style.StyleName);
			Debugging.AssertCondition(
				indexToDelete >= 0,
				"We didn't find the style we were asked to delete.");
			Debugging.CheckCondition(this[indexToDelete].IsCustomStyle);
			// A built-in style is left in place; apart from the debug check, the request is
			// ignored.
			if (this[indexToDelete].IsCustomStyle)
			{
				RemoveAt(indexToDelete);
				OnPropertyChanged("Styles");
			}
		}

		internal void SetCurrentStyle(UIStyle style)
		{
			Debugging.AssertObject(
				style,
				"The style is null.");
			mCurrentStyle = style;
			OnPropertyChanged("CurrentStyle");
		}

		internal void RenameCurrentStyle(string newName)
		{
			// No uniqueness check is made here, and the name changes only if the current style is
			// custom.
			mCurrentStyle.StyleName = newName;
			OnPropertyChanged("CurrentStyle");
			OnPropertyChanged("Styles");
		}

		private bool StyleNameIsUnique(
			string newName)
		{
			Debugging.AssertObject(
				newName,
				"The new style name name was null or empty.");
			foreach (var sName in Styles.Select(s => s.StyleName))
			{
				// Lowercasing and trimming both sides makes "Metric " and "metric" count as the
				// same name.
				if (sName.ToLower().Trim() == newName.ToLower().Trim())
				{
					return false;
				}
			}
			return true;
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion
	}
}
