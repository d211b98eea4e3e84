/*
 * Callback taking an assembly's file path, the Assembly object and arguments.
 */
using System;
using System.Reflection;

namespace EvneVex.Utility
{
    public delegate Object ReflectionUtilityHandler(string asmFilePath, Assembly asm, Object args);
}
