/*
 * Mirrors native drawing-parameter records as C# structs that are read from an unmanaged pointer
 * with Marshal.PtrToStructure, so the declared field order and types define the memory layout.
 * IMGDRAW.Create reads the common header and checks the image type held in its IMGDECOR part. For
 * text records it re-reads the same pointer as IMGDRAWTEXT, whose leading fields repeat the header
 * and are followed by an IMGTEXT; other types return the header with parm null. IMGTEXT keeps its
 * colour as a packed ARGB uint and converts it to and from System.Drawing.Color. The GetParametrs
 * methods dump the fields as text lines, nesting the dumps of inner structs.
 */
using Microsoft.Win32;
using System;
using System.Data.Common;
using System.Data.OleDb;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace IxroTor
{
    /// <summary>
    /// Field order and sizes must match the native record exactly, because Create copies raw memory
    /// into it by sequential layout. Adding, removing or reordering a field shifts every later
    /// field.
    /// </summary>
    public struct IMGTEXT
    {
        /// <summary>
        /// Packed as 0xAARRGGBB; read and written only through GetColor and SetColor.
        /// </summary>
        private uint Color;
        public uint BkgndColor;
        public uint ShadowColor;
        public int Height;
        public FW Weight;
        public byte Outline;
        public byte Reserve;
        public FA Align;
        public short Service;
        public UNIW Wide;
        public byte Horizontal;
        public byte Italic;
        public byte Underline;
        public byte StrikeOut;
        public byte Type;
        public byte CharSet;
        public byte Flag;
        public System.Drawing.Color GetColor()
        {
            return this.UIntToColor(this.Color);
        }

        /// <summary>
        /// Color is printed as a System.Drawing.Color, while BkgndColor and ShadowColor stay raw
        /// uint numbers; Reserve is not listed.
        /// </summary>
        public string GetParametrs()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IMGTEXT");
            builder.AppendLine($"Color = {this.GetColor().ToString()}");
            builder.AppendLine($"BkgndColor = {this.BkgndColor}");
            builder.AppendLine($"ShadowColor = {this.ShadowColor}");
            builder.AppendLine($"Height = {this.Height}");
            builder.AppendLine($"Weight = {this.Weight}");
            builder.AppendLine($"Outline = {this.Outline}");
            builder.AppendLine($"Align = {this.Align}");
            builder.AppendLine($"Service = {this.Service}");
            builder.AppendLine($"Wide = {this.Wide}");
            builder.AppendLine($"Horizontal = {this.Horizontal}");
            builder.AppendLine($"Italic = {this.Italic}");
            builder.AppendLine($"Underline = {this.Underline}");
            builder.AppendLine($"StrikeOut = {this.StrikeOut}");
            builder.AppendLine($"Type = {this.Type}");
            builder.AppendLine($"CharSet = {this.CharSet}");
            builder.AppendLine($"Flag = {this.Flag}");
            return builder.ToString();
        }

        private System.Drawing.Color UIntToColor(uint color)
        {
            // Each shift moves one byte to the bottom and the byte cast drops the rest, so
            // 0xFF102030 gives A=255, R=16, G=32, B=48.
            byte a = (byte)(color >> 24);
            byte r = (byte)(color >> 16);
            byte g = (byte)(color >> 8);
            byte b = (byte)(color >> 0);
            return System.Drawing.Color.FromArgb(a, r, g, b);
        }

        private uint ColorToUInt(System.Drawing.Color color)
        {
            // Inverse of UIntToColor: A=255, R=16, G=32, B=48 packs back to 0xFF102030. The A
            // shift is computed as int and may set the sign bit, which the uint cast turns back
            // into the same bit pattern.
            return (uint)((color.A << 24) | (color.R << 16) | (color.G << 8) | (color.B << 0));
        }

        public void SetColor(System.Drawing.Color color)
        {
            this.Color = this.ColorToUInt(color);
        }

        /// <summary>
        /// lParam must point to a block at least the size of this struct. The data is copied, so
        /// later changes to that memory are not seen.
        /// </summary>
        public static IMGTEXT Create(IntPtr lParam)
        {
            return (IMGTEXT)Marshal.PtrToStructure(lParam, typeof(IMGTEXT));
        }
    }

    /// <summary>
    /// Header of a drawing record. Its first five fields must stay identical to those of
    /// IMGDRAWTEXT, because Create reads the same pointer as either type.
    /// </summary>
    public struct IMGDRAW
    {
        private uint Ident;
        private uint Length;
        private short Count;
        private short Flags;
        private IMGDECOR Image;
        private uint Parm;
        /// <summary>
        /// Parm is not listed; only the header fields and the nested IMGDECOR dump appear.
        /// </summary>
        internal string GetParametrs()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IMGDRAW");
            builder.AppendLine($"Ident = {this.Ident}");
            builder.AppendLine($"Length = {this.Length}");
            builder.AppendLine($"Count = {this.Count}");
            builder.AppendLine($"Flags = {this.Flags}");
            builder.AppendLine($"Image = {this.Image.GetParametrs()}");
            return builder.ToString();
        }

        /// <summary>
        /// Widens the native short to int without any check.
        /// </summary>
        public int GetCount()
        {
            return this.Count;
        }

        public IMG GetImageType()
        {
            return this.Image.Type();
        }

        /// <summary>
        /// Reads the header, then chooses a typed view of the parameters by image type; parm is
        /// null for every type except TEXT.
        /// </summary>
        public static IMGDRAW Create(IntPtr lParam, out object parm)
        {
            IMGDRAW imgdraw = (IMGDRAW)Marshal.PtrToStructure(lParam, typeof(IMGDRAW));
            parm = null;
            switch (imgdraw.GetImageType())
            {
                // Every non-text image type leaves parm null, so the caller gets only the header.
                case IMG.EMPTY:
                    break;
                // The whole block is marshalled again from the start of lParam as IMGDRAWTEXT, so
                // parm holds the header again plus the IMGTEXT parameters. Callers must cast parm
                // to IMGDRAWTEXT.
                case IMG.TEXT:
                    parm = IMGDRAWTEXT.Create(lParam);
                    break;
                case IMG.LINE:
                    break;
                case IMG.DOT:
                    break;
                case IMG.DONTCARE:
                    break;
                case IMG.POLYLINE:
                    break;
                case IMG.POLYGON:
                    break;
                case IMG.POINTTEXT:
                    break;
                case IMG.PARALLELTEXT:
                    break;
                case IMG.SQUARE:
                    break;
                case IMG.SQUARECROSS:
                    break;
                case IMG.MARK:
                    break;
                case IMG.SQUAREMARK:
                    break;
                case IMG.WATERMARK:
                    break;
                case IMG.CIRCLE:
                    break;
                case IMG.MULTIDOT:
                    break;
                case IMG.MULTIMARK:
                    break;
                case IMG.MULTISQUAREMARK:
                    break;
                case IMG.HIDDENLINE:
                    break;
                case IMG.DECORATELINE:
                    break;
                case IMG.DRAW:
                    break;
                case IMG.DOTSHIFT:
                    break;
                case IMG.VECTOREX:
                    break;
                case IMG.TEMPLATE:
                    break;
                case IMG.TRUETYPE:
                    break;
                case IMG.TRUETEXT:
                    break;
                case IMG.HATCHSQUARE:
                    break;
                case IMG.SQUAREGLASS:
                    break;
                case IMG.ANNULOID:
                    break;
                case IMG.VECTOREXTURN:
                    break;
                case IMG.DECORATE:
                    break;
                case IMG.DASH:
                    break;
                case IMG.LINESHIFT:
                    break;
                case IMG.VECTORTEXT:
                    break;
                case IMG.VECTORNODE:
                    break;
                case IMG.THICKENLINE:
                    break;
                case IMG.MIDDLETHICKENLINE:
                    break;
                case IMG.NODETEXT:
                    break;
                case IMG.GRAPHICMARK:
                    break;
                case IMG.HATCHSQUARESHIFT:
                    break;
                case IMG.POLYGONGLASS:
                    break;
                case IMG.LINEGLASS:
                    break;
                case IMG.DOTGLASS:
                    break;
                case IMG.MULTIMARKGLASS:
                    break;
                case IMG.VECTORGRADIENT:
                    break;
                case IMG.VECTORMIX:
                    break;
                case IMG.DRAWMIX:
                    break;
                case IMG.DOCITEM:
                    break;
                case IMG.PERCENT:
                    break;
                case IMG.LIBRARY:
                    break;
                case IMG.LCLASSIF:
                    break;
                case IMG.LMASK:
                    break;
                case IMG.VECTORMIXDIRECT:
                    break;
                case IMG.LONG:
                    break;
                case IMG.OBJECT:
                    break;
            }
            // The header is returned in every case, whatever parm became.
            return imgdraw;
        }
    }

    /// <summary>
    /// Same leading layout as IMGDRAW, but the uint Parm is replaced by a full IMGTEXT read from
    /// the bytes after the header.
    /// </summary>
    public struct IMGDRAWTEXT
    {
        private uint Ident;
        private uint Length;
        private short Count;
        private short Flags;
        private IMGDECOR Image;
        public IMGTEXT Parm;
        /// <summary>
        /// The heading line reads IMGDRAW, the same as the header dump, so the text variant is told
        /// apart only by its trailing Parm section.
        /// </summary>
        internal string GetParametrs()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IMGDRAW");
            builder.AppendLine($"Ident = {this.Ident}");
            builder.AppendLine($"Length = {this.Length}");
            builder.AppendLine($"Count = {this.Count}");
            builder.AppendLine($"Flags = {this.Flags}");
            builder.AppendLine($"Image = {this.Image.GetParametrs()}");
            builder.AppendLine($"Parm = {this.Parm.GetParametrs()}");
            return builder.ToString();
        }

        public int GetCount()
        {
            return this.Count;
        }

        /// <summary>
        /// Normally reached through IMGDRAW.Create once the image type is TEXT. Called on a record
        /// of another type, it still reads the following bytes as IMGTEXT.
        /// </summary>
        public static IMGDRAWTEXT Create(IntPtr lParam)
        {
            return (IMGDRAWTEXT)Marshal.PtrToStructure(lParam, typeof(IMGDRAWTEXT));
        }

        /// <summary>
        /// Delegates to IMGDECOR.Type(), the same check IMGDRAW.Create uses to choose this struct.
        /// </summary>
        public IMG GetImageType()
        {
            return this.Image.Type();
        }
    }
}
