// Stand-in for PostSharp's aspect types: only the members ClasseBiblioteca calls. It weaves nothing:
// an aspect's OnEntry / OnException run only when a caller invokes them with a MethodExecutionArgs.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace PostSharp.Aspects
{
    public enum FlowBehavior
    {
        Default,
        Continue
    }

    public class MethodExecutionArgs
    {
        public MethodExecutionArgs(MethodBase method, IList<object> arguments)
        {
            Method = method;
            Arguments = arguments;
        }

        public IList<object> Arguments { get; private set; }
        public MethodBase Method { get; private set; }
        public Exception Exception { get; set; }
        public FlowBehavior FlowBehavior { get; set; }
    }

    [Serializable]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = true)]
    public abstract class OnMethodBoundaryAspect : Attribute
    {
        public virtual void OnEntry(MethodExecutionArgs args) { }
        public virtual void OnException(MethodExecutionArgs args) { }
    }
}
