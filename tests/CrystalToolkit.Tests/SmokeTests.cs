using Alletor.Crystal.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CrystalToolkit.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void PictureBoxBuilds()
        {
            var box = new CrystalPictureBox();
            Assert.NotNull(box);
        }
    }
}
