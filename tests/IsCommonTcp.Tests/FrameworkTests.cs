/*
 * Tests three framework rules that the job tests depend on, without a network. Manager feeds
 * headers straight into OnCommandReceived, and two Probe handlers show which handler and method a
 * received code reaches. Hub runs Handler instances and shows how pushed actions are matched to
 * methods by group, method name and argument types. The last test checks the .NET types that
 * GetJsonValue returns for JSON, BSON and empty bodies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using Xunit;

using DalneVex.TCAT;
using DalneVex.TCAT.Commands;
using DalneVex.TCAT.Data;
using DalneVex.TCAT.Message;
using IsCommonTcp.Const;

namespace IsCommonTcp.Tests
{
    /// <summary>
    /// The framework's rules that the jobs rest on: dispatch of received commands, the action hub,
    /// and the bodies' values.
    /// </summary>
    public class FrameworkTests
    {
        [Fact]
        public void ReceivedCodeReachesTheProcOfItsGroupsHandler()
        {
            // Called before any CommandCode.GetValue lookup in this test.
            IsCommandCode.CoodinateCommandCode();
            var manager = new Manager();
            // Each probe takes the group of the code it is built with.
            var management = new Probe(manager, CommandCode.GetValue("Lock"));
            var image = new Probe(manager, CommandCode.GetValue("ChangeStudentThumbnailInfo"));
            manager.AddCommandHandler(management);
            manager.AddCommandHandler(image);

            manager.Receive(CommandCode.GetValue("ChangeStudentThumbnailInfo"));
            manager.Receive(CommandCode.GetValue("Lock"));
            // Neither probe has an UnLockProc, so this code adds nothing to either list.
            manager.Receive(CommandCode.GetValue("UnLock"));

            // Each probe records only its own group's command, and the image probe's Proc is found
            // even though it is protected.
            Assert.Equal(new[] { "LockProc" }, management.Received);
            Assert.Equal(new[] { "ChangeStudentThumbnailInfoProc" }, image.Received);
        }

        [Fact]
        public void HubCallsTheMethodWhoseParametersFitAndGoesOnAfterAnError()
        {
            var hub = new Hub();
            var first = new Handler("a");
            var second = new Handler("b");
            hub.AddHandler(first);
            hub.AddHandler(second);
            hub.Start();

            // Group "a" reaches only first. The string, the int 5, and the null all match; the
            // null goes to Act(string) and prints as empty.
            hub.Push(new ActionEventArgs("a", "Act", this, new object[] { "text" }), "test");
            hub.Push(new ActionEventArgs("a", "Act", this, new object[] { 5 }), "test");
            hub.Push(new ActionEventArgs("a", "Act", this, new object[] { null }), "test");
            // The byte widens to short, and the pair fits only Act(short, object).
            hub.Push(new ActionEventArgs("a", "Act", this, new object[] { (byte)7, null }), "test");
            // A double fits no overload, so this push makes no call.
            hub.Push(new ActionEventArgs("a", "Act", this, new object[] { 1.5 }), "test");
            // Throw raises an exception, and the pushes after it are still handled.
            hub.Push(new ActionEventArgs("a", "Throw", this, null), "test");
            // A null group reaches both handlers.
            hub.Push(new ActionEventArgs(null, "Act", this, new object[] { "all" }), "test");

            // Only the last push reaches second, so the check on first relies on pushes being
            // handled in order. The wait is limited to 5000 ms.
            Assert.True(SpinWait.SpinUntil(() => second.Calls.Count == 1, 5000));
            Assert.Equal(new[] { "string text", "int 5", "string ", "short 7", "string all" }, first.Calls);
            Assert.Equal(new[] { "string all" }, second.Calls);
        }

        [Fact]
        public void BodyValuesHaveTheDocumentedTypes()
        {
            var header = CommandHandlerBase.CreateHeader1(CommandType.Notify, 1u, RunType.Teacher, CommandDataType.Json, false);
            // Every JSON integer comes back as long, and nested objects and arrays come back as
            // JObject and JArray.
            var json = new CommandEventArgs(new Command(null, header, new[] { Command.KV("i", 5), Command.KV("r", 1.5), Command.KV("b", true), Command.KV("s", "x"), Command.KV("o", new { a = 1 }), Command.KV("l", new[] { 1 }) })).GetJsonValue();
            Assert.Equal(new[] { typeof(long), typeof(double), typeof(bool), typeof(string), typeof(JObject), typeof(JArray) }, new[] { "i", "r", "b", "s", "o", "l" }.Select(k => json[k].GetType()));

            // The BSON body is built by hand with a binary value and an empty array.
            var stream = new MemoryStream();
            using (var writer = new BsonWriter(stream))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("i");
                writer.WriteValue(5);
                writer.WritePropertyName("r");
                writer.WriteValue(1.5);
                writer.WritePropertyName("d");
                writer.WriteValue(new byte[] { 1 });
                writer.WritePropertyName("l");
                writer.WriteStartArray();
                writer.WriteEndArray();
                writer.WriteEndObject();
            }
            var bson = new CommandEventArgs(new Command(null, header, stream.ToArray())).GetJsonValue();
            // BSON keeps the binary value as byte[] and, as with JSON, widens the int to long.
            Assert.Equal(new[] { typeof(long), typeof(double), typeof(byte[]), typeof(JArray) }, new[] { "i", "r", "d", "l" }.Select(k => bson[k].GetType()));

            // An empty string body yields an empty result rather than an error.
            Assert.Empty(new CommandEventArgs(new Command(null, header, string.Empty)).GetJsonValue());
        }

        private class Hub : ActionEventHubBase
        {
        }

        /// <summary>
        /// Each call records its overload and argument, so the hub test can see which method was
        /// chosen.
        /// </summary>
        public class Handler : ActionHandlerBase
        {
            public Handler(string group)
                : base(group)
            {
            }

            public List<string> Calls { get; } = new List<string>();

            public void Act(string text) => Calls.Add("string " + text);

            public void Act(int number) => Calls.Add("int " + number);

            public void Act(short code, object sender) => Calls.Add("short " + code);

            public void Throw() => throw new InvalidOperationException("harmless");
        }

        /// <summary>
        /// Every abstract member is stubbed with null, 0 or a no-op, and only Receive is used.
        /// </summary>
        private class Manager : CommandManagerBase
        {
            public override bool IsDeviceLock { get; protected set; }

            public override byte MyNetCode { get; protected set; }

            public override IStudentNetInfo GetStudentInfoByNetCode(byte netCode) => null;

            public override IStudentNetInfo GetStudentInfoById(long id) => null;

            public override byte GetStudentNetCode(long id) => 0;

            public override byte[] GetStudentNetCode(long[] ids) => null;

            public override void Talk(string group, string action, object owner, object[] data, string caller = "")
            {
            }

            public void Receive(string code)
            {
                // A Request header with the given code and an empty string body is raised as if it
                // had come from the network.
                var header = CommandHandlerBase.CreateHeader1(CommandType.Request, code, RunType.Teacher, CommandDataType.Json, false);
                OnCommandReceived(this, new CommandEventArgs(new Command(null, header, string.Empty)));
            }
        }

        private class Probe : TcpCommandHandler
        {
            public Probe(CommandManagerBase manager, string code)
                : base(manager)
            {
                // Only the top byte of the parsed code is kept as the handler's group; for code
                // 0x08000009 this gives 0x08000000.
                Target = uint.Parse(code) & 0xFF000000u;
            }

            public List<string> Received { get; } = new List<string>();

            /// <summary>
            /// Received commands are dispatched to the method named after the command plus Proc.
            /// </summary>
            public void LockProc(object sender, ICommandEventArgs e) => Received.Add("LockProc");

            protected void ChangeStudentThumbnailInfoProc(object sender, ICommandEventArgs e) => Received.Add("ChangeStudentThumbnailInfoProc");
        }
    }
}
