/*
 * Checks Output's paper and licence checks: whether a print size fits the paper, which flag
 * isSettingsOk raises for each setting and licence, how paper sizes compare with the office
 * licence limit, and how custom print sizes are named and listed. Flags swaps in a fresh
 * StaticStorage.loggedUser before each call, and the constructor initialises StaticStorage before
 * every test.
 */
using System.Linq;
using MelbeNor.Logic.Models;
using MelbeNor.Logic.Settings.Data;
using MelbeNor.Logic.Settings.Data.CustomizableValues;
using Xunit;

namespace MelbeNor.Tests
{
    public class OutputTests
    {
        public OutputTests()
        {
            StaticStorage.Init();
        }

        [Fact]
        public void DefaultProfileFitsA4AndA30x45PhotoDoesNot()
        {
            Output output = new Output();
            // The default print size fits the default paper, but 30x45 does not.
            Assert.True(output.doesPhotoFormatFit(output.photoFormat));
            Assert.False(output.doesPhotoFormatFit(new PhotoDimensions().GetItemByName("30x45cm")));
        }

        /// <summary>
        /// Runs isSettingsOk for a fresh user holding the given licences and returns its five flags
        /// in order: format, cut and stack, fixed distance, office paper, test paper.
        /// </summary>
        private static bool[] Flags(Output output, bool licence = false, bool officeLicence = false)
        {
            StaticStorage.loggedUser = new User();
            StaticStorage.loggedUser.license.licenseValid = licence;
            StaticStorage.loggedUser.license.officeLicenseValid = officeLicence;
            bool format = false, cutnStack = false, distance = false, office = false, test = false;
            bool ok = output.isSettingsOk(ref format, ref cutnStack, ref distance, ref office, ref test);
            bool[] flags = { format, cutnStack, distance, office, test };
            // The return value must match the flags: true exactly when no flag is raised.
            Assert.Equal(!flags.Any(f => f), ok);
            return flags;
        }

        private static Output WithPaper(string paper)
        {
            Output output = new Output();
            output.paperFormat = new PaperDimensions().GetItemByName(paper);
            return output;
        }

        [Fact]
        public void IsSettingsOkRaisesEachFlagOnItsOwnCase()
        {
            Assert.Equal(new[] { false, false, false, false, false }, Flags(new Output()));

            Output tooBig = new Output();
            tooBig.photoFormat = new PhotoDimensions().GetItemByName("30x45cm");
            Assert.Equal(new[] { true, false, false, false, false }, Flags(tooBig));

            Output cutnStack = new Output();
            cutnStack.imposition = Output.Imposition.CUT_N_STACK;
            // Cut and stack on its own raises its flag, and switching the grouping to PDF clears
            // it.
            Assert.Equal(new[] { false, true, false, false, false }, Flags(cutnStack));
            cutnStack.photoGrouping = Output.PhotoGrouping.PDF;
            Assert.Equal(new[] { false, false, false, false, false }, Flags(cutnStack));

            Output distance = new Output();
            distance.fixedPhotoDistance = true;
            distance.fixedPhotoDistanceY = 5;
            // A fixed distance with 5 mm vertical spacing raises only the distance flag.
            Assert.Equal(new[] { false, false, true, false, false }, Flags(distance));

            // A3 with no licence raises only the test-paper flag, and the office licence clears
            // it. SRA3 under the office licence raises the office flag instead, and the full
            // licence accepts it.
            Assert.Equal(new[] { false, false, false, false, true }, Flags(WithPaper("A3")));
            Assert.Equal(new[] { false, false, false, false, false }, Flags(WithPaper("A3"), officeLicence: true));
            Assert.Equal(new[] { false, false, false, true, false }, Flags(WithPaper("SRA3"), officeLicence: true));
            Assert.Equal(new[] { false, false, false, false, false }, Flags(WithPaper("SRA3"), licence: true));
        }

        [Fact]
        public void PaperBiggerThanA3EitherWayIsTooBigForTheOfficeLicence()
        {
            PaperDimensions paper = new PaperDimensions();
            Assert.False(paper.isBiggerThanMaxOffice(paper.GetItemByName("A4")));
            // Turned A3 at 297 x 420 mm is still within the limit, so the comparison does not
            // depend on orientation.
            Assert.False(paper.isBiggerThanMaxOffice(new Dimensions.Item(false, "A3 turned", 297, 420)));
            Assert.True(paper.isBiggerThanMaxOffice(paper.GetItemByName("SRA3")));
        }

        [Fact]
        public void CustomSizeIsListedAfterTheDefaultsAndFoundByItsName()
        {
            PhotoDimensions sizes = new PhotoDimensions();
            // Custom sizes are given in millimetres, and 250 x 120 mm is named in centimetres as
            // 25x12cm.
            sizes.customItems.Add(new Dimensions.CustomItem { width = 250, height = 120 });

            Dimensions.Item custom = sizes.GetAllItems().Last();
            Assert.True(custom.custom);
            Assert.Equal("25x12cm", custom.name);
            Assert.Equal(250, sizes.GetItemByName("25x12cm").width);
        }
    }
}
