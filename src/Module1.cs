namespace easyRadioCompanion
{
    using System;
    using System.Runtime.InteropServices;

    internal static class Module1
    {
        //allocate size bytes of native memory
        internal static unsafe void* @new(uint size)
        {
            return Marshal.AllocHGlobal((int)size).ToPointer();
        }

        //length of a null terminated string
        internal static unsafe uint strlen(sbyte* s)
        {
            uint length = 0;

            while (*(s + length) != 0)
            {
                length++;
            }

            return length;
        }
    }
}
