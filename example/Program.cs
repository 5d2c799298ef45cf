/*
 * Runs the stub host's Notify object through the event provider that INotification_Event's
 * attribute names, printing each handler call and each action the host receives. It subscribes
 * four lambdas and raises each notification once. It then removes the AfterCommand handler and
 * raises AfterCommand again. Last, it disposes the provider and raises BeforeEvent, AfterEvent and
 * BeforeCommand once more.
 */
using System;
using System.Runtime.InteropServices;
using IXInformer.Stubs;
namespace IXInformer.Example
{
	/// <summary>
	/// The application object that the host hands along with each notification.
	/// </summary>
	public class HostApplication
	{
		public override string ToString()
		{
			return "HostApplication";
		}
	}
	/// <summary>
	/// Plays the host's part: takes the stand-in's Notify object, subscribes through the provider
	/// the runtime would use, raises each notification, then unsubscribes and disposes.
	/// </summary>
	public static class Program
	{
		public static void Main()
		{
			NotifyClass notify = new NotifyHost().GetNotify();
			// INotification_EventProvider is internal to the library, so its type is taken from
			// the attribute's EventProvider property.
			ComEventInterfaceAttribute attribute = (ComEventInterfaceAttribute)typeof(INotification_Event).GetCustomAttributes(typeof(ComEventInterfaceAttribute), false)[0];
			INotification_Event events = (INotification_Event)Activator.CreateInstance(attribute.EventProvider, notify);
			INotification_BeforeEventEventHandler beforeEvent = (int lEventID, object pApplication, out int plAction, int lParam) =>
			{
				Console.WriteLine("BeforeEvent: id {0}, application {1}, lParam {2}; sending action 1", lEventID, pApplication, lParam);
				// The stub host's Raise hands back the last non-zero action any sink gives. With
				// this as the only handler, the host receives 1.
				plAction = 1;
			};
			INotification_AfterEventEventHandler afterEvent = (int lEventID, object pApplication, int lParam) =>
				Console.WriteLine("AfterEvent: id {0}, application {1}, lParam {2}", lEventID, pApplication, lParam);
			INotification_BeforeCommandEventHandler beforeCommand = (int lCommandID, object pApplication, out int plAction, int lParam) =>
			{
				Console.WriteLine("BeforeCommand: id {0}, application {1}, lParam {2}; sending action 2", lCommandID, pApplication, lParam);
				plAction = 2;
			};
			INotification_AfterCommandEventHandler afterCommand = (int lCommandID, object pApplication, int lParam) =>
				Console.WriteLine("AfterCommand: id {0}, application {1}, lParam {2}", lCommandID, pApplication, lParam);
			events.BeforeEvent += beforeEvent;
			events.AfterEvent += afterEvent;
			events.BeforeCommand += beforeCommand;
			events.AfterCommand += afterCommand;

			HostApplication application = new HostApplication();
			int lAction;
			// One handler of each kind is subscribed, so lAction comes back as 1 here and as 2
			// after the BeforeCommand call.
			notify.OnBeforeEvent(10, application, out lAction, 100);
			Console.WriteLine("Host received action {0} for BeforeEvent", lAction);
			notify.OnAfterEvent(11, application, 101);
			notify.OnBeforeCommand(20, application, out lAction, 200);
			Console.WriteLine("Host received action {0} for BeforeCommand", lAction);
			notify.OnAfterCommand(21, application, 201);

			events.AfterCommand -= afterCommand;
			Console.WriteLine("AfterCommand handler removed; raising AfterCommand again");
			// The AfterCommand handler is gone, so no handler line should print for this call. The
			// other three handlers stay subscribed.
			notify.OnAfterCommand(22, application, 202);

			((IDisposable)events).Dispose();
			Console.WriteLine("Provider disposed; raising every notification again");
			// After Dispose no sink answers, and Raise starts plAction at 0, so both before-calls
			// should report action 0.
			notify.OnBeforeEvent(12, application, out lAction, 102);
			Console.WriteLine("Host received action {0} for BeforeEvent", lAction);
			notify.OnAfterEvent(13, application, 103);
			notify.OnBeforeCommand(23, application, out lAction, 203);
			Console.WriteLine("Host received action {0} for BeforeCommand", lAction);
			Console.WriteLine("Done");
		}
	}
}
