// A stand-in for the host application's Notify object, for machines with no COM and no host.
// To the runtime it is a COM object: three interfaces (INotify, IConnectionPointContainer and
// IConnectionPoint), each a block of native memory that points to a table of function pointers
// made from this class's delegates. It relays each INotify call to the sinks advised on its
// INotification connection point.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace IXInformer.Stubs
{
	public sealed class NotifyHost
	{
		private const int S_OK = 0;

		private const int E_NOTIMPL = unchecked((int)0x80004001);

		private const int E_NOINTERFACE = unchecked((int)0x80004002);

		private const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);

		private static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");

		private static readonly Guid IID_IConnectionPointContainer = new Guid("B196B284-BAB4-101A-B69C-00AA00341D07");

		private static readonly Guid IID_IConnectionPoint = new Guid("B196B286-BAB4-101A-B69C-00AA00341D07");

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate int GuidOutMethod(IntPtr self, ref Guid riid, out IntPtr ppv);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate int RefCountMethod(IntPtr self);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate int PointerOutMethod(IntPtr self, IntPtr ppv);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate int GetTypeInfoMethod(IntPtr self, uint iTInfo, uint lcid, IntPtr ppTInfo);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate int GetIDsOfNamesMethod(IntPtr self, ref Guid riid, IntPtr rgszNames, uint cNames, uint lcid, IntPtr rgDispId);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate int InvokeMethod(IntPtr self, int dispIdMember, ref Guid riid, uint lcid, ushort wFlags, IntPtr pDispParams, IntPtr pVarResult, IntPtr pExcepInfo, IntPtr puArgErr);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate int BeforeMethod(IntPtr self, int lID, IntPtr pApplication, out int plAction, int lParam);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate int AfterMethod(IntPtr self, int lID, IntPtr pApplication, int lParam);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate int AdviseMethod(IntPtr self, IntPtr pUnkSink, out int pdwCookie);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate int UnadviseMethod(IntPtr self, int dwCookie);

		private delegate int SinkCall(INotification sink, object pApplication);

		// The delegates behind the function pointers. The tables are never freed, and a caller may
		// keep only the Notify object, so the delegates (and through them each host) stay for good.
		private static readonly List<Delegate> Methods = new List<Delegate>();

		private readonly SortedDictionary<int, INotification> m_aSinks = new SortedDictionary<int, INotification>();

		private int m_dwLastCookie;

		private int m_cRef;

		private readonly IntPtr m_pNotify;

		private readonly IntPtr m_pContainer;

		private readonly IntPtr m_pConnectionPoint;

		public NotifyHost()
		{
			GuidOutMethod queryInterface = this.QueryInterface;
			RefCountMethod addRef = this.AddRef;
			RefCountMethod release = this.Release;
			// This stub serves the unused slots with E_NOTIMPL. They are the dispatch methods,
			// IConnectionPointContainer.EnumConnectionPoints, and IConnectionPoint's
			// GetConnectionInterface, GetConnectionPointContainer and EnumConnections. A
			// connection point built to the COM contract instead returns its interface IID, its
			// container and an enumerator.
			PointerOutMethod notImplemented = (IntPtr self, IntPtr ppv) => E_NOTIMPL;
			this.m_pNotify = this.MakeInterface(queryInterface, addRef, release, notImplemented,
				(GetTypeInfoMethod)((IntPtr self, uint iTInfo, uint lcid, IntPtr ppTInfo) => E_NOTIMPL),
				(GetIDsOfNamesMethod)((IntPtr self, ref Guid riid, IntPtr rgszNames, uint cNames, uint lcid, IntPtr rgDispId) => E_NOTIMPL),
				(InvokeMethod)((IntPtr self, int dispIdMember, ref Guid riid, uint lcid, ushort wFlags, IntPtr pDispParams, IntPtr pVarResult, IntPtr pExcepInfo, IntPtr puArgErr) => E_NOTIMPL),
				(BeforeMethod)((IntPtr self, int lEventID, IntPtr pApplication, out int plAction, int lParam) => this.Raise(pApplication, out plAction, (INotification sink, object application) =>
				{
					int lAction;
					sink.BeforeEvent(lEventID, application, out lAction, lParam);
					return lAction;
				})),
				(AfterMethod)((IntPtr self, int lEventID, IntPtr pApplication, int lParam) => this.Raise(pApplication, out _, (INotification sink, object application) =>
				{
					sink.AfterEvent(lEventID, application, lParam);
					return 0;
				})),
				(BeforeMethod)((IntPtr self, int lCommandID, IntPtr pApplication, out int plAction, int lParam) => this.Raise(pApplication, out plAction, (INotification sink, object application) =>
				{
					int lAction;
					sink.BeforeCommand(lCommandID, application, out lAction, lParam);
					return lAction;
				})),
				(AfterMethod)((IntPtr self, int lCommandID, IntPtr pApplication, int lParam) => this.Raise(pApplication, out _, (INotification sink, object application) =>
				{
					sink.AfterCommand(lCommandID, application, lParam);
					return 0;
				})));
			this.m_pContainer = this.MakeInterface(queryInterface, addRef, release, notImplemented, (GuidOutMethod)this.FindConnectionPoint);
			this.m_pConnectionPoint = this.MakeInterface(queryInterface, addRef, release, notImplemented, notImplemented,
				(AdviseMethod)this.Advise, (UnadviseMethod)this.Unadvise, notImplemented);
		}

		/// <summary>
		/// The host's Notify object, as a caller receives it from the host.
		/// </summary>
		public NotifyClass GetNotify()
		{
			return (NotifyClass)Marshal.GetTypedObjectForIUnknown(this.m_pNotify, typeof(NotifyClass));
		}

		private IntPtr MakeInterface(params Delegate[] methods)
		{
			IntPtr pTable = Marshal.AllocHGlobal(IntPtr.Size * methods.Length);
			for (int i = 0; i < methods.Length; i++)
			{
				lock (Methods)
				{
					Methods.Add(methods[i]);
				}
				Marshal.WriteIntPtr(pTable, i * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(methods[i]));
			}
			IntPtr pInterface = Marshal.AllocHGlobal(IntPtr.Size);
			Marshal.WriteIntPtr(pInterface, pTable);
			return pInterface;
		}

		private int QueryInterface(IntPtr self, ref Guid riid, out IntPtr ppv)
		{
			if (riid == IID_IUnknown || riid == typeof(INotify).GUID)
			{
				ppv = this.m_pNotify;
			}
			else if (riid == IID_IConnectionPointContainer)
			{
				ppv = this.m_pContainer;
			}
			else if (riid == IID_IConnectionPoint)
			{
				ppv = this.m_pConnectionPoint;
			}
			else
			{
				ppv = IntPtr.Zero;
				return E_NOINTERFACE;
			}
			this.AddRef(self);
			return S_OK;
		}

		private int AddRef(IntPtr self)
		{
			this.m_cRef++;
			return this.m_cRef;
		}

		/// <summary>
		/// This Release only counts down. At zero the stub frees nothing and stays usable, whereas
		/// a COM object following the usual contract destroys itself.
		/// </summary>
		private int Release(IntPtr self)
		{
			this.m_cRef--;
			return this.m_cRef;
		}

		private int FindConnectionPoint(IntPtr self, ref Guid riid, out IntPtr ppCP)
		{
			if (riid != typeof(INotification).GUID)
			{
				ppCP = IntPtr.Zero;
				return CONNECT_E_NOCONNECTION;
			}
			this.AddRef(self);
			ppCP = this.m_pConnectionPoint;
			return S_OK;
		}

		private int Advise(IntPtr self, IntPtr pUnkSink, out int pdwCookie)
		{
			this.m_dwLastCookie++;
			pdwCookie = this.m_dwLastCookie;
			this.m_aSinks.Add(pdwCookie, (INotification)Marshal.GetObjectForIUnknown(pUnkSink));
			return S_OK;
		}

		private int Unadvise(IntPtr self, int dwCookie)
		{
			return this.m_aSinks.Remove(dwCookie) ? S_OK : CONNECT_E_NOCONNECTION;
		}

		/// <summary>
		/// Passes one call on to every sink advised now, over a copy since a handler may
		/// unsubscribe, and sends back the last non-zero action a sink gave.
		/// </summary>
		private int Raise(IntPtr pApplication, out int plAction, SinkCall call)
		{
			object application = pApplication == IntPtr.Zero ? null : Marshal.GetObjectForIUnknown(pApplication);
			plAction = 0;
			foreach (INotification sink in new List<INotification>(this.m_aSinks.Values))
			{
				int lAction = call(sink, application);
				if (lAction != 0)
				{
					plAction = lAction;
				}
			}
			return S_OK;
		}
	}
}
