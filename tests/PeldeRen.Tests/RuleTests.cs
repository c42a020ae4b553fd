/*
 * Calls the program's path, copy, temp-name and version helpers directly, without a window, to pin
 * down edge cases that page calls alone do not single out.
 */
using System;
using System.IO;
using Xunit;

namespace PeldeRen.Tests
{
    /// <summary>
    /// Rules of the program's own helpers that no page call reaches alone.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void ACombinedPathStaysInsideItsFolder()
        {
            var folder = Path.Combine(TestFiles.Folder, "basis");
            Assert.Equal(Path.Combine(folder, "a.txt"), FileSystem.safeCombinePath(folder, "a.txt"));
            // A sibling folder that only shares the name as a prefix, basis2 next to basis, must
            // be refused like the .. case; xUnit's Assert.Throws demands exactly Exception here,
            // not a subtype.
            Assert.Throws<Exception>(() => FileSystem.safeCombinePath(folder, folder + "2" + Path.DirectorySeparatorChar + "a.txt"));
            Assert.Throws<Exception>(() => FileSystem.safeCombinePath(folder, ".." + Path.DirectorySeparatorChar + "a.txt"));
        }

        [Fact]
        public void ACopyOfAFolderThatFailsIsReported()
        {
            // Two new empty folders, with an a.txt in each, so the copy runs into an existing
            // file.
            var source = Directory.CreateDirectory(TestFiles.NewPath("")).FullName;
            var target = Directory.CreateDirectory(TestFiles.NewPath("")).FullName;
            File.WriteAllText(Path.Combine(source, "a.txt"), "nieuw");
            File.WriteAllText(Path.Combine(target, "a.txt"), "oud");
            // Without the overwrite flag the existing a.txt stops the copy with an IOException;
            // with true it is replaced by the source's content.
            Assert.Throws<IOException>(() => FileSystem.copyRecursive(source, target));
            FileSystem.copyRecursive(source, target, true);
            Assert.Equal("nieuw", File.ReadAllText(Path.Combine(target, "a.txt")));
        }

        [Fact]
        public void AFileNameWithoutExtensionKeepsItsName()
        {
            // A file named rapport already exists, so the helper has to pick a new name, and the
            // expected form is rapport(N) with no extension added.
            File.WriteAllText(Path.Combine(Settings.TempFolder, "rapport"), "");
            Assert.Matches(@"^rapport\(\d+\)$", Path.GetFileName(FileSystem.getTempFileUsingFilename("rapport")));
        }

        [Fact]
        public void VersionsCompareTheirMinorAsANumber()
        {
            // 1.10 is above 1.9 because 10 is compared with 9 as numbers; compared as text it
            // would come out lower.
            Assert.True(new VersionParse("1.10").CompareTo(new VersionParse("1.9")) > 0);
            Assert.True(new VersionParse("1.10").CompareTo(new VersionParse("1.1")) > 0);
            Assert.True(new VersionParse("2.0.5").CompareTo(new VersionParse("1.10.9")) > 0);
            Assert.True(new VersionParse("1.2.3").CompareTo(new VersionParse("1.2.4")) < 0);
            // The program's own version must be below Major.10, so its minor has to be under 10.
            Assert.True(VersionInfo.CompareTo(new VersionParse(VersionInfo.Major + ".10")) < 0);
        }
    }
}
