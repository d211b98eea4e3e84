/*
 * Represents a test decision shape on the process diagram that branches on a test condition
 * variable. The node has four connection points, one per edge, but CanOriginateNewConnections
 * allows at most three outbound connections. Setting TestConditionVariable raises change
 * notifications for both the variable and DefaultNodeText, whose label is derived from it.
 */
using System;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.TypeDefinition;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process
{
	public sealed class TestDecisionNode : NestableNode, IScopedProcessNode
	{
		private IVariableDefinition _testConditionVariable;

		/// <summary>
		/// New outbound connections are allowed while 0, 1 or 2 exist; once three exist, a further
		/// one is refused even though a fourth port is free.
		/// </summary>
		public override bool CanOriginateNewConnections => OutboundConnectedNodes.Count < 3;

		public override string FriendlyName => "Test Decision";

		/// <summary>
		/// With no variable the label is "Test - Test Decision"; otherwise it uses the variable's
		/// member name with spaces added.
		/// </summary>
		public override string DefaultNodeText => $"Test - {(TestConditionVariable == null ? FriendlyName : TestConditionVariable.MemberName.AddSpaceBeforeUppercase())}";

		public IVariableDefinition TestConditionVariable
		{
			get
			{
				return _testConditionVariable;
			}

			set
			{
				// Returning early on an equal value avoids raising change notifications when
				// nothing changed.
				if (Equals(_testConditionVariable, value))
				{
					return;
				}

				_testConditionVariable = value;
				OnPropertyChanged(nameof(DefaultNodeText));
				OnPropertyChanged(nameof(TestConditionVariable));
			}
		}

		/// <summary>
		/// This constructor creates no connection points; only the context constructor calls
		/// CreateConnectionPoints.
		/// </summary>
		public TestDecisionNode()
		{
		}

		public TestDecisionNode(IProcessDiagramContext diagramContext) :
			base(diagramContext)
		{
			CreateConnectionPoints();
		}

		public override void Accept(IProcessNodeVisitor processNodeVisitor)
		{
			try
			{
				processNodeVisitor.Visit(this);
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "processing node [{0}]", this);
				throw;
			}
		}

		protected override void CreateConnectionPoints()
		{
			try
			{
				//Each DiagramConnectionPoint we add to the node adds a port, and each port enables us to connect another Diagram Connection to this node. 
				//Adding the connection points below allows us to add (4) Diagram Connections to the Decision node.
				ConnectionPoints.Add(new TestDecisionConnectionPoint(this, Edge.Top));
				ConnectionPoints.Add(new TestDecisionConnectionPoint(this, Edge.Right));
				ConnectionPoints.Add(new TestDecisionConnectionPoint(this, Edge.Bottom));
				ConnectionPoints.Add(new TestDecisionConnectionPoint(this, Edge.Left));
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "creating default connection points");
				throw;
			}
		}
	}
}
