using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ToolsCommonLibrary;
using ToolsCommonLibrary.CommandLine;
using ToolsCommonLibrary.Communication;
using ToolsCommonLibrary.Logging;
using Xunit;

namespace NewGenViewer.Tests
{
    public class ToolsTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ToolsTests_" + Guid.NewGuid().ToString("N"));

        public ToolsTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CliParsesOptionsAndRefusesMissingOrUnknownOnes()
        {
            var cli = new CLI(new[] { "-inputDir", "a", "b", "-out", "x" });
            cli.AddOption("-inputDir", "folders", true, 1, captureAll: true);
            cli.AddOption("-out", "output", false, 1);
            cli.AddOption("-quiet", "no output");
            Assert.True(cli.Parse());
            Assert.Equal(new List<string> { "a", "b" }, cli.GetOptionArgs("-inputDir"));
            Assert.Equal("x", cli.GetOptionArg("-out"));
            Assert.False(cli.OptionExists("-quiet"));

            var missing = new CLI(new[] { "-out", "x" });
            missing.AddOption("-inputDir", "folders", true, 1);
            missing.AddOption("-out", "output", false, 1);
            Assert.False(missing.Parse());

            var unknown = new CLI(new[] { "-what" });
            Assert.False(unknown.Parse());
        }

        [Fact]
        public void LoggersAppendTimestampedLines()
        {
            string file = Path.Combine(dir, "logs", "a.log");
            new Logger(false, file, true).WriteLine("one");
            new FileSafeLogger(false, file).WriteLine("two");
            string[] lines = File.ReadAllLines(file);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(" -\tone", lines[0]);
            Assert.EndsWith(" -\ttwo", lines[1]);
        }

        private class UpperProcessor : IMessageServerProcessor
        {
            public readonly ManualResetEvent ShutDown = new ManualResetEvent(false);

            public byte[] ProcessMessage(byte[] message, ILogger logger = null)
            {
                return Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(message).ToUpper() + "\n");
            }

            public void Shutdown()
            {
                ShutDown.Set();
            }
        }

        [Fact]
        public void LocalTcpServerAnswersLinesAndShutsDownWhenTheLastClientLeaves()
        {
            var processor = new UpperProcessor();
            var server = new LocalTcpServer(50100, 50119, processor, true);
            int port = server.Start();
            Assert.InRange(port, 50100, 50119);
            using (var client = new TcpClient("127.0.0.1", port))
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream);
                byte[] request = Encoding.UTF8.GetBytes("hello\n");
                stream.Write(request, 0, request.Length);
                Assert.Equal("HELLO", reader.ReadLine());
                Assert.False(processor.ShutDown.WaitOne(0));
            }
            Assert.True(processor.ShutDown.WaitOne(5000));
            server.Stop();
        }
    }
}
