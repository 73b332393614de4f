/*
 * One test a job of the library, through new MSPropShell() and the event provider that
 * [ComEventInterface] names, against the stand-ins in stubs/; then the rules the events rest on.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using MSPROPSHELLLib;
using MSPROPSHELLLib.Stubs;
using Xunit;
namespace MSPROPSHELLLib.Tests
{
	/// <summary>
	/// xUnit builds a new instance for each test and calls Dispose after it, so every test gets its
	/// own shell, component and event provider, and CallLog, Pages, Objects and m_Heard start
	/// empty.
	/// </summary>
	public class PropShellTests : IDisposable
	{
		private readonly MSPropShell m_Shell;
		private readonly PropShellComponent m_Component;
		private readonly _IMSPropShellEvents_Event m_Events;
		private readonly List<string> m_Heard = new List<string>();

		public PropShellTests()
		{
			PropShellServer.Register();
			m_Shell = new MSPropShell();
			// Read straight after new MSPropShell(), because the class factory's CreateInstance
			// builds a PropShellComponent whose constructor sets Last; this makes m_Component the
			// object behind m_Shell.
			m_Component = PropShellComponent.Last;
			m_Events = PropShellServer.CreateEventProvider(m_Shell);
		}

		/// <summary>
		/// Under Mono the provider's finalizer may run after its connection point's wrapper is gone,
		/// so every provider is disposed.
		/// </summary>
		public void Dispose()
		{
			((IDisposable)m_Events).Dispose();
		}

		private void Changing(int index, ref bool allow)
		{
			m_Heard.Add("changing " + index);
			// Refuses only page 0. SelectPage then sees allow as 0, returns false and raises no
			// page changed.
			allow = index != 0;
		}

		private void Changed(int index)
		{
			m_Heard.Add("changed " + index);
		}

		private void OtherChanged(int index)
		{
			m_Heard.Add("other " + index);
		}

		[Fact]
		public void CreateMakesComObjectThroughRegisteredServer()
		{
			Assert.IsType<MSPropShellClass>(m_Shell);
			Assert.True(Marshal.IsComObject(m_Shell));
			m_Shell.Apply();
			// Only Apply() is logged, because the constructor's calls do not reach CallLog and
			// this component is new for this test.
			Assert.Equal(new[] { "Apply()" }, m_Component.CallLog);
		}

		[Fact]
		public void PagesAreAddedReadBackAndRemoved()
		{
			object first = new object(), second = new object();
			m_Shell.AddPage(first);
			m_Shell.AddPage(second);
			// Pages are indexed from 0 in the order they were added, so index 1 is the second
			// page.
			Assert.Same(second, m_Shell.GetPage(1));
			m_Shell.RemoveAllPages();
			Assert.Empty(m_Component.Pages);
		}

		[Fact]
		public void ObjectsAreAddedAndRemoved()
		{
			object edited = new object();
			m_Shell.AddObject(edited);
			Assert.Same(edited, Assert.Single(m_Component.Objects));
			m_Shell.RemoveAllObjects();
			Assert.Empty(m_Component.Objects);
		}

		[Fact]
		public void ApplyAndRefreshReachComponent()
		{
			m_Shell.Apply();
			m_Shell.Refresh();
			Assert.Equal(new[] { "Apply()", "Refresh()" }, m_Component.CallLog);
		}

		[Fact]
		public void PageHelpIsAskedAndShown()
		{
			m_Shell.AddPage(new object());
			Assert.True(m_Shell.get_PageHasHelp(0));
			// get_PageHasHelp is true only for an index inside Pages; with one page, 0 passes and
			// 1 fails.
			Assert.False(m_Shell.get_PageHasHelp(1));
			m_Shell.ShowPageHelp(0);
			Assert.Equal(new[] { "ShowPageHelp(0)" }, m_Component.CallLog);
		}

		[Fact]
		public void PropertyBagCallsArriveWithTheirArguments()
		{
			m_Shell.ResetBag();
			m_Shell.ResetBagFromEngine(true);
			m_Shell.Load();
			m_Shell.ModifyProperty(3, "Caption", 4, 42);
			m_Shell.Update();
			m_Shell.Validate();
			// The ModifyProperty entry shows the boxed 42 as its type name and value, "Int32 42".
			Assert.Equal(new[] { "ResetBag()", "ResetBagFromEngine(True)", "Load()",
			"ModifyProperty(3, \"Caption\", 4, Int32 42)", "Update()", "Validate()" }, m_Component.CallLog);
		}

		[Fact]
		public void TabClickReachesBothHandlersAndRefusalStopsTheSwitch()
		{
			m_Events.add_OnPageChanging(Changing);
			m_Events.add_OnPageChanged(Changed);
			// Tab 2 is allowed, so CurrentPage becomes 2 and changed 2 is heard. Tab 0 is refused,
			// so nothing more is raised and CurrentPage stays 2.
			Assert.True(m_Component.SelectPage(2));
			Assert.False(m_Component.SelectPage(0));
			Assert.Equal(2, m_Component.CurrentPage);
			Assert.Equal(new[] { "changing 2", "changed 2", "changing 0" }, m_Heard);
		}

		[Fact]
		public void DisposeDisconnectsEveryHandler()
		{
			m_Events.add_OnPageChanging(Changing);
			m_Events.add_OnPageChanged(Changed);
			((IDisposable)m_Events).Dispose();
			// Dispose unadvised both sinks, so no handler clears allow; it stays -1 and the switch
			// to 0 succeeds with nothing heard.
			Assert.True(m_Component.SelectPage(0));
			Assert.Empty(m_Heard);
		}

		[Fact]
		public void RemovingOneOfTwoHandlersKeepsTheOther()
		{
			m_Events.add_OnPageChanged(Changed);
			m_Events.add_OnPageChanged(OtherChanged);
			m_Events.remove_OnPageChanged(Changed);
			m_Component.SelectPage(1);
			// Only OtherChanged is still connected, so one entry is heard.
			Assert.Equal(new[] { "other 1" }, m_Heard);
		}

		[Fact]
		public void RemovingTheLastHandlerReleasesTheConnectionPointAndALaterAddConnectsAgain()
		{
			FieldInfo connectionPoint = m_Events.GetType().GetField("m_ConnectionPoint",
			BindingFlags.NonPublic | BindingFlags.Instance);
			m_Events.add_OnPageChanging(Changing);
			m_Events.remove_OnPageChanging(Changing);
			// Removing the last handler runs the teardown that sets the private m_ConnectionPoint
			// to null. The next add connects again, so changed 1 is still heard.
			Assert.Null(connectionPoint.GetValue(m_Events));
			m_Events.add_OnPageChanged(Changed);
			m_Component.SelectPage(1);
			Assert.Equal(new[] { "changed 1" }, m_Heard);
		}

		[Fact]
		public void HandlerAddedTwiceNeedsTwoRemovals()
		{
			m_Events.add_OnPageChanged(Changed);
			m_Events.add_OnPageChanged(Changed);
			m_Events.remove_OnPageChanged(Changed);
			m_Component.SelectPage(1);
			m_Events.remove_OnPageChanged(Changed);
			m_Component.SelectPage(2);
			// Each add is a separate subscription. After one removal one is left, so tab 1 is
			// heard once; after the second removal none are left, so tab 2 is not heard.
			Assert.Equal(new[] { "changed 1" }, m_Heard);
		}

		[Fact]
		public void RemovingAHandlerNeverAddedChangesNothing()
		{
			// Removing before any add, or removing a handler that was never added, throws nothing
			// and leaves OtherChanged connected.
			m_Events.remove_OnPageChanged(Changed);
			m_Events.add_OnPageChanged(OtherChanged);
			m_Events.remove_OnPageChanged(Changed);
			m_Events.remove_OnPageChanging(Changing);
			m_Component.SelectPage(1);
			Assert.Equal(new[] { "other 1" }, m_Heard);
		}

		[Fact]
		public void GetPageWithNoPageFails()
		{
			m_Shell.AddPage(new object());
			// With one page, index 1 is outside the list. ThrowsAny accepts whatever exception
			// type comes back through the COM wrapper.
			Assert.ThrowsAny<Exception>(() => m_Shell.GetPage(1));
		}
	}
}
