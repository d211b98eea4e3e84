/*
 * Picks an initialization strategy from a variable's type definition and initialization keyword,
 * then has that strategy write the initialization. A new strategy object is built on every call,
 * so no state carries over between translations. Errors are logged with the variable name and type
 * definition and rethrown.
 */
using System.Collections.Generic;

using Renravel.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    public class VariableInitializationContext
    {
        #region Methods

        public void Translate(
            string variableName,
            ITypeDefinition typeDefinition,
            string initializationKeyword,
            Dictionary<string, string> properties,
            string declarationPrefix,
            ProcessILTextWriter writer )
        {
            try
            {
                IVariableInitializationStrategy strategy = GetStrategy( typeDefinition, initializationKeyword );
                // The initialization keyword, not a name taken from typeDefinition, fills the
                // strategies' typeName slot, so the keyword is what appears after the equals sign
                // or after the Create prefix.
                strategy.Translate( variableName, initializationKeyword, properties, declarationPrefix, writer );
            }
            catch ( System.Exception exception )
            {
                ExceptionLogger.LogException( exception, "translating initialization for variable [{0}] of type [{1}]", variableName, typeDefinition );
                throw;
            }
        }

        private IVariableInitializationStrategy GetStrategy( ITypeDefinition typeDefinition, string initializationKeyword )
        {
            // The first matching check wins. A date type always gets the date strategy. Complex
            // mode uses the dynamic strategy only with DynamicCreateInstance and otherwise the
            // complex one. NoProperties mode uses the dynamic strategy only with DynamicCreateList
            // and otherwise the no-properties one. Next come text, secured text, currency and
            // simple types by class, and anything else falls back to complex. So a text type in
            // Complex mode gets the complex strategy.
            return typeDefinition is DateTypeDefinition
                       ? (IVariableInitializationStrategy)new DateInitializationStrategy()
                       : typeDefinition.TypeInitializationMode == TypeInitializationMode.Complex
                           ? initializationKeyword == ProcessIlKeywordProviderService.DynamicCreateInstance
                                ? new DynamicComplexTypeVariableInitializationStrategy()
                                : (IVariableInitializationStrategy)new ComplexVariableInitializationStrategy()
                           : typeDefinition.TypeInitializationMode == TypeInitializationMode.NoProperties
                               ? initializationKeyword == ProcessIlKeywordProviderService.DynamicCreateList
                                    ? new DynamicComplexTypeVariableInitializationStrategy()
                                    : (IVariableInitializationStrategy)new NoPropertiesInitializationStrategy()
                               : typeDefinition is TextTypeDefinition
                                   ? new TextInitializationStrategy()
                                   : typeDefinition is SecuredTextTypeDefinition
                                       ? new SecuredTextInitializationStrategy()
                                       : typeDefinition is CurrencyTypeDefinition
                                            ? new CurrencyInitializationStrategy()
                                            : typeDefinition is SimpleTypeDefinition
                                                ? new SimpleVariableInitializationStrategy()
                                                : new ComplexVariableInitializationStrategy();
        }

        #endregion
    }
}
