namespace Dornenor.ValueSource {
    /// <summary>
    /// Min and Max are reported to the remote tool; Value is kept as given here, and
    /// ValueContainer.Read clamps what it returns to them.
    /// </summary>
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
