using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Unity.ObjectBuilder;

namespace VBECS.Domain.UnityLog4NetExtension
{
    public class Log4NetExtension : UnityContainerExtension
    {
        protected override void Initialize()
        {
            Context.Strategies.AddNew<CreationStackTrackerStrategy>(UnityBuildStage.TypeMapping);
            Context.Strategies.AddNew<Log4NetStrategy>(UnityBuildStage.TypeMapping);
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

        public IEnumerable<T> Items => _list.ToArray();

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

    public class CreationStackTrackerPolicy : ICreationStackTrackerPolicy
    {
        private readonly PeekableStack<Type> typeStack = new PeekableStack<Type>();

        public PeekableStack<Type> TypeStack { get { return typeStack; } }
    }

    public class CreationStackTrackerStrategy : BuilderStrategy
    {
        public override void PostBuildUp(IBuilderContext context)
        {
            ICreationStackTrackerPolicy creationStackTrackerPolicy = context.Policies.Get<ICreationStackTrackerPolicy>();
            if (creationStackTrackerPolicy.TypeStack.Count > 0)
            {
                creationStackTrackerPolicy.TypeStack.Pop();
            }

            base.PostBuildUp(context);
        }

        public override void PreBuildUp(IBuilderContext context)
        {
            ICreationStackTrackerPolicy creationStackTrackerPolicy = context.Policies.Get<ICreationStackTrackerPolicy>();
            if (creationStackTrackerPolicy == null)
            {
                context.Policies.Set<ICreationStackTrackerPolicy>(new CreationStackTrackerPolicy());
                creationStackTrackerPolicy = context.Policies.Get<ICreationStackTrackerPolicy>();
            }

            creationStackTrackerPolicy.TypeStack.Push(context.BuildKey.Type);
            base.PreBuildUp(context);
        }

        private object ReportStack(PeekableStack<Type> typeStack)
        {
            return string.Join(", ", typeStack.Items.Select(s => s.Name));
        }
    }
}
