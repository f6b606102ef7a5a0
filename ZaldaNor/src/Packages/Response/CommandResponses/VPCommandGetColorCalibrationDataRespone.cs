/*
 * Decodes a color calibration data reply whose first byte picks one of two layouts. A zero first
 * byte means a metadata record: that byte is skipped and the rest is read as year, month, day and
 * a 16-bit location. Any other first byte is the board identifier, followed by packed 13-byte
 * entries of three floats and a temperature byte. Exactly one of Meta and BoardData is set, and
 * the other stays null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZaldaNor.Packages.Response.CommandResponses
{
    internal class VPCommandGetColorCalibrationDataRespone : VPCommandResponse
    {
        public ColorCalibrationDataMeta Meta { get; set; }
        public ColorCalibrationDataBoard BoardData { get; set; }


        internal static VPCommandGetColorCalibrationDataRespone FromBytes(byte[] v)
        {
            VPCommandGetColorCalibrationDataRespone retVal = new VPCommandGetColorCalibrationDataRespone();
            // The first byte is both the selector and, when it is nonzero, the board id, so the
            // board branch passes the whole array without skipping it.
            if (v[0] == 0)
            {
                retVal.Meta = ColorCalibrationDataMeta.FromBytes(v.Skip(1).ToArray());
            }
            else
            {
                retVal.BoardData = ColorCalibrationDataBoard.FromBytes(v);
            }
            return retVal;
        }
    }

    internal class ColorCalibrationDataMeta
    {
        public byte Year { get; set; }
        public byte Month { get; set; }
        public byte Day { get; set; }
        public UInt16 Location { get; set; }

        public static ColorCalibrationDataMeta FromBytes(byte[] bytes)
        {
            // Needs at least five bytes; Location takes bytes 3 and 4 in the host's byte order,
            // which is little-endian on common platforms.
            return new ColorCalibrationDataMeta()
            {
                Year = bytes[0],
                Month = bytes[1],
                Day = bytes[2],
                Location = BitConverter.ToUInt16(bytes, 3)
            };
        }
    }

    internal class ColorCalibrationDataBoard
    {
        public byte BoardId { get; set; }
        public List<ColorCalibrationDataSet> Data { get; set; }

        public static ColorCalibrationDataBoard FromBytes(byte[] bytes)
        {
            // Integer division drops trailing bytes that do not fill a whole entry. For example,
            // 30 bytes give (30 - 1) / 13 = 2 entries, and the last byte is ignored.
            int numberOfEntries = (bytes.Count() - 1) / 13;

            var returnValue = new ColorCalibrationDataBoard()
            {
                BoardId = bytes[0]
            };

            returnValue.Data = new List<ColorCalibrationDataSet>();

            for (int i = 0; i < numberOfEntries; i++)
            {
                // Entry i starts at 1 + i * 13 and holds X, Y and Z at offsets 0, 4 and 8, with
                // the temperature byte at offset 12; entry 1, for example, starts at byte 14.
                returnValue.Data.Add(new ColorCalibrationDataSet()
                {
                    X = BitConverter.ToSingle(bytes, 1 + (i * 13)),
                    Y = BitConverter.ToSingle(bytes, 1 + (i * 13) + 4),
                    Z = BitConverter.ToSingle(bytes, 1 + (i * 13) + 8),
                    Temperature = bytes[(1 + (i * 13) + 12)]
                });
            }
            return returnValue;
        }
    }

    internal class ColorCalibrationDataSet
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public byte Temperature { get; set; }
    }
}
