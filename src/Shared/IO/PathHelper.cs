/*
 * Tries to create or truncate the file at a path and reports success; on any exception it returns
 * false with the exception's message instead of throwing.
 */
using System;
using System.IO;

namespace Quest.Shared.IO
{
    public static class PathHelper
    {
        public static bool TryCreateFile(string path, out string error)
        {
            error = null;
            try
            {
                File.Create(path).Dispose();
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }
}
