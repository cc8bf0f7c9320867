// Stand-in for Microsoft.Xna.Framework.Color of FNA.dll (the engine framework the game shipped):
// a packed RGBA colour with the members the content builder calls.
using System;

namespace Microsoft.Xna.Framework
{
    public struct Color : IEquatable<Color>
    {
        // Packed as in XNA: R in the low byte, then G, B, and A in the high byte.
        private uint _packedValue;

        public Color(int r, int g, int b, int a)
        {
            _packedValue = (uint)(r & 0xFF) | ((uint)(g & 0xFF) << 8) | ((uint)(b & 0xFF) << 16) | ((uint)(a & 0xFF) << 24);
        }

        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public byte R
        {
            get { return (byte)_packedValue; }
            set { _packedValue = (_packedValue & 0xFFFFFF00) | value; }
        }

        public byte G
        {
            get { return (byte)(_packedValue >> 8); }
            set { _packedValue = (_packedValue & 0xFFFF00FF) | ((uint)value << 8); }
        }

        public byte B
        {
            get { return (byte)(_packedValue >> 16); }
            set { _packedValue = (_packedValue & 0xFF00FFFF) | ((uint)value << 16); }
        }

        public byte A
        {
            get { return (byte)(_packedValue >> 24); }
            set { _packedValue = (_packedValue & 0x00FFFFFF) | ((uint)value << 24); }
        }

        public uint PackedValue
        {
            get { return _packedValue; }
            set { _packedValue = value; }
        }

        public static Color Pink => new Color(255, 192, 203, 255);

        public static bool operator ==(Color left, Color right) => left._packedValue == right._packedValue;

        public static bool operator !=(Color left, Color right) => left._packedValue != right._packedValue;

        public bool Equals(Color other) => _packedValue == other._packedValue;

        public override bool Equals(object obj) => obj is Color other && Equals(other);

        public override int GetHashCode() => _packedValue.GetHashCode();

        public override string ToString() => "{R:" + R + " G:" + G + " B:" + B + " A:" + A + "}";
    }
}
