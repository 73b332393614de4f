/*
 * The connection-point event provider's teardown, which Dispose and the finalizer run,
 * unadvising every sink helper still held and releasing the connection point.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
namespace MSPROPSHELLLib
{
	internal sealed partial class _IMSPropShellEvents_EventProvider
	{
		/// <summary>
		/// Under the same lock as the four accessors; both fields go back to null, so a later add
		/// runs Init again.
		/// </summary>
		private void Cleanup()
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_ConnectionPoint == null)
					return;
				foreach (_IMSPropShellEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
					m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
				System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
				m_ConnectionPoint = null;
				m_aEventSinkHelpers = null;
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		~_IMSPropShellEvents_EventProvider()
		{
			Cleanup();
		}
	}
}
