/*
 * Wraps file access for a host form as a user control with no visible children. OpenFile and
 * SaveFile go through standard dialogs and convert between GB2312 bytes and the Content string.
 * OpenDefaultScreenLog, OpenScreenLog, SaveToFile and DeleteAllFiles work on a Screen.log file in
 * the system folder. SaveZhenWen and GetZhenWen keep saved texts in a zlbtemp subfolder of that
 * folder, each as a .tmp and .ini pair sharing a time-stamped base name, and Form1 does the
 * listing and picking. Content, FileName and LogLineList hold the result of the latest call. Not
 * every method clears Message first, so it is only meaningful right after a call that reported
 * failure.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Runtime.InteropServices;

namespace PRITATO.UserControl.FileOperate
{
	/// <summary>
	/// FileOperateCtl 的摘要说明。
	/// </summary>
    public class FileOperateCtl : System.Windows.Forms.UserControl
    {
        #region 变量声明区

        private System.ComponentModel.Container components = null;
        private string _Content;
        private string _FileName;
        private string _Message;
        /// <summary>
        /// Null until one of the screen-log readers runs; each of those calls then replaces it with
        /// a new list.
        /// </summary>
        private System.Collections.ArrayList nLogLineList;
        /// <summary>
        /// GetZhenWen overwrites this with the MiJi entry read from the chosen text's .ini file, or
        /// with an empty string if that entry is missing.
        /// </summary>
        public string MiJi = "4";//密级
        #endregion

        #region  构造函数
        public FileOperateCtl()
        {
            components = null;
            // LogLineList therefore returns null until a screen log has been read successfully.
            nLogLineList = null;
            InitializeComponent();
        }
        #endregion

        #region 释放资源
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                if (components != null)
                    components.Dispose();
            base.Dispose(disposing);
        }
        #endregion

        private void button1_Click(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Only a name and a 96×16 size are set; the control has no child controls.
        /// </summary>
        private void InitializeComponent()
        {
            this.Name = "FileOperateCtl";
            this.Size = new System.Drawing.Size(96, 16);
        }


        #region 内容与属性

        /// <summary>
        /// 文件内容，对于SaveFile方法，如要保存非文本形式的文件，可以先把内容存放在Bytes对象里，
        /// 再赋值给Content属性，内容会自动转换
        /// </summary>
        public string Content
        {
            get { return _Content; }
            set
            {
                // The value is stored as given; SaveFile encodes it to GB2312 bytes only when it
                // writes.
                _Content = value;
            }
        }

        /// <summary>
        /// 选择的文件名
        /// </summary>
        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; }
        }

        #endregion

        //------------------------+                                     
        // 操作函数                               
        //------------------------+                                     

        #region 文件操作

        /// <summary>
        /// 打开文件，将文件内容保存在Content中
        /// </summary>
        /// <returns></returns>
        public bool OpenFile()
        {
            // Content is cleared up front, so after any failure it is empty rather than still
            // holding the previous file.
            this._Message = "";
            this._Content = "";

            OpenFileDialog openFileDialog1 = new OpenFileDialog();

            openFileDialog1.Title = "选择要打开的文件";

            // The filter offers only .txt files, and the two Check flags make the dialog itself
            // refuse a file or path that does not exist.
            openFileDialog1.Filter  = "文本文件(*.txt)|*.txt";
            openFileDialog1.CheckFileExists = true;
            openFileDialog1.CheckPathExists = true;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // FileName changes only after the user confirms; a cancelled dialog keeps the old
                // value.
                this._FileName = openFileDialog1.FileName;
                try
                {
                    // FileShare.ReadWrite lets the file be opened even while another process has
                    // it open for writing.
                    FileStream fs = new FileStream(this._FileName, FileMode.Open, FileAccess.Read,FileShare.ReadWrite);
                    byte[] Bytes = new Byte[(int)(fs.Length)];
                    fs.Read(Bytes, 0, Bytes.Length);
                    fs.Close();

                    // GB2312 is the same code page SaveFile writes, so text saved by this control
                    // reads back unchanged.
                    this._Content = Encoding.GetEncoding("gb2312").GetString(Bytes);
                    return true;
                }
                catch (System.Exception Exp)
                {
                    // Exp.ToString() stores the full exception text with its stack trace, unlike
                    // the log readers, which keep only exp.Message.
                    this._Message = "打开文件出错：\n" + Exp.ToString();
                    return false;
                }
            }
            else
            {
                this._Message = "没有选择文件";
                return false;

            }

        }

        /// <summary>
        /// 保存文件
        /// </summary>
        /// <returns></returns>
        public bool SaveFile()
        {

            this._Message = "";
            // An empty or never-set (null) Content is refused before any dialog opens.
            if (string.IsNullOrEmpty(this._Content))
            {
                this._Message = "没有内容！";
                return false;
            }

            SaveFileDialog saveFileDialog1 = new SaveFileDialog();

            saveFileDialog1.Title = "保存文件到";

            saveFileDialog1.Filter = "文本文件(*.txt)|*.txt";

            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // FileName is updated as soon as the user confirms, even if the write below then
                // fails.
                this._FileName = saveFileDialog1.FileName;
                try
                {
                    // FileMode.Create replaces an existing file of that name; the dialog's
                    // overwrite prompt is the only warning.
                    using (FileStream fs = new FileStream(this._FileName, FileMode.Create, FileAccess.Write))
                    {
                        byte[] Bytes = System.Text.Encoding.GetEncoding("gb2312").GetBytes(this._Content);

                        fs.Write(Bytes, 0, Bytes.Length);
                        fs.Flush();
                        fs.Close();
                    }
                    return true;
                }
                catch (System.Exception Exp)
                {
                    this._Message = "保存出现异常：\n" + Exp.ToString();
                    return false;
                }
            }
            else
            {
                this._Message = "没有选择文件";
                return false;

            }

        }

        /// <summary>
        /// 打开系统文件夹下的Screen.log文件
        /// 如果完整打开该文件则返回true,其他则为false
        /// </summary>
        /// <returns></returns>
        public bool OpenDefaultScreenLog()
        {

            // Screen.log is looked up in the same system folder where SaveToFile writes it and
            // DeleteAllFiles removes it.
            string doc_str = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
            if (!System.IO.File.Exists(doc_str + @"\Screen.log"))
            {
                // A missing file returns false with Content cleared, but LogLineList keeps
                // whatever an earlier call left in it.
                this._Message = doc_str + @"\Screen.log不存在！";
                this._Content = "";
                return false;
            }
            try
            {
                FileInfo myFile = new FileInfo(doc_str + @"\Screen.log");
                TextReader r1 = myFile.OpenText();
                // A fresh list and Content are started on each call and keep every line read.
                nLogLineList = new ArrayList();
                this._Content = "";


                string str = "";
                // Reading stops at end of file or at the first empty line. For example, lines "a",
                // "", "b" give only "a" in the list and "@a" in Content. The list keeps each line
                // untrimmed, while Content gets the trimmed text.
                while ((str = r1.ReadLine()) != null && str != "")
                {
                    // Each line is appended with a leading "@", so three lines "a", "b", "c" give
                    // "@a@b@c".
                    nLogLineList.Add(str);
                    this._Content += "@" + str.Trim();

                }
                r1.Close();
            }
            catch (System.Exception exp)
            {
                // Only exp.Message is kept. Content and LogLineList may still hold the lines read
                // before the failure.
                this._Message = exp.Message;
                return false;
            }
            return true;
        }


        /// <summary>
        /// 获取FileAddress 的屏幕日志
        /// 如果完整打开该文件则返回true,其他则为false
        /// </summary>
        /// <returns></returns>
        public bool OpenScreenLog(string FileAddress)
        {

            // Unlike OpenDefaultScreenLog, a missing file leaves Content and LogLineList from the
            // previous call untouched. Message is also not cleared on success.
            if (!System.IO.File.Exists(FileAddress))
            {
                this._Message = FileAddress + "不存在！";
                return false;
            }
            try
            {
                FileInfo myFile = new FileInfo(FileAddress);
                TextReader r1 = myFile.OpenText();
                nLogLineList = new ArrayList();
                this._Content = "";


                string str = "";
                // The same stopping rule applies: the first empty line ends the read.
                while ((str = r1.ReadLine()) != null && str != "")
                {
                    // Every line is kept in LogLineList and appended to Content with a leading "@".
                    nLogLineList.Add(str);
                    this._Content += "@" + str.Trim();
                }
                r1.Close();
            }
            catch(System.Exception exp)
            {
                this._Message = exp.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 新增方法，用于记录被访问界面
        /// </summary>
        /// <returns></returns>
        public bool SaveToFile()
        {
            // FileMode.CreateNew makes this fail whenever Screen.log already exists, so a second
            // call succeeds only after DeleteAllFiles has removed the file. The failure comes back
            // as false with Message set.
            string doc_str = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
            try
            {
                //得到一个流
                using (FileStream fwrite = new FileStream(doc_str + @"\Screen.log", FileMode.CreateNew, FileAccess.Write))
                using (StreamWriter sw = new StreamWriter(fwrite))
                {
                    //将界面被访问时间重复写入定制界面产生的log中
                    for (int i = 0; i < 11; i++)
                        sw.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                    //关闭写入流
                    sw.Close();
                    fwrite.Close();
                }
                return true;
            }
            catch (System.Exception exp)
            {
                this._Message = "打开文件出错：\n" + exp.ToString();
                return false;
            }            
        }

        /// <summary>
        /// 删除系统文件夹下的Screen.log
        /// </summary>
        /// <returns></returns>
        public bool DeleteAllFiles()
        {
            string doc_str = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
            // A missing file returns false and leaves Message as it was.
            if (!System.IO.File.Exists(doc_str + @"\Screen.log"))
                return false;
            try
            {
                FileInfo fileInfo = new FileInfo(doc_str + @"\Screen.log");
                fileInfo.Delete();
            }
            catch (System.Exception exp)
            {
                this._Message = "打开文件出错：\n" + exp.ToString();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Read-only; it is set only by the methods of this control.
        /// </summary>
        public string Message
        {
            get { return _Message; }
        }


        /// <summary>
        /// These kernel32 profile functions read and write INI-style section/key/value files, which
        /// here hold the title and level stored next to each saved text.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key,
     string val, string filePath);
        [System.Runtime.InteropServices.DllImport("kernel32")]
        public static extern int GetPrivateProfileString(string section, string key,
    string def, StringBuilder retVal, int size, string filePath);
        /// <summary>
        /// 保存正文到  系统文件夹+zlbtemp下
        /// </summary>
        /// <param name="Context">正文</param>
        /// <param name="BiaoTi">标题</param>
        /// <param name="MiJi">密级</param>
        public void SaveZhenWen(string Context,string BiaoTi, string MiJi)
        {

            this._Message = "";
            // The folder is created if needed, and ClearTemp then deletes files older than two
            // days before the new pair is written.
            DirectoryInfo Di = new DirectoryInfo(Environment.SystemDirectory + "\\zlbtemp");
            if (!Di.Exists)
                Di.Create();
            this.ClearTemp();
            try
            {
                // The base name is the current time as "yyyy-MM-dd HH:mm:ss" with ":" replaced by
                // "." so it is a legal file name in any culture; the body goes to base + "ZW.tmp"
                // and the title and level to base + ".ini", and Form1 relies on this pairing.
                string FileName = System.Environment.SystemDirectory + "\\zlbtemp\\" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss").Replace(":", ".");
                // CreateNew fails if two saves happen within the same second; the catch below
                // then reports the failed save in Message.
                using (FileStream FsWrite = new FileStream(FileName + "ZW.tmp", FileMode.CreateNew, FileAccess.Write))
                {
                    // The body is written as UTF-8, matching the UTF-8 read in GetZhenWen.
                    byte[] Bytes = System.Text.Encoding.UTF8.GetBytes(Context);
                    FsWrite.Write(Bytes, 0, Bytes.Length);
                    FsWrite.Close();
                }

                // Both values go under section "info" with the keys that Form1 and GetZhenWen read
                // back, in the .ini that shares the .tmp file's base name.
                WritePrivateProfileString("info", "BiaoTi", BiaoTi, FileName + ".ini");
                WritePrivateProfileString("info", "MiJi", MiJi, FileName + ".ini");

            }
            catch (System.Exception exp)
            {
                // The method returns nothing, so a failure shows only in Message. If the .tmp was
                // written before the failure and its .ini was not, Form1 will not list that text,
                // because it lists only .ini files.
                this._Message = "保存出现异常：\n" + exp.ToString();
            }
        }
        /// <summary>
        /// 获取正文
        /// </summary>
        /// <returns></returns>
        public string GetZhenWen()
        {
            string ZhenWen = "";
            // Form1 runs modally and, when one text is chosen, leaves the full path of its ZW.tmp
            // file in fileName. Cancelling or closing the dialog leaves fileName empty.
            PRITATO.UserControl.FileOperateCtl.Form1 f = new PRITATO.UserControl.FileOperateCtl.Form1();
            f.ShowDialog();

            // An empty or no longer existing path returns an empty string and leaves MiJi
            // unchanged.
            if (f.fileName != ""  && System.IO.File.Exists(f.fileName))
            {
                
                FileInfo fo = new FileInfo(f.fileName);
                try
                {
                    FileStream FsRead = new FileStream(f.fileName, FileMode.Open, FileAccess.Read);
                    byte[] Bytes = new byte[fo.Length];

                    // The whole file is read in one call into a buffer sized from FileInfo.Length.
                    FsRead.Read(Bytes, 0, (int)fo.Length);
                    FsRead.Close();
                    ZhenWen = Encoding.UTF8.GetString(Bytes,0,Bytes.Length);
                    // The .ini path is rebuilt from the .tmp path: base + "ZW.tmp" becomes base +
                    // ".ini".
                    MiJi=IniReadValue("info", "MiJi", f.fileName.Replace("ZW.tmp","")+".ini");
                }
                catch
                {
                    // Any read failure returns an empty string; MiJi is then unchanged if the
                    // failure came before it was read.
                    f.Dispose();
                    return "";
                }
            }
            f.Dispose();
            return ZhenWen;
        }

        /// <summary>
        /// 清理指定文件夹下修改时间超过2天的文件（由正文操作按钮的组件创建）
        /// </summary>
        public void ClearTemp()
        {
            // Every file in the folder, .tmp and .ini alike, is deleted once its last write time
            // is more than two days in the past. A missing folder means there is nothing to do.
            if (!System.IO.Directory.Exists(System.Environment.SystemDirectory + "\\zlbtemp"))
                return;
            System.IO.DirectoryInfo mydir = new DirectoryInfo(System.Environment.SystemDirectory + "\\zlbtemp");
            System.IO.FileInfo[] FileArr = mydir.GetFiles();
            foreach (System.IO.FileInfo item in FileArr)
            {
                if (item.LastWriteTime.AddDays(2) < System.DateTime.Now)
                {
                    try
                    {
                        // A file that cannot be deleted is skipped, and the loop goes on with the
                        // rest.
                        System.IO.File.Delete(item.FullName);
                    }
                    catch
                    {

                    }
                }
            }


        }

        public static string IniReadValue(string Section, string Key,string path)
        {
            // Values are read into a 255-character buffer, so longer values come back cut short. A
            // missing key or file yields the empty default.
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp, 255, path);
            return temp.ToString();
        }
        #endregion
        /// <summary>
        /// 存储LogLine
        /// </summary>
        public System.Collections.ArrayList LogLineList
        {
            get
            {
                // Returns the field itself, so changes the caller makes to the list also change
                // what the control holds.
                return nLogLineList;
            }
        }
    }
}
