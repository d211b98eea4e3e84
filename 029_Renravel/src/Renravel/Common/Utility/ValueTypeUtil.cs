using fastJSON;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Runtime.CompilerServices;
using Binder = Microsoft.CSharp.RuntimeBinder.Binder;

namespace Renravel.Common.Utility
{
    public static class ValueTypeUtil
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryConvert<TTarget>(object value, out TTarget convertedValue)
        {
            convertedValue = default(TTarget);
            try
            {
                // Casting through dynamic binds the conversion to the runtime type of value, e.g.
                // a boxed long to int, and throws OverflowException when it does not fit.
                convertedValue = checked((TTarget)(dynamic)value);
                return true;
            }
            catch (RuntimeBinderException)
            {
                // Could not be converted the "hard" way.
            }
            catch (OverflowException)
            {
                // Could not be converted the "hard" way.
            }
            catch (InvalidCastException)
            {
                // Could not be converted the "hard" way.
            }

            return false;
        }
    }
}
