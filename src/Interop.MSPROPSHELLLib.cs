/*
 * Declares the managed interop surface for the property-sheet shell COM component: an outgoing
 * dispatch interface for page-change callbacks, the creatable class, its dual interface, a style
 * enum, handler delegates and a connection-point event provider. Method calls on the class have no
 * managed bodies and go straight to the COM object by DispId. Subscribing through an add_ accessor
 * makes the provider fetch the connection point lazily, advise a new sink helper and keep it in a
 * list; the matching remove_ finds that helper and unadvises it by cookie. The provider's
 * connection point and helper list are shared state, guarded by a lock on the provider.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections;
using System.Threading;
namespace MSPROPSHELLLib
{
	/// <summary>
	/// Outgoing interface that the COM source calls before and after a page switch; the DispIds are
	/// how those calls are routed to the members below.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[Guid("DF8AD1EA-FCAA-4455-8772-B4F539488EE3")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface _IMSPropShellEvents
	{
		/// <summary>
		/// bAllow is in/out, so whatever the receiver leaves in it is passed back to the COM
		/// caller.
		/// </summary>
		[DispId(1)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnPageChanging([In]
		int Index, [Out][In]
		ref bool bAllow);

		[DispId(2)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnPageChanged([In]
		int Index);
	}
	/// <summary>
	/// Every member is extern with InternalCall, so each call is handed to the underlying COM
	/// object; ComSourceInterfaces names the event interface behind the add_/remove_ accessors.
	/// </summary>
	[ComImport]
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces("MSPROPSHELLLib._IMSPropShellEvents\0\0")]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[Guid("E297AB5E-40B0-41BD-9E06-E4144084EE5F")]
	public class MSPropShellClass : IMSPropShell, MSPropShell, _IMSPropShellEvents_Event
	{
		[DispId(1)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void AddPage([In][MarshalAs(UnmanagedType.IUnknown)]
		object pUnknown);

		/// <summary>
		/// Returns the page at Index as a raw IUnknown, the same marshaling AddPage uses for its
		/// argument.
		/// </summary>
		[DispId(2)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.IUnknown)]
		public virtual extern object GetPage([In]
		int Index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		public virtual extern void RemoveAllPages();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		public virtual extern void AddObject([In][MarshalAs(UnmanagedType.IUnknown)]
		object pUnknown);

		[DispId(5)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void RemoveAllObjects();

		[DispId(6)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Apply();

		[DispId(7)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Refresh();

		/// <summary>
		/// Indexed property getter at DispId 17, taking the same page index as ShowPageHelp.
		/// </summary>
		[DispId(17)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern bool get_PageHasHelp([In]
		int Index);

		[DispId(18)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void ShowPageHelp([In]
		int Index);

		[DispId(20)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void ResetBag();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(21)]
		public virtual extern void ResetBagFromEngine([In]
		bool fForce);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(22)]
		public virtual extern void Load();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(23)]
		public virtual extern void Update();

		[DispId(24)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Validate();

		/// <summary>
		/// bstrValue is marshaled as a BSTR and var as a VARIANT.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(25)]
		public virtual extern void ModifyProperty([In]
		int lIDRecepient, [In][MarshalAs(UnmanagedType.BStr)]
		string bstrValue, [In]
		int lParam1, [In][MarshalAs(UnmanagedType.Struct)]
		object var);

		/// <summary>
		/// Handlers passed to these accessors are hooked to the event interface rather than stored
		/// in a managed field.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void add_OnPageChanging([In]
		_IMSPropShellEvents_OnPageChangingEventHandler handler);

		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void remove_OnPageChanging([In]
		_IMSPropShellEvents_OnPageChangingEventHandler handler);

		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void add_OnPageChanged([In]
		_IMSPropShellEvents_OnPageChangedEventHandler handler);

		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void remove_OnPageChanged([In]
		_IMSPropShellEvents_OnPageChangedEventHandler handler);
	}
	/// <summary>
	/// Coclass interface of MSPropShellClass, so that a caller writes new MSPropShell().
	/// </summary>
	[ComImport]
	[Guid("119338AA-F278-47CC-9F88-500E86510B66")]
	[CoClass(typeof(MSPropShellClass))]
	public interface MSPropShell : IMSPropShell, _IMSPropShellEvents_Event
	{
	}
	/// <summary>
	/// Dual interface with the same DispIds as the class, so it can be called through IDispatch or
	/// its vtable.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[Guid("119338AA-F278-47CC-9F88-500E86510B66")]
	public interface IMSPropShell
	{
		[DispId(1)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void AddPage([In][MarshalAs(UnmanagedType.IUnknown)]
		object pUnknown);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		[return: MarshalAs(UnmanagedType.IUnknown)]
		object GetPage([In]
		int Index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		void RemoveAllPages();

		[DispId(4)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void AddObject([In][MarshalAs(UnmanagedType.IUnknown)]
		object pUnknown);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(5)]
		void RemoveAllObjects();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(6)]
		void Apply();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(7)]
		void Refresh();

		[DispId(17)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		bool get_PageHasHelp([In]
		int Index);

		[DispId(18)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void ShowPageHelp([In]
		int Index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(20)]
		void ResetBag();

		[DispId(21)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void ResetBagFromEngine([In]
		bool fForce);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(22)]
		void Load();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(23)]
		void Update();

		[DispId(24)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Validate();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(25)]
		void ModifyProperty([In]
		int lIDRecepient, [In][MarshalAs(UnmanagedType.BStr)]
		string bstrValue, [In]
		int lParam1, [In][MarshalAs(UnmanagedType.Struct)]
		object var);
	}
	/// <summary>
	/// Values are 0, 1 and 2 in declaration order; no member shown here takes this type.
	/// </summary>
	[Guid("C3003841-7A40-4091-8B96-996910610EB9")]
	public enum PSSTYLE
	{
		pssNoTabs,
		pssTabsTop,
		pssTabsBottom
	}
	[ComVisible(false)]
	public delegate void _IMSPropShellEvents_OnPageChangedEventHandler([In]
	int Index);
	/// <summary>
	/// The ref bool lets the handler's assignment reach the caller through the sink helper.
	/// </summary>
	[ComVisible(false)]
	public delegate void _IMSPropShellEvents_OnPageChangingEventHandler([In]
	int Index, [Out][In]
	ref bool bAllow);
	/// <summary>
	/// One instance exists per subscribed handler, with only one of the two delegates set; the
	/// cookie from Advise is what later unadvises it.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ClassInterface(ClassInterfaceType.None)]
	public sealed class _IMSPropShellEvents_SinkHelper : _IMSPropShellEvents
	{
		public _IMSPropShellEvents_OnPageChangingEventHandler
		m_OnPageChangingDelegate;
		public _IMSPropShellEvents_OnPageChangedEventHandler
		m_OnPageChangedDelegate;
		public int m_dwCookie;
		/// <summary>
		/// The null check makes a helper created for the other event ignore this callback, and ref
		/// passes the handler's change to allow back to COM.
		/// </summary>
		public void OnPageChanging(int index, ref bool allow)
		{
			if (m_OnPageChangingDelegate != null)
				m_OnPageChangingDelegate(index, ref allow);
		}

		public void OnPageChanged(int index)
		{
			if (m_OnPageChangedDelegate != null)
				m_OnPageChangedDelegate(index);
		}

		internal _IMSPropShellEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_OnPageChangingDelegate = null;
			m_OnPageChangedDelegate = null;
		}
	}
	internal sealed partial class _IMSPropShellEvents_EventProvider : _IMSPropShellEvents_Event,
	System.IDisposable
	{
		/// <summary>
		/// Set in the constructor and read only by Init to find the connection point.
		/// </summary>
		private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer
		m_ConnectionPointContainer;
		/// <summary>
		/// Null until the first subscription and set back to null when the last helper is removed.
		/// </summary>
		private System.Collections.ArrayList m_aEventSinkHelpers;
		private System.Runtime.InteropServices.ComTypes.IConnectionPoint
		m_ConnectionPoint;
		/// <summary>
		/// Called lazily from the add_ accessors whenever m_ConnectionPoint is null, so a
		/// subscription after full teardown looks up the connection point and creates a fresh list
		/// again.
		/// </summary>
		private void Init()
		{
			// FindConnectionPoint takes the interface id by ref, so it is held in a local.
			System.Guid eventsGuid = typeof(_IMSPropShellEvents).GUID;
			m_ConnectionPointContainer.FindConnectionPoint(ref eventsGuid, out m_ConnectionPoint);
			m_aEventSinkHelpers = new System.Collections.ArrayList();
		}

		public void add_OnPageChanging
		(_IMSPropShellEvents_OnPageChangingEventHandler handler)
		{
			// All four accessors lock on this, keeping the helper list and connection point
			// consistent across threads.
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_ConnectionPoint == null)
					Init();
				_IMSPropShellEvents_SinkHelper sinkHelper = new
				_IMSPropShellEvents_SinkHelper();
				// The sink is advised before its delegate is assigned, so a callback arriving in
				// between hits the null check and does nothing.
				m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
				sinkHelper.m_OnPageChangingDelegate = handler;
				// Kept so removal can find the helper by its delegate and unadvise it with the
				// stored cookie.
				m_aEventSinkHelpers.Add(sinkHelper);
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		public void remove_OnPageChanging
		(_IMSPropShellEvents_OnPageChangingEventHandler handler)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				// A null list means nothing is subscribed, and removal does nothing.
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					int index = 0;
					if (0 < count)
					{
						while (true)
						{
							_IMSPropShellEvents_SinkHelper sinkHelper =
							(_IMSPropShellEvents_SinkHelper)m_aEventSinkHelpers[index];
							// Delegate Equals compares target and method, and only the first match
							// is removed per call, so a handler added twice needs two removals.
							if (sinkHelper.m_OnPageChangingDelegate != null &&
							sinkHelper.m_OnPageChangingDelegate.Equals(handler))
							{
								m_aEventSinkHelpers.RemoveAt(index);
								m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
								// count is the size before RemoveAt; if it was 1 the list is now
								// empty, so the connection point is released and both fields are
								// cleared, making the next add run Init again.
								if (count > 1)
									break;
								System.Runtime.InteropServices.Marshal.
								ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
								break;
							}
							// With no match the scan stops at count and nothing is changed.
							index++;
							if (index >= count)
								break;
						}
					}
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Same steps as add_OnPageChanging, with the handler stored in the page-changed slot, so
		/// each subscription gets its own sink and cookie.
		/// </summary>
		public void add_OnPageChanged(_IMSPropShellEvents_OnPageChangedEventHandler
		handler)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_ConnectionPoint == null)
					Init();
				_IMSPropShellEvents_SinkHelper sinkHelper = new
				_IMSPropShellEvents_SinkHelper();
				m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
				sinkHelper.m_OnPageChangedDelegate = handler;
				m_aEventSinkHelpers.Add(sinkHelper);
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Example: one helper per event gives count 2; removing the page-changed handler unadvises
		/// it and breaks because count &gt; 1, keeping the connection point for the other helper.
		/// </summary>
		public void remove_OnPageChanged
		(_IMSPropShellEvents_OnPageChangedEventHandler handler)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					int index = 0;
					if (0 < count)
					{
						while (true)
						{
							_IMSPropShellEvents_SinkHelper sinkHelper =
							(_IMSPropShellEvents_SinkHelper)m_aEventSinkHelpers[index];
							if (sinkHelper.m_OnPageChangedDelegate != null &&
							sinkHelper.m_OnPageChangedDelegate.Equals(handler))
							{
								m_aEventSinkHelpers.RemoveAt(index);
								m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
								if (count > 1)
									break;
								System.Runtime.InteropServices.Marshal.
								ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
								break;
							}
							index++;
							if (index >= count)
								break;
						}
					}
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		/// <summary>
		/// The cast queries the container for IConnectionPointContainer and throws
		/// InvalidCastException if that fails; no connection is made until the first subscription.
		/// </summary>
		public _IMSPropShellEvents_EventProvider(object container)
		{
			m_ConnectionPointContainer =
			(System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)container;
		}

		/// <summary>
		/// Cleanup runs first, then SuppressFinalize tells the GC that no finalizer needs to run
		/// for this instance.
		/// </summary>
		public void Dispose()
		{
			Cleanup();
			System.GC.SuppressFinalize(this);
		}
	}
	/// <summary>
	/// Event accessor contract implemented by both the COM class and the provider;
	/// ComVisible(false) keeps it out of COM.
	/// </summary>
	[ComVisible(false)]
	[ComEventInterface(typeof(_IMSPropShellEvents), typeof(_IMSPropShellEvents_EventProvider))]
	public interface _IMSPropShellEvents_Event
	{
		void add_OnPageChanging([In]
		_IMSPropShellEvents_OnPageChangingEventHandler handler);

		void remove_OnPageChanging([In]
		_IMSPropShellEvents_OnPageChangingEventHandler handler);

		void add_OnPageChanged([In]
		_IMSPropShellEvents_OnPageChangedEventHandler handler);

		void remove_OnPageChanged([In]
		_IMSPropShellEvents_OnPageChangedEventHandler handler);
	}
}
