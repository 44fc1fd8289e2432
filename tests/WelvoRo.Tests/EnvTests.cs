/*
 * Checks Env's INI writing and reading against a file in a new temporary directory. The
 * constructor points the static Env.filePath there and Dispose deletes the directory, so each test
 * starts with no file.
 */
using System;
using System.IO;
using System.Text;
using WelvoRo.LIB;
using Xunit;

namespace WelvoRo.Tests
{
    public class EnvTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public EnvTests()
        {
            Env.filePath = Path.Combine(dir, "WelvoRo.ini");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SettingsOfBothSectionsReadBackAndAKeyIsReplacedInPlace()
        {
            Env.SetEnv("DATABASE", "IP", "127.0.0.1");
            Env.SetEnv("TIMESYNC", "ISSYNC", "1");
            Env.SetEnv("DATABASE", "PORT", "3306");
            // IP is set again after PORT was added, so the existing IP line must be overwritten in
            // place; the Single check at the end proves no second IP line was appended.
            Env.SetEnv("DATABASE", "IP", "localhost");

            // One builder is reused, because GetEnv clears it on every call.
            StringBuilder sb = new StringBuilder(255);
            Env.GetEnv("DATABASE", "IP", sb);
            Assert.Equal("localhost", sb.ToString());
            Env.GetEnv("DATABASE", "PORT", sb);
            Assert.Equal("3306", sb.ToString());
            Env.GetEnv("TIMESYNC", "ISSYNC", sb);
            Assert.Equal("1", sb.ToString());
            Assert.Single(File.ReadAllLines(Env.filePath), line => line.StartsWith("IP="));
        }

        [Fact]
        public void MissingFileSectionOrKeyEmptiesTheBuilder()
        {
            StringBuilder sb = new StringBuilder("previous");
            // No file exists yet, so the builder's earlier text must be cleared.
            Env.GetEnv("DATABASE", "IP", sb);
            Assert.Equal("", sb.ToString());

            Env.SetEnv("DATABASE", "IP", "127.0.0.1");
            Env.GetEnv("DATABASE", "IP", sb);
            Env.GetEnv("DATABASE", "TABLE", sb);
            Assert.Equal("", sb.ToString());
            Env.GetEnv("DATABASE", "IP", sb);
            // IP exists only under DATABASE, so TIMESYNC must give empty; the read just before
            // fills the builder, so the empty result proves the clear.
            Env.GetEnv("TIMESYNC", "IP", sb);
            Assert.Equal("", sb.ToString());
        }
    }
}
