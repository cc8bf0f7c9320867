/*
 * Static entry point for reading tunable values. While Enabled is false, every Read returns the
 * caller's default without touching the Connector. Once it is enabled, reads go through one
 * Context per group, and creating a Context accesses Connector.Instance, which starts the worker
 * if it is not yet running.
 */
using Lansatia.Base;

namespace Dornenor.ValueSource {
    public sealed class ValueContainer {
        public static bool Enabled = false;

        static readonly LockedDictionary<string, Context> Contexts = new LockedDictionary<string, Context>();

        /// <summary>
        /// Reads the components as keys x, y and z of the group, each with a range of 0 to 1.
        /// </summary>
        public static Vector3F Read(string group, Vector3F vec3) {
            return new Vector3F((float)Read(group, "x", vec3.X, 0, 1), (float)Read(group, "y", vec3.Y, 0, 1), (float)Read(group, "z", vec3.Z, 0, 1));
        }

        public static Vector3D Read(string group, Vector3D vec3) {
            return new Vector3D(Read(group, "x", vec3.X, 0, 1), Read(group, "y", vec3.Y, 0, 1), Read(group, "z", vec3.Z, 0, 1));

        }

        public static double Read(string group, string key, double @default) {
            return Read(group, key, @default, 0, 1);
        }

        public static double Read(string group, string key, double @default, double min, double max) {
            if (!Enabled) {
                return @default;
            }
            Context context;
            if (!Contexts.TryGetValue(group, out context)) {
                context = new Context(group, Connector.Instance);
                // A thread that loses the race adopts the Context that won, so each group keeps
                // one Context.
                if (!Contexts.TryAdd(group, context)) {
                    Contexts.TryGetValue(group, out context);
                }
            }
            return context.Read(key, @default, min, max);
        }
    }
}
