/*
 * Round-trips user preferences through Save and Load. Make builds two sets with identical
 * application, category and preference names. The first set is changed and saved, and the second
 * is built fresh and loaded.
 */
using System.IO;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Preferences;
using Xunit;

namespace ConcreteBending.Tests.Data
{
	public class PreferencesTests
	{
		/// <summary>
		/// The out parameters hand back each preference so the test can set and read values without
		/// looking them up.
		/// </summary>
		private static UserPreferences Make(out ColorPreference color, out BoolPreference flag, out PhysicalPreference margin, out OptionPreference option)
		{
			var prefs = new UserPreferences("DataTests", "1", "Preferences");
			var category = prefs.AddCategory("Report Options");
			category.AddPreference(color = new ColorPreference("Grid Line", IXRARIXColor.FromHTMLCode("#86D7DF")));
			category.AddPreference(flag = new BoolPreference("Landscape Mode", false, BoolPreference.Display.YesNo));
			category.AddPreference(margin = new PhysicalPreference("Left Margin", 0.5, ETUnit.LENGTH_SMALL_UNIT, 0.0, 10));
			category.AddPreference(option = new OptionPreference("Logo Alignment", 0, new[] { "Left", "Right" }));
			return prefs;
		}

		[Fact]
		public void SavedPreferencesReadBackTheSame()
		{
			Databases.InitializeUnits();
			// The installer makes the user's data folder.
			Directory.CreateDirectory(DataFolders.GetUserFolder(null).FullName);

			var saved = Make(out var color, out var flag, out var margin, out var option);
			color.ColorValue = IXRARIXColor.FromArgb(255, 10, 20, 30);
			flag.SetValue("Yes");
			margin.DoubleValue = 1.25;
			option.SetValue("Right");
			Assert.True(saved.Save());

			// The fresh set starts at its defaults: #86D7DF, No, 0.5 and option 0. So each
			// assertion below passes only if Load replaced that default.
			var loaded = Make(out var color2, out var flag2, out var margin2, out var option2);
			Assert.True(loaded.Load());

			Assert.Equal(color.ColorValue, color2.ColorValue);
			Assert.Equal(flag.ValueText, flag2.ValueText);
			Assert.Equal(1.25, margin2.DoubleValue);
			// SetValue("Right") chose by text, and the loaded option reports its index: 1 in {
			// "Left", "Right" }.
			Assert.Equal(1, option2.CurrentOption);
		}
	}
}
