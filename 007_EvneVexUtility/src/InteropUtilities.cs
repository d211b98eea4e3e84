using System;
using System.Runtime.InteropServices;

namespace EvneVex.Utility
{
    public static class InteropUtilities
    {
        /// <summary>
        /// Determines if two objects are the exact same COM object.
        /// </summary>
        public static bool IsSameComObject(object pObject1, object pObject2)
        {
            // Zero means there is nothing to release, so finally releases only the pointers
            // actually obtained.
            IntPtr unknown1 = IntPtr.Zero;
            IntPtr unknown2 = IntPtr.Zero;

            try
            {
                if ((pObject1 == null) || (pObject2 == null))
                {
                    return false;
                }

                // COM identity rule: querying any interface of the same object for IUnknown always
                // returns the same pointer, so equal pointers mean the same object.
                unknown1 = QueryInterfaceIUnknown(pObject1);
                // If this query throws, finally still releases the first pointer.
                unknown2 = QueryInterfaceIUnknown(pObject2);

                // unknown1 and unknown2 will be pointer to the same IUnknown only
                // if pObject1 and pObject2 represent the coclass.
                return Object.Equals(unknown1, unknown2);
            }
            finally
            {
                if (unknown1 != IntPtr.Zero)
                {
                    Marshal.Release(unknown1);
                }
                if (unknown2 != IntPtr.Zero)
                {
                    Marshal.Release(unknown2);
                }
            }
        }

        /// <summary>
        /// Calls Marshal.QueryInterface asking for IUnknown on the specified object.
        /// </summary>
        public static IntPtr QueryInterfaceIUnknown(object pObject)
        {
            bool isMarshaled = false;

            IntPtr iunknown = IntPtr.Zero;

            IntPtr unknown;

            try
            {
                // An IntPtr argument is treated as an existing interface pointer and is not
                // released here. The caller keeps its reference.
                if (pObject is IntPtr)
                {
                    iunknown = (IntPtr)pObject;
                }
                else
                {
                    // Marshal to unmanaged code.
                    iunknown = Marshal.GetIUnknownForObject(pObject);

                    // So we know to release later.
                    isMarshaled = true;
                }
                Guid tmpIID = InteropUtilities.IID_IUnknown;
                // QueryInterface adds a reference to the returned pointer, which the caller must
                // Release, as IsSameComObject does.
                int hr = Marshal.QueryInterface(iunknown, ref tmpIID, out unknown);
                ThrowOnFailure(hr);
            }
            finally
            {
                // This releases only the reference added by GetIUnknownForObject; the queried
                // pointer holds its own.
                if (isMarshaled && (iunknown != IntPtr.Zero))
                {
                    Marshal.Release(iunknown);
                }
            }

            return unknown;
        }

        /// <summary>
        /// Throws an exception for the specified failure code, unless it is a failure code we wish to ignore.
        /// </summary>
        public static void ThrowOnFailure(int hr)
        {
            if (FailedHResult(hr))
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }

        /// <summary>
        /// Indicates if a specified HRESULT does not indicate success.
        /// </summary>
        public static bool FailedHResult(int hr)
        {
            // A failing HRESULT has the high bit set, so any negative value is a failure. S_FALSE,
            // which is 1, counts as success.
            return (hr < 0);
        }

        /// <summary>
        /// Indicates if a specified HRESULT indicates success.
        /// </summary>
        public static bool SucceededHResult(int hr)
        {
            return (hr >= 0);
        }

        /// <summary>
        /// IUnknown interface's IID
        /// </summary>
        public static readonly Guid IID_IUnknown = new Guid("{00000000-0000-0000-C000-000000000046}");
    }
}
