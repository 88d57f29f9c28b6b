/*
 * PostSharp aspect that logs through log4net. OnEntry writes a debug line with the method and its
 * JSON arguments. OnException logs that line plus the exception chain as an error and sets
 * FlowBehavior.Continue, so the exception is not rethrown.
 */
using System;
using log4net;
using PostSharp.Aspects;
using ClasseBiblioteca.Extensions;

namespace ClasseBiblioteca.Handlers
{
    [Serializable]
    public class HandleMethodBoundaryAspect:OnMethodBoundaryAspect
    {
       /// <summary>
       /// The logger is named after the declaring class, HandleMethodBoundaryAspect.
       /// </summary>
       [NonSerialized]
        private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);

        public override void OnException(MethodExecutionArgs args)
        {
            args.FlowBehavior = FlowBehavior.Continue;
            if (_logger.IsErrorEnabled || _logger.IsFatalEnabled)
                _logger.Error(args.GetLogFrom());
        }

        public override void OnEntry(MethodExecutionArgs args)
        {
            if (_logger.IsDebugEnabled)
                _logger.Debug(args.GetLogFrom());
        }
    }
}
