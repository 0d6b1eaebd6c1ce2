using System;
using System.Runtime.InteropServices;
using System.Text;

namespace IXRARIX.Core.Extensions
{
	/// <summary>
	/// Looks up the program Windows opens for a file extension.
	/// </summary>
	public static class FileAssociation
	{
		const int S_OK = 0;
		const int S_FALSE = 1;
		const int ASSOCF_NONE = 0;
		const int ASSOCSTR_EXECUTABLE = 2;

		[DllImport("Shlwapi.dll", CharSet = CharSet.Unicode)]
		static extern int AssocQueryString(int flags, int str, string pszAssoc, string pszExtra, StringBuilder pszOut, ref uint pcchOut);

		/// <summary>
		/// The full path of the executable associated with the extension (".vap" and so on); null
		/// when there is none or the system has no associations.
		/// </summary>
		public static string GetExecFileAssociatedToExtension(string extension, string verb = null)
		{
			if (!OperatingSystem.IsWindows() || string.IsNullOrEmpty(extension))
				return null;

			try
			{
				uint length = 0;
				int result = AssocQueryString(ASSOCF_NONE, ASSOCSTR_EXECUTABLE, extension, verb, null, ref length);
				if (result != S_FALSE || length == 0)
					return null;

				var path = new StringBuilder((int)length);
				result = AssocQueryString(ASSOCF_NONE, ASSOCSTR_EXECUTABLE, extension, verb, path, ref length);
				return result == S_OK ? path.ToString() : null;
			}
			catch (DllNotFoundException)
			{
				return null;
			}
			catch (EntryPointNotFoundException)
			{
				return null;
			}
		}
	}
}
