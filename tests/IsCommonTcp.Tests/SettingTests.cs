/*
 * Checks that a teacher's first start writes the default network setting to the settings file, and
 * that a later start uses values edited in that file.
 */
using System.IO;

using Newtonsoft.Json;
using Xunit;

using DalneVex.TCAT.Data;
using IsCommonData.Setting;

using static IsCommonTcp.Tests.Classroom;

namespace IsCommonTcp.Tests
{
    /// <summary>
    /// The network settings file (TcpSetting).
    /// </summary>
    public class SettingTests
    {
        [Fact]
        public void FirstStartWritesTheSettingAndTheNextStartUsesItsChanges()
        {
            using (var room = new Classroom())
            {
                room.Start(RunType.Teacher);
                var written = JsonConvert.DeserializeObject<TcpSetting>(File.ReadAllText(room.SettingPath));
                // Comparing the JSON of both objects checks every serialized property, so the
                // written file must match a freshly constructed TcpSetting.
                Assert.Equal(JsonConvert.SerializeObject(new TcpSetting()), JsonConvert.SerializeObject(written));

                // With a single retry allowed, a later connection event of the second start is
                // expected to report the retry count as exceeded.
                written.LiveCheckRetryInterval = 1;
                written.LiveCheckMaxRetryCount = 1;
                File.WriteAllText(room.SettingPath, JsonConvert.SerializeObject(written));
                var next = room.Start(RunType.Teacher);
                room.StopRoot();
                Assert.False((bool)Event(next, "resp", "TcpConnectionChangedEventArgs")["HasRetryCountOver"]);
                Assert.True((bool)Event(next, "resp", "TcpConnectionChangedEventArgs", 0, 4)["HasRetryCountOver"]);
            }
        }
    }
}
