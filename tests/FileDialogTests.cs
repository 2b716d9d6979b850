/*
 * Drives the control's real modal dialogs from xUnit tests. A WinForms timer is armed before the
 * call under test, ticks inside the dialog's message loop, finds the form it wants and fills it in
 * or clicks it. FileDialogTests uses these helpers to check that text round-trips through open and
 * save, and that cancelling or empty content is reported in Message.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PRITATO.UserControl.FileOperate;
using Xunit;

// 各测试共用 Screen.log、zlbtemp 和对话框，不能并行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PRITATO.UserControl.FileOperate.Tests
{
    /// <summary>
    /// 在 Xvfb 下驱动真实的对话框：ShowDialog 之前启动的 Timer 在对话框的消息循环里找到它并操作
    /// </summary>
    static class Dialogs
    {
        /// <summary>
        /// Polls every 100 ms for a visible form that match accepts and runs act on it once. The
        /// ticks only run while a message loop is pumping, which here means inside a modal dialog.
        /// </summary>
        public static Timer When(Func<Form, bool> match, Action<Form> act)
        {
            Timer t = new Timer();
            t.Interval = 100;
            t.Tick += delegate
            {
                Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && match(x));
                if (f == null)
                    return;
                // Stopping before act matters because act may open a nested modal box, whose loop
                // would otherwise tick this timer again and act on the same form twice.
                t.Stop();
                try
                {
                    act(f);
                }
                catch (Exception e)
                {
                    // 出错时关掉所有窗体，让 ShowDialog 返回，测试随后的断言失败而不是挂起
                    Console.WriteLine(e);
                    // ToList copies the collection first, because closing a form removes it from
                    // OpenForms while the collection is being enumerated.
                    foreach (Form o in Application.OpenForms.Cast<Form>().ToList())
                        o.Close();
                }
            };
            t.Start();
            return t;
        }

        public static bool IsMessageBox(Form f)
        {
            return f.GetType().Name == "MessageBoxForm";
        }

        /// <summary>关掉出现的消息框，把它的正文交给 got</summary>
        public static void AnswerMessageBox(DialogResult answer, Action<string> got)
        {
            When(IsMessageBox, f =>
            {
                // Reads the text from the private msgbox_text field by reflection. Setting
                // DialogResult then closes the modal box and hands answer back to its caller.
                got((string)f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(f));
                f.DialogResult = answer;
            });
        }

        public static Control Find(Control root, Func<Control, bool> match)
        {
            foreach (Control c in root.Controls)
            {
                // Depth-first: each child is checked before its own children, and the first hit in
                // Controls order wins.
                Control hit = match(c) ? c : Find(c, match);
                if (hit != null)
                    return hit;
            }
            return null;
        }

        /// <summary>在文件对话框里填入 path 并按下 button（"Open"、"Save" 或 "Cancel"）</summary>
        public static void FileDialog(string path, string button)
        {
            When(f => !IsMessageBox(f), f =>
            {
                // A null path leaves the name field as it is. Otherwise the first empty combo box
                // is taken as the name field. If that box or a button with exactly that text is
                // missing, Find returns null, the exception is caught in When, and every form is
                // closed.
                if (path != null)
                    Find(f, c => c is ComboBox && c.Text == "").Text = path;
                ((Button)Find(f, c => c is Button && c.Text == button)).PerformClick();
            });
        }
    }

    public class FileDialogTests
    {
        [Fact]
        public void OpenFile_DecodesGb2312_AndCancelReportsNoFile()
        {
            string path = Path.Combine(Path.GetTempPath(), "open-" + Guid.NewGuid() + ".txt");
            File.WriteAllBytes(path, new byte[] { 0xD6, 0xD0, 0xCE, 0xC4 }); // GB2312 的“中文”
            FileOperateCtl ctl = new FileOperateCtl();
            try
            {
                Dialogs.FileDialog(path, "Open");
                // Message is passed as the failure text, so a refused open shows why it was
                // refused.
                Assert.True(ctl.OpenFile(), ctl.Message);
                Assert.Equal("中文", ctl.Content);
                Assert.Equal(path, ctl.FileName);

                // After a cancel, Content from the previous open must be cleared, not only
                // reported as false.
                Dialogs.FileDialog(null, "Cancel");
                Assert.False(ctl.OpenFile());
                Assert.Equal("没有选择文件", ctl.Message);
                Assert.Equal("", ctl.Content);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SaveFile_WritesGb2312_ThatOpensUnchanged()
        {
            string path = Path.Combine(Path.GetTempPath(), "save-" + Guid.NewGuid() + ".txt");
            FileOperateCtl ctl = new FileOperateCtl();
            try
            {
                ctl.Content = "中文";
                Dialogs.FileDialog(path, "Save");
                Assert.True(ctl.SaveFile(), ctl.Message);
                // The saved bytes must equal the four bytes the open test writes.
                Assert.Equal(new byte[] { 0xD6, 0xD0, 0xCE, 0xC4 }, File.ReadAllBytes(path));

                // A fresh control reads the file back, so nothing left over in the writer can make
                // the check pass.
                FileOperateCtl reader = new FileOperateCtl();
                Dialogs.FileDialog(path, "Open");
                Assert.True(reader.OpenFile(), reader.Message);
                Assert.Equal("中文", reader.Content);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SaveFile_RefusesEmptyOrUnsetContent_WithoutDialog()
        {
            bool dialogShown = false;
            // Matches any visible form. Its ticks can only run if SaveFile pumps messages, so the
            // flag is set only if a dialog is really shown.
            Timer watch = Dialogs.When(f => true, f => { dialogShown = true; f.Close(); });
            FileOperateCtl unset = new FileOperateCtl();
            Assert.False(unset.SaveFile());
            Assert.Equal("没有内容！", unset.Message);

            FileOperateCtl empty = new FileOperateCtl();
            empty.Content = "";
            Assert.False(empty.SaveFile());
            Assert.Equal("没有内容！", empty.Message);
            // Disposed before the assert so the watcher cannot close dialogs in later tests.
            watch.Dispose();
            Assert.False(dialogShown);
        }
    }
}
