using System;

namespace logger
{
    /// <summary>
    /// Exception au message formaté, portant sa cause
    /// </summary>
    public class LException : Exception
    {
        public LException(Exception inner, string format, params object[] args)
            : base(args == null || args.Length == 0 ? format : string.Format(format, args), inner)
        {
        }
    }
}
