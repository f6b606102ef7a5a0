using System;

namespace ZaldaNor.Exceptions
{
    /// <summary>
    /// Thrown when a received datagram is shorter than its header or payload needs.
    /// </summary>
    public class PackageLengthException : Exception
    {
    }
}
