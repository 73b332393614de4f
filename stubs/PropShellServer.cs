/*
 * Stand-in for the property-sheet shell COM component, which these machines lack. Register() puts
 * its class factory into the COM runtime stand-in (ole32.c) under MSPropShellClass's CLSID, so
 * that new MSPropShell() creates a PropShellComponent. The component keeps pages and objects,
 * logs every other call with its arguments, and raises the page-change events through the native
 * connection point when SelectPage plays a click on a tab.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace MSPROPSHELLLib.Stubs
{
	[ComImport]
	[Guid("00000001-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IClassFactory
	{
		void CreateInstance(IntPtr outer, ref Guid iid, out IntPtr result);

		void LockServer(bool fLock);
	}
	/// <summary>
	/// Hands out the native connection point as a raw pointer, so that Mono does not wrap a
	/// managed object where the provider expects a COM object.
	/// </summary>
	[ComImport]
	[Guid("B196B284-BAB4-101A-B69C-00AA00341D07")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IConnectionPointContainer
	{
		void EnumConnectionPoints(out IntPtr enumerator);

		void FindConnectionPoint(ref Guid iid, out IntPtr connectionPoint);
	}
	public static class PropShellServer
	{
		private static bool s_Registered;

		[DllImport("ole32")]
		private static extern int CoRegisterClassObject(ref Guid clsid,
		[MarshalAs(UnmanagedType.IUnknown)] object factory, int context, int flags, out int cookie);

		/// <summary>
		/// Registers the class factory once per process; runs before new MSPropShell().
		/// </summary>
		public static void Register()
		{
			if (s_Registered)
				return;
			Guid clsid = typeof(MSPropShellClass).GUID;
			int cookie;
			Marshal.ThrowExceptionForHR(CoRegisterClassObject(ref clsid, new ClassFactory(), 4, 1,
			out cookie));
			s_Registered = true;
		}

		/// <summary>
		/// What the .NET Framework runtime does for a COM object's events and Mono does not: creates
		/// the provider that [ComEventInterface] names, with the shell as its container.
		/// </summary>
		public static _IMSPropShellEvents_Event CreateEventProvider(MSPropShell shell)
		{
			ComEventInterfaceAttribute eventInterface = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(
			typeof(_IMSPropShellEvents_Event), typeof(ComEventInterfaceAttribute));
			return (_IMSPropShellEvents_Event)Activator.CreateInstance(eventInterface.EventProvider, shell);
		}
	}
	[ClassInterface(ClassInterfaceType.None)]
	public class ClassFactory : IClassFactory
	{
		public void CreateInstance(IntPtr outer, ref Guid iid, out IntPtr result)
		{
			IntPtr unknown = Marshal.GetIUnknownForObject(new PropShellComponent());
			int hr = Marshal.QueryInterface(unknown, ref iid, out result);
			Marshal.Release(unknown);
			Marshal.ThrowExceptionForHR(hr);
		}

		public void LockServer(bool fLock)
		{
		}
	}
	[ClassInterface(ClassInterfaceType.None)]
	public class PropShellComponent : IMSPropShell, IConnectionPointContainer
	{
		private const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);

		[DllImport("ole32")]
		private static extern IntPtr CreateConnectionPoint(ref Guid iid);

		[DllImport("ole32")]
		private static extern void RaisePageChanging(IntPtr connectionPoint, int index, ref short allow);

		[DllImport("ole32")]
		private static extern void RaisePageChanged(IntPtr connectionPoint, int index);

		/// <summary>
		/// The component that new MSPropShell() created last, so that a caller can click its tabs.
		/// </summary>
		public static PropShellComponent Last;

		public readonly List<object> Pages = new List<object>();
		public readonly List<object> Objects = new List<object>();
		public readonly List<string> CallLog = new List<string>();
		public int CurrentPage = -1;
		private readonly Guid m_EventsIid = typeof(_IMSPropShellEvents).GUID;
		private readonly IntPtr m_ConnectionPoint;

		public PropShellComponent()
		{
			Guid eventsIid = m_EventsIid;
			m_ConnectionPoint = CreateConnectionPoint(ref eventsIid);
			Last = this;
		}

		/// <summary>
		/// What a click on tab Index does: the switch happens only when every handler of page
		/// changing leaves allow true, and only then is page changed raised.
		/// </summary>
		public bool SelectPage(int Index)
		{
			short allow = -1;
			RaisePageChanging(m_ConnectionPoint, Index, ref allow);
			if (allow == 0)
				return false;
			CurrentPage = Index;
			RaisePageChanged(m_ConnectionPoint, Index);
			return true;
		}

		public void AddPage(object pUnknown) { Pages.Add(pUnknown); }
		public object GetPage(int Index) { return Pages[Index]; }
		public void RemoveAllPages() { Pages.Clear(); }
		public void AddObject(object pUnknown) { Objects.Add(pUnknown); }
		public void RemoveAllObjects() { Objects.Clear(); }
		public bool get_PageHasHelp(int Index) { return Index >= 0 && Index < Pages.Count; }
		public void Apply() { CallLog.Add("Apply()"); }
		public void Refresh() { CallLog.Add("Refresh()"); }
		public void ShowPageHelp(int Index) { CallLog.Add($"ShowPageHelp({Index})"); }
		public void ResetBag() { CallLog.Add("ResetBag()"); }
		public void ResetBagFromEngine(bool fForce) { CallLog.Add($"ResetBagFromEngine({fForce})"); }
		public void Load() { CallLog.Add("Load()"); }
		public void Update() { CallLog.Add("Update()"); }
		public void Validate() { CallLog.Add("Validate()"); }

		public void ModifyProperty(int lIDRecepient, string bstrValue, int lParam1, object var)
		{
			CallLog.Add($"ModifyProperty({lIDRecepient}, \"{bstrValue}\", {lParam1}, " +
			$"{var?.GetType().Name ?? "Empty"} {var})");
		}

		public void EnumConnectionPoints(out IntPtr enumerator)
		{
			throw new NotImplementedException();
		}

		public void FindConnectionPoint(ref Guid iid, out IntPtr connectionPoint)
		{
			if (iid != m_EventsIid)
				throw new COMException("No connection point for " + iid, CONNECT_E_NOCONNECTION);
			Marshal.AddRef(m_ConnectionPoint);
			connectionPoint = m_ConnectionPoint;
		}
	}
}
