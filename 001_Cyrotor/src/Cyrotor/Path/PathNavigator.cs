/*
 * Walks a tree of IPathCompliant nodes along a Path of tokens and reports each node where the
 * whole path matches. Traverse, Exists, FindFirst and Count all reach the recursive Traverse,
 * which handles one token at a time. Tag tokens match a node and then step into its children, an
 * empty token searches the node and all of its descendants, and parent, first-parent and root
 * tokens climb upwards. Each match goes through Found, which stores the node, increments a shared
 * count and asks the found callback whether to stop. The semantics field decides which
 * ModifierForward flags block moves up or down.
 */
#define ENABLE_DIAGNOSTICS

using System;

namespace Cyrotor.Path
{
    public class PathNavigator<T> where T : IPathCompliant<T>
    {
        /// <summary>
        /// Continue keeps the search going; Break is handed straight back up through every pending
        /// recursive call and child loop, which ends the whole walk.
        /// </summary>
        public enum Result
        {
            Continue,
            Break
        }

        /// <summary>
        /// Picks which ModifierForward checks in the CanMove methods apply.
        /// </summary>
        private PathNavigatorSemantic semantics;

        /// <summary>
        /// Receives each matched node and the token index it matched at. When this is set, its
        /// answer replaces the breakOnFirstHit rule in Found. It may be null.
        /// </summary>
        private Func<T, int, Result> foundFunction;

        /// <summary>
        /// Optional; runs with the node and the token index just before that node's children are
        /// visited.
        /// </summary>
        private Action<T, int> beforeMoveToChildrenFunction;

        /// <summary>
        /// Optional; runs just before a parent, first-parent or root token climbs from the node. In
        /// the parent and first-parent cases it runs even when the node has no parent.
        /// </summary>
        private Action<T, int> beforeMoveToParentFunction;

        private readonly T defaultResult = default(T);

        public PathNavigator(Func<T, int, Result> foundFunction, PathNavigatorSemantic semantics)
        {
            this.foundFunction = foundFunction;
            this.semantics = semantics;
        }

        public PathNavigator(Func<T, int, Result> foundFunction, Action<T, int> beforeMoveToChildrenFunction, Action<T, int> beforeMoveToParentFunction, PathNavigatorSemantic semantics)
        {
            this.foundFunction = foundFunction;
            this.beforeMoveToChildrenFunction = beforeMoveToChildrenFunction;
            this.beforeMoveToParentFunction = beforeMoveToParentFunction;
            this.semantics = semantics;
        }

        /// <summary>
        /// Runs the walk only for its side effects: matches reach the caller through the callbacks,
        /// and the count and the last result are discarded.
        /// </summary>
        public void Traverse(T current, Path<T> path, int index)
        {
            int count = 0;
            T result = this.defaultResult;
            this.Traverse(path, current, index, false, ref result, ref count);
        }

        /// <summary>
        /// Reports a hit when FindFirst returns something other than null, with default(T) passed
        /// as the fallback.
        /// </summary>
        public bool Exists(T current, Path<T> path, int index)
        {
            return (this.FindFirst(current, path, index, this.defaultResult) != null);
        }

        /// <summary>
        /// The result argument comes back unchanged when nothing matches. Without a found callback,
        /// the first hit breaks the walk, so the result is the first match in depth-first order.
        /// With a callback, the walk goes on until the callback returns Break, and the last match
        /// seen is returned.
        /// </summary>
        public T FindFirst(T current, Path<T> path, int index, T result)
        {
            int count = 0;
            this.Traverse(path, current, index, true, ref result, ref count);
            return result;
        }

        /// <summary>
        /// Counts every match; a found callback that returns Break ends the count early.
        /// </summary>
        public int Count(T current, Path<T> path, int index)
        {
            int count = 0;
            T result = this.defaultResult;
            this.Traverse(path, current, index, false, ref result, ref count);
            return count;
        }

        /// <summary>
        /// Matches token pathIndex against current and recurses, sharing result and count by ref
        /// across every call of one walk. Tokens are tested in this order: parent, first-parent,
        /// root, empty, then ordinary tags. A token holding a navigation handle is therefore never
        /// read as a tag list.
        /// </summary>
        protected virtual Result Traverse(Path<T> path, T current, int pathIndex, bool breakOnFirstHit, ref T result, ref int count)
        {
            int internalLength = path.InternalLength;
            // A path made of a single empty token matches the start node itself, reported at index
            // 0.
            if (internalLength == 1 && path.Internaltokens[0].InternalLength == 0)
            {
                return this.Found(current, 0, breakOnFirstHit, ref count, out result);
            }
            else if (pathIndex >= internalLength)
            {
                return Result.Continue;
            }
            else if (path.Internaltokens[pathIndex].Contains(Path<T>.ParentHandle))
            {
                // Parent token: the match moves to current.Parent, and the next token is applied
                // there.
                if (false == CanMoveToParent(current))
                {
                    return Result.Continue;
                }

                pathIndex++;
                if (null != this.beforeMoveToParentFunction)
                {
                    this.beforeMoveToParentFunction(current, pathIndex);
                }
                if (null != current.Parent)
                {
                    if (pathIndex == internalLength)
                    {
                        // Parent is the last token, so the parent itself is the hit, reported at
                        // the parent token's own index.
                        return this.Found(current.Parent, pathIndex - 1, breakOnFirstHit, ref count, out result);
                    }
                    return this.Traverse(path, current.Parent, pathIndex, breakOnFirstHit, ref result, ref count);
                }
                else
                {
                    return Result.Continue;
                }
            }
            else if (path.Internaltokens[pathIndex].Contains(Path<T>.FirstParentHandle))
            {
                // First-parent token: tests current and then each ancestor until one satisfies the
                // next token. As the last token, it reports current.
                if (pathIndex == (internalLength - 1))
                {
                    return this.Found(current, pathIndex, breakOnFirstHit, ref count, out result);
                }

                // Current satisfies the next token, so the climb stops and the walk goes on from
                // current at that token.
                if (path.ValidateTagsAt(current.Tags, pathIndex + 1))
                {
                    pathIndex++;
                    return this.Traverse(path, current, pathIndex, breakOnFirstHit, ref result, ref count);
                }

                if (CanMoveToParent(current))
                {
                    if (null != this.beforeMoveToParentFunction)
                    {
                        this.beforeMoveToParentFunction(current, pathIndex);
                    }
                    if (null != current.Parent)
                    {
                        // The index is kept so the next ancestor is tested; past the root the
                        // branch ends with Continue.
                        return this.Traverse(path, current.Parent, pathIndex, breakOnFirstHit, ref result, ref count);
                    }
                }
                return Result.Continue;
            }
            else if (path.Internaltokens[pathIndex].Contains(Path<T>.RootHandle))
            {
                // Root token: a node with no parent is the root; any other node climbs and keeps
                // the same index.
                if (null == current.Parent)
                {
                    if (pathIndex == (internalLength - 1))
                    {
                        return this.Found(current, pathIndex, breakOnFirstHit, ref count, out result);
                    }
                    pathIndex++;
                    return this.Traverse(path, current, pathIndex, breakOnFirstHit, ref result, ref count);
                }
                else
                {
                    if (CanMoveToParent(current))
                    {
                        if (null != this.beforeMoveToParentFunction)
                        {
                            this.beforeMoveToParentFunction(current, pathIndex);
                        }
                        if (null != current.Parent)
                        {
                            return this.Traverse(path, current.Parent, pathIndex, breakOnFirstHit, ref result, ref count);
                        }
                    }

                    return Result.Continue;
                }
            }
            else if (path.Internaltokens[pathIndex].InternalLength == 0)
            {
                // Empty token acts as a descendant wildcard. Each allowed child is searched with
                // the same token, so every depth is reached. Current itself is then tried against
                // the rest of the path, which lets the wildcard match zero levels.
                if (CanMoveToChildren(current))
                {
                    if (null != this.beforeMoveToChildrenFunction)
                    {
                        this.beforeMoveToChildrenFunction(current, pathIndex);
                    }
                    for (int i = 0, count2 = current.Children.Count; i < count2; i++)
                    {
                        T child = current.Children[i];

                        if (CanMoveToChild(child) == false)
                        {
                            continue;
                        }

                        if (this.Traverse(path, child, pathIndex, breakOnFirstHit, ref result, ref count) == Result.Break)
                            return Result.Break;
                    }
                }

                // As the last token, every node the wildcard reaches is a hit, with children
                // reported before their parent.
                if (pathIndex == (internalLength - 1))
                {
                    return this.Found(current, pathIndex, breakOnFirstHit, ref count, out result);
                }

                pathIndex++;
                return this.Traverse(path, current, pathIndex, breakOnFirstHit, ref result, ref count);
            }
            else if (path.ValidateTagsAt(current.Tags, pathIndex))
            {
                if (pathIndex == (internalLength - 1))
                {
                    return this.Found(current, pathIndex, breakOnFirstHit, ref count, out result);
                }

                pathIndex++;
                // A navigation token that comes next is applied to the matched node itself rather
                // than to its children.
                if (path.Internaltokens[pathIndex].Contains(Path<T>.ParentHandle) || path.Internaltokens[pathIndex].Contains(Path<T>.FirstParentHandle) || path.Internaltokens[pathIndex].Contains(Path<T>.RootHandle))
                {
                    return this.Traverse(path, current, pathIndex, breakOnFirstHit, ref result, ref count);
                }

                // Otherwise the next token is matched against each allowed child. When a node's
                // children are blocked, the walk falls through to Continue.
                if (CanMoveToChildren(current))
                {
                    if (null != this.beforeMoveToChildrenFunction)
                    {
                        this.beforeMoveToChildrenFunction(current, pathIndex);
                    }
                    for (int i = 0, count2 = current.Children.Count; i < count2; i++)
                    {
                        T child = current.Children[i];

                        if (CanMoveToChild(child) == false)
                        {
                            continue;
                        }

                        if (Traverse(path, child, pathIndex, breakOnFirstHit, ref result, ref count) == Result.Break)
                            return Result.Break;
                    }
                    return Result.Continue;
                }
            }
            return Result.Continue;
        }

        /// <summary>
        /// Every hit passes through here. Result is overwritten and count incremented before the
        /// callback runs, so a hit counts even when the callback returns Break.
        /// </summary>
        protected virtual Result Found(T current, int pathIndex, bool breakOnFirstHit, ref int count, out T result)
        {
            result = current;
            count++;
            if (null != this.foundFunction)
            {
                return this.foundFunction(current, pathIndex);
            }
            if (breakOnFirstHit)
            {
                return Result.Break;
            }
            return Result.Continue;
        }

        /// <summary>
        /// Under WriteModifier, a ChildrenOnly node blocks climbing to its parent.
        /// </summary>
        private bool CanMoveToParent(T current)
        {
            if (semantics == PathNavigatorSemantic.WriteModifier && current.ModifierForward == ModifierForwardType.ChildrenOnly)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Under WriteModifier, a ParentOnly node's children are not visited.
        /// </summary>
        private bool CanMoveToChildren(T current)
        {
            if (semantics == PathNavigatorSemantic.WriteModifier && current.ModifierForward == ModifierForwardType.ParentOnly)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Per-child check used in both child loops: ReadRule skips ChildrenOnly children, and
        /// WriteModifier skips ParentOnly ones.
        /// </summary>
        private bool CanMoveToChild(T child)
        {
            if (semantics == PathNavigatorSemantic.ReadRule && child.ModifierForward == ModifierForwardType.ChildrenOnly)
            {
                return false;
            }

            if (semantics == PathNavigatorSemantic.WriteModifier && child.ModifierForward == ModifierForwardType.ParentOnly)
            {
                return false;
            }

            return true;
        }
    }
}
