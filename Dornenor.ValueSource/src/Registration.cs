/*
 * Plain record of one registered value, queued by Connector.Register and copied into list and poll
 * replies as group, key, value, min and max.
 */
namespace Dornenor.ValueSource {
    internal sealed class Registration {
        public double Value;

        public Registration(string group, string key, double value, double min, double max) {
            Group = group;
            Key = key;
            Value = value;
            Min = min;
            Max = max;
        }

        public string Group;
        public string Key;
        public double Min;
        public double Max;
    }
}
