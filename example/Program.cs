/*
 * Plays an application that uses the library, against the stand-ins in stubs/: it fills a property
 * sheet, drives its help and property bag, listens to page changes through the event provider
 * that [ComEventInterface] names, and clicks two tabs, one of which its handler refuses.
 */
using System;
using System.Runtime.InteropServices;
using MSPROPSHELLLib;
using MSPROPSHELLLib.Stubs;
namespace PropShellExample
{
	/// <summary>
	/// A page or an edited object, handed to the shell as an IUnknown.
	/// </summary>
	[ComVisible(true)]
	public class Item
	{
		public string Name;

		public override string ToString()
		{
			return Name;
		}
	}
	internal static class Program
	{
		private const int LockedPage = 0;

		private static void Main()
		{
			PropShellServer.Register();
			MSPropShell shell = new MSPropShell();
			Console.WriteLine($"Created {shell.GetType().Name}, COM object: {Marshal.IsComObject(shell)}");
			shell.AddPage(new Item { Name = "General" });
			shell.AddPage(new Item { Name = "Advanced" });
			shell.AddObject(new Item { Name = "Document" });
			Console.WriteLine($"Page 1: {shell.GetPage(1)}");
			Console.WriteLine($"Page 1 has help: {shell.get_PageHasHelp(1)}; page 5 has help: {shell.get_PageHasHelp(5)}");
			shell.ShowPageHelp(1);
			shell.ResetBag();
			shell.ResetBagFromEngine(true);
			shell.Load();
			shell.ModifyProperty(7, "Caption", 0, "Report");
			shell.ModifyProperty(8, "Width", 2, 640);
			shell.Update();
			shell.Validate();
			shell.Apply();
			shell.Refresh();

			_IMSPropShellEvents_Event events = PropShellServer.CreateEventProvider(shell);
			_IMSPropShellEvents_OnPageChangingEventHandler changing = (int index, ref bool allow) =>
			{
				allow = index != LockedPage;
				Console.WriteLine($"OnPageChanging({index}): allow {allow}");
			};
			_IMSPropShellEvents_OnPageChangedEventHandler changed = index =>
			Console.WriteLine($"OnPageChanged({index})");
			events.add_OnPageChanging(changing);
			events.add_OnPageChanged(changed);
			PropShellComponent component = PropShellComponent.Last;
			Console.WriteLine($"Click tab 1: switched {component.SelectPage(1)}, current page {component.CurrentPage}");
			Console.WriteLine($"Click tab {LockedPage}: switched {component.SelectPage(LockedPage)}, current page {component.CurrentPage}");
			events.remove_OnPageChanging(changing);
			events.remove_OnPageChanged(changed);
			((IDisposable)events).Dispose();
			Console.WriteLine("Handlers removed and provider disposed");
			Console.WriteLine("Call log:");
			foreach (string line in component.CallLog)
				Console.WriteLine("  " + line);
		}
	}
}
