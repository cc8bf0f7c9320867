using System;

namespace Simplex
{
    /// <summary>
    /// A single offset/scaled noise source, that also allows octaves (multiple frequencies added together)
    /// </summary>
    public sealed class NoiseSource
    {
        private readonly float _amplitude;

        private readonly float _xOffset;
        private readonly float _xScale;

        private readonly float _yOffset;
        private readonly float _yScale;

        private readonly float _zOffset;
        private readonly float _zScale;

        private readonly int _octaves;

        /// <summary>
        /// Generates a random generator with a fixed octaves = 1
        /// </summary>
        /// <param name="source">The random source for generation</param>
        public NoiseSource(Random source)
        {
            // Offsets fall in [-1000, 1000), so sources built from one Random sample different
            // regions of the noise field.
            _xOffset = (float)((source.NextDouble() - 0.5) * 2000.0);
            _yOffset = (float)((source.NextDouble() - 0.5) * 2000.0);
            _zOffset = (float)((source.NextDouble() - 0.5) * 2000.0);
            // Scales stay within [0.99, 1.01), so every random source keeps nearly the same
            // feature size but does not line up exactly with the others.
            _xScale = 1f + (float)((source.NextDouble() - 0.5) * 2.0) * 0.01f;
            _yScale = 1f + (float)((source.NextDouble() - 0.5) * 2.0) * 0.01f;
            _zScale = 1f + (float)((source.NextDouble() - 0.5) * 2.0) * 0.01f;
            // Random sources always use a single octave, so the octave normalisation in the
            // other constructor is not needed and the amplitude stays 1.
            _octaves = 1;
            _amplitude = 1f;
        }

        /// <summary>
        /// Generate a specific noise source
        /// </summary>
        /// <param name="xOffset">The X offset</param>
        /// <param name="yOffset">The Y offset</param>
        /// <param name="zOffset">The Z offset</param>
        /// <param name="amplitude">The amplitude of the function</param>
        /// <param name="frequency">The frequency of the function</param>
        /// <param name="octaves">The amount of octaves to use for generation</param>
        public NoiseSource(float xOffset, float yOffset, float zOffset, float amplitude, float frequency,
            int octaves)
        {
            _xOffset = xOffset;
            _xScale = frequency;
            _yOffset = yOffset;
            _yScale = frequency;
            _zOffset = zOffset;
            _zScale = frequency;
            _amplitude = amplitude;
            _octaves = octaves;
            //Magic time!
            float totalAmplitude = 0;
            // With octaves 0 the loop does not run, so the division below is by zero.
            for (int i = 0; i < _octaves; i++)
            {
                // Octave i is weighted 1/2^i in Generate, so with octaves 3 this sums 1 + 1/2 + 1/4 = 1.75.
                totalAmplitude += 1f / (1 << i);
            }
            _amplitude /= totalAmplitude;
        }

        /// <summary>
        /// Generate the specific noise
        /// </summary>
        /// <param name="x">The X coordinate</param>
        /// <returns>The noise value, -amplitude &lt;= noise &lt;= amplitude</returns>
        public float Generate(float x)
        {
            // This shortcut gives the same result as one pass of the loop, where freq is 1.
            if (_octaves == 1)
            {
                // The offset is added before scaling, so it is measured in input coordinates
                // rather than in noise space.
                return _amplitude * Noise.Generate((x + _xOffset) * _xScale);
            }
            else
            {
                float amplitude = 0f;
                for (int i = 0; i < _octaves; i++)
                {
                    // Each octave doubles the frequency (1, 2, 4, …) and its contribution is
                    // divided by that frequency, so finer layers add less.
                    float freq = 1f * (1 << i);
                    amplitude += Noise.Generate((x + _xOffset) * _xScale * freq) / freq;
                }
                // The summed layers are scaled by the normalised amplitude set in the constructor.
                return amplitude * _amplitude;
            }
        }

        /// <summary>
        /// Generate the specific noise
        /// </summary>
        /// <param name="x">The X coordinate</param>
        /// <param name="y">The Y coordinate</param>
        /// <returns>The noise value, -amplitude &lt;= noise &lt;= amplitude</returns>
        public float Generate(float x, float y)
        {
            if (_octaves == 1)
            {
                return _amplitude * Noise.Generate((x + _xOffset) * _xScale, (y + _yOffset) * _yScale);
            }
            else
            {
                float amplitude = 0f;
                for (int i = 0; i < _octaves; i++)
                {
                    // Same doubling as the one-coordinate overload; both axes are scaled by one
                    // shared factor.
                    float freq = 1f * (1 << i);
                    amplitude += Noise.Generate((x + _xOffset) * _xScale * freq, (y + _yOffset) * _yScale * freq) / freq;
                }
                return amplitude * _amplitude;
            }
        }

        /// <summary>
        /// Generate the specific noise
        /// </summary>
        /// <param name="x">The X coordinate</param>
        /// <param name="y">The Y coordinate</param>
        /// <param name="z">The Z coordinate</param>
        /// <returns>The noise value, -amplitude &lt;= noise &lt;= amplitude</returns>
        public float Generate(float x, float y, float z)
        {
            if (_octaves == 1)
            {
                return _amplitude * Noise.Generate((x + _xOffset) * _xScale, (y + _yOffset) * _yScale,
                    (z + _zOffset) * _zScale);
            }
            else
            {
                float amplitude = 0f;
                for (int i = 0; i < _octaves; i++)
                {
                    // Same doubling as the one-coordinate overload; all three axes are scaled by
                    // one shared factor.
                    float freq = 1f * (1 << i);
                    amplitude += Noise.Generate((x + _xOffset) * _xScale * freq, (y + _yOffset) * _yScale * freq, (z + _zOffset) * _zScale * freq) / freq;
                }
                return amplitude * _amplitude;
            }
        }
    }
}
