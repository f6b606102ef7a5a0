/*
 * Decodes a command error response into a list of fixed 34-byte error records, each holding an id
 * byte, a severity byte and a NUL-padded UTF-8 name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZaldaNor.Packages.Response.CommandResponses
{
    class VPCommandErrosResponse : VPCommandResponse
    {
        internal List<ErrorClass> Errors { get; set; }

        internal static VPCommandErrosResponse FromBytes(byte[] v)
        {
            VPCommandErrosResponse pack = new VPCommandErrosResponse();

            pack.Errors = new List<ErrorClass>();
            // Bytes left over after the last full record are ignored: 70 bytes give two records
            // and 2 unused bytes.
            int count = v.Count() / ErrorClass.Length;
            for (int i = 0; i < count; i++)
            {
                pack.Errors.Add(ErrorClass.FromBytes(v.Skip(i* ErrorClass.Length).Take(ErrorClass.Length).ToArray()));
            }

            return pack;
        }

        internal override byte[] ToArray()
        {
            throw new NotSupportedException();
        }
    }

    public class ErrorClass
    {
        public const int Length = 34;
        public byte ErrorId { get; set; }
        public SEVERITY Severity { get; set; }
        public string Name { get; set; }

        internal static ErrorClass FromBytes(byte[] v)
        {
            ErrorClass pack = new ErrorClass();
            pack.ErrorId = v[0];
            pack.Severity = (SEVERITY)v[1];
            // The name takes the 32 bytes after id and severity, and trailing NUL characters are
            // removed.
            pack.Name = Encoding.UTF8.GetString(v, 2, 32).TrimEnd('\0');

            return pack;
        }
    }
}
