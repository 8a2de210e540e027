/*
 * Carries one unsigned 64-bit address as event data, in a public field.
 */
using System;

namespace BLEWindows10Console
{
    public class OnSubscribeEventArgs : EventArgs
    {
        public ulong address;
    }
}
