/*
 * Exercises the store of saved bodies in zlbtemp under the system directory. Each save writes two
 * files sharing a base name: ZW.tmp holds the body and .ini holds the info keys. GetZhenWen shows
 * a picker form, whose buttons and list the tests drive through Dialogs timers. Titles carry a
 * per-test tick tag, so rows and files from other runs are ignored. Every saved base name is
 * recorded, so Dispose deletes both of its files afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PRITATO.UserControl.FileOperate;
using PRITATO.UserControl.FileOperateCtl;
using Xunit;

namespace PRITATO.UserControl.FileOperate.Tests
{
    public class ZhenWenTests : IDisposable
    {
        static readonly string Dir = Environment.SystemDirectory + @"\zlbtemp\";
        /// <summary>
        /// Taken when the instance is built. xUnit builds a new instance for each test, so each
        /// test gets its own tag.
        /// </summary>
        readonly string tag = DateTime.Now.Ticks.ToString();
        readonly List<string> saved = new List<string>();
        readonly FileOperateCtl ctl = new FileOperateCtl();

        /// <summary>保存一个正文，返回它的基本名；同一秒内的第二次保存会失败，所以先等到下一秒刚开始</summary>
        string Save(string body, string title, string level)
        {
            // Sleeps until just past the next second. For example, at 300 ms it sleeps 750 ms and
            // wakes about 50 ms into the next second, which leaves almost a full second for the
            // save.
            System.Threading.Thread.Sleep(1050 - DateTime.Now.Millisecond);
            ctl.SaveZhenWen(body, title + tag, level);
            // Single throws unless exactly one ini in the folder has this tagged title, which pins
            // down the file just written.
            string ini = Directory.GetFiles(Dir, "*.ini").Single(f => FileOperateCtl.IniReadValue("info", "BiaoTi", f) == title + tag);
            saved.Add(ini.Substring(0, ini.Length - ".ini".Length));
            return saved.Last();
        }

        public void Dispose()
        {
            foreach (string name in saved)
            {
                // File.Delete ignores files that are already gone, such as those removed by the
                // delete test.
                File.Delete(name + ".ini");
                File.Delete(name + "ZW.tmp");
            }
        }

        static ListView List(Form f)
        {
            // The string indexer searches only the form's direct children, by control name.
            return (ListView)f.Controls["listView1"];
        }

        /// <summary>本测试保存的行的标题（去掉 tag），按列表中的顺序</summary>
        string[] Titles(Form f)
        {
            // Keeps only the rows that end in this test's tag and strips the tag, so foreign rows
            // in the shared folder do not disturb the order being checked.
            return List(f).Items.Cast<ListViewItem>().Where(i => i.Text.EndsWith(tag)).Select(i => i.Text.Replace(tag, "")).ToArray();
        }

        ListViewItem Row(Form f, string title)
        {
            return List(f).Items.Cast<ListViewItem>().Single(i => i.Text == title + tag);
        }

        static void Click(Form f, string button)
        {
            ((Button)f.Controls[button]).PerformClick();
        }

        static void Raise(ListView list, string handler, EventArgs e)
        {
            // Calls the protected ListView handler with the exact argument type, which raises the
            // event the way a user gesture would.
            typeof(ListView).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(list, new object[] { e });
        }

        [Fact]
        public void SaveZhenWen_WritesBodyAndIni_AfterClearingOldFiles()
        {
            Directory.CreateDirectory(Dir);
            string old = Dir + "old" + tag;
            File.WriteAllText(old, "x");
            // Backdated three days, so the clearing that SaveZhenWen does should remove it.
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-3));

            // 区域设置的日期格式带斜杠，基本名也不能带
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("zh-CN");
            string name;
            try
            {
                name = Save("正文 body 1", "标题", "2");
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.False(File.Exists(old));
            Assert.Equal("", ctl.Message);
            Assert.Equal("正文 body 1", File.ReadAllText(name + "ZW.tmp"));
            Assert.Equal("2", FileOperateCtl.IniReadValue("info", "MiJi", name + ".ini"));
            Assert.Equal("", FileOperateCtl.IniReadValue("info", "Nope", name + ".ini"));
            Assert.Equal("", FileOperateCtl.IniReadValue("info", "MiJi", name + ".none.ini"));

            // 同一秒内的第二次保存失败时要在 Message 中报告，第一次保存的正文不变
            ctl.SaveZhenWen("body 2", "标题2" + tag, "1");
            // There is no sleep here, so this save falls in the same second as the first. It must
            // fail and leave the first files untouched.
            Assert.StartsWith("保存出现异常：", ctl.Message);
            Assert.Equal("正文 body 1", File.ReadAllText(name + "ZW.tmp"));
            Assert.Equal("标题" + tag, FileOperateCtl.IniReadValue("info", "BiaoTi", name + ".ini"));
        }

        [Fact]
        public void GetZhenWen_ReturnsChosenBody_AndRefusesBadPicks()
        {
            Save("正文 A", "A", "1");
            Save("body B", "B", "3");
            List<string> messages = new List<string>();
            Dialogs.When(f => f is Form1, f =>
            {
                // Each message box answer is armed before the click that opens the box. The click
                // blocks in the box's modal loop, and each When acts only once.
                Dialogs.AnswerMessageBox(DialogResult.OK, messages.Add);
                Click(f, "button1");
                Row(f, "A").Selected = true;
                Row(f, "B").Selected = true;
                Dialogs.AnswerMessageBox(DialogResult.OK, messages.Add);
                Click(f, "button1");
                Row(f, "B").Selected = false;
                // With only A selected, button1 closes the picker, and GetZhenWen returns A's body
                // and sets MiJi to A's level.
                Click(f, "button1");
            });
            Assert.Equal("正文 A", ctl.GetZhenWen());
            Assert.Equal("1", ctl.MiJi);
            Assert.Equal(new[] { "请选择要操作的正文!", "只能选择一个正文!" }, messages);

            Dialogs.When(f => f is Form1, f =>
            {
                Row(f, "B").Selected = true;
                // Double-clicking the selected row chooses it, just as button1 does.
                Raise(List(f), "OnDoubleClick", EventArgs.Empty);
            });
            Assert.Equal("body B", ctl.GetZhenWen());
            Assert.Equal("3", ctl.MiJi);

            // button2 closes the picker without a choice, giving an empty string.
            Dialogs.When(f => f is Form1, f => Click(f, "button2"));
            Assert.Equal("", ctl.GetZhenWen());
        }

        [Fact]
        public void Delete_RemovesSelectedBodiesAfterYes()
        {
            string a = Save("body A", "A", "1");
            Save("body B", "B", "1");
            List<string> messages = new List<string>();
            string[] left = null;
            Dialogs.When(f => f is Form1, f =>
            {
                Dialogs.AnswerMessageBox(DialogResult.OK, messages.Add);
                Click(f, "button3");
                Row(f, "A").Selected = true;
                Dialogs.AnswerMessageBox(DialogResult.Yes, messages.Add);
                Click(f, "button3");
                // Captured after the Yes answer has deleted A, and before button2 closes the form.
                left = Titles(f);
                Click(f, "button2");
            });
            ctl.GetZhenWen();
            Assert.Equal(new[] { "请选择要删除的行!", "删除后将不能恢复,确定要删除吗?" }, messages);
            Assert.Equal(new[] { "B" }, left);
            Assert.False(File.Exists(a + ".ini"));
            Assert.False(File.Exists(a + "ZW.tmp"));
        }

        [Fact]
        public void ColumnClick_SortsDescendingFirst_ThenAlternates()
        {
            // 标题与保存时间的顺序相反，按第二列排序才能得到下面的顺序
            Save("body B", "B", "1");
            Save("body A", "A", "1");
            List<string[]> orders = new List<string[]>();
            Dialogs.When(f => f is Form1, f =>
            {
                for (int i = 0; i < 3; i++)
                {
                    // The first click sorts descending, which puts A, saved later, first; each
                    // further click reverses the order.
                    Raise(List(f), "OnColumnClick", new ColumnClickEventArgs(1));
                    orders.Add(Titles(f));
                }
                Click(f, "button2");
            });
            ctl.GetZhenWen();
            Assert.Equal(new[] { new[] { "A", "B" }, new[] { "B", "A" }, new[] { "A", "B" } }, orders);
        }

        [Fact]
        public void ClearTemp_DeletesOnlyFilesOlderThanTwoDays()
        {
            Directory.CreateDirectory(Dir);
            string old = Dir + "old" + tag, fresh = Dir + "fresh" + tag;
            File.WriteAllText(old, "x");
            // Three days old should be deleted and one day old kept, which brackets the two-day
            // limit.
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-3));
            File.WriteAllText(fresh, "x");
            File.SetLastWriteTime(fresh, DateTime.Now.AddDays(-1));
            try
            {
                ctl.ClearTemp();
                Assert.False(File.Exists(old));
                Assert.True(File.Exists(fresh));
            }
            finally
            {
                File.Delete(fresh);
            }
        }
    }
}
