using System.Collections.Generic;
using velralix;
using Xunit;

namespace tests
{
    /// The bloom's settings blending, as Score.cs starts it on a matching hit.
    public class GraphicsTests
    {
        // Score.cs: to the hit preset in 0.1 s, then back to rest in 0.5 s; VelocityGrid updates the
        // bloom through fgManager.Update(float).
        [Fact]
        public void BloomFlashBlendsToTheHitThenBackToRest()
        {
            BloomSettings rest = BloomSettings.PresetSettings[0], hit = BloomSettings.PresetSettings[1];
            fgManager bloom = new BloomComponent();
            BloomSettingsInterpolator interpolator = BloomComponent.Get.BloomSettingsInterpolator;
            interpolator.Start(new List<BloomSettings> { hit, rest }, new List<float> { 0.1f, 0.5f });

            bloom.Update(0.05f);
            Assert.Equal((rest.BloomIntensity + hit.BloomIntensity) / 2, interpolator.Current.BloomIntensity, 3);
            Assert.Equal((rest.Threshold + hit.Threshold) / 2, interpolator.Current.Threshold, 3);
            bloom.Update(0.3f);
            Assert.Equal(hit.BloomIntensity + (rest.BloomIntensity - hit.BloomIntensity) / 2, interpolator.Current.BloomIntensity, 3);
            bloom.Update(1f);
            Assert.Equal(rest.BloomIntensity, interpolator.Current.BloomIntensity, 3);
            Assert.Equal(rest.BlurAmount, interpolator.Current.BlurAmount, 3);
        }
    }
}
