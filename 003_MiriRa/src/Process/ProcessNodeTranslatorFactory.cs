/*
 * Maps a process node to an ITranslator resolved by name from the Unity container. Each resolved
 * translator is cached by that name, so later nodes of the same type reuse the same instance.
 */
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using MiriRa.Translation;
using Unity;

namespace MiriRa.Process
{
    public class ProcessNodeTranslatorFactory : IProcessNodeTranslatorFactory
    {
        private readonly Dictionary<string, ITranslator> _translatorLookup;
        private readonly IUnityContainer _unityContainer;

        public ProcessNodeTranslatorFactory(IUnityContainer unityContainer)
        {
            _translatorLookup = new Dictionary<string, ITranslator>();
            _unityContainer = unityContainer;
        }

        public ITranslator CreateTranslator(IProcessNode processNode)
        {
            try
            {
                // Uses the short runtime type name, so a node of class Foo looks up FooTranslator.
                string lookupName = processNode.GetType().Name + "Translator";
                ITranslator translator = null;
                if (!(_translatorLookup.TryGetValue(lookupName, out translator)))
                {
                    // Resolves only when a registration with that exact name exists. Otherwise it
                    // returns null, and because null is not cached, the registrations are searched
                    // again on the next call.
                    if (_unityContainer.Registrations.Any(containerRegistration => containerRegistration.Name == lookupName))
                    {
                        translator = _unityContainer.Resolve<ITranslator>(lookupName);
                        _translatorLookup[lookupName] = translator;
                    }
                }

                return translator;
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating a translator for the node [{0}]", processNode);
                throw;
            }
        }
    }
}
