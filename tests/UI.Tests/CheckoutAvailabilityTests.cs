/*
 * Checks which version control statuses let a model be checked out, without real services or a
 * constructed view model. A proxy answers every interface member through one function, and a
 * locator returns one service for any request. IsAvailableForCheckout installs both in the
 * process-wide ServiceLocator, then runs the editor's check on an object whose constructors never
 * ran.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using CommonServiceLocator;
using MiriRa.Common;
using MiriRa.Project;
using Renravel.Common.ServiceLocation;
using Renravel.Dal.Interface;
using Renravel.UI.Common.UserControls;
using Xunit;

namespace UI.Tests
{
    /// <summary>Test double for an interface: the given answer serves every member, and GetHashCode gives 0 so the double can key a dictionary.</summary>
    internal class InterfaceProxy<T> : RealProxy
    {
        /// <summary>
        /// Called for every intercepted member except GetHashCode; its result becomes that member's
        /// return value.
        /// </summary>
        private readonly Func<IMethodCallMessage, object> _answer;

        private InterfaceProxy(Func<IMethodCallMessage, object> answer) : base(typeof(T)) { _answer = answer; }

        public static T Create(Func<IMethodCallMessage, object> answer) => (T)new InterfaceProxy<T>(answer).GetTransparentProxy();

        public override IMessage Invoke(IMessage message)
        {
            var call = (IMethodCallMessage)message;
            // No out arguments are passed back, and the caller's logical call context is carried
            // over.
            return new ReturnMessage(call.MethodName == "GetHashCode" ? 0 : _answer(call), null, 0, call.LogicalCallContext, call);
        }
    }

    internal class SingleServiceLocator : ServiceLocatorImplBase
    {
        private readonly object _service;

        public SingleServiceLocator(object service) { _service = service; }

        /// <summary>
        /// The type and key are ignored: any request gets back the one service.
        /// </summary>
        protected override object DoGetInstance(Type serviceType, string key) => _service;

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => new[] { _service };
    }

    internal class CheckoutViewModel : ModelEditorComponentViewModel<IModelDefinition>
    {
        private CheckoutViewModel() : base(null) { }

        protected override void SynchronizeData() { }

        /// <summary>Asks the editor's check with one model whose version control status is the given one.</summary>
        public static bool IsAvailableForCheckout(VersionControlStatus status)
        {
            // Every member of the model returns null, because only its identity matters, as a
            // dictionary key.
            var model = InterfaceProxy<IModelDefinition>.Create(call => null);
            // Any member the editor calls on the location service returns a dictionary from the
            // model to the status. The zero hash code lets the proxy serve as that key.
            var locationService = InterfaceProxy<IProjectLocationService>.Create(call => new Dictionary<IEditableComponent, VersionControlStatus> { { model, status } });
            ServiceLocator.SetLocatorProvider(() => new SingleServiceLocator(locationService));
            ServiceFactory.Current = null;
            // Skips every constructor, the private one included, so base(null) is never run.
            var viewModel = (CheckoutViewModel)FormatterServices.GetUninitializedObject(typeof(CheckoutViewModel));
            return viewModel.AreAllModelsAvailableForCheckout(new List<IModelDefinition> { model });
        }
    }

    public class CheckoutAvailabilityTests
    {
        [Fact]
        public void ModelsLockedByAnotherUserAreNotAvailableForCheckout()
        {
            Assert.True(CheckoutViewModel.IsAvailableForCheckout(VersionControlStatus.Available));
            Assert.True(CheckoutViewModel.IsAvailableForCheckout(VersionControlStatus.CheckedOutToCurrentUser));
            Assert.False(CheckoutViewModel.IsAvailableForCheckout(VersionControlStatus.Unavailable));
            // A flag combination that includes Unavailable is expected to block checkout as well.
            Assert.False(CheckoutViewModel.IsAvailableForCheckout(VersionControlStatus.Unavailable | VersionControlStatus.LaterVersionExists));
        }
    }
}
