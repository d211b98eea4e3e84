/*
 * Generic tree in which each node holds a value, a parent link and an ordered child list. Trees
 * are built top-down with AddChild, which sets the new node's parent, or in one pass by
 * GrowForest, which links a flat list into root nodes through a parent-selector function. The
 * traversals recurse through children in insertion order, handing each value to a callback along
 * with up to two extra arguments.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace VelroLor.Framework.DataStructures
{
	public class TreeNode<T>
	{
		private readonly List<TreeNode<T>> _children;

		public T Value { get; private set; }
		public TreeNode<T> Parent { get; private set; }
		public ReadOnlyCollection<TreeNode<T>> Children => _children.AsReadOnly();

		public TreeNode(T value)
		{
			Value = value;
			_children = new List<TreeNode<T>>();
		}

		public TreeNode<T> AddChild(T value)
		{
			var node = new TreeNode<T>(value) { Parent = this };
			_children.Add(node);
			return node;
		}

		public List<TreeNode<T>> AddChildren(IEnumerable<T> values)
		{
			// ToList forces the lazy Select, so every child is added before this returns.
			return values.Select(AddChild).ToList();
		}

		public List<TreeNode<T>> AddChildren(params T[] values)
		{
			return values.Select(AddChild).ToList();
		}

		public bool RemoveChild(TreeNode<T> node)
		{
			// Only this node's child list changes; the removed node keeps its Parent reference.
			return _children.Remove(node);
		}

		public void TraversePreOrder(Action<T> action)
		{
			action(Value);
			foreach(var child in _children)
			{
				child.TraversePreOrder(action);
			}
		}

		public void TraversePreOrder<TArg1>(Action<T, TArg1> action, TArg1 arg1)
		{
			action(Value, arg1);
			foreach(var child in _children)
			{
				child.TraversePreOrder(action, arg1);
			}
		}

		public void TraversePreOrder<TArg1, TArg2>(Action<T, TArg1, TArg2> action, TArg1 arg1, TArg2 arg2)
		{
			action(Value, arg1, arg2);
			foreach(var child in _children)
			{
				child.TraversePreOrder(action, arg1, arg2);
			}
		}

		public void TraversePostOrder(Action<T> action)
		{
			foreach(var child in _children)
			{
				child.TraversePostOrder(action);
			}
			action(Value);
		}

		public void TraversePostOrder<TArg1>(Action<T, TArg1> action, TArg1 arg1)
		{
			foreach(var child in _children)
			{
				child.TraversePostOrder(action, arg1);
			}
			action(Value, arg1);
		}

		public void TraversePostOrder<TArg1, TArg2>(Action<T, TArg1, TArg2> action, TArg1 arg1, TArg2 arg2)
		{
			foreach (var child in _children)
			{
				child.TraversePostOrder(action, arg1, arg2);
			}
			action(Value, arg1, arg2);
		}

		public IEnumerable<T> Flatten()
		{
			// Union drops repeated values, so a value held by several nodes appears once, at its
			// first pre-order position.
			return new[] { Value }.Union(_children.SelectMany(childNode => childNode.Flatten()));
		}

		public static IList<TreeNode<T>> GrowForest(IList<T> items, Func<T, T> parentSelector, T nullParent)
		{
			var forest = new List<TreeNode<T>>();
			var nodes = new List<TreeNode<T>>();
			foreach (var item in items)
			{
				var parent = parentSelector(item);
				if (Equals(parent, nullParent))
				{
					var node = GetTreeNode(item, nodes);
					// Roots enter the forest in the order they appear in items.
					forest.Add(node);
				}
				else
				{
					// The parent is looked up among items by Equals; an absent parent fails the
					// integrity check, and SingleOrDefault throws if several items match.
					var target = items.SingleOrDefault(targetItem => targetItem.Equals(parent));
					if (Equals(target, default(T)))
					{
						throw new ApplicationException("Integrity check failed.");
					}
					// GetTreeNode reuses the node already made for an equal value, so items may
					// come in any order: with A a root, B under A and C under B, listed as C, B,
					// A, item C creates nodes C and B, item B reuses B and creates A, and item A
					// adds that same A node as the only root.
					var node = GetTreeNode(item, nodes);
					node.Parent = GetTreeNode(target, nodes);
					node.Parent._children.Add(node);
				}
			}
			return forest;
		}

		private static TreeNode<T> GetTreeNode(T item, ICollection<TreeNode<T>> nodes)
		{
			var node = nodes.SingleOrDefault(targetNode => targetNode.Value.Equals(item));
			if (node == null)
			{
				node = new TreeNode<T>(item);
				nodes.Add(node);
			}
			return node;
		}
	}
}
