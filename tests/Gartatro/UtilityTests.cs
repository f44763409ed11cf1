/*
 * Checks small helpers: name cleaning in PathUtils, copying a file onto a longer one, reading
 * scale from a rotated matrix, StringManager's parsing of numbers, booleans, lists, vectors and
 * colours, and reading named command-line arguments with Cli.
 */
using System.IO;
using GARTATRO.String;
using GARTATRO.Tools;
using UnityEngine;
using Xunit;

namespace Tests.Gartatro
{
    public class UtilityTests
    {
        [Fact]
        public void PathUtilsCleansNames()
        {
            // Accents are stripped while the base letters and the spaces stay.
            Assert.Equal("Creme brulee", PathUtils.RemoveDiacritics("Crème brûlée"));
            // Angle brackets and the colon are removed; the dot before the extension is kept.
            Assert.Equal("ab.txt", PathUtils.FilterFileName("a<b>:.txt"));
            // Both the space and the accented letter are dropped.
            Assert.Equal("abc", PathUtils.GetValidAsciiString("a b\u00e9c"));
        }

        [Fact]
        public void FilterFileNameDropsTheDoubleQuote()
        {
            Assert.Equal("Cell v2.txt", PathUtils.FilterFileName("Cell \"v2\".txt"));
        }

        [Fact]
        public void CopyWithProgressOntoALargerFileLeavesOnlyTheSource()
        {
            string source = Path.GetTempFileName(), target = Path.GetTempFileName();
            try
            {
                File.WriteAllText(source, "new");
                // The target is longer than the source, so a copy that does not truncate it would
                // leave stale bytes behind.
                File.WriteAllText(target, "older and longer");
                Utility.CopyWithProgress(source, target);
                Assert.Equal("new", File.ReadAllText(target));
            }
            finally { File.Delete(source); File.Delete(target); }
        }

        [Fact]
        public void MatrixScaleIsReadFromTheColumnsOfARotatedMatrix()
        {
            // The rotation of 90° about z mixes the axes, so the scale must come from the lengths
            // of the matrix's columns.
            Matrix4x4 matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 0, 90), new Vector3(2, 3, 4));
            Vector3 scale = matrix.GetScale();
            Assert.Equal(2f, scale.x, 4);
            Assert.Equal(3f, scale.y, 4);
            Assert.Equal(4f, scale.z, 4);
        }

        [Fact]
        public void StringManagerParsesValues()
        {
            // A comma is accepted as the decimal separator.
            Assert.Equal(1.5f, StringManager.ConvertToFloat("1,5"));
            // -2.7 becomes -2, so the value is cut toward zero rather than rounded.
            Assert.Equal(-2, StringManager.ConvertToInt("-2.7"));
            Assert.True(StringManager.ConvertToBool("TRUE"));
            Assert.True(StringManager.ConvertToBool("1.7"));
            Assert.False(StringManager.ConvertToBool("2"));
            // Semicolons separate the items, an empty item is kept, and the tab before b is
            // removed.
            Assert.Equal(new[] { "a", "", "b" }, StringManager.Split("a;;\tb"));
            Assert.Equal(new Vector3(1, 2.5f, -3), StringManager.ConvertToVector3("(1, 2.5, -3)"));
            // 255 maps to 1 and -10 to 0, and the missing alpha defaults to 1.
            Color c = StringManager.ConvertToColor("255, 0, -10");
            Assert.Equal(1f, c.r);
            Assert.Equal(0f, c.b);
            Assert.Equal(1f, c.a);
        }

        [Fact]
        public void StringManagerRejectsShortVectors()
        {
            // Two components leave the third index out of range.
            Assert.Throws<System.IndexOutOfRangeException>(() => StringManager.ConvertToVector3("1, 2"));
        }

        [Fact]
        public void CliReadsTheValueAfterAName()
        {
            var args = new[] { "app", "-xdePort", "6000", "-verbose" };
            // The value is the argument after the name; "-verbose" is the last argument, so it has
            // no value.
            Assert.Equal("6000", Cli.GetArg(args, "-xdePort"));
            Assert.Null(Cli.GetArg(args, "-verbose"));
            Assert.True(Cli.HasArg(args, "-verbose"));
            Assert.False(Cli.HasArg(args, "-missing"));
        }
    }
}
