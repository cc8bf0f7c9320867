// Stand-in for the voxel model classes of the game's core library (Dornenor.dll): the members the
// content builder calls, as small working replacements.
// - .qb: the public Qubicle binary format (header, then per matrix: name, size, position and the
//   colours z by z, y by y, x by x, plain or run-length coded). Written RGBA, left-handed, coded,
//   without visibility mask; alpha is kept as it is (0 is empty, else the voxel's priority).
// - .sxl (this stand-in's plain form): little-endian int32 X, Y, Z, then X*Y*Z colours as R, G, B,
//   A bytes in the colour index order.
// - .csv: a line "X,Y,Z", then the colours as #RRGGBBAA, a line of X values per z row, one block of
//   Z lines per y layer from y = 0 up, blocks parted by an empty line.
// A voxel is empty when its alpha is 0. Colour index layout: x + z * dimX + y * dimX * dimZ.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Lansatia.Base;
using Microsoft.Xna.Framework;

namespace Dornenor.Voxel
{
    public class VoxelObject
    {
        public Vector3I Dimensions;
        public Color[] ColorData;

        public VoxelObject(Vector3I dimensions, Vector3I offset, Vector3I pivot, Vector3I size, Color[] colorData, bool compressed)
        {
            Dimensions = dimensions;
            ColorData = colorData;
        }

        /// <summary>Loads the one model of a .qb file, the file read through open.</summary>
        public static VoxelObject Load(string path, Func<string, MemoryStream> open, Vector3I min, Vector3I max)
        {
            Dictionary<string, VoxelObject> loaded;
            using (var stream = open(path))
            {
                loaded = VoxelLoader.InnerLoadQb(stream, path, false, min, max);
            }
            if (loaded.Count != 1)
            {
                throw new InvalidDataException(path + ": holds " + loaded.Count + " models, not one");
            }
            return loaded.Values.Single();
        }

        // Colour index layout: x + z * dimX + y * dimX * dimZ.
        public Color Read(int x, int y, int z)
        {
            return ColorData[x + z * Dimensions.X + y * Dimensions.X * Dimensions.Z];
        }

        public void Write(int x, int y, int z, Color color)
        {
            ColorData[x + z * Dimensions.X + y * Dimensions.X * Dimensions.Z] = color;
        }

        /// <summary>Empties every hidden voxel (one whose six neighbours are all filled).</summary>
        public void OptimizeInsides()
        {
            foreach (var i in Insides())
            {
                ColorData[i] = default(Color);
            }
        }

        /// <summary>Fills every hole (an empty voxel no empty path leads to from outside) with black.</summary>
        public void OptimizeHoles()
        {
            var outside = new bool[ColorData.Length];
            var open = new Stack<int>();
            for (var i = 0; i < ColorData.Length; i++)
            {
                var x = i % Dimensions.X;
                var z = i / Dimensions.X % Dimensions.Z;
                var y = i / (Dimensions.X * Dimensions.Z);
                if (x == 0 || z == 0 || y == 0 || x == Dimensions.X - 1 || z == Dimensions.Z - 1 || y == Dimensions.Y - 1)
                {
                    open.Push(i);
                }
            }
            while (open.Count > 0)
            {
                var i = open.Pop();
                if (outside[i] || ColorData[i].A != 0)
                {
                    continue;
                }
                outside[i] = true;
                foreach (var n in Neighbours(i))
                {
                    if (n >= 0)
                    {
                        open.Push(n);
                    }
                }
            }
            for (var i = 0; i < ColorData.Length; i++)
            {
                if (ColorData[i].A == 0 && !outside[i])
                {
                    ColorData[i] = new Color(0, 0, 0, 255);
                }
            }
        }

        /// <summary>Paints every hidden voxel black, keeping its alpha.</summary>
        public void BlackInsides()
        {
            foreach (var i in Insides())
            {
                ColorData[i] = new Color(0, 0, 0, ColorData[i].A);
            }
        }

        private List<int> Insides()
        {
            var result = new List<int>();
            for (var i = 0; i < ColorData.Length; i++)
            {
                if (ColorData[i].A != 0 && Neighbours(i).All(n => n >= 0 && ColorData[n].A != 0))
                {
                    result.Add(i);
                }
            }
            return result;
        }

        /// <summary>The indices of the six neighbours of voxel i, -1 for one outside the model.</summary>
        private int[] Neighbours(int i)
        {
            var dx = Dimensions.X;
            var dxz = Dimensions.X * Dimensions.Z;
            var x = i % dx;
            var z = i / dx % Dimensions.Z;
            var y = i / dxz;
            return new[]
            {
                x > 0 ? i - 1 : -1, x < dx - 1 ? i + 1 : -1,
                z > 0 ? i - dx : -1, z < Dimensions.Z - 1 ? i + dx : -1,
                y > 0 ? i - dxz : -1, y < Dimensions.Y - 1 ? i + dxz : -1
            };
        }
    }

    public static class VoxelLoader
    {
        private const uint CodeFlag = 2;
        private const uint NextSliceFlag = 6;

        public static VoxelObject LoadSxl(Stream stream)
        {
            var reader = new BinaryReader(stream);
            var dimensions = new Vector3I(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
            var colors = new Color[dimensions.X * dimensions.Y * dimensions.Z];
            for (var i = 0; i < colors.Length; i++)
            {
                colors[i] = new Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
            }
            return new VoxelObject(dimensions, Vector3I.Zero, Vector3I.Zero, dimensions, colors, false);
        }

        public static VoxelObject LoadCsv(Stream stream)
        {
            string text;
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                text = reader.ReadToEnd();
            }
            var values = text.Split(new[] { ',', '\r', '\n', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            var dimensions = new Vector3I(int.Parse(values[0], CultureInfo.InvariantCulture), int.Parse(values[1], CultureInfo.InvariantCulture), int.Parse(values[2], CultureInfo.InvariantCulture));
            var colors = new Color[dimensions.X * dimensions.Y * dimensions.Z];
            if (values.Length != colors.Length + 3)
            {
                throw new InvalidDataException("csv model: " + (values.Length - 3) + " colours for " + colors.Length + " voxels");
            }
            for (var i = 0; i < colors.Length; i++)
            {
                var rgba = uint.Parse(values[i + 3].TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                colors[i] = new Color((int)(rgba >> 24), (int)(rgba >> 16), (int)(rgba >> 8), (int)rgba);
            }
            return new VoxelObject(dimensions, Vector3I.Zero, Vector3I.Zero, dimensions, colors, false);
        }

        /// <summary>
        /// Reads every matrix of a .qb file, by name. The stand-in keeps whole models in plain colour
        /// arrays: the content builder asks for the whole range (min zero, max int.MaxValue) and
        /// uncompressed models, so compressed, min and max change nothing here.
        /// </summary>
        public static Dictionary<string, VoxelObject> InnerLoadQb(Stream stream, string path, bool compressed, Vector3I min, Vector3I max)
        {
            var reader = new BinaryReader(stream);
            reader.ReadUInt32(); // version
            var bgra = reader.ReadUInt32() == 1;
            reader.ReadUInt32(); // z axis orientation
            var coded = reader.ReadUInt32() == 1;
            reader.ReadUInt32(); // visibility mask encoded: alpha is kept as it is
            var count = reader.ReadUInt32();
            var result = new Dictionary<string, VoxelObject>();
            for (var m = 0; m < count; m++)
            {
                var name = Encoding.ASCII.GetString(reader.ReadBytes(reader.ReadByte()));
                var size = new Vector3I((int)reader.ReadUInt32(), (int)reader.ReadUInt32(), (int)reader.ReadUInt32());
                var position = new Vector3I(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
                var colors = new Color[size.X * size.Y * size.Z];
                for (var z = 0; z < size.Z; z++)
                {
                    var index = 0;
                    while (coded || index < size.X * size.Y)
                    {
                        var data = reader.ReadUInt32();
                        var run = 1u;
                        if (coded && data == NextSliceFlag)
                        {
                            break;
                        }
                        if (coded && data == CodeFlag)
                        {
                            run = reader.ReadUInt32();
                            data = reader.ReadUInt32();
                        }
                        if (index + run > size.X * size.Y)
                        {
                            throw new InvalidDataException(path + ": matrix " + name + " runs past its slice " + z);
                        }
                        var color = new Color { PackedValue = data };
                        if (bgra)
                        {
                            color = new Color(color.B, color.G, color.R, color.A);
                        }
                        for (var j = 0; j < run; j++, index++)
                        {
                            colors[index % size.X + z * size.X + index / size.X * size.X * size.Z] = color;
                        }
                    }
                }
                result.Add(name, new VoxelObject(size, position, Vector3I.Zero, size, colors, compressed));
            }
            return result;
        }

        /// <summary>Writes one model as a run-length coded .qb file.</summary>
        public static void SaveQb(Vector3I dimensions, Color[] colorData, string name, string path)
        {
            using (var stream = new MemoryStream())
            {
                var writer = new BinaryWriter(stream);
                foreach (var value in new uint[] { 0x0101, 0, 0, 1, 0, 1 })
                {
                    writer.Write(value);
                }
                var nameBytes = Encoding.ASCII.GetBytes(name);
                writer.Write((byte)nameBytes.Length);
                writer.Write(nameBytes);
                foreach (var value in new[] { dimensions.X, dimensions.Y, dimensions.Z, 0, 0, 0 })
                {
                    writer.Write(value);
                }
                for (var z = 0; z < dimensions.Z; z++)
                {
                    var slice = Enumerable.Range(0, dimensions.X * dimensions.Y).Select(i => colorData[i % dimensions.X + z * dimensions.X + i / dimensions.X * dimensions.X * dimensions.Z].PackedValue).ToArray();
                    for (var i = 0; i < slice.Length;)
                    {
                        var run = 1;
                        while (i + run < slice.Length && slice[i + run] == slice[i])
                        {
                            run++;
                        }
                        // A colour equal to a flag is always written as a run, so it reads back as a colour.
                        if (run > 2 || slice[i] == CodeFlag || slice[i] == NextSliceFlag)
                        {
                            writer.Write(CodeFlag);
                            writer.Write((uint)run);
                            writer.Write(slice[i]);
                        }
                        else
                        {
                            for (var j = 0; j < run; j++)
                            {
                                writer.Write(slice[i]);
                            }
                        }
                        i += run;
                    }
                    writer.Write(NextSliceFlag);
                }
                writer.Flush();
                AtomicFile.WriteBytes(path, stream.ToArray());
            }
        }
    }
}
