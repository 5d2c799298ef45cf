using System;
using System.Runtime.InteropServices;
using System.Threading;
namespace IXInformer
{
	/// <summary>
	/// .NET code subscribes to the host's INotification callbacks through this interface; the
	/// ComEventInterface attribute names the provider that serves it for a Notify object.
	/// </summary>
	[ComEventInterface(typeof(INotification), typeof(INotification_EventProvider)), ComVisible(false)]
	public interface INotification_Event
	{
		event INotification_BeforeEventEventHandler BeforeEvent;

		event INotification_AfterEventEventHandler AfterEvent;

		event INotification_BeforeCommandEventHandler BeforeCommand;

		event INotification_AfterCommandEventHandler AfterCommand;
	}
	/// <summary>
	/// The coclass interface carries its default interface's IID, here INotify's.
	/// </summary>
	[ComImport, Guid("6A92270E-CA07-11D1-988A-444553540001"), CoClass(typeof(NotifyClass))]
	public interface Notify : INotify, INotification_Event
	{
	}
	internal sealed partial class INotification_EventProvider
	{
		event INotification_BeforeEventEventHandler INotification_Event.BeforeEvent
		{
			add { this.add_BeforeEvent(value); }
			remove { this.remove_BeforeEvent(value); }
		}

		event INotification_AfterEventEventHandler INotification_Event.AfterEvent
		{
			add { this.add_AfterEvent(value); }
			remove { this.remove_AfterEvent(value); }
		}

		event INotification_BeforeCommandEventHandler INotification_Event.BeforeCommand
		{
			add { this.add_BeforeCommand(value); }
			remove { this.remove_BeforeCommand(value); }
		}

		event INotification_AfterCommandEventHandler INotification_Event.AfterCommand
		{
			add { this.add_AfterCommand(value); }
			remove { this.remove_AfterCommand(value); }
		}

		/// <summary>
		/// Detaches every sink still advised and releases the connection point, so that the next
		/// add runs Init again. With nothing connected it does nothing.
		/// </summary>
		public void Finalize()
		{
			Monitor.Enter(this);
			try
			{
				if (this.m_ConnectionPoint != null)
				{
					int count = this.m_aEventSinkHelpers.Count;
					for (int i = 0; i < count; i++)
					{
						INotification_SinkHelper iNotification_SinkHelper = (INotification_SinkHelper)this.m_aEventSinkHelpers[i];
						this.m_ConnectionPoint.Unadvise(iNotification_SinkHelper.m_dwCookie);
					}
					System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
					this.m_ConnectionPoint = null;
					this.m_aEventSinkHelpers = null;
				}
			}
			finally
			{
				Monitor.Exit(this);
			}
		}
	}
}
