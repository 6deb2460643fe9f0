/*
 * Unity extension that keeps a stack of the types being built, so a log4net logger built as a
 * dependency can be named after the type receiving it. CreationStackTrackerStrategy pushes each
 * type in PreBuildUp and pops it in PostBuildUp, keeping the stack in a policy it creates on first
 * use. Log4NetStrategy, added after it in the same stage, reads that stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Builder;
using Unity.Extension;
using Unity.Strategies;

namespace VBECS.Domain.UnityLog4NetExtension
{
    public class Log4NetExtension : UnityContainerExtension
    {
        protected override void Initialize()
        {
            // Order matters here: the tracker is added first, so the type being built is already
            // on the stack when Log4NetStrategy peeks at it.
            Context.Strategies.Add(new CreationStackTrackerStrategy(), UnityBuildStage.TypeMapping);
            Context.Strategies.Add(new Log4NetStrategy(), UnityBuildStage.TypeMapping);
        }
    }
    public class PeekableStack<T>
    {
        private readonly List<T> _list;

        public PeekableStack()
        {
            _list = new List<T>();
        }

        public PeekableStack(IEnumerable<T> initialItems)
        {
            _list = new List<T>(initialItems);
        }

        public int Count { get { return _list.Count; } }

        /// <summary>
        /// Returns a copy in push order, bottom first, so later pushes do not change an earlier
        /// result.
        /// </summary>
        public IEnumerable<T> Items => _list.ToArray();

        /// <summary>
        /// Depth counts down from the top: Peek(0) is the last pushed item and Peek(1) the one
        /// below it. A depth at or beyond Count gives a negative index, and the list throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public T Peek(int depth)
        {
            int index = _list.Count - 1 - depth;
            return _list[index];
        }

        public T Pop()
        {
            int index = _list.Count - 1;
            T item = _list[index];
            _list.RemoveAt(index);
            return item;
        }

        public void Push(T obj)
        {
            _list.Add(obj);
        }
    }

    /// <summary>
    /// The types being built, innermost last
    /// </summary>
    public interface ICreationStackTrackerPolicy
    {
        PeekableStack<Type> TypeStack { get; }
    }

    public class CreationStackTrackerPolicy : ICreationStackTrackerPolicy
    {
        private readonly PeekableStack<Type> typeStack = new PeekableStack<Type>();

        public PeekableStack<Type> TypeStack { get { return typeStack; } }
    }

    public class CreationStackTrackerStrategy : BuilderStrategy
    {
        public override void PostBuildUp(ref BuilderContext context)
        {
            ICreationStackTrackerPolicy creationStackTrackerPolicy = (ICreationStackTrackerPolicy)context.Get(null, typeof(ICreationStackTrackerPolicy));
            // The guard means a post-build on an empty stack does nothing. The policy itself is
            // expected to have been created in PreBuildUp.
            if (creationStackTrackerPolicy.TypeStack.Count > 0)
            {
                creationStackTrackerPolicy.TypeStack.Pop();
            }

            base.PostBuildUp(ref context);
        }

        public override void PreBuildUp(ref BuilderContext context)
        {
            ICreationStackTrackerPolicy creationStackTrackerPolicy = (ICreationStackTrackerPolicy)context.Get(null, typeof(ICreationStackTrackerPolicy));
            if (creationStackTrackerPolicy == null)
            {
                // When no policy exists yet, one is created and read back, so the push below
                // always has a stack to use.
                context.Set(null, typeof(ICreationStackTrackerPolicy), new CreationStackTrackerPolicy());
                creationStackTrackerPolicy = (ICreationStackTrackerPolicy)context.Get(null, typeof(ICreationStackTrackerPolicy));
            }

            creationStackTrackerPolicy.TypeStack.Push(context.Type);
            base.PreBuildUp(ref context);
        }

        private object ReportStack(PeekableStack<Type> typeStack)
        {
            // Joins type names bottom first, for example "UsersService, ILog".
            return string.Join(", ", typeStack.Items.Select(s => s.Name));
        }
    }
}
