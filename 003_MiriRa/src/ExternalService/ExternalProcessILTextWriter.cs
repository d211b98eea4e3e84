/*
 * Writes an external process definition as indented, keyword-delimited text through the base
 * writer's WriteLine, Write and indent methods. Each section has a start method that raises the
 * shared indent and an end method that lowers it, and the inputs and outputs sections nest inside
 * the block opened by WriteExternalProcessStart and closed by WriteExternalProcessEnd. The indent
 * level held by the base class is the only state these methods share, so an unmatched start or end
 * call shifts every later line. Each method logs a failure with a short context message and
 * rethrows it.
 */
namespace MiriRa.ExternalService
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Renravel.Common;
    using Renravel.Common.Utility;
    using MiriRa.BoundedContext;
    using MiriRa.Common;
    using MiriRa.Translation;
    using MiriRa.TypeDefinition;

    /// <summary>Text writer that can be used to create IL for external process definitions.</summary>
    public class ExternalProcessILTextWriter : ILTextWriter
    {
        /// <summary>Creates a new instance of the <see cref="ExternalProcessILTextWriter"/> class using the specified inner text writer.</summary>
        /// <param name="innerWriter">Inner text writer to write to.</param>
        /// <param name="operatingContext">Active operating context.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ExternalProcessILTextWriter(TextWriter innerWriter, IOperatingContext operatingContext) : base(innerWriter, operatingContext) { }

        #region External Process
        /// <summary>Writes out IL to start an External Process.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void WriteExternalProcessStart(string processNamespace, string processName)
        {
            try
            {
                // Only processName is guarded; processNamespace is written into the line as given.
                Guard.EmptyArgument(processName, nameof(processName));

                // Write the external process statement
                WriteLine("ExternalProcess {0}.{1}", processNamespace, processName);
                // This indent stays in effect for everything written inside the process block
                // until WriteExternalProcessEnd lowers it.
                IncreaseIndent();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing process start IL for external process [{0}]", processName);
                // A bare throw rethrows the original exception with its stack trace after logging.
                throw;
            }
        }
        #endregion

        #region Uses Statements
        /// <summary>Writes out Uses statements based on the supplied reference tracker.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void WriteUsesStatements(IEnumerable<INamespaceProvider> referenceTracker, IOperatingContext operatingContext)
        {
            try
            {
                WriteLine();
                // CurrentIndent is passed in so the generated uses block lines up with the current
                // nesting level, and it is emitted with Write, so any trailing newline must come
                // from the generated text.
                Write(GenerateUsesStatements(referenceTracker, CurrentIndent, operatingContext));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing uses statements");
                throw;
            }
        }
        #endregion

        #region Process Call And Description
        /// <summary>Writes out IL for external process definition.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void WriteExternalProcessMethodCall(IExternalProcessDefinition externalProcessDefinition)
        {
            try
            {
                WriteLine();
                // The three external names are joined with dots inside quotes, so namespace Ns,
                // class Cls and method Run give the line ProcessName = "Ns.Cls.Run".
                WriteLine("ProcessName = \"{0}.{1}.{2}\"", externalProcessDefinition.ExternalNamespace, externalProcessDefinition.ExternalClassName, externalProcessDefinition.ExternalMethodName);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing method call IL for external process");
                throw;
            }
        }
        #endregion

        #region Path End
        /// <summary>Writes out IL signifying the end of the external process.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void WriteExternalProcessEnd()
        {
            try
            {
                // The indent is lowered first so that EndExternalProcess lines up with the
                // ExternalProcess line written by the start method.
                DecreaseIndent();
                WriteLine();
                WriteLine("EndExternalProcess");
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing external process end IL");
                throw;
            }
        }
        #endregion

        #region External Process Inputs
        /// <summary>Writes out IL for external process inputs section start.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void WriteExternalProcessInputsStart()
        {
            try
            {
                WriteLine();
                WriteLine("ExternalProcessInputs");
                // The indent is raised before the blank line, so this section's parameter lines
                // start one level deeper than the ExternalProcessInputs keyword.
                IncreaseIndent();
                WriteLine();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing external process inputs start IL ");
                throw;
            }
        }

        /// <summary>Writes out IL for external process inputs section end.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void WriteExternalProcessInputsEnd()
        {
            try
            {
                WriteLine();
                // The blank line is written at the inner level, and then the indent drops so that
                // EndExternalProcessInputs aligns with its start keyword.
                DecreaseIndent();
                WriteLine("EndExternalProcessInputs");
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing external process inputs end IL ");
                throw;
            }
        }
        #endregion

        #region External Process Outputs
        /// <summary>Writes out IL for external process output section start.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void WriteExternalProcessOutputsStart()
        {
            try
            {
                WriteLine();
                WriteLine("ExternalProcessOutputs");
                // Unlike the inputs section, this blank line is written before the indent is
                // raised.
                WriteLine();
                IncreaseIndent();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing external process outputs start IL ");
                throw;
            }
        }

        /// <summary>Writes out IL for external process output section end.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void WriteExternalProcessOutputsEnd()
        {

            try
            {
                // The indent drops before anything is written, so that both the blank line and
                // EndExternalProcessOutputs sit at the level of ExternalProcessOutputs.
                DecreaseIndent();
                WriteLine();
                WriteLine("EndExternalProcessOutputs");
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing external process outputs end IL ");
                throw;
            }

        }
        #endregion

        #region Parameter Definition
        /// <summary>Writes the definition of an parameter.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void WriteParameterDefinition(ExternalProcessParameter parameter)
        {
            try
            {
                // Only the inner type's bare name is taken here; the list or nullable wrapper is
                // added back below.
                string dataType = parameter.DataType.InnerTypeDefinition.Name;
                // When no contract type is set, the contract side reuses the data type name.
                string contractType = parameter.ContractType.IsEmpty() ? dataType : parameter.ContractType;

                // The list check comes first, so a list type gets the List<...> form and never the
                // ? suffix.
                if (parameter.DataType.IsList())
                {
                    dataType = string.Format("List<{0}>", dataType);
                    contractType = string.Format("List<{0}>", contractType);
                }
                else if (parameter.DataType.IsNullableWrapper())
                {
                    // For example, a nullable wrapper with inner type Int32 and contract type int
                    // gives Int32? and int?.
                    contractType = contractType + "?";
                    dataType = dataType + "?";
                }

                // When no contract name is set, the parameter's own name is used on both sides of
                // MapsTo.
                var contractName = parameter.ContractName.IsEmpty() ? parameter.Name : parameter.ContractName;
                
                // A list of Int32 named Ids with no contract values writes List<Int32> Ids MapsTo
                // List<Int32> Ids.
                WriteLine("{0} {1} MapsTo {2} {3}", dataType, parameter.Name, contractType, contractName);
            }
            catch (Exception ex)
            {
                // The null-conditional access keeps the logging call from throwing when the
                // parameter itself is null.
                ExceptionLogger.LogException(ex, "writing parameter [{0}]", parameter?.Name ?? string.Empty);
                throw;
            }
        }
        #endregion
    }
}
