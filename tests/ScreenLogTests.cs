/*
 * Checks the screen log. It records a visit in the default Screen.log, reads it back both as lines
 * and as a joined Content, and deletes it. It also reads an arbitrary log file up to its first
 * blank line.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using PRITATO.UserControl.FileOperate;
using Xunit;

namespace PRITATO.UserControl.FileOperate.Tests
{
    public class ScreenLogTests
    {
        [Fact]
        public void ScreenLog_RecordReadAndDelete()
        {
            FileOperateCtl ctl = new FileOperateCtl();
            // Starts with no log, so the first record below writes a new file.
            ctl.DeleteAllFiles();
            try
            {
                Assert.True(ctl.SaveToFile(), ctl.Message);
                // A second record made right after the first is refused with a message.
                Assert.False(ctl.SaveToFile());
                Assert.NotEqual("", ctl.Message);

                FileOperateCtl reader = new FileOperateCtl();
                Assert.True(reader.OpenDefaultScreenLog(), reader.Message);
                // The record read back has 11 lines. The first is the visit time in yyyy-MM-dd
                // HH:mm:ss, which must fall within the last minute.
                Assert.Equal(11, reader.LogLineList.Count);
                DateTime visited = DateTime.ParseExact((string)reader.LogLineList[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                Assert.InRange(visited, DateTime.Now.AddMinutes(-1), DateTime.Now);
                // Content puts an @ before each line and joins them, as in @a@b@c.
                Assert.Equal(string.Concat(reader.LogLineList.Cast<string>().Select(l => "@" + l)), reader.Content);

                Assert.True(ctl.DeleteAllFiles());
                // Once the log is gone, deleting again returns false.
                Assert.False(ctl.DeleteAllFiles());
                Assert.False(reader.OpenDefaultScreenLog());
                Assert.EndsWith("Screen.log不存在！", reader.Message);
                Assert.Equal("", reader.Content);
            }
            finally
            {
                ctl.DeleteAllFiles();
            }
        }

        [Fact]
        public void OpenScreenLog_GathersLinesUpToBlank_AndReportsMissingPath()
        {
            string path = Path.Combine(Path.GetTempPath(), "screen-" + Guid.NewGuid() + ".log");
            // The blank fourth line ends the reading, so d is never gathered. " b " keeps its
            // spaces in LogLineList but loses them in Content.
            File.WriteAllText(path, "a\r\n b \r\nc\r\n\r\nd\r\n");
            try
            {
                FileOperateCtl ctl = new FileOperateCtl();
                Assert.True(ctl.OpenScreenLog(path), ctl.Message);
                Assert.Equal("@a@b@c", ctl.Content);
                Assert.Equal(new[] { "a", " b ", "c" }, ctl.LogLineList.Cast<string>());

                Assert.False(ctl.OpenScreenLog(path + ".none"));
                Assert.Equal(path + ".none不存在！", ctl.Message);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
