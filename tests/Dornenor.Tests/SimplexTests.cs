using System.Collections.Generic;
using Simplex;
using Xunit;

namespace Dornenor.Tests
{
    public class SimplexTests
    {
        [Fact]
        public void NoiseSourceStaysWithinAmplitudeAndChangesWithInput()
        {
            foreach (var octaves in new[] { 1, 3 })
            {
                var source = new NoiseSource(10f, 20f, 30f, 2.5f, 0.37f, octaves);
                var seen1 = new HashSet<float>();
                var seen2 = new HashSet<float>();
                var seen3 = new HashSet<float>();
                for (var i = 0; i < 200; i++)
                {
                    var v = i * 0.731f;
                    var one = source.Generate(v);
                    var two = source.Generate(v, -v * 0.5f);
                    var three = source.Generate(v, v * 0.3f, -v);
                    foreach (var value in new[] { one, two, three })
                        Assert.InRange(value, -2.5f, 2.5f);
                    seen1.Add(one);
                    seen2.Add(two);
                    seen3.Add(three);
                }
                Assert.True(seen1.Count > 100);
                Assert.True(seen2.Count > 100);
                Assert.True(seen3.Count > 100);
            }
        }
    }
}
