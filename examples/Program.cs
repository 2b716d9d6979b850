/*
 * Runs one FileOperateCtl command chosen by the first argument, then prints the returned value and
 * the control's Content and Message, so the side effects of each method can be seen from a
 * console. Extra arguments are read from args by position.
 */
using System;
using PRITATO.UserControl.FileOperate;

namespace PRITATO.UserControl.FileOperate.Example
{
    /// <summary>
    /// 示例：代替宿主程序创建 FileOperateCtl，每条命令调用一个方法，
    /// 打印返回值、Content、Message 以及该方法设置的其他成员
    /// </summary>
    class Program
    {
        /// <summary>
        /// File dialogs opened by the control need the main thread in a single-threaded apartment.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // Passing false leaves out the byte order mark, so the output starts directly with the
            // UTF-8 text.
            Console.OutputEncoding = new System.Text.UTF8Encoding(false);
            FileOperateCtl ctl = new FileOperateCtl();
            // Printed as it is by savezw and cleartemp, whose methods return nothing.
            object result = "(void)";
            // With no arguments the empty string falls to the default branch, which prints the
            // usage and exits with code 1.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "open":
                    result = ctl.OpenFile();
                    Console.WriteLine("FileName: " + ctl.FileName);
                    break;
                case "save":
                    ctl.Content = args[1];
                    result = ctl.SaveFile();
                    Console.WriteLine("FileName: " + ctl.FileName);
                    break;
                case "savelog":
                    result = ctl.SaveToFile();
                    break;
                case "screenlog":
                    // A second argument chooses the log path; otherwise the default log is opened.
                    result = args.Length > 1 ? ctl.OpenScreenLog(args[1]) : ctl.OpenDefaultScreenLog();
                    if (ctl.LogLineList != null)
                        Console.WriteLine("LogLineList: " + string.Join(" | ", ctl.LogLineList.ToArray()));
                    break;
                case "deletelog":
                    result = ctl.DeleteAllFiles();
                    break;
                case "savezw":
                    ctl.SaveZhenWen(args[1], args[2], args[3]);
                    break;
                case "getzw":
                    result = ctl.GetZhenWen();
                    Console.WriteLine("MiJi: " + ctl.MiJi);
                    break;
                case "cleartemp":
                    ctl.ClearTemp();
                    break;
                case "ini":
                    // A static read from an ini file, so the Content and Message printed below
                    // come from an untouched control.
                    result = FileOperateCtl.IniReadValue(args[1], args[2], args[3]);
                    break;
                default:
                    Console.WriteLine("用法: open | save TEXT | savelog | screenlog [PATH] | deletelog | savezw BODY TITLE LEVEL | getzw | cleartemp | ini SECTION KEY PATH");
                    return 1;
            }
            Console.WriteLine("Return: " + result);
            Console.WriteLine("Content: " + ctl.Content);
            Console.WriteLine("Message: " + ctl.Message);
            return 0;
        }
    }
}
