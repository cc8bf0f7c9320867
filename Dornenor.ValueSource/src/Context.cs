/*
 * Holds the values of one group: the first Read of a key registers it with the Connector, and from
 * then on values written by set commands replace the caller's default.
 */
using Lansatia.Base;

namespace Dornenor.ValueSource {
    internal sealed class Context {
        private readonly string _group;
        private readonly Connector _connector;
        private readonly LockedDictionary<string, Maybe<double>> _values = new LockedDictionary<string, Maybe<double>>();

        public Context(string group, Connector connector) {
            _group = group;
            _connector = connector;
        }

        /// <summary>
        /// min and max are only passed on for registration. Example: Read("speed", 0.5, 0, 1)
        /// returns 0.5 and registers once; after Write("speed", 0.8) it returns 0.8.
        /// </summary>
        public double Read(string key, double @default, double min, double max) {
            Maybe<double> value;
            if (_values.TryGetValue(key, out value)) {
                if (value.HasValue) {
                    return (double)value;
                }
                return @default;
            }

            // An empty Maybe marks the key as registered; a thread that loses the TryAdd race
            // recurses and reads the winner's entry, so each key registers once.
            if (!_values.TryAdd(key, default(Maybe<double>))) {
                return Read(key, @default, min, max);
            }

            _connector.Register(this, _group, key, @default, min, max);

            return @default;
        }

        internal void Write(string key, double value) {
            _values.Set(key, (Maybe<double>)value);
        }
    }
}
