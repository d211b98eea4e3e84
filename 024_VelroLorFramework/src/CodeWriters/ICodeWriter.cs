/*
 * Contract for a disposable writer that writes formatted lines and raises or lowers indentation
 * through paired calls.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace VelroLor.Framework.CodeWriters
{
    [SuppressMessage("ReSharper", "UnusedMemberInSuper.Global")]
    public interface ICodeWriter : IDisposable
    {
        void BeginIndent();
        void EndIndent();
        void WriteLine(string format, params object[] arg);
    }
}
