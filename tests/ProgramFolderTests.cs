using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Tests
{
    /// <summary>
    /// MainView's update check reads "version" from the program's folder and starts Updater.exe
    /// from there; the build must leave both beside CellularMeter.exe.
    /// </summary>
    public class ProgramFolderTests
    {
        [Fact]
        public void ProgramFolder_HoldsUpdaterAndIntegerVersion()
        {
            string folder = typeof(ProgramFolderTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .Single(a => a.Key == "CellularMeterFolder").Value;

            Assert.True(File.Exists(Path.Combine(folder, "CellularMeter.exe")));
            Assert.True(File.Exists(Path.Combine(folder, "Updater.exe")));
            Assert.True(int.TryParse(File.ReadAllText(Path.Combine(folder, "version")), out _));
        }
    }
}
