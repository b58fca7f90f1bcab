using Xunit;

namespace BelteTor.Tests {
    // The installed-program list a profile is linked from (FileOperator reads the Uninstall keys).
    public class FileOperatorTests {
        [Fact]
        public void ProgramListSkipsAnUninstallKeyTheMachineLacks() {
            // Mono's registry has no Uninstall keys, as a 32-bit Windows has no Wow6432Node one.
            var programs = FileOperator.GetProgramAndPath();
            Assert.Empty(programs);
        }
    }
}
