/*
 * Drives the event provider against the stub host and checks the strings the handlers record. They
 * show which callbacks arrive, with which ID, lParam and application, and which action each
 * before-call sends back. xUnit makes a new instance for each test, so each test gets a fresh
 * host, Notify object and lists from the field initializers. A test subscribes through Subscribe
 * or directly, changes handlers, then compares RaiseAll's output with the expected list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using IXInformer.Stubs;
using Xunit;
namespace IXInformer.Tests
{
	/// <summary>
	/// Joins the library as a caller does: the host's NotifyClass, and the provider that
	/// INotification_Event's ComEventInterface attribute names, used as INotification_Event.
	/// </summary>
	public class NotificationTests
	{
		/// <summary>
		/// Static, so it is resolved once for the class. The provider type is internal to the
		/// library and is reached only through the attribute.
		/// </summary>
		private static readonly Type EventProviderType = ((ComEventInterfaceAttribute)typeof(INotification_Event).GetCustomAttributes(typeof(ComEventInterfaceAttribute), false)[0]).EventProvider;

		private readonly NotifyClass m_Notify = new NotifyHost().GetNotify();

		private readonly object m_Application = new object();

		/// <summary>
		/// Each entry reads "name id lParam". RaiseAll clears the list first and appends the
		/// actions line last.
		/// </summary>
		private readonly List<string> m_aHeard = new List<string>();

		/// <summary>
		/// RaiseAll never clears this list, so it gathers the application from every call within
		/// one test.
		/// </summary>
		private readonly List<object> m_aApplications = new List<object>();

		private INotification_Event Subscribe()
		{
			INotification_Event events = (INotification_Event)Activator.CreateInstance(EventProviderType, this.m_Notify);
			events.BeforeEvent += this.OnBeforeEvent;
			events.AfterEvent += this.OnAfterEvent;
			events.BeforeCommand += this.OnBeforeCommand;
			events.AfterCommand += this.OnAfterCommand;
			return events;
		}

		private void Heard(string name, int lID, object pApplication, int lParam)
		{
			this.m_aHeard.Add(name + " " + lID + " " + lParam);
			this.m_aApplications.Add(pApplication);
		}

		private void OnBeforeEvent(int lEventID, object pApplication, out int plAction, int lParam)
		{
			this.Heard("BeforeEvent", lEventID, pApplication, lParam);
			plAction = 5;
		}

		private void OnAfterEvent(int lEventID, object pApplication, int lParam)
		{
			this.Heard("AfterEvent", lEventID, pApplication, lParam);
		}

		private void OnBeforeCommand(int lCommandID, object pApplication, out int plAction, int lParam)
		{
			this.Heard("BeforeCommand", lCommandID, pApplication, lParam);
			plAction = 6;
		}

		private void OnAfterCommand(int lCommandID, object pApplication, int lParam)
		{
			this.Heard("AfterCommand", lCommandID, pApplication, lParam);
		}

		/// <summary>
		/// Raises all four notifications and returns what the handlers heard, then the actions
		/// that came back from BeforeEvent and BeforeCommand.
		/// </summary>
		private string[] RaiseAll()
		{
			int lEventAction;
			int lCommandAction;
			this.m_aHeard.Clear();
			this.m_Notify.OnBeforeEvent(1, this.m_Application, out lEventAction, 10);
			this.m_Notify.OnAfterEvent(2, this.m_Application, 20);
			this.m_Notify.OnBeforeCommand(3, this.m_Application, out lCommandAction, 30);
			this.m_Notify.OnAfterCommand(4, this.m_Application, 40);
			// Raise starts each action at 0 and keeps only non-zero answers, so a before-call with
			// no handler reports 0, as in "actions 0 0".
			this.m_aHeard.Add("actions " + lEventAction + " " + lCommandAction);
			return this.m_aHeard.ToArray();
		}

		[Fact]
		public void EachNotificationReachesItsHandlerAndBeforeHandlersSendTheActionBack()
		{
			this.Subscribe();
			// 5 and 6 are the fixed actions that OnBeforeEvent and OnBeforeCommand set.
			Assert.Equal(new[] { "BeforeEvent 1 10", "AfterEvent 2 20", "BeforeCommand 3 30", "AfterCommand 4 40", "actions 5 6" }, this.RaiseAll());
			Assert.All(this.m_aApplications, application => Assert.Same(this.m_Application, application));
		}

		[Fact]
		public void RemovingAHandlerStopsOnlyItsCallbacksOnceForEachAdd()
		{
			INotification_Event events = this.Subscribe();
			// AfterEvent now has two adds of the same handler, so it is heard twice. Each remove
			// that follows takes away only one add.
			events.AfterEvent += this.OnAfterEvent;
			events.BeforeCommand -= this.OnBeforeCommand;
			Assert.Equal(new[] { "BeforeEvent 1 10", "AfterEvent 2 20", "AfterEvent 2 20", "AfterCommand 4 40", "actions 5 0" }, this.RaiseAll());
			events.AfterEvent -= this.OnAfterEvent;
			Assert.Equal(new[] { "BeforeEvent 1 10", "AfterEvent 2 20", "AfterCommand 4 40", "actions 5 0" }, this.RaiseAll());
			// This removes the second and last AfterEvent add. Together with the next two removes,
			// and BeforeCommand removed earlier, no handler is left.
			events.AfterEvent -= this.OnAfterEvent;
			events.BeforeEvent -= this.OnBeforeEvent;
			events.AfterCommand -= this.OnAfterCommand;
			Assert.Equal(new[] { "actions 0 0" }, this.RaiseAll());
			// With every sink detached there is no list, and a remove does nothing.
			events.BeforeEvent -= this.OnBeforeEvent;
			events.AfterEvent -= this.OnAfterEvent;
			events.BeforeCommand -= this.OnBeforeCommand;
			events.AfterCommand -= this.OnAfterCommand;
			// An add after everything was removed is heard again, and BeforeCommand's action 6
			// reaches the host.
			events.BeforeCommand += this.OnBeforeCommand;
			Assert.Equal(new[] { "BeforeCommand 3 30", "actions 0 6" }, this.RaiseAll());
		}

		[Fact]
		public void DisposeDetachesEveryHandlerAndALaterAddIsHeard()
		{
			INotification_Event events = this.Subscribe();
			((IDisposable)events).Dispose();
			// Dispose cut off the four handlers that Subscribe added, so nothing is heard and both
			// actions are 0.
			Assert.Equal(new[] { "actions 0 0" }, this.RaiseAll());
			// The provider stays usable after Dispose: this new add is heard, while the earlier
			// handlers stay silent.
			events.AfterCommand += this.OnAfterCommand;
			Assert.Equal(new[] { "AfterCommand 4 40", "actions 0 0" }, this.RaiseAll());
		}

		[Fact]
		public void ASinkIgnoresTheOtherKindsAndSendsZeroForABeforeCallWithoutHandler()
		{
			// Only AfterEvent gets a handler. BeforeEvent and BeforeCommand still reach the sink
			// but find no handler, so the host receives action 0 for both.
			INotification_Event events = (INotification_Event)Activator.CreateInstance(EventProviderType, this.m_Notify);
			events.AfterEvent += this.OnAfterEvent;
			Assert.Equal(new[] { "AfterEvent 2 20", "actions 0 0" }, this.RaiseAll());
		}

		[Fact]
		public void TheProviderRefusesAnObjectThatIsNoConnectionPointContainer()
		{
			// Activator wraps the constructor's exception in TargetInvocationException. The test
			// requires the inner exception to be an InvalidCastException when the provider is
			// built over a plain object.
			TargetInvocationException exception = Assert.Throws<TargetInvocationException>(() => Activator.CreateInstance(EventProviderType, new object()));
			Assert.IsType<InvalidCastException>(exception.InnerException);
		}
	}
}
