/*
 * Declares the COM contract of a notification object whose host calls into it around events and
 * commands, and lets .NET code subscribe to those calls as ordinary events. NotifyClass is the
 * COM-imported class. INotify carries its On methods, and INotification is the dispatch source
 * interface whose four calls it raises. INotification_EventProvider handles subscriptions: the
 * first add finds the INotification connection point on the container given to its constructor,
 * and every add advises a fresh INotification_SinkHelper holding one handler. When the host fires
 * a call, the sink forwards it to that handler, and removing the last sink releases the connection
 * point so the next add starts over.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
namespace IXInformer
{
	/// <summary>
	/// ComSourceInterfaces names INotification as the outgoing interface that the four extern
	/// events below are tied to. The extern methods reach the COM object by DispId 1 to 4, the same
	/// IDs INotify uses.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FCanCreate), Guid("F86D97AC-C930-11D1-988A-444553540001"), ComSourceInterfaces("IXInformer.INotification\0\0"), ClassInterface(ClassInterfaceType.None)]
	[ComImport]
	public class NotifyClass : INotify, Notify, INotification_Event
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		public virtual extern void OnBeforeEvent([In] int lEventID, [In, MarshalAs(UnmanagedType.IDispatch)] object pApplication, out int plAction, [In] int lParam);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		public virtual extern void OnAfterEvent([In] int lEventID, [In, MarshalAs(UnmanagedType.IDispatch)] object pApplication, [In] int lParam);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		public virtual extern void OnBeforeCommand([In] int lCommandID, [In, MarshalAs(UnmanagedType.IDispatch)] object pApplication, out int plAction, [In] int lParam);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		public virtual extern void OnAfterCommand([In] int lCommandID, [In, MarshalAs(UnmanagedType.IDispatch)] object pApplication, [In] int lParam);
		public virtual extern event INotification_BeforeEventEventHandler BeforeEvent;
		public virtual extern event INotification_AfterEventEventHandler AfterEvent;
		public virtual extern event INotification_BeforeCommandEventHandler BeforeCommand;
		public virtual extern event INotification_AfterCommandEventHandler AfterCommand;
	}
	/// <summary>
	/// ComVisible(false) keeps these delegate types out of what is exposed to COM. Their signatures
	/// mirror INotification's methods one to one, including the out plAction on the two Before
	/// calls.
	/// </summary>
	[ComVisible(false)]
	public delegate void INotification_AfterCommandEventHandler([In] int lCommandID, [In, MarshalAs(UnmanagedType.IDispatch)] object pApplication, [In] int lParam);
	[ComVisible(false)]
	public delegate void INotification_AfterEventEventHandler([In] int lEventID, [In, MarshalAs(UnmanagedType.IDispatch)] object pApplication, [In] int lParam);
	[ComVisible(false)]
	public delegate void INotification_BeforeCommandEventHandler([In] int lCommandID, [In, MarshalAs(UnmanagedType.IDispatch)] object pApplication, out int plAction, [In] int lParam);
	[ComVisible(false)]
	public delegate void INotification_BeforeEventEventHandler([In] int lEventID, [In, MarshalAs(UnmanagedType.IDispatch)] object pApplication, out int plAction, [In] int lParam);
	/// <summary>
	/// One instance is advised per subscribed handler, and the provider sets only one of its four
	/// delegate fields. A sink therefore forwards just one kind of call and silently ignores the
	/// other three.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public sealed class INotification_SinkHelper : INotification
	{
		public INotification_AfterCommandEventHandler m_AfterCommandDelegate;

		public INotification_BeforeCommandEventHandler m_BeforeCommandDelegate;

		public INotification_AfterEventEventHandler m_AfterEventDelegate;

		public INotification_BeforeEventEventHandler m_BeforeEventDelegate;

		/// <summary>
		/// Cookie that Advise returns for this sink, which remove later passes to Unadvise; it
		/// stays 0 until Advise succeeds.
		/// </summary>
		public int m_dwCookie;

		public void AfterCommand(int lCommandID, object pApplication, int lParam)
		{
			if (this.m_AfterCommandDelegate != null)
			{
				this.m_AfterCommandDelegate(lCommandID, pApplication, lParam);
			}
		}

		public void BeforeCommand(int lCommandID, object pApplication, out int plAction, int lParam)
		{
			// Assigned before the delegate runs so the out value is defined, as 0, when no handler
			// is set. A handler overwrites it through its own out parameter.
			plAction = 0;
			if (this.m_BeforeCommandDelegate != null)
			{
				this.m_BeforeCommandDelegate(lCommandID, pApplication, out plAction, lParam);
			}
		}

		public void AfterEvent(int lEventID, object pApplication, int lParam)
		{
			if (this.m_AfterEventDelegate != null)
			{
				this.m_AfterEventDelegate(lEventID, pApplication, lParam);
			}
		}

		public void BeforeEvent(int lEventID, object pApplication, out int plAction, int lParam)
		{
			// As in BeforeCommand, 0 is the action reported back when this sink holds no
			// before-event handler.
			plAction = 0;
			if (this.m_BeforeEventDelegate != null)
			{
				this.m_BeforeEventDelegate(lEventID, pApplication, out plAction, lParam);
			}
		}

		/// <summary>
		/// Internal, so outside this assembly sinks are created only through the provider's add
		/// methods.
		/// </summary>
		internal INotification_SinkHelper()
		{
			this.m_dwCookie = 0;
			this.m_AfterCommandDelegate = null;
			this.m_BeforeCommandDelegate = null;
			this.m_AfterEventDelegate = null;
			this.m_BeforeEventDelegate = null;
		}
	}
	internal sealed partial class INotification_EventProvider : INotification_Event, IDisposable
	{
		private System.Runtime.InteropServices.UCOMIConnectionPointContainer m_ConnectionPointContainer;

		/// <summary>
		/// Sinks currently advised, in subscription order. It is null before the first add and
		/// again after the last remove; Init recreates it.
		/// </summary>
		private System.Collections.ArrayList m_aEventSinkHelpers;

		/// <summary>
		/// Null means not connected, and each add checks it to decide whether Init must run first.
		/// </summary>
		private System.Runtime.InteropServices.UCOMIConnectionPoint m_ConnectionPoint;

		/// <summary>
		/// Looks up the connection point for INotification's interface ID on the container and
		/// starts an empty sink list. It is called under the lock and only while m_ConnectionPoint
		/// is null.
		/// </summary>
		private void Init()
		{
			Guid riid = typeof(INotification).GUID;
			this.m_ConnectionPointContainer.FindConnectionPoint(ref riid, out this.m_ConnectionPoint);
			this.m_aEventSinkHelpers = new System.Collections.ArrayList();
		}

		public void add_AfterCommand(INotification_AfterCommandEventHandler handler)
		{
			// Locks on the provider itself, so adds and removes on one provider run one at a time
			// and the list and connection point change together.
			Monitor.Enter(this);
			try
			{
				if (this.m_ConnectionPoint == null)
				{
					this.Init();
				}
				// A new sink is made on every add, so adding the same handler twice advises two
				// sinks and takes two removes to undo.
				INotification_SinkHelper iNotification_SinkHelper = new INotification_SinkHelper();
				// Advise runs before the sink is stored, so if the host refuses the connection and
				// Advise throws, the list never holds a sink without a valid cookie. The cookie is the
				// only key Unadvise accepts, so Advise writes it straight onto the sink it advised.
				this.m_ConnectionPoint.Advise(iNotification_SinkHelper, out iNotification_SinkHelper.m_dwCookie);
				iNotification_SinkHelper.m_AfterCommandDelegate = handler;
				this.m_aEventSinkHelpers.Add(iNotification_SinkHelper);
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		public void remove_AfterCommand(INotification_AfterCommandEventHandler handler)
		{
			Monitor.Enter(this);
			try
			{
				// With no list yet, either never subscribed or all removed, count is 0 and the
				// loop is skipped, so removing an unknown handler does nothing.
				int count = (this.m_aEventSinkHelpers != null) ? this.m_aEventSinkHelpers.Count : 0;
				int i = 0;
				if (i < count)
				{
					do
					{
						INotification_SinkHelper iNotification_SinkHelper = (INotification_SinkHelper)this.m_aEventSinkHelpers[i];
						// Delegate Equals compares target and method, so a new delegate for the
						// same method on the same instance still matches. Only sinks holding an
						// after-command handler can match, since their other fields stay null.
						if (iNotification_SinkHelper.m_AfterCommandDelegate != null && iNotification_SinkHelper.m_AfterCommandDelegate.Equals(handler))
						{
							this.m_aEventSinkHelpers.RemoveAt(i);
							this.m_ConnectionPoint.Unadvise(iNotification_SinkHelper.m_dwCookie);
							// count was read before RemoveAt. If it was 1, the removed sink was
							// the last one, so the connection point is released and both fields
							// are nulled, letting the next add run Init again. For example, with
							// two sinks count is 2, so removing one just breaks and leaves the
							// other advised.
							if (count > 1)
							{
								break;
							}
							System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
							this.m_ConnectionPoint = null;
							this.m_aEventSinkHelpers = null;
							break;
						}
						else
						{
							i++;
						}
					}
					while (i < count);
				}
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		public void add_BeforeCommand(INotification_BeforeCommandEventHandler handler)
		{
			Monitor.Enter(this);
			try
			{
				if (this.m_ConnectionPoint == null)
				{
					this.Init();
				}
				INotification_SinkHelper iNotification_SinkHelper = new INotification_SinkHelper();
				// Same order as add_AfterCommand: advise first, then store the handler and keep
				// the sink.
				this.m_ConnectionPoint.Advise(iNotification_SinkHelper, out iNotification_SinkHelper.m_dwCookie);
				iNotification_SinkHelper.m_BeforeCommandDelegate = handler;
				this.m_aEventSinkHelpers.Add(iNotification_SinkHelper);
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		public void remove_BeforeCommand(INotification_BeforeCommandEventHandler handler)
		{
			Monitor.Enter(this);
			try
			{
				int count = (this.m_aEventSinkHelpers != null) ? this.m_aEventSinkHelpers.Count : 0;
				int i = 0;
				if (i < count)
				{
					do
					{
						INotification_SinkHelper iNotification_SinkHelper = (INotification_SinkHelper)this.m_aEventSinkHelpers[i];
						// Matching follows remove_AfterCommand: only the first sink whose
						// before-command delegate equals the handler is unadvised, then the loop
						// stops.
						if (iNotification_SinkHelper.m_BeforeCommandDelegate != null && iNotification_SinkHelper.m_BeforeCommandDelegate.Equals(handler))
						{
							this.m_aEventSinkHelpers.RemoveAt(i);
							this.m_ConnectionPoint.Unadvise(iNotification_SinkHelper.m_dwCookie);
							if (count > 1)
							{
								break;
							}
							System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
							this.m_ConnectionPoint = null;
							this.m_aEventSinkHelpers = null;
							break;
						}
						else
						{
							i++;
						}
					}
					while (i < count);
				}
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		public void add_AfterEvent(INotification_AfterEventEventHandler handler)
		{
			Monitor.Enter(this);
			try
			{
				if (this.m_ConnectionPoint == null)
				{
					this.Init();
				}
				INotification_SinkHelper iNotification_SinkHelper = new INotification_SinkHelper();
				// Same steps as the other adds; only the delegate field set on the sink differs.
				this.m_ConnectionPoint.Advise(iNotification_SinkHelper, out iNotification_SinkHelper.m_dwCookie);
				iNotification_SinkHelper.m_AfterEventDelegate = handler;
				this.m_aEventSinkHelpers.Add(iNotification_SinkHelper);
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		public void remove_AfterEvent(INotification_AfterEventEventHandler handler)
		{
			Monitor.Enter(this);
			try
			{
				int count = (this.m_aEventSinkHelpers != null) ? this.m_aEventSinkHelpers.Count : 0;
				int i = 0;
				if (i < count)
				{
					do
					{
						INotification_SinkHelper iNotification_SinkHelper = (INotification_SinkHelper)this.m_aEventSinkHelpers[i];
						// Only sinks created by add_AfterEvent have this field set, so removal
						// never unadvises a sink of another event kind.
						if (iNotification_SinkHelper.m_AfterEventDelegate != null && iNotification_SinkHelper.m_AfterEventDelegate.Equals(handler))
						{
							this.m_aEventSinkHelpers.RemoveAt(i);
							this.m_ConnectionPoint.Unadvise(iNotification_SinkHelper.m_dwCookie);
							if (count > 1)
							{
								break;
							}
							System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
							this.m_ConnectionPoint = null;
							this.m_aEventSinkHelpers = null;
							break;
						}
						else
						{
							i++;
						}
					}
					while (i < count);
				}
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		public void add_BeforeEvent(INotification_BeforeEventEventHandler handler)
		{
			Monitor.Enter(this);
			try
			{
				if (this.m_ConnectionPoint == null)
				{
					this.Init();
				}
				INotification_SinkHelper iNotification_SinkHelper = new INotification_SinkHelper();
				// Same steps as the other adds, with the before-event delegate stored after Advise
				// succeeds.
				this.m_ConnectionPoint.Advise(iNotification_SinkHelper, out iNotification_SinkHelper.m_dwCookie);
				iNotification_SinkHelper.m_BeforeEventDelegate = handler;
				this.m_aEventSinkHelpers.Add(iNotification_SinkHelper);
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		public void remove_BeforeEvent(INotification_BeforeEventEventHandler handler)
		{
			Monitor.Enter(this);
			try
			{
				int count = (this.m_aEventSinkHelpers != null) ? this.m_aEventSinkHelpers.Count : 0;
				int i = 0;
				if (i < count)
				{
					do
					{
						INotification_SinkHelper iNotification_SinkHelper = (INotification_SinkHelper)this.m_aEventSinkHelpers[i];
						// The first match ends the search, so duplicate subscriptions of one
						// handler are removed one per call.
						if (iNotification_SinkHelper.m_BeforeEventDelegate != null && iNotification_SinkHelper.m_BeforeEventDelegate.Equals(handler))
						{
							this.m_aEventSinkHelpers.RemoveAt(i);
							this.m_ConnectionPoint.Unadvise(iNotification_SinkHelper.m_dwCookie);
							if (count > 1)
							{
								break;
							}
							System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
							this.m_ConnectionPoint = null;
							this.m_aEventSinkHelpers = null;
							break;
						}
						else
						{
							i++;
						}
					}
					while (i < count);
				}
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// The cast throws InvalidCastException here if the object is not a connection-point
		/// container. No connection point is looked up until the first add.
		/// </summary>
		public INotification_EventProvider(object connectionPointContainer)
		{
			this.m_ConnectionPointContainer = (UCOMIConnectionPointContainer)connectionPointContainer;
		}

		public void Dispose()
		{
			this.Finalize();
			GC.SuppressFinalize(this);
		}
	}
	/// <summary>
	/// Pure dispatch interface, so the host calls sinks by DispId. IDs 1 to 4 must keep matching
	/// the host's outgoing interface, and they line up with INotify's On methods.
	/// </summary>
	[ComImport, Guid("222E61C2-CA04-11D1-988A-444553540001"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FDispatchable)]
	public interface INotification
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		void BeforeEvent([In] int lEventID, [In, MarshalAs(UnmanagedType.IDispatch)] object pApplication, out int plAction, [In] int lParam);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		void AfterEvent([In] int lEventID, [In, MarshalAs(UnmanagedType.IDispatch)] object pApplication, [In] int lParam);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		void BeforeCommand([In] int lCommandID, [In, MarshalAs(UnmanagedType.IDispatch)] object pApplication, out int plAction, [In] int lParam);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		void AfterCommand([In] int lCommandID, [In, MarshalAs(UnmanagedType.IDispatch)] object pApplication, [In] int lParam);
	}
	/// <summary>
	/// Dual interface carrying the On methods the object exposes to callers. NotifyClass implements
	/// it with the same DispIds as its source interface.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual), ComImport, Guid("6A92270E-CA07-11D1-988A-444553540001")]
	public interface INotify
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		void OnBeforeEvent([In] int lEventID, [In, MarshalAs(UnmanagedType.IDispatch)] object pApplication, out int plAction, [In] int lParam);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		void OnAfterEvent([In] int lEventID, [In, MarshalAs(UnmanagedType.IDispatch)] object pApplication, [In] int lParam);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		void OnBeforeCommand([In] int lCommandID, [In, MarshalAs(UnmanagedType.IDispatch)] object pApplication, out int plAction, [In] int lParam);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		void OnAfterCommand([In] int lCommandID, [In, MarshalAs(UnmanagedType.IDispatch)] object pApplication, [In] int lParam);
	}
}
