// Stand-in for the voxel model classes of the game's core library (Dornenor.dll). Declared with
// just the members the content builder calls; the .qb/.sxl/.csv file work is filled in with the
// voxel issue (issue 6), until then those members throw NotImplementedException.
using System;
using System.Collections.Generic;
using System.IO;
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

        public static VoxelObject Load(string path, Func<string, MemoryStream> open, Vector3I min, Vector3I max)
        {
            throw new NotImplementedException("Voxel stand-in: filled in with issue 6");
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

        public void OptimizeInsides()
        {
            throw new NotImplementedException("Voxel stand-in: filled in with issue 6");
        }

        public void OptimizeHoles()
        {
            throw new NotImplementedException("Voxel stand-in: filled in with issue 6");
        }

        public void BlackInsides()
        {
            throw new NotImplementedException("Voxel stand-in: filled in with issue 6");
        }
    }

    public static class VoxelLoader
    {
        public static VoxelObject LoadSxl(Stream stream)
        {
            throw new NotImplementedException("Voxel stand-in: filled in with issue 6");
        }

        public static VoxelObject LoadCsv(Stream stream)
        {
            throw new NotImplementedException("Voxel stand-in: filled in with issue 6");
        }

        public static Dictionary<string, VoxelObject> InnerLoadQb(Stream stream, string path, bool compressed, Vector3I min, Vector3I max)
        {
            throw new NotImplementedException("Voxel stand-in: filled in with issue 6");
        }

        public static void SaveQb(Vector3I dimensions, Color[] colorData, string name, string path)
        {
            throw new NotImplementedException("Voxel stand-in: filled in with issue 6");
        }
    }
}
