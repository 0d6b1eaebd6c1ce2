/*
 * Provides two kinds of checks. The Assert methods throw an IXRARIXException whose message is
 * prefixed with the failed check. The Check methods never throw and only return or ignore their
 * conditions. DebuggerHidden keeps the debugger from stepping into any of them.
 */
using System.Diagnostics;


namespace IXRARIX.Core.Utility
{
	public static class Debugging
	{
        [DebuggerHidden]
        static void DealWithFailure(string failMsg)
		{
			// Every failed assert throws a IXRARIXException with the prefixed message.
			throw new IXRARIXException(failMsg);
		}

		[DebuggerHidden]
		public static void AssertCondition(bool condition, string failMsg)
		{
			if (!condition)
			{


				failMsg = "Failed AssertCondition: " + failMsg;
				DealWithFailure(failMsg);
			}
		}

		[DebuggerHidden]
		public static void AssertRangeCondition(bool condition1, bool condition2, string failMsg)
		{
			if (!condition1 || !condition2)
			{
				
				// When both conditions fail, condition1 is false, so #1 is the one reported.
				failMsg = "Failed AssertRangeCondition " + (condition1 ? "#2 failed: " : "#1 failed: ") + failMsg;
				DealWithFailure(failMsg);
			}
		}

		[DebuggerHidden]
		public static void AssertObject(object o, string failMsg)
		{
			if (o == null)
			{
				
				failMsg = "Null AssertObject: " + failMsg;
				DealWithFailure(failMsg);
			}
		}

		[DebuggerHidden]
		public static void AssertString(string s, string failMsg)
		{
			if (string.IsNullOrEmpty(s))
			{
				failMsg = "AssertString: " + failMsg;
				DealWithFailure(failMsg);
			}
		}

		[DebuggerHidden]
		public static bool CheckAndReturnOnFailure(bool condition)
		{
			// Returns true exactly when the condition is false.
			return !condition;
		}

		[DebuggerHidden]
		public static bool CheckIf(bool condition)
		{
			return condition;
		}

		[DebuggerHidden]
		public static bool CheckRangeIf(bool condition1, bool condition2)
		{
			if (condition1)
			{
				CheckIf(condition2);
			}
			// True only when both conditions hold.
			return condition1 && condition2;
		}

		/// <summary>
		/// Does nothing with its argument, so calls such as those in CrashHandler's default
		/// delegates have no effect.
		/// </summary>
		[DebuggerHidden]
		public static void CheckCondition(bool condition)
		{
		}

		[DebuggerHidden]
		public static void CheckCondition(bool condition, string message)
		{
		}
	}
}
