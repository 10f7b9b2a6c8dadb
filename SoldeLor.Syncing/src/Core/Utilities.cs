using System;
using IO.Path;

namespace SoldeLor.Utilities
{
    public static class ExceptionEx
    {
        /// <summary>
        /// True when the exception or one of its inner exceptions (also inside an
        /// AggregateException) is a T; found is that exception.
        /// </summary>
        public static bool HasInnerExceptionOfType<T>(this Exception exception, out Exception found) where T : Exception
        {
            found = null;
            if (exception == null)
                return false;
            if (exception is T)
            {
                found = exception;
                return true;
            }
            if (exception is AggregateException aggregate)
                foreach (var inner in aggregate.InnerExceptions)
                    if (inner.HasInnerExceptionOfType<T>(out found))
                        return true;
            return exception.InnerException.HasInnerExceptionOfType<T>(out found);
        }
    }

    public static class RelativePathCompare
    {
        /// <summary>
        /// Relative path in the form keys are compared in: normalized, no separators at the ends,
        /// lower case.
        /// </summary>
        public static string Trim(string path) => PathHelper.NormalizeRelativePath(path ?? "").ToLower();
    }
}

namespace SoldeLor
{
    public static class StringPathExtensions
    {
        public static string EnsurePathEndsWithDirectorySeparatorIfNotEmpty(this string path) => PathHelper.EnsurePathEndsWithDirectorySeparatorIfNotEmpty(path);

        public static string NormalizeRelativePath(this string path) => PathHelper.NormalizeRelativePath(path);
    }
}
