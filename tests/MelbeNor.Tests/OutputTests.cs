using MelbeNor.Logic.Settings.Data;
using MelbeNor.Logic.Settings.Data.CustomizableValues;
using Xunit;

namespace MelbeNor.Tests
{
    public class OutputTests
    {
        [Fact]
        public void DefaultProfileFitsA4AndA30x45PhotoDoesNot()
        {
            Output output = new Output();
            Assert.True(output.doesPhotoFormatFit(output.photoFormat));
            Assert.False(output.doesPhotoFormatFit(new PhotoDimensions().GetItemByName("30x45cm")));
        }
    }
}
