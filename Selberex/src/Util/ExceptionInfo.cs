/*
 * Records one exception with a flattened stack trace so that repeated occurrences can be grouped.
 * The constructor walks the exception chain innermost first and turns each reflected frame into a
 * StackFrameInfo with module, signature and source position. A null entry separates the frames of
 * one exception from the next. SimilarTo compares two records by exception type name and frame by
 * frame, and Again counts a further occurrence and moves LastSeen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace Selberex.Util
{
    sealed class ExceptionInfo
    {
        /// <summary>
        /// The first non-null entry, which comes from the innermost exception that has frames, or
        /// null when no exception in the chain has any. It is computed once here, so replacing
        /// StackFrames later does not change it.
        /// </summary>
        private readonly StackFrameInfo _firstStackFrame;

        private int _catchCount;
        private Exception _exception;
        private DateTime _lastSeen;
        private List<StackFrameInfo> _stackFrames;

        public ExceptionInfo(Exception exception)
        {
            _exception = exception;
            _stackFrames = new List<StackFrameInfo>();
            AddStackFrames(_stackFrames, _exception);
            foreach (var stackFrame in _stackFrames)
            {
                if (stackFrame != null)
                {
                    _firstStackFrame = stackFrame;
                    break;
                }
            }
            // Counting starts at one for this occurrence, and FirstSeen and LastSeen share the
            // same local time.
            _catchCount = 1;
            FirstSeen = _lastSeen = DateTime.Now;
        }

        public System.Exception Exception
        {
            get { return _exception; }
            set { _exception = value; }
        }

        public List<StackFrameInfo> StackFrames
        {
            get { return _stackFrames; }
            set { _stackFrames = value; }
        }

        public StackFrameInfo FirstStackFrame
        {
            get { return _firstStackFrame; }
        }

        public int CatchCount
        {
            get { return _catchCount; }
            set { _catchCount = value; }
        }

        public DateTime FirstSeen { get; set; }
        public DateTime LastSeen
        {
            get { return _lastSeen; }
            set { _lastSeen = value; }
        }

        public void Again()
        {
            _catchCount++;
            _lastSeen = DateTime.Now;
        }

        /// <summary>
        /// Recurses into InnerException before adding this exception's own frames, so the list runs
        /// innermost to outermost. For example, A wrapping B, where B has frames b1 and b2 and A
        /// has frame a1, gives [b1, b2, null, a1].
        /// </summary>
        private static void AddStackFrames(List<StackFrameInfo> stackFrames, Exception exception)
        {
            if (exception.InnerException != null)
            {
                AddStackFrames(stackFrames, exception.InnerException);
                stackFrames.Add(null);
            }

            // Passing true requests file and line data, which is present only when symbols are
            // available; otherwise the file name is null and the line is 0.
            var stackTrace = new StackTrace(exception, true);
            if (stackTrace.FrameCount > 0)
            {
                foreach (var stackFrame in stackTrace.GetFrames())
                {
                    AddStackFrame(stackFrames, stackFrame);
                }
            }
        }

        /// <summary>
        /// Builds a signature of the form return type, reflected type, dot, name, generic arguments
        /// and parameter list, e.g. System.Void Ns.Type.Run(System.String name). Constructors get
        /// no return type and other kinds of member get "? ".
        /// </summary>
        private static void AddStackFrame(List<StackFrameInfo> stackFrames, StackFrame stackFrame)
        {
            var mi = stackFrame.GetMethod();
            // Type tests tell methods from constructors; anything else gets a "?" return type in
            // the signature.
            var methodInfo = mi as System.Reflection.MethodInfo;
            var constructorInfo = mi as System.Reflection.ConstructorInfo;

            var parameters = new StringBuilder();
            foreach (var parameterInfo in mi.GetParameters())
            {
                if (parameters.Length > 0) parameters.Append(", ");
                parameters.Append(parameterInfo.ParameterType + " " + parameterInfo.Name);
            }

            // Only methods get a generic argument list; constructors cannot declare their own type
            // parameters.
            var genericArgs = new StringBuilder();
            if (methodInfo != null)
            {
                foreach (var type in mi.GetGenericArguments())
                {
                    genericArgs.Append((genericArgs.Length > 0) ? ", " : "<");
                    genericArgs.Append(type.Name);
                }
                if (genericArgs.Length > 0)
                    genericArgs.Append(">");
            }

            var stackFrameInfo = new StackFrameInfo(stackFrame.GetMethod().Module.FullyQualifiedName,
                                                    string.Format("{0}{1}.{2}{3}({4})",
                                                                  ((methodInfo != null) ? methodInfo.ReturnType.FullName + " " :
                                                                      (constructorInfo != null) ? string.Empty : "? "),
                                                                  mi.ReflectedType,
                                                                  mi.Name,
                                                                  genericArgs,
                                                                  parameters),
                                                    stackFrame.GetFileName(),
                                                    stackFrame.GetFileLineNumber(),
                                                    stackFrame.GetFileColumnNumber());

            stackFrames.Add(stackFrameInfo);
        }

        /// <summary>
        /// Two records match when their type full names, their frame counts and every position
        /// agree. Null separators must line up, and non-null frames must pass
        /// StackFrameInfo.SimilarTo. Messages and timestamps are ignored.
        /// </summary>
        public bool SimilarTo(ExceptionInfo other)
        {
            if (_exception.GetType().FullName != other._exception.GetType().FullName)
                return false;

            if (_stackFrames.Count != other._stackFrames.Count)
                return false;

            for (var i = 0; i < _stackFrames.Count; i++)
            {
                // A position where both entries are null is a matching exception boundary and
                // needs no further check.
                if (_stackFrames[i] != null || other._stackFrames[i] != null)
                {
                    if (_stackFrames[i] == null || other._stackFrames[i] == null)
                        return false;

                    if (!_stackFrames[i].SimilarTo(other._stackFrames[i]))
                        return false;
                }
            }

            return true;
        }
    }
}
