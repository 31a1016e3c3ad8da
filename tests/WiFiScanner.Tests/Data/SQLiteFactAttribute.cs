using System.Runtime.InteropServices;
using Xunit;

namespace WiFiScanner.Tests.Data
{
    /// <summary>
    /// A test that needs SQLite's native library, which is served for x86-64 only: skipped elsewhere.
    /// </summary>
    public sealed class SQLiteFactAttribute : FactAttribute
    {
        public SQLiteFactAttribute()
        {
            if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
            {
                Skip = "SQLite.Interop.dll is only available for x86-64";
            }
        }
    }
}
