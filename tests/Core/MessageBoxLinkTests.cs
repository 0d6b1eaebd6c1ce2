/*
 * Checks that MessageBoxLink's ShowInfo and ShowWarning throw nothing when called before the host
 * sets them.
 */
using System;
using IXRARIX.Core.Utility;
using Xunit;

namespace ConcreteBending.Tests.Core
{
	public class MessageBoxLinkTests
	{
		[Fact]
		public void InfoAndWarningWorkBeforeTheHostSetsThem()
		{
			Assert.Null(Record.Exception(() => MessageBoxLink.ShowInfo("info", "caption")));
			Assert.Null(Record.Exception(() => MessageBoxLink.ShowWarning("warning", "caption")));
		}
	}
}
