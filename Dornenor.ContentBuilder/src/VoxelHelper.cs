/*
 * Builds and keeps in sync voxel atlas models laid out as 16-voxel cells, with colours stored in a
 * flat array indexed x + z * X + y * X * Z. The first three methods share a table of ten slots,
 * one per (i, row) pair, each listing grid cells that receive copies of one tile.
 * BuildMaterialFromCoreTile stamps a source tile into those cells, and AddCoreShapes copies cell
 * (13,1,1) into them. ApplyCoreShapes copies back every voxel that differs from a reference.
 * AddContextShapes and ApplyContextShapes do the same push and pull for box regions described by a
 * Blob layout.
 */
using System;
using System.Collections.Generic;
using Lansatia.Base;
using Dornenor;
using Dornenor.Voxel;
using XNA = Microsoft.Xna.Framework;

namespace Dornenor.ContentBuilder
{
    /// <summary>
    /// Static helpers only; every method either returns a new 304x112x48 VoxelObject or mutates the
    /// models passed in.
    /// </summary>
    public class VoxelHelper {
        /// <summary>
        /// Returns a new 19x7x3-cell model in which the source is stamped, centred, on every cell
        /// listed in slots 0 to 9. Where stamps overlap, the voxel nearer its own stamp's centre
        /// wins. The returned alpha channel holds that priority weight, not the source alpha.
        /// </summary>
        public static VoxelObject BuildMaterialFromCoreTile(VoxelObject source) {
            // 304x112x48 voxels, which is 19x7x3 cells of 16. The colour array starts zeroed, so
            // every voxel begins with A = 0 and loses to any stamped voxel.
            var target = new VoxelObject(new Vector3I(16 * 19, 16 * 7, 16 * 3), Vector3I.Zero, Vector3I.Zero, new Vector3I(16 * 19, 16 * 7, 16 * 3), new XNA.Color[16 * 19 * 16 * 7 * 16 * 3], false);
            // Slots are spaced 4 cells apart: a 3-cell block plus one cell gap, so 64 voxels
            // between slot origins.
            const int coreSizePerTile = 4;
            // Ten slots of absolute grid cells, consumed in order by c, so slot = i + 5 * k. Slot
            // 8 (i = 3, k = 1) is empty and receives no copy.
            var shapes = new [] {
                new [] {
                    new Vector3I(0, 0, 1),
                    new Vector3I(2, 0, 1),
                    new Vector3I(1, 0, 1),
                    new Vector3I(0, 1, 1),
                    new Vector3I(2, 1, 1),
                    new Vector3I(1, 1, 0),
                    new Vector3I(1, 1, 2),
                    new Vector3I(1, 1, 1),
                    new Vector3I(0, 2, 1),
                    new Vector3I(1, 2, 1),
                    new Vector3I(2, 2, 1)
                },
                new [] {
                    new Vector3I(5, 1, 1)
                },
                new [] {
                    new Vector3I(9, 0, 1),
                    new Vector3I(8, 1, 1),
                    new Vector3I(10, 1, 1),
                    new Vector3I(9, 1, 0),
                    new Vector3I(9, 1, 2),
                    new Vector3I(9, 1, 1),
                    new Vector3I(9, 2, 1)
                },
                new [] {
                    new Vector3I(12, 1, 0),
                    new Vector3I(14, 1, 0),
                    new Vector3I(12, 1, 2),
                    new Vector3I(14, 1, 2),
                    new Vector3I(13, 1, 0),
                    new Vector3I(13, 1, 2),
                    new Vector3I(12, 1, 1),
                    new Vector3I(14, 1, 1)
                },
                new [] {
                    new Vector3I(17, 0, 0),
                    new Vector3I(17, 0, 2),
                    new Vector3I(17, 0, 1),
                    new Vector3I(17, 1, 0),
                    new Vector3I(17, 1, 2),
                    new Vector3I(17, 2, 0),
                    new Vector3I(17, 2, 2),
                    new Vector3I(17, 2, 1)
                },
                new [] {
                    new Vector3I(1, 4, 0),
                    new Vector3I(1, 4, 2),
                    new Vector3I(1, 4, 1),
                    new Vector3I(1, 5, 0),
                    new Vector3I(1, 5, 2),
                    new Vector3I(0, 5, 1),
                    new Vector3I(2, 5, 1),
                    new Vector3I(1, 5, 1),
                    new Vector3I(1, 6, 0),
                    new Vector3I(1, 6, 1),
                    new Vector3I(1, 6, 2)
                },
                new [] {
                    new Vector3I(5, 4, 1),
                    new Vector3I(4, 5, 0),
                    new Vector3I(4, 5, 2),
                    new Vector3I(6, 5, 0),
                    new Vector3I(6, 5, 2),
                    new Vector3I(6, 5, 1),
                    new Vector3I(4, 5, 1),
                    new Vector3I(5, 5, 0),
                    new Vector3I(5, 5, 2),
                    new Vector3I(5, 5, 1),
                    new Vector3I(5, 6, 1)
                },
                new [] {
                    new Vector3I(8, 4, 0),
                    new Vector3I(10, 4, 0),
                    new Vector3I(9, 4, 0),
                    new Vector3I(8, 4, 1),
                    new Vector3I(10, 4, 1),
                    new Vector3I(9, 4, 1),
                    new Vector3I(8, 5, 0),
                    new Vector3I(10, 5, 0),
                    new Vector3I(8, 5, 1),
                    new Vector3I(10, 5, 1),
                    new Vector3I(9, 5, 0),
                    new Vector3I(8, 6, 0),
                    new Vector3I(10, 6, 0),
                    new Vector3I(8, 6, 1),
                    new Vector3I(10, 6, 1),
                    new Vector3I(9, 6, 0),
                    new Vector3I(9, 6, 1)
                },
                new Vector3I[] {
                },
                new [] {
                    new Vector3I(16, 4, 2),
                    new Vector3I(18, 4, 2),
                    new Vector3I(16, 4, 1),
                    new Vector3I(18, 4, 1),
                    new Vector3I(17, 4, 2),
                    new Vector3I(17, 4, 1),
                    new Vector3I(16, 5, 2),
                    new Vector3I(18, 5, 2),
                    new Vector3I(17, 5, 2),
                    new Vector3I(16, 5, 1),
                    new Vector3I(18, 5, 1),
                    new Vector3I(16, 6, 2),
                    new Vector3I(18, 6, 2),
                    new Vector3I(17, 6, 2),
                    new Vector3I(16, 6, 1),
                    new Vector3I(18, 6, 1),
                    new Vector3I(17, 6, 1)
                }
            };
            // Per axis, this centres the source on a 16-voxel cell. A 48-voxel source gives (16 -
            // 48) / 2 = -16, so its middle 16 voxels cover the cell and 16 voxels spill onto each
            // neighbour.
            var off = (new Vector3I(16) - source.Dimensions) / 2;
            // Slot counter into shapes, advanced once per (k, i) pair so it reaches 10 after both
            // loops.
            var c = 0;
            // k picks the slot row, whose voxels start at y = k * 64. i picks the slot column,
            // whose voxels start at x = (4 - i) * 64, so i = 0 lands rightmost at x 256 and i = 4
            // at x 0.
            for (var k = 0; k < 2; k++) {
                for (var i = 0; i < 5; i++) {
                    // Writes in slot-local coordinates, each in 0..47, and silently drops anything
                    // outside the 48-voxel slot block. The lambdas capture the loop variables i
                    // and k but run only within the current iteration, so they see the current
                    // values.
                    Action<int, int, int, XNA.Color> write = (x, y, z, cc) => {
                        if (x < 0 || x >= 16 * 3 || y < 0 || y >= 16 * 3 || z < 0 || z >= 16 * 3) {
                            return;
                        }
                        // Shifts slot-local coordinates to the slot's place in the target. For
                        // example, i = 2, k = 1 maps local (16, 0, 16) to (144, 64, 16).
                        target.Write(x + (coreSizePerTile - i) * 16 * coreSizePerTile, y + k * 16 * coreSizePerTile, z, cc);
                    };
                    // Reads the current target voxel at the same slot-local position, clamping
                    // each axis to 0..47. Positions that write will drop can then still be read
                    // without going out of range.
                    Func<int, int, int, XNA.Color> read = (x, y, z) => {
                        if (x < 0) {
                            x = 0;
                        }
                        if (x >= 16 * 3) {
                            x = (16 * 3) - 1;
                        }
                        if (y < 0) {
                            y = 0;
                        }
                        if (y >= 16 * 3) {
                            y = (16 * 3) - 1;
                        }
                        if (z < 0) {
                            z = 0;
                        }
                        if (z >= 16 * 3) {
                            z = (16 * 3) - 1;
                        }
                        return target.Read(x + (coreSizePerTile - i) * 16 * coreSizePerTile, y + k * 16 * coreSizePerTile, z);
                    };
                    // Each listed cell receives one full copy of the source, centred on that cell.
                    foreach (var shape in shapes[c]) {
                        // Turns the absolute cell into a slot-local voxel origin. Slot 2 entry
                        // (9,0,1) becomes (1,0,1) * 16 + off = (16,0,16) + off, which lands at x +
                        // 128, back on cell 9. Slot 0 entry (0,0,1) lands at x + 256, on cell 16.
                        var from = shape - new Vector3I(i * coreSizePerTile, k * coreSizePerTile, 0);
                        from *= 16;
                        from += off;
                        for (var yy = 0; yy < source.Dimensions.Y; yy++) {
                            for (var zz = 0; zz < source.Dimensions.Z; zz++) {
                                for (var xx = 0; xx < source.Dimensions.X; xx++) {
                                    // Fully transparent source voxels are skipped, so they never
                                    // overwrite or compete with stamped voxels.
                                    var ccc = source.Read(xx, yy, zz);
                                    if (ccc.A == 0) {
                                        continue;
                                    }
                                    // Existing voxel at the destination; its alpha holds the
                                    // weight it was written with, or 0 if nothing was stamped
                                    // there yet.
                                    var placed = read(from.X + xx, from.Y + yy, from.Z + zz);
                                    // The weight starts at 1. Each axis whose source coordinate
                                    // lies in the middle 16 voxels (16..31) adds 0x3C, which is
                                    // 60.
                                    var p = 1;
                                    if (xx >= 16 && xx < 2 * 16) {
                                        p += 0x3C;
                                    }
                                    if (yy >= 16 && yy < 2 * 16) {
                                        p += 0x3C;
                                    }
                                    if (zz >= 16 && zz < 2 * 16) {
                                        p += 0x3C;
                                    }
                                    // Each axis then adds 24 minus its distance from 24. For
                                    // example, (24,24,24) gives 1 + 180 + 72 = 253, and (0,0,0)
                                    // gives 1. For (20,5,24), x and z are in the middle band, so 1
                                    // + 120 + 20 + 5 + 24 = 170. For coordinates 0..47 the weight
                                    // stays between 1 and 253.
                                    p += 24 - Math.Abs(xx - 24);
                                    p += 24 - Math.Abs(yy - 24);
                                    p += 24 - Math.Abs(zz - 24);
                                    // The alpha channel is overwritten with the weight, so the
                                    // output's alpha encodes priority rather than opacity.
                                    ccc.A = (byte)p;
                                    // The strictly higher weight wins. On a tie the newer voxel
                                    // replaces the placed one, so the last of equally weighted
                                    // stamps is kept.
                                    if (placed.A > ccc.A) {
                                        ccc = placed;
                                    }
                                    write(from.X + xx, from.Y + yy, from.Z + zz, ccc);
                                }
                            }
                        }
                    }
                    // Moves to the next slot even when the current one is empty.
                    c++;
                }
            }
            return target;
        }

        /// <summary>
        /// Copies the 16-cube at cell (13,1,1) of the model onto every cell listed in the slot
        /// table, in place. No bounds are checked, and no source offset is applied, since the copy
        /// is exactly one cell.
        /// </summary>
        public static void AddCoreShapes(VoxelObject model) {
            // Same table as in BuildMaterialFromCoreTile, except that slot 1 is empty. That slot's
            // (5,1,1) entry maps to voxel (208,16,16), the very cell read from here, so leaving it
            // out keeps the source cell from being written.
            var shapes = new [] {
                new [] {
                    new Vector3I(0, 0, 1),
                    new Vector3I(2, 0, 1),
                    new Vector3I(1, 0, 1),
                    new Vector3I(0, 1, 1),
                    new Vector3I(2, 1, 1),
                    new Vector3I(1, 1, 0),
                    new Vector3I(1, 1, 2),
                    new Vector3I(1, 1, 1),
                    new Vector3I(0, 2, 1),
                    new Vector3I(1, 2, 1),
                    new Vector3I(2, 2, 1)
                },
                new Vector3I[] {
                },
                new [] {
                    new Vector3I(9, 0, 1),
                    new Vector3I(8, 1, 1),
                    new Vector3I(10, 1, 1),
                    new Vector3I(9, 1, 0),
                    new Vector3I(9, 1, 2),
                    new Vector3I(9, 1, 1),
                    new Vector3I(9, 2, 1)
                },
                new [] {
                    new Vector3I(12, 1, 0),
                    new Vector3I(14, 1, 0),
                    new Vector3I(12, 1, 2),
                    new Vector3I(14, 1, 2),
                    new Vector3I(13, 1, 0),
                    new Vector3I(13, 1, 2),
                    new Vector3I(12, 1, 1),
                    new Vector3I(14, 1, 1)
                },
                new [] {
                    new Vector3I(17, 0, 0),
                    new Vector3I(17, 0, 2),
                    new Vector3I(17, 0, 1),
                    new Vector3I(17, 1, 0),
                    new Vector3I(17, 1, 2),
                    new Vector3I(17, 2, 0),
                    new Vector3I(17, 2, 2),
                    new Vector3I(17, 2, 1)
                },
                new [] {
                    new Vector3I(1, 4, 0),
                    new Vector3I(1, 4, 2),
                    new Vector3I(1, 4, 1),
                    new Vector3I(1, 5, 0),
                    new Vector3I(1, 5, 2),
                    new Vector3I(0, 5, 1),
                    new Vector3I(2, 5, 1),
                    new Vector3I(1, 5, 1),
                    new Vector3I(1, 6, 0),
                    new Vector3I(1, 6, 1),
                    new Vector3I(1, 6, 2)
                },
                new [] {
                    new Vector3I(5, 4, 1),
                    new Vector3I(4, 5, 0),
                    new Vector3I(4, 5, 2),
                    new Vector3I(6, 5, 0),
                    new Vector3I(6, 5, 2),
                    new Vector3I(6, 5, 1),
                    new Vector3I(4, 5, 1),
                    new Vector3I(5, 5, 0),
                    new Vector3I(5, 5, 2),
                    new Vector3I(5, 5, 1),
                    new Vector3I(5, 6, 1)
                },
                new [] {
                    new Vector3I(8, 4, 0),
                    new Vector3I(10, 4, 0),
                    new Vector3I(9, 4, 0),
                    new Vector3I(8, 4, 1),
                    new Vector3I(10, 4, 1),
                    new Vector3I(9, 4, 1),
                    new Vector3I(8, 5, 0),
                    new Vector3I(10, 5, 0),
                    new Vector3I(8, 5, 1),
                    new Vector3I(10, 5, 1),
                    new Vector3I(9, 5, 0),
                    new Vector3I(8, 6, 0),
                    new Vector3I(10, 6, 0),
                    new Vector3I(8, 6, 1),
                    new Vector3I(10, 6, 1),
                    new Vector3I(9, 6, 0),
                    new Vector3I(9, 6, 1)
                },
                new Vector3I[] {
                },
                new [] {
                    new Vector3I(16, 4, 2),
                    new Vector3I(18, 4, 2),
                    new Vector3I(16, 4, 1),
                    new Vector3I(18, 4, 1),
                    new Vector3I(17, 4, 2),
                    new Vector3I(17, 4, 1),
                    new Vector3I(16, 5, 2),
                    new Vector3I(18, 5, 2),
                    new Vector3I(17, 5, 2),
                    new Vector3I(16, 5, 1),
                    new Vector3I(18, 5, 1),
                    new Vector3I(16, 6, 2),
                    new Vector3I(18, 6, 2),
                    new Vector3I(17, 6, 2),
                    new Vector3I(16, 6, 1),
                    new Vector3I(18, 6, 1),
                    new Vector3I(17, 6, 1)
                }
            };
            // Slot counter, advanced once per (j, i) pair in the same order as
            // BuildMaterialFromCoreTile.
            var c = 0;
            // Voxel origin of the cell used as the single source of all copies: (208, 16, 16),
            // which is cell (13,1,1).
            var to = new Vector3I(16 * 13, 16 * 1, 16 * 1);
            for (var j = 0; j < 2; j++) {
                for (var i = 0; i < 5; i++) {
                    // Applies the same slot placement as BuildMaterialFromCoreTile: x + (4 - i) *
                    // 64 and y + j * 64.
                    Action<int, int, int, XNA.Color> write = (x, y, z, cc) => model.Write(x + (4 - i) * 16 * 4, y + j * 16 * 4, z, cc);
                    foreach (var shape in shapes[c]) {
                        // Slot-local voxel origin of the target cell. For example, slot 3 entry
                        // (12,1,0) with i = 3 gives (0,16,0), which is written at x + 64, on cell
                        // (4,1,0).
                        var from = shape - new Vector3I(i * 4, j * 4, 0);
                        from *= 16;
                        for (var zz = 0; zz < 16; zz++) {
                            for (var yy = 0; yy < 16; yy++) {
                                for (var xx = 0; xx < 16; xx++) {
                                    // Reads always come from the fixed source cell. No write lands
                                    // there because slot 1 is empty, so every copy gets the
                                    // original content.
                                    var cc = model.Read(to.X + xx, to.Y + yy, to.Z + zz);
                                    write(from.X + xx, from.Y + yy, from.Z + zz, cc);
                                }
                            }
                        }
                    }
                    c++;
                }
            }
        }

        /// <summary>
        /// Reverse of AddCoreShapes. For every cell in the slot table, any voxel where model
        /// differs from reference is copied back into the source cell (13,1,1) at the same position
        /// within the cell. Differences from reference are thus treated as edits and gathered onto
        /// the source cell.
        /// </summary>
        public static void ApplyCoreShapes(VoxelObject model, VoxelObject reference) {
            // Must list the same cells as in AddCoreShapes, so that each compared cell is one that
            // received a copy.
            var shapes = new [] {
                new [] {
                    new Vector3I(0, 0, 1),
                    new Vector3I(2, 0, 1),
                    new Vector3I(1, 0, 1),
                    new Vector3I(0, 1, 1),
                    new Vector3I(2, 1, 1),
                    new Vector3I(1, 1, 0),
                    new Vector3I(1, 1, 2),
                    new Vector3I(1, 1, 1),
                    new Vector3I(0, 2, 1),
                    new Vector3I(1, 2, 1),
                    new Vector3I(2, 2, 1)
                },
                new Vector3I[] {
                },
                new [] {
                    new Vector3I(9, 0, 1),
                    new Vector3I(8, 1, 1),
                    new Vector3I(10, 1, 1),
                    new Vector3I(9, 1, 0),
                    new Vector3I(9, 1, 2),
                    new Vector3I(9, 1, 1),
                    new Vector3I(9, 2, 1)
                },
                new [] {
                    new Vector3I(12, 1, 0),
                    new Vector3I(14, 1, 0),
                    new Vector3I(12, 1, 2),
                    new Vector3I(14, 1, 2),
                    new Vector3I(13, 1, 0),
                    new Vector3I(13, 1, 2),
                    new Vector3I(12, 1, 1),
                    new Vector3I(14, 1, 1)
                },
                new [] {
                    new Vector3I(17, 0, 0),
                    new Vector3I(17, 0, 2),
                    new Vector3I(17, 0, 1),
                    new Vector3I(17, 1, 0),
                    new Vector3I(17, 1, 2),
                    new Vector3I(17, 2, 0),
                    new Vector3I(17, 2, 2),
                    new Vector3I(17, 2, 1)
                },
                new [] {
                    new Vector3I(1, 4, 0),
                    new Vector3I(1, 4, 2),
                    new Vector3I(1, 4, 1),
                    new Vector3I(1, 5, 0),
                    new Vector3I(1, 5, 2),
                    new Vector3I(0, 5, 1),
                    new Vector3I(2, 5, 1),
                    new Vector3I(1, 5, 1),
                    new Vector3I(1, 6, 0),
                    new Vector3I(1, 6, 1),
                    new Vector3I(1, 6, 2)
                },
                new [] {
                    new Vector3I(5, 4, 1),
                    new Vector3I(4, 5, 0),
                    new Vector3I(4, 5, 2),
                    new Vector3I(6, 5, 0),
                    new Vector3I(6, 5, 2),
                    new Vector3I(6, 5, 1),
                    new Vector3I(4, 5, 1),
                    new Vector3I(5, 5, 0),
                    new Vector3I(5, 5, 2),
                    new Vector3I(5, 5, 1),
                    new Vector3I(5, 6, 1)
                },
                new [] {
                    new Vector3I(8, 4, 0),
                    new Vector3I(10, 4, 0),
                    new Vector3I(9, 4, 0),
                    new Vector3I(8, 4, 1),
                    new Vector3I(10, 4, 1),
                    new Vector3I(9, 4, 1),
                    new Vector3I(8, 5, 0),
                    new Vector3I(10, 5, 0),
                    new Vector3I(8, 5, 1),
                    new Vector3I(10, 5, 1),
                    new Vector3I(9, 5, 0),
                    new Vector3I(8, 6, 0),
                    new Vector3I(10, 6, 0),
                    new Vector3I(8, 6, 1),
                    new Vector3I(10, 6, 1),
                    new Vector3I(9, 6, 0),
                    new Vector3I(9, 6, 1)
                },
                new Vector3I[] {
                },
                new [] {
                    new Vector3I(16, 4, 2),
                    new Vector3I(18, 4, 2),
                    new Vector3I(16, 4, 1),
                    new Vector3I(18, 4, 1),
                    new Vector3I(17, 4, 2),
                    new Vector3I(17, 4, 1),
                    new Vector3I(16, 5, 2),
                    new Vector3I(18, 5, 2),
                    new Vector3I(17, 5, 2),
                    new Vector3I(16, 5, 1),
                    new Vector3I(18, 5, 1),
                    new Vector3I(16, 6, 2),
                    new Vector3I(18, 6, 2),
                    new Vector3I(17, 6, 2),
                    new Vector3I(16, 6, 1),
                    new Vector3I(18, 6, 1),
                    new Vector3I(17, 6, 1)
                }
            };
            // Slot counter; iteration order decides which edit wins when several copies change the
            // same voxel.
            var c = 0;
            var to = new Vector3I(16 * 13, 16 * 1, 16 * 1);
            for (var j = 0; j < 2; j++) {
                for (var i = 0; i < 5; i++) {
                    // Cells are processed in slot order, then in entry order. A later cell's
                    // differing voxel overwrites an earlier one's at the same position in the
                    // source cell.
                    foreach (var shape in shapes[c]) {
                        var from = shape - new Vector3I(i * 4, j * 4, 0);
                        from *= 16;
                        // Model and reference are addressed identically, so both must share this
                        // 19x7x3-cell layout.
                        Func<int, int, int, XNA.Color> read = (x, y, z) => model.Read(x + (4 - i) * 16 * 4, y + j * 16 * 4, z);
                        Func<int, int, int, XNA.Color> readReference = (x, y, z) => reference.Read(x + (4 - i) * 16 * 4, y + j * 16 * 4, z);
                        for (var zz = 0; zz < 16; zz++) {
                            for (var yy = 0; yy < 16; yy++) {
                                for (var xx = 0; xx < 16; xx++) {
                                    var cc = read(from.X + xx, from.Y + yy, from.Z + zz);
                                    var ccc = readReference(from.X + xx, from.Y + yy, from.Z + zz);
                                    // Only voxels that differ from reference are copied. Unchanged
                                    // copies leave the source cell as it is.
                                    if (cc != ccc) {
                                        // Writes into the source cell. Since no slot maps to it,
                                        // later comparisons in this loop never read these writes.
                                        model.Write(to.X + xx, to.Y + yy, to.Z + zz, cc);
                                    }
                                }
                            }
                        }
                    }
                    c++;
                }
            }
        }

        /// <summary>
        /// Returns a new 304x112x48 model holding the model's voxels only in the core cube and in
        /// 8-voxel blocks the layout lists. Every other voxel keeps the zeroed transparent colour.
        /// </summary>
        public static VoxelObject KeepOnlyTouched(VoxelObject model, Blob layout) {
            // Indices below use model.Dimensions for both arrays, so the model must also be
            // 304x112x48. Otherwise reads and writes land on different voxels or run past the
            // target array.
            var target = new VoxelObject(new Vector3I(16 * 19, 16 * 7, 16 * 3), Vector3I.Zero, Vector3I.Zero, new Vector3I(16 * 19, 16 * 7, 16 * 3), new XNA.Color[16 * 19 * 16 * 7 * 16 * 3], false);
            // Writes go straight to the target's colour array, bypassing Write.
            var data = target.ColorData;
            var dim = model.Dimensions;
            var modelData = model.ColorData;
            // Voxel position of the core cube's lower corner; the cube spans 16 voxels from it on
            // each axis.
            var offList = layout.GetList("coreOffset");
            var coreBaseOffsetX = (int)offList[0].GetLong();
            var coreBaseOffsetY = (int)offList[1].GetLong();
            var coreBaseOffsetZ = (int)offList[2].GetLong();
            // c walks every 8-bit mask, one bit per octant, and also selects the layout list read
            // below.
            for (var c = 0; c < 256; c++) {
                for (var t = 0; t < 8; t++) {
                    const int coreTileWidth = 8;
                    // Bit 0 of t selects x, bit 1 selects z and bit 2 selects y; each set bit
                    // moves that axis down by 8. So t = 0 fills the octant at base + 8 on all
                    // axes, and t = 7 the octant at base + 0.
                    var ox = (t & 1) * coreTileWidth;
                    var oz = (t & 2) * coreTileWidth / 2;
                    var oy = (t & 4) * coreTileWidth / 4;
                    // A set bit copies the octant from the model; a clear bit fills it with pink.
                    if ((c & (1 << t)) != 0) {
                        for (var y = 0; y < coreTileWidth; y++) {
                            for (var z = 0; z < coreTileWidth; z++) {
                                for (var x = 0; x < coreTileWidth; x++) {
                                    // Flat index x + z * X + y * X * Z at base + 8 - o. For
                                    // example, t = 1 places x at base + 0 while y and z stay at
                                    // base + 8.
                                    var offset = (x + coreBaseOffsetX + coreTileWidth - ox) + (z + coreBaseOffsetZ + coreTileWidth - oz) * dim.X + (y + coreBaseOffsetY + coreTileWidth - oy) * dim.X * dim.Z;
                                    data[offset] = modelData[offset];
                                }
                            }
                        }
                    }
                    else {
                        for (var y = 0; y < coreTileWidth; y++) {
                            for (var z = 0; z < coreTileWidth; z++) {
                                for (var x = 0; x < coreTileWidth; x++) {
                                    var offset = (x + coreBaseOffsetX + coreTileWidth - ox) + (z + coreBaseOffsetZ + coreTileWidth - oz) * dim.X + (y + coreBaseOffsetY + coreTileWidth - oy) * dim.X * dim.Z;
                                    data[offset] = XNA.Color.Pink;
                                }
                            }
                        }
                    }
                }
                // Layout entries for mask c, looked up by the string form of c. Each entry's
                // second element is a block offset in 8-voxel units.
                var layoutArray = layout.GetBlob("layout").GetList(IntegerStrings.ToString(c));
                foreach (var entry in layoutArray) {
                    var values = entry.List();
                    // Offset list of three integers in x, y, z order, each multiplied by 8 to give
                    // voxels.
                    var offset = values[1].List();
                    const int coreTileWidth = 8;
                    // For example, offset (2,1,0) gives ox 16, oy 8, oz 0. The first index is then
                    // 16 + 8 * 304 * 48 = 116752.
                    var ox = (int)offset[0].GetLong() * coreTileWidth;
                    var oy = (int)offset[1].GetLong() * coreTileWidth;
                    var oz = (int)offset[2].GetLong() * coreTileWidth;
                    for (var y = 0; y < coreTileWidth; y++) {
                        for (var z = 0; z < coreTileWidth; z++) {
                            for (var x = 0; x < coreTileWidth; x++) {
                                // No bounds are checked: an x beyond dim.X runs into the next z
                                // row, and an index past the array end throws.
                                var offsetFrom = (x + ox) + (z + oz) * dim.X + (y + oy) * dim.X * dim.Z;
                                data[offsetFrom] = modelData[offsetFrom];
                            }
                        }
                    }
                }
            }
            return target;
        }

        /// <summary>
        /// Copies each layout region, in place, from its source corner to every listed destination
        /// corner. It can also copy a second box shifted by whole y layers. Regions run in list
        /// order, and source and destination share one array. Where boxes overlap, a later copy can
        /// read voxels an earlier copy already wrote.
        /// </summary>
        public static void AddContextShapes(VoxelObject model, Blob layout) {
            var dim = model.Dimensions;
            var data = model.ColorData;
            var regionList = layout.GetList("regions");
            // Each region has from, size and to, plus optional bottom, bottomFrom and bottomTo
            // counts in y layers.
            for (var r = 0; r < regionList.Count; r++) {
                var region = regionList[r].Blob();
                var fromList = region.GetList("from");
                var from = new Vector3I((int)fromList[0].GetLong(), (int)fromList[1].GetLong(), (int)fromList[2].GetLong());
                var size = new Vector3I((int)region.GetList("size")[0].GetLong(), (int)region.GetList("size")[1].GetLong(), (int)region.GetList("size")[2].GetLong());
                var toList = region.GetList("to");
                // The bottom copy runs only if at least one of the three keys is present.
                var hasBottom = false;
                var toO = 0;
                var toF = 0;
                // Layer counts become flat offsets of one full y slice each. With dim
                // (304,112,48), bottom = 2 gives 2 * 14592 = 29184, which is two layers toward
                // higher y.
                if (region.Contains("bottom")) {
                    toO = toF = (int)region.GetLong("bottom") * dim.X * dim.Z;
                    hasBottom = true;
                }
                // Checked after bottom, so bottomFrom and bottomTo override the matching half of
                // it. With only bottomFrom set, toF stays 0, and the bottom copy lands on the main
                // destination, replacing what the main copy wrote.
                if (region.Contains("bottomFrom")) {
                    toO = (int)region.GetLong("bottomFrom") * dim.X * dim.Z;
                    hasBottom = true;
                }
                if (region.Contains("bottomTo")) {
                    toF = (int)region.GetLong("bottomTo") * dim.X * dim.Z;
                    hasBottom = true;
                }
                // Every destination gets the whole box from the same source corner.
                for (var q = 0; q < toList.Count; q++) {
                    var t = toList[q].List();
                    var to = new Vector3I((int)t[0].GetLong(), (int)t[1].GetLong(), (int)t[2].GetLong());
                    // The source corner's flat index uses the same x + z * X + y * X * Z layout as
                    // the voxel arrays.
                    var startOffset = from.X + from.Z * dim.X + from.Y * dim.X * dim.Z;
                    var toOffset = to.X + to.Z * dim.X + to.Y * dim.X * dim.Z;
                    for (var y = 0; y < size.Y; y++) {
                        for (var z = 0; z < size.Z; z++) {
                            for (var x = 0; x < size.X; x++) {
                                // Box-relative offset, added to both corners; the box must fit
                                // inside the model on every axis or it wraps into neighbouring
                                // rows.
                                var i = x + z * dim.X + y * dim.X * dim.Z;
                                data[toOffset + i] = data[startOffset + i];
                                if (hasBottom) {
                                    // The second copy reads toO layers from the source and writes
                                    // toF layers from the destination, after the main copy for the
                                    // same voxel.
                                    data[toOffset + i + toF] = data[startOffset + i + toO];
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reverse of AddContextShapes. For every region destination, any voxel that differs from
        /// reference is copied back to the matching source voxel, and likewise for the shifted
        /// bottom boxes. With several destinations, the last one in list order that differs wins,
        /// voxel by voxel.
        /// </summary>
        public static void ApplyContextShapes(VoxelObject target, VoxelObject reference, Blob layout) {
            var dim = target.Dimensions;
            var data = target.ColorData;
            var referenceData = reference.ColorData;
            var regionList = layout.GetList("regions");
            for (var r = 0; r < regionList.Count; r++) {
                var region = regionList[r].Blob();
                var fromList = region.GetList("from");
                var from = new Vector3I((int)fromList[0].GetLong(), (int)fromList[1].GetLong(), (int)fromList[2].GetLong());
                var size = new Vector3I((int)region.GetList("size")[0].GetLong(), (int)region.GetList("size")[1].GetLong(), (int)region.GetList("size")[2].GetLong());
                var toList = region.GetList("to");
                var hasBottom = false;
                var toO = 0;
                var toF = 0;
                // Parsed the same way as in AddContextShapes, so the same layout maps each copy
                // back onto the voxel it came from.
                if (region.Contains("bottom")) {
                    toO = toF = (int)region.GetLong("bottom") * dim.X * dim.Z;
                    hasBottom = true;
                }
                if (region.Contains("bottomFrom")) {
                    toO = (int)region.GetLong("bottomFrom") * dim.X * dim.Z;
                    hasBottom = true;
                }
                if (region.Contains("bottomTo")) {
                    toF = (int)region.GetLong("bottomTo") * dim.X * dim.Z;
                    hasBottom = true;
                }
                for (var q = 0; q < toList.Count; q++) {
                    var t = toList[q].List();
                    var to = new Vector3I((int)t[0].GetLong(), (int)t[1].GetLong(), (int)t[2].GetLong());
                    var startOffset = from.X + from.Z * dim.X + from.Y * dim.X * dim.Z;
                    var toOffset = to.X + to.Z * dim.X + to.Y * dim.X * dim.Z;
                    for (var y = 0; y < size.Y; y++) {
                        for (var z = 0; z < size.Z; z++) {
                            for (var x = 0; x < size.X; x++) {
                                var i = x + z * dim.X + y * dim.X * dim.Z;
                                // Reference and target must share dimensions, since they are
                                // indexed with the same flat offsets. An unchanged destination
                                // voxel leaves the source as it is.
                                if (data[toOffset + i] != referenceData[toOffset + i]) {
                                    data[startOffset + i] = data[toOffset + i];
                                }
                                // Compares the shifted destination voxel and, if it was edited,
                                // writes it to the source voxel shifted by toO. This mirrors the
                                // bottom copy.
                                if (hasBottom && data[toOffset + i + toF] != referenceData[toOffset + i + toF]) {
                                    data[startOffset + i + toO] = data[toOffset + i + toF];
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
