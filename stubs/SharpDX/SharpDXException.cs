// Stand-in for SharpDX.dll (not served): the exception that a DirectInput call throws when the
// device is gone or not acquired. See DirectInput/DirectInput.cs.
using System;

namespace SharpDX
{
    public class SharpDXException : Exception
    {
        public SharpDXException(string message) : base(message)
        {
        }
    }
}
