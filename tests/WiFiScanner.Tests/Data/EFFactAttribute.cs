using System;
using System.Runtime.InteropServices;
using Xunit;

namespace WiFiScanner.Tests.Data
{
    /// <summary>
    /// A test through the program's EF contexts. It needs SQLite's native library (served for x86-64
    /// only) and a runtime that can load the program's WPF types: under Mono, EF's model building
    /// enumerates the program assembly's types, which fails on the WPF ones, so it is skipped there.
    /// </summary>
    public sealed class EFFactAttribute : FactAttribute
    {
        public EFFactAttribute()
        {
            if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
            {
                Skip = "SQLite.Interop.dll is only available for x86-64";
            }
            else if (Type.GetType("Mono.Runtime") != null)
            {
                Skip = "EF cannot build a model from the program assembly under Mono (its WPF types do not load)";
            }
        }
    }
}
