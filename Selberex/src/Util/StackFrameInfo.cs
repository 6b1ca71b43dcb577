namespace Selberex.Util
{
    /// <summary>
    /// One frame of a caught exception's stack: the module and method signature it ran in, and
    /// the source position when debug symbols were present.
    /// </summary>
    sealed class StackFrameInfo
    {
        private readonly string _module;
        private readonly string _method;
        private readonly string _fileName;
        private readonly int _line;
        private readonly int _column;

        public StackFrameInfo(string module, string method, string fileName, int line, int column)
        {
            _module = module;
            _method = method;
            _fileName = fileName;
            _line = line;
            _column = column;
        }

        /// <summary>
        /// Frames are similar when they ran in the same method of the same module; the line may
        /// differ.
        /// </summary>
        public bool SimilarTo(StackFrameInfo other)
        {
            return _module == other._module && _method == other._method;
        }

        public override string ToString()
        {
            return string.Format("{0} in {1}:{2}:{3} ({4})", _method, _fileName, _line, _column, _module);
        }
    }
}
