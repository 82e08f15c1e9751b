/*
 * Round-trips ConfigFile through a temporary file: it reads an existing key, gets null for a
 * missing one, changes one entry and adds another, then checks that a second instance opened on
 * the same path sees all of this after Save.
 */
using System.IO;
using Xunit;

namespace ActsExpertise.Tests
{
    public class ConfigFileTests
    {
        [Fact]
        public void ValuesAreReadSetAndSavedBack()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "<config><add key=\"company\" value=\"45\" /><add key=\"polconstr2024\" value=\"a\" /></config>");
            try
            {
                var config = new ConfigFile();
                config.Open(path);
                Assert.Equal("45", config["company"]);
                Assert.Null(config["polconstr2025"]);

                config["polconstr2024"] = "b";
                config["stacconstr2024"] = "c";
                config.Save();

                var reopened = new ConfigFile();
                reopened.Open(path);
                Assert.Equal("b", reopened["polconstr2024"]);
                Assert.Equal("c", reopened["stacconstr2024"]);
                // Shows that Save keeps entries that were never touched.
                Assert.Equal("45", reopened["company"]);
            }
            finally
            {
                // The delete sits in finally so that the temporary file is removed even when an
                // assertion fails.
                File.Delete(path);
            }
        }
    }
}
