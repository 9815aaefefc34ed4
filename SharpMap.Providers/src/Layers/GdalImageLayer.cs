/*
 * Declares three raster enums, for a read/write flag, a pixel data type and a colour
 * interpretation per band, each member with a fixed numeric value.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace SharpMap.Layers
{
    public enum RWFlag
    {
        Read = 0,
        Write = 1
    }

    /// <summary>
    /// Members count up from Unknown = 0, so Byte is 1, CFloat64 is 11 and TypeCount is 12.
    /// </summary>
    public enum DataType
    {
        Unknown = 0, Byte, UInt16, Int16, UInt32, Int32, Float32, Float64, CInt16,
        CInt32, CFloat32, CFloat64, TypeCount

    }

    public enum ColorInterp
    {
            /// <summary>
            /// Max shares the value 16 with YCbCr_CrBand, so both names stand for the same value.
            /// </summary>
            Max = 16,
            Undefined = 0,
            GrayIndex =1,
            PaletteIndex =2,
            RedBand =3,
            GreenBand =4,
            BlueBand=5,
            AlphaBand =6,
            HueBand=7,
            SaturationBand=8,
            LightnessBand=9,
            CyanBand=10,
            MagentaBand=11,
            YellowBand=12,
            BlackBand=13,
            YCbCr_YBand=14,
            YCbCr_CbBand=15,
            YCbCr_CrBand=16
    }

}
