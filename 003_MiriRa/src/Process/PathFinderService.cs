using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using MiriRa.Process;

namespace MiriRa.Process
{
	/// <summary>
	/// Stateless facade: each call builds a fresh collector, so concurrent calls share no traversal
	/// state.
	/// </summary>
	public class PathFinderService : IPathFinderService
	{
		/// <summary>
		///     The current instance of <see cref="IPathFinderService" /> registered via the service provider
		/// </summary>
		/// <exception cref="ServiceNotFoundException">
		///     If an instance of <see cref="IPathFinderService" />
		///     could not be resolved from the service provider
		/// </exception>
		public static IPathFinderService Current
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			[DebuggerStepThrough]
			get { return ServiceFactory.Current.Create<IPathFinderService>(); }
		}

		/// <summary>
		/// Processes the given diagram model and gets all execution paths available through <see cref="ProcessNodePath"/>
		/// </summary>
		/// <param name="diagramModel">The diagram model to process</param>
		/// <returns>A collection of node sequences</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ProcessNodePathCollection Process(IProcessDiagramModel diagramModel)
		{
			try
			{
				// A null start node means paths are collected from the diagram's own starting
				// points rather than from a chosen node.
				return Process(diagramModel, null);
			}
			catch (Exception e)
			{
				// The process definition is read inside ExceptionLogger.Try so a null diagram
				// model or context cannot raise a second exception that hides the original one.
				var processDefinition = ExceptionLogger.Try(() => diagramModel.DiagramContext.ProcessDefinition);
				e.LogException("finding node paths for diagram for process [{0}]", processDefinition);
				throw;
			}
		}

		/// <summary>
		/// Processes the given diagram model and gets all execution paths available through <see cref="ProcessNodePath"/> starting with the
		/// node matching the given <see cref="IdentifierProvider.Id"/>
		/// </summary>
		/// <param name="diagramModel">The diagram model to process</param>
		/// <returns>A collection of node sequences</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ProcessNodePathCollection Process(IProcessDiagramModel diagramModel, IProcessNode startNode)
		{
			try
			{
				// Only the diagram model is required; startNode may be null.
				Guard.NullArgument(diagramModel);

				var collector = new ProcessDiagramPathCollector();
				return collector.CollectPaths(diagramModel, startNode);
			}
			catch (Exception e)
			{
				var processDefinition = ExceptionLogger.Try(() => diagramModel.DiagramContext.ProcessDefinition);
				var message = $"finding node paths for diagram for process [{processDefinition}] starting with node [{startNode}]";
				// The failure is logged with the process and start node for context, then rethrown
				// with its stack trace preserved.
				e.LogException(message);
				throw;
			}
		}
	}
}
