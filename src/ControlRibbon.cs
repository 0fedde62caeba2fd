/*
 * Adds a ribbon to Outlook that hands files to a separate desktop client, found by its window
 * title Exe_Name, and puts what that client returns into the mail being composed. The constructor
 * reads the install directory, temp folder, language and user setting from the registry, then a
 * size limit and label overrides from optional JSON files under config; ykGetString and the label
 * and image callbacks serve the ribbon from those fields. A button handler checks the m_bShowForm
 * guard, locates the client window, hands any files over through DropFile, sends message 0x6BD
 * with a mode number and a YunKuForm handle, and blocks in ShowDialog. When the form's Ret is 1,
 * HTML from the clipboard is pasted at the cursor; addItem instead edits the mail's HTMLBody
 * directly. Each handler that finds no client window offers to start the executable under
 * strExeDir with the argument "autorun".
 */
using Microsoft.Office.Core;
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;
using System.Reflection;
using Microsoft.Win32;
using System.Diagnostics;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using YunkuEntSDK.UtilClass;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace YunKuAddInOutlook
{
    /// <summary>
    /// Office finds this class through IRibbonExtensibility and calls GetCustomUI and the public
    /// callbacks by the names given in the ribbon XML; ComVisible makes those public members
    /// reachable over COM, so a renamed callback no longer matches its button.
    /// </summary>
    [ComVisible(true)]
    public class ControlRibbon : IRibbonExtensibility
    {
        /// <summary>
        /// WM_DROPFILES carries an HDROP in wParam, which DropFile builds as a DROPFILES block
        /// inside the receiving process; the receiver reads the paths from that block.
        /// </summary>
        public const int WM_DROPFILES = 0x0233; // 563
        /// <summary>
        /// OpenProcess access rights; DropFile combines these two so it can allocate and write
        /// memory in the client process, and asks for nothing else.
        /// </summary>
        private const int PROCESS_VM_WRITE = 0x0020;
        private const int PROCESS_VM_OPERATION = 0x0008;
        /// <summary>
        /// MEM_COMMIT with PAGE_READWRITE gives VirtualAllocEx a committed, writable block in the
        /// client process; MEM_RELEASE frees it again after the message has been handled.
        /// </summary>
        public const int MEM_COMMIT = 0x00001000;
        private const int PAGE_READWRITE = 0x04;
        public const uint MEM_RELEASE = 0x8000;
        
        /// <summary>
        /// Values of nLanguage. Each switch in ykGetString has a case per code and a default that
        /// returns the same text as Language_chs, so any other value read from the registry shows
        /// simplified Chinese.
        /// </summary>
        protected const int Language_chs = 1;
        protected const int Language_en = 2;
        protected const int Language_tw = 3;
        /// <summary>
        /// Set by Ribbon_Load when Office loads the ribbon.
        /// </summary>
        private IRibbonUI ribbon;

        /// <summary>
        /// Starts as Language_chs and is replaced in the constructor by the registry value
        /// "Language" when that value is present.
        /// </summary>
        private int nLanguage = Language_chs;
        /// <summary>
        /// Directory of the add-in manifest, ending in a backslash, so relative paths such as
        /// "config\\outlook.json", "image\\..." and the executable name are joined to it by plain
        /// concatenation.
        /// </summary>
        private string strExeDir;


        /// <summary>
        /// Size limit in megabytes for OnYKSelectDiskFileButton, set from "outlook_filesize" in
        /// config.json or left at 5. At 5 the byte limit is 5 * 1024 * 1024 = 5,242,880, so a 6 MB
        /// file triggers the upload prompt; at 0 or below the prompt text leaves out the size and
        /// any file with content is over the limit.
        /// </summary>
        public int nFileMaxSize = 5;
        /// <summary>
        /// HTML that addItem puts in place of the marker hyperlink it inserts into a mail that has
        /// no link table yet; with the default empty string the marker is simply removed.
        /// </summary>
        public string m_strTitle = "";
        /// <summary>
        /// Read from the registry value "OutlookUse", defaulting to 1 when the value or the whole
        /// key is missing.
        /// </summary>
        public int m_nUser = 1;
        public bool m_bAddSelf;
        /// <summary>
        /// Set true just before a YunKuForm is shown and false once ShowDialog returns. The three
        /// ribbon button handlers refuse to start while it is true and show the "正在传输" message;
        /// sendArray sets and clears it but does not test it.
        /// </summary>
        public bool m_bShowForm;

        /// <summary>
        /// Built-in label texts for the three languages. outlook.json can override any one of them
        /// on its own; ykGetString picks one by nLanguage, and the "未启动" and "未安装" messages embed
        /// the group label, so overriding that label changes those messages too.
        /// </summary>
        private string LabelSaveToYunKu_chs = "保存到云库";
        private string LabelSaveToYunKu_en = "Save To Library";
        private string LabelSaveToYunKu_tw = "保存到云庫";
        private string LabelYKSelectFileGroup_chs = "够快云库";
        private string LabelYKSelectFileGroup_en = "YunKu";
        private string LabelYKSelectFileGroup_tw = "夠快云庫";
        private string LabelYKSelectFileButton_chs = "从云库中添加云附件";
        private string LabelYKSelectFileButton_en = "Select File From Library";
        private string LabelYKSelectFileButton_tw = "從云庫中添加云附件";
        private string LabelYKSelectDiskFileButton_chs = "从本地添加附件";
        private string LabelYKSelectDiskFileButton_en = "Select File From Disk";
        private string LabelYKSelectDiskFileButton_tw = "從本地添加附件";
        /// <summary>
        /// Exact caption FindWindow looks for; the client counts as running only when a top-level
        /// window with this title exists.
        /// </summary>
        private string Exe_Name = "云库客户端";

        /// <summary>
        /// True only when config\outlook.json exists; it enables the config\image overrides for the
        /// ribbon images and the form icon.
        /// </summary>
        private bool bConfig = false;

        /// <summary>
        /// Root for temporary attachment copies, ending in a backslash; OnSaveToYunKu writes into
        /// its "outlook" subfolder.
        /// </summary>
        public string strYunKuTempDir;

        /// <summary>
        /// Gathers settings in a fixed order. The add-in's registry key must exist and carry a
        /// Manifest value, because strExeDir comes from it and every later path builds on
        /// strExeDir, including the fallback for strYunKuTempDir; then come the optional
        /// Software\YunKu key, config.json and outlook.json.
        /// </summary>
        public ControlRibbon()
        {
            RegistryKey currentUser = Registry.CurrentUser;
            RegistryKey myreg = currentUser.OpenSubKey("Software\\Microsoft\\Office\\Outlook\\Addins\\YunKuAddInOutlook");
            string strPath = myreg.GetValue("Manifest").ToString();
            strPath = strPath.Replace("file:///", "");
            strPath = strPath.Replace("/", "\\");
            strExeDir = strPath.Substring(0, strPath.LastIndexOf("\\") + 1);
            myreg.Close();

            myreg = currentUser.OpenSubKey("Software\\YunKu");
            strYunKuTempDir = "";
            if (myreg != null)
            {
                object TempCache = myreg.GetValue("TempCache");
                if (TempCache != null)
                {
                    string strtemp = TempCache.ToString();
                    // Keeps the cache path only up to and including "YunKu_Temp"; e.g.
                    // "D:\data\YunKu_Temp\cache" becomes "D:\data\YunKu_Temp\". A value without
                    // that text is used whole, with a backslash appended.
                    int nPos = strtemp.IndexOf("YunKu_Temp");
                    if (nPos != -1)
                    {
                        strtemp = strtemp.Substring(0, nPos) + "YunKu_Temp";
                    }
                    strYunKuTempDir = strtemp + "\\";
                }
                else
                {
                    // No TempCache value: attachments are saved under the install directory
                    // instead.
                    strYunKuTempDir = strExeDir;
                }
                
                object objLanguage = myreg.GetValue("Language");
                if (objLanguage != null)
                {
                    // The value is stored as binary and decoded as a 32-bit integer from its first
                    // four bytes, so it has to be a byte array at least that long.
                    nLanguage = BitConverter.ToInt32((byte[])myreg.GetValue("Language"), 0);
                }
                else
                {
                    nLanguage = Language_chs;
                }
                object objOutlookUse = myreg.GetValue("OutlookUse");
                if (objOutlookUse != null)
                {
                    m_nUser = BitConverter.ToInt32((byte[])myreg.GetValue("OutlookUse"), 0);
                }
                else
                {
                    m_nUser = 1;
                }
                myreg.Close();
            }
            else
            {
                // No settings key at all: the same defaults as when each value is missing.
                strYunKuTempDir = strExeDir;
                nLanguage = Language_chs;
                m_nUser = 1;
            }

            //配置文件
            if (System.IO.File.Exists(strExeDir + "config\\config.json"))
            {
                // config.json supplies only nFileMaxSize here; if the file or its client_setting
                // entry is absent the limit stays 5.
                string strJsonSetting = System.IO.File.ReadAllText(strExeDir + "config\\config.json");
                var jsonSetting = SimpleJson.DeserializeObject(strJsonSetting) as System.Collections.Generic.IDictionary<string, object>;

                // client_setting is turned back into text and parsed again as its own object; the
                // code treats an empty string from TryObjectValue as the entry being absent.
                Object objclient_setting = SimpleJson.TryObjectValue(jsonSetting, "client_setting");
                if (!objclient_setting.Equals(""))
                {
                    System.Collections.Generic.IDictionary<string, object> clientSetting = (System.Collections.Generic.IDictionary<string, object>)SimpleJson.DeserializeObject(objclient_setting.ToString());
                    // TryIntValue falls back to 5 when outlook_filesize is not found.
                    nFileMaxSize = SimpleJson.TryIntValue(clientSetting, "outlook_filesize", 5);
                }
            }

            if (System.IO.File.Exists(strExeDir + "config\\outlook.json"))
            {
                // Set as soon as the file exists, even when none of its entries override a label.
                bConfig = true;

                string strJson = System.IO.File.ReadAllText(strExeDir + "config\\outlook.json");
                var json = SimpleJson.DeserializeObject(strJson) as System.Collections.Generic.IDictionary<string, object>;

                // Each of the four entries is an object with optional "chs", "en" and "tw"
                // strings; only non-empty strings replace a default. For example
                // {"SaveToYunKu":{"en":"Upload"}} changes just the English save label and leaves
                // both Chinese ones as they were.
                Object objSaveToYunKu = SimpleJson.TryObjectValue(json, "SaveToYunKu");
                if (!objSaveToYunKu.Equals(""))
                {
                    string strtemp = SimpleJson.TryStringValue((System.Collections.Generic.IDictionary<string, object>)objSaveToYunKu, "chs");
                    if (!strtemp.Equals(""))
                    {
                        LabelSaveToYunKu_chs = strtemp;
                    }
                    strtemp = SimpleJson.TryStringValue((System.Collections.Generic.IDictionary<string, object>)objSaveToYunKu, "en");
                    if (!strtemp.Equals(""))
                    {
                        LabelSaveToYunKu_en = strtemp;
                    }
                    strtemp = SimpleJson.TryStringValue((System.Collections.Generic.IDictionary<string, object>)objSaveToYunKu, "tw");
                    if (!strtemp.Equals(""))
                    {
                        LabelSaveToYunKu_tw = strtemp;
                    }
                }

                Object objSelectFileGroup = SimpleJson.TryObjectValue(json, "SelectFileGroup");
                if (!objSelectFileGroup.Equals(""))
                {
                    string strtemp = SimpleJson.TryStringValue((System.Collections.Generic.IDictionary<string, object>)objSelectFileGroup, "chs");
                    if (!strtemp.Equals(""))
                    {
                        LabelYKSelectFileGroup_chs = strtemp;
                    }
                    strtemp = SimpleJson.TryStringValue((System.Collections.Generic.IDictionary<string, object>)objSelectFileGroup, "en");
                    if (!strtemp.Equals(""))
                    {
                        LabelYKSelectFileGroup_en = strtemp;
                    }
                    strtemp = SimpleJson.TryStringValue((System.Collections.Generic.IDictionary<string, object>)objSelectFileGroup, "tw");
                    if (!strtemp.Equals(""))
                    {
                        LabelYKSelectFileGroup_tw = strtemp;
                    }
                }

                Object objSelectFileButton = SimpleJson.TryObjectValue(json, "SelectFileButton");
                if (!objSelectFileButton.Equals(""))
                {
                    string strtemp = SimpleJson.TryStringValue((System.Collections.Generic.IDictionary<string, object>)objSelectFileButton, "chs");
                    if (!strtemp.Equals(""))
                    {
                        LabelYKSelectFileButton_chs = strtemp;
                    }
                    strtemp = SimpleJson.TryStringValue((System.Collections.Generic.IDictionary<string, object>)objSelectFileButton, "en");
                    if (!strtemp.Equals(""))
                    {
                        LabelYKSelectFileButton_en = strtemp;
                    }
                    strtemp = SimpleJson.TryStringValue((System.Collections.Generic.IDictionary<string, object>)objSelectFileButton, "tw");
                    if (!strtemp.Equals(""))
                    {
                        LabelYKSelectFileButton_tw = strtemp;
                    }
                }

                Object objSelectDiskFileButton = SimpleJson.TryObjectValue(json, "SelectDiskFileButton");
                if (!objSelectDiskFileButton.Equals(""))
                {
                    string strtemp = SimpleJson.TryStringValue((System.Collections.Generic.IDictionary<string, object>)objSelectDiskFileButton, "chs");
                    if (!strtemp.Equals(""))
                    {
                        LabelYKSelectDiskFileButton_chs = strtemp;
                    }
                    strtemp = SimpleJson.TryStringValue((System.Collections.Generic.IDictionary<string, object>)objSelectDiskFileButton, "en");
                    if (!strtemp.Equals(""))
                    {
                        LabelYKSelectDiskFileButton_en = strtemp;
                    }
                    strtemp = SimpleJson.TryStringValue((System.Collections.Generic.IDictionary<string, object>)objSelectDiskFileButton, "tw");
                    if (!strtemp.Equals(""))
                    {
                        LabelYKSelectDiskFileButton_tw = strtemp;
                    }
                }
            }
        }

        #region Implementation of IRibbonExtensibility

        /// <summary>
        /// Office calls this per ribbon type. The compose-mail ribbon gets the send-mail XML; the
        /// main explorer window and any other ribbon ID get the explorer XML. When no embedded
        /// resource matches, GetResourceText returns null and that is what Office receives.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            string xmlstr = string.Empty;
            switch (ribbonID)
            {
                //新建邮件
                case "Microsoft.Outlook.Mail.Compose":
                    xmlstr = GetResourceText("YunKuAddInOutlook.OutlookSendMail.xml");
                    break;
                case "Microsoft.Outlook.Explorer":
                    xmlstr = GetResourceText("YunKuAddInOutlook.OutlookExplorer.xml");
                    break;
                default: //默认界面
                    xmlstr = GetResourceText("YunKuAddInOutlook.OutlookExplorer.xml");
                    break;
            }
            return xmlstr;
        }

        /// <summary>
        /// Maps a fixed Chinese key to text in the language of nLanguage. Keys must match exactly;
        /// an unknown key returns an empty string. Example: with nLanguage = 2 and key "未启动" the
        /// result is LabelYKSelectFileGroup_en followed by " is not running yet. Do you want to
        /// launch it?", so a label from outlook.json flows into the prompt.
        /// </summary>
        public string ykGetString(string value)
        {
            if (value == "提示")
            {
                switch (nLanguage)
                {
                    case Language_chs:
                        return "提示";
                    case Language_en:
                        return "Attention";
                    case Language_tw:
                        return "提示";
                    default:
                        return "提示";
                };
            }
            else if (value == "选择文件")
            {
                switch (nLanguage)
                {
                    case Language_chs:
                        return "选择文件";
                    case Language_en:
                        return "Select a file";
                    case Language_tw:
                        return "選擇文件";
                    default:
                        return "选择文件";
                };
            }
            else if (value == "未启动")
            {
                switch (nLanguage)
                {
                    case Language_chs:
                        return "还未启动" + LabelYKSelectFileGroup_chs + "，是否启动?";
                    case Language_en:
                        return LabelYKSelectFileGroup_en + " is not running yet. Do you want to launch it?";
                    case Language_tw:
                        return "還未啟動" + LabelYKSelectFileGroup_tw + "，是否啟動？";
                    default:
                        return "还未启动" + LabelYKSelectFileGroup_chs + "，是否启动?";
                };
            }
            else if (value == "未安装")
            {
                switch (nLanguage)
                {
                    case Language_chs:
                        return "找不到" + LabelYKSelectFileGroup_chs + "，请安装最新版本。";
                    case Language_en:
                        return LabelYKSelectFileGroup_en + " couldn't be found. Please install the latest version";
                    case Language_tw:
                        return "找不到"+LabelYKSelectFileGroup_tw+",請安裝最新版本";
                    default:
                        return "找不到" + LabelYKSelectFileGroup_chs + "，请安装最新版本。";
                }
            }
            else if (value == "够快云库")
            {
                switch (nLanguage)
                {
                    case Language_chs:
                        return LabelYKSelectFileGroup_chs;
                    case Language_en:
                        return LabelYKSelectFileGroup_en;
                    case Language_tw:
                        return LabelYKSelectFileGroup_tw;
                    default:
                        return LabelYKSelectFileGroup_chs;
                };
            }
            else if (value == "保存到云库")
            {
                switch (nLanguage)
                {
                    case Language_chs:
                        return LabelSaveToYunKu_chs;
                    case Language_en:
                        return LabelSaveToYunKu_en;
                    case Language_tw:
                        return LabelSaveToYunKu_tw;
                    default:
                        return LabelSaveToYunKu_chs;
                };
            }
            else if (value == "从云库中添加云附件")
            {
                switch (nLanguage)
                {
                    case Language_chs:
                        return LabelYKSelectFileButton_chs;
                    case Language_en:
                        return LabelYKSelectFileButton_en;
                    case Language_tw:
                        return LabelYKSelectFileButton_tw;
                    default:
                        return LabelYKSelectFileButton_chs;
                };
            }
            else if (value == "从本地添加附件")
            {
                switch (nLanguage)
                {
                    case Language_chs:
                        return LabelYKSelectDiskFileButton_chs;
                    case Language_en:
                        return LabelYKSelectDiskFileButton_en;
                    case Language_tw:
                        return LabelYKSelectDiskFileButton_tw;
                    default:
                        return LabelYKSelectDiskFileButton_chs;
                };
            }
            else if(value == "文件大小提示")
            {
                // Shown when a chosen file exceeds nFileMaxSize. A positive limit is written into
                // the sentence, e.g. "...larger than 5MB..."; a limit of 0 or less drops that
                // clause and keeps only the recommendation.
                switch (nLanguage)
                {
                    case Language_chs:
                        if(nFileMaxSize>0)
                        {
                            return "您选择的文件大于 " + nFileMaxSize + "MB，推荐将文件同步上传至您的文件库中，并使用云附件进行发送。";
                        }
                        return "推荐将文件同步上传至您的文件库中，并使用云附件进行发送。";
                    case Language_en:
                        if (nFileMaxSize > 0)
                        {
                            return "The file you selected is larger than " + nFileMaxSize + "MB，We recommend you to upload it to your library and send via \"Cloud Attachment\".";
                        }
                        return "We recommend you to upload it to your library and send via \"Cloud Attachment\".";
                    case Language_tw:
                        if (nFileMaxSize > 0)
                        {
                            return "您選擇的文件大於 " + nFileMaxSize + "MB，推薦將文件同步上傳至您的文件庫中，并使用云附件進行發送。";
                        }
                        return "推薦將文件同步上傳至您的文件庫中，并使用云附件進行發送。";
                    default:
                        if (nFileMaxSize > 0)
                        {
                            return "您选择的文件大于 " + nFileMaxSize + "MB，推荐将文件同步上传至您的文件库中，并使用云附件进行发送。";
                        }
                        return "推荐将文件同步上传至您的文件库中，并使用云附件进行发送。";
                };
            }
            else if (value == "文件大小设置")
            {
                // Same condition on nFileMaxSize as the size prompt above, but the text breaks the
                // line after the size part.
                switch (nLanguage)
                {
                    case Language_chs:
                        if (nFileMaxSize > 0)
                        {
                            return "选择的文件大于 " + nFileMaxSize + "MB，\r\n将文件上传至云库并使用云附件进行发送。";
                        }
                        return "将文件上传至云库并使用云附件进行发送。";
                    case Language_en:
                        if (nFileMaxSize > 0)
                        {
                            return "If the file you selected is larger than " + nFileMaxSize + "MB，\r\nupload it to your library and send via \"Cloud Attachment\".";
                        }
                        return "upload it to your library and send via \"Cloud Attachment\".";
                    case Language_tw:
                        if (nFileMaxSize > 0)
                        {
                            return "選擇的文件大於 " + nFileMaxSize + "MB，\r\n將文件上傳至云庫并使用云附件進行發送。";
                        }
                        return "將文件上傳至云庫并使用云附件進行發送。";
                    default:
                        if (nFileMaxSize > 0)
                        {
                            return "选择的文件大于 " + nFileMaxSize + "MB，时，\r\n将文件上传至云库并使用云附件进行发送。";
                        }
                        return "将文件上传至云库并使用云附件进行发送。";
                };
            }
            else if (value == "确定")
            {
                switch (nLanguage)
                {
                    case Language_chs:
                        return "确定";
                    case Language_en:
                        return "Ok";
                    case Language_tw:
                        return "確定";
                    default:
                        return "确定";
                };
            }
            else if (value == "设置")
            {
                switch (nLanguage)
                {
                    case Language_chs:
                        return "设置";
                    case Language_en:
                        return "Setting";
                    case Language_tw:
                        return "設置";
                    default:
                        return "设置";
                };
            }
            else if (value == "正在传输")
            {
                switch (nLanguage)
                {
                    case Language_chs:
                        return "当前正在传输，请等待完成后再进行操作。";
                    case Language_en:
                        return "The upload is in progress. Try again when it's finished.";
                    case Language_tw:
                        return "當前正在傳輸，請等待完成後再進行操作。";
                    default:
                        return "当前正在传输，请等待完成后再进行操作。";
                };
            }
            return "";
        }
     
        /// <summary>
        /// Handler for the attachment context menu: copies the selected attachments to disk, drops
        /// their paths on the client window with mode 2 and waits in a modal YunKuForm. It does
        /// nothing when the context is not an AttachmentSelection, and refuses while another form
        /// is open.
        /// </summary>
        public void OnSaveToYunKu(Microsoft.Office.Core.IRibbonControl control)
        {
            if(m_bShowForm)
            {
                MessageBox.Show(ykGetString("正在传输"), ykGetString("提示"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Looks the client up by window caption only (class name null); IntPtr.Zero means no
            // such window exists.
            IntPtr hWnd_YKClient = FindWindow(null, Exe_Name);
            if (hWnd_YKClient != IntPtr.Zero)
            {
                //保存附件并发送到云库
                if (control.Context is AttachmentSelection)
                {
                    AttachmentSelection selection = control.Context as AttachmentSelection;

                    // Created on first use; CreateDirectory also creates any missing parent
                    // folders.
                    var strOutlookTempDir = strYunKuTempDir + "outlook";
                    if (!Directory.Exists(strOutlookTempDir))
                    {
                        Directory.CreateDirectory(strOutlookTempDir);
                    }
                    // Holds the saved paths in order, both as the list for DropFile and as the set
                    // of names already used in this call; Contains compares strings exactly, so
                    // names that differ only in case are not renamed.
                    var arrayFullPath = new ArrayList();
                    foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in selection)
                    {
                        // All attachments go flat into one "outlook" folder under the temp
                        // directory. A later attachment with the same file name gets a number, so
                        // SaveAsFile does not write over the earlier one.
                        var filePath = strOutlookTempDir+ "\\" + attachment.FileName;
                        for (int n = 1; arrayFullPath.Contains(filePath); n++)
                        {
                            // Example: three attachments named "a.pdf" are saved as "a.pdf",
                            // "a(1).pdf" and "a(2).pdf", as the loop tries n = 1, 2, ... until the
                            // name is not yet in arrayFullPath. Only names from this selection are
                            // checked, not files already on disk.
                            filePath = strOutlookTempDir + "\\" + Path.GetFileNameWithoutExtension(attachment.FileName) + "(" + n + ")" + Path.GetExtension(attachment.FileName);
                        }
                        attachment.SaveAsFile(filePath);
                        arrayFullPath.Add(filePath);
                    }
                    // Set before anything is sent, so a second click during the transfer is
                    // refused.
                    m_bShowForm = true;
                    var f = new YunKuForm();
                    f.init(this);
                    f.AutoValidate = AutoValidate.EnableAllowFocusChange;
                    // Paths are dropped first, then the custom message follows with wParam 2 and
                    // the form's handle as lParam. Reading f.Handle creates the window handle
                    // before ShowDialog, so the handle sent already exists. Both calls use
                    // SendMessage, so each waits for the client's window procedure to return.
                    DropFile(hWnd_YKClient, arrayFullPath);
                    SendMessage(hWnd_YKClient, 0x6BD, 2, f.Handle.ToInt32());
                    f.Focus();
                    // The icon override is applied only when outlook.json exists and the icon file
                    // is present; otherwise the form keeps its own icon.
                    if (bConfig)
                    {
                        string strIcon = strExeDir + "config\\image\\link.ico";
                        if (System.IO.File.Exists(strIcon))
                        {
                            f.Icon = new System.Drawing.Icon(strIcon);
                        }
                    }
                    f.Text = GetLabelSaveToYunKu(null);
                    // Blocks until the form closes; only then is the guard cleared and the form
                    // disposed. Ret is not consulted on this path.
                    f.ShowDialog();
                    m_bShowForm = false;
                    f.Dispose();
                }
            }
            else
            {
                // No client window: on Yes the client executable is started with "autorun" and the
                // method returns without waiting, so the user has to click the button again once
                // the window is up.
                DialogResult messageboxresult = MessageBox.Show(ykGetString("未启动"), ykGetString("提示"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (messageboxresult == DialogResult.Yes)
                {
                    string strExe = strExeDir + "YunKu.exe";
                    if (File.Exists(strExe))
                    {
                        var process = new Process
                        {
                            StartInfo =
                            {
                                FileName = strExe,
                                Arguments = "autorun"
                            }
                        };
                        process.Start();
                    }
                    else
                    {
                        // Shown when the executable is not found in strExeDir.
                        MessageBox.Show(ykGetString("未安装"), ykGetString("提示"), MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// The control argument is not read, which lets the handlers call this with null to title
        /// their form.
        /// </summary>
        public string GetLabelSaveToYunKu(Microsoft.Office.Core.IRibbonControl control)
        {
            return ykGetString("保存到云库");
        }

        /// <summary>
        /// Returns config\image\savetoyunku.bmp when outlook.json exists and that file is present,
        /// else image\savetoyunku.bmp from the install directory; Image.FromFile throws if that
        /// default file is missing.
        /// </summary>
        public Image getImageSaveToYunKu(Microsoft.Office.Core.IRibbonControl control)
        {
            if (bConfig)
            {
                string strFile = strExeDir + "config\\image\\savetoyunku.bmp";
                if (File.Exists(strFile))
                {
                    return Image.FromFile(strFile);
                }
            }
            string strTmp = strExeDir + "image\\savetoyunku.bmp";
            return Image.FromFile(strTmp);
        }

        /// <summary>
        /// Group label callback for the ribbon XML; like the two button label callbacks below, it
        /// is a fixed ykGetString key.
        /// </summary>
        public string GetLabelYKSelectFileGroup(Microsoft.Office.Core.IRibbonControl control)
        {
            return ykGetString("够快云库");
        }
        public string GetLabelYKSelectFileButton(Microsoft.Office.Core.IRibbonControl control)
        {
            return ykGetString("从云库中添加云附件");
        }
        public string GetLabelYKSelectDiskFileButton(Microsoft.Office.Core.IRibbonControl control)
        {
            return ykGetString("从本地添加附件");
        }    

        /// <summary>
        /// Same lookup order as getImageSaveToYunKu: configured PNG first, then the one under
        /// image.
        /// </summary>
        public Image getImageYKSelectFileButton(Microsoft.Office.Core.IRibbonControl control)
        {
            if (bConfig)
            {
                string strFile = strExeDir + "config\\image\\selectfilebutton.png";
                if (File.Exists(strFile))
                {
                    return Image.FromFile(strFile);
                }
            }
            string strTmp = strExeDir + "image\\selectfilebutton.png";
            return Image.FromFile(strTmp);
        }

        /// <summary>
        /// Same lookup order again, for the local-file button image.
        /// </summary>
        public Image getImageYKSelectDiskFileButton(Microsoft.Office.Core.IRibbonControl control)
        {
            if (bConfig)
            {
                string strFile = strExeDir + "config\\image\\selectdiskfilebutton.png";
                if (File.Exists(strFile))
                {
                    return Image.FromFile(strFile);
                }
            }
            string strTmp = strExeDir + "image\\selectdiskfilebutton.png";
            return Image.FromFile(strTmp);
        }
    

        //从云库选择文件
        public void OnYKSelectFileButton(Microsoft.Office.Core.IRibbonControl control)
        {
            // Picks files inside the client rather than on disk: no paths are dropped, the custom
            // message goes with wParam 1, and a result of Ret == 1 leads to a paste into the mail.
            // Refused while another form is open.
            if (m_bShowForm)
            {
                MessageBox.Show(ykGetString("正在传输"), ykGetString("提示"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            IntPtr hWnd_YKClient = FindWindow(null, Exe_Name);
            if (hWnd_YKClient != IntPtr.Zero)
            {

                m_bShowForm = true;
                var f = new YunKuForm();
                f.init(this); 
                // Mode 1 with the form handle; nothing is dropped beforehand.
                SendMessage(hWnd_YKClient, 0x6BD, 1, f.Handle.ToInt32());
                f.Focus();
                if (bConfig)
                {
                    string strIcon = strExeDir + "config\\image\\link.ico";
                    if (System.IO.File.Exists(strIcon))
                    {
                        f.Icon = new System.Drawing.Icon(strIcon);
                    }
                }
                // The form is titled with the same label as the button that opened it.
                f.Text = GetLabelYKSelectFileButton(null);
                f.ShowDialog();
                m_bShowForm = false;
                f.Dispose();
                // Ret == 1 means the client finished. The result is then expected on the clipboard
                // as HTML and pasted at the cursor of the mail being composed. If there is no
                // inspector or the item is not a mail, nothing is inserted; a paste that throws
                // shows its error.
                if (f.Ret == 1)
                {
                    // Only HTML counts; plain text or other formats on the clipboard are left
                    // alone.
                    IDataObject iData = Clipboard.GetDataObject();
                    if (iData.GetDataPresent(DataFormats.Html))
                    {
                        try
                        {
                            // The chain narrows from the active inspector to its mail item, to
                            // that item's inspector, to its Word editor; any null link ends the
                            // chain without a message.
                            var curapp = Globals.ThisAddIn.Application;
                            var curinspector = curapp.ActiveInspector();
                            if (curinspector != null)
                            {
                                var mailItem = curinspector.CurrentItem as Microsoft.Office.Interop.Outlook.MailItem;
                                if (mailItem != null)
                                {
                                    var inspector = mailItem.GetInspector;
                                    if (inspector != null)
                                    {
                                        var wordEditor = inspector.WordEditor;
                                        if (wordEditor != null)
                                        {
                                            // The mail editor is a Word Document; Selection.Paste
                                            // inserts the clipboard at the cursor, replacing any
                                            // selected text.
                                            var document = wordEditor as Microsoft.Office.Interop.Word.Document;
                                            Microsoft.Office.Interop.Word.Selection selection = document.Application.Selection;
                                            selection.Paste();
                                        }
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            MessageBox.Show(ex.Message, ykGetString("提示"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
            else
            {
                DialogResult messageboxresult = MessageBox.Show(ykGetString("未启动"), ykGetString("提示"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (messageboxresult == DialogResult.Yes)
                {
                    string strExe = strExeDir + "YunKu.exe";
                    if (File.Exists(strExe))
                    {
                        var process = new Process
                        {
                            StartInfo =
                            {
                                FileName = strExe,
                                Arguments = "autorun"
                            }
                        };
                        process.Start();
                    }
                    else
                    {
                        MessageBox.Show(ykGetString("未安装"), ykGetString("提示"), MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                    }
                }
            }
        }

        //选择本地文件
        public void OnYKSelectDiskFileButton(Microsoft.Office.Core.IRibbonControl control)
        {
            // Lets the user pick local files; if one is over nFileMaxSize the user chooses between
            // uploading all of them through the client (mode 3) and attaching all of them
            // normally. The client window must be running even for the plain attach path.
            if (m_bShowForm)
            {
                MessageBox.Show(ykGetString("正在传输"), ykGetString("提示"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            IntPtr hWnd_YKClient = FindWindow(null, Exe_Name);
            if (hWnd_YKClient != IntPtr.Zero)
            {
                // Multiselect, so FileNames holds every chosen path and FileName is the first of
                // them.
                var dialog = new OpenFileDialog {Title = ykGetString("选择文件"), Multiselect = true};
                // Cancel or an empty name ends the handler with no change to the mail.
                if (dialog.ShowDialog() == DialogResult.OK && dialog.FileName.Length > 0)
                {
                    // Only the first file over the limit raises the prompt; after that, later
                    // files are not measured. Example with a 5 MB limit and files of 2, 8 and 20
                    // MB: the 2 MB file passes, the 8 MB file triggers one prompt, the 20 MB file
                    // is just added.
                    bool bDefault = false;
                    var arrayFiles = new ArrayList();
                    // Stays No when no file is over the limit, so small files go straight to the
                    // attach branch.
                    DialogResult messageboxresult = DialogResult.No;
                    for (int ii = 0; ii < dialog.FileNames.Length; ii++)
                    {
                        if(bDefault==false)
                        {
                            FileInfo fileInfo = new FileInfo(dialog.FileNames[ii]);
                            // FileInfo.Length is in bytes and the limit is converted from MB; a
                            // file exactly at the limit is not over it.
                            if (fileInfo.Length > nFileMaxSize * 1024 * 1024)
                            {
                                bDefault = true;
                                messageboxresult = MessageBox.Show(ykGetString("文件大小提示"), ykGetString("提示"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                            }
                        }
                        // Every chosen file is added whether or not it was over the limit; the one
                        // prompt decides for the whole set.
                        arrayFiles.Add(dialog.FileNames[ii]);
                    }
                    // Yes sends every chosen file to the client with mode 3 and follows the same
                    // paste step as the cloud-file button.
                    if (messageboxresult == DialogResult.Yes) 
                    {
                        m_bShowForm = true;
                        var f = new YunKuForm(); 
                        f.init(this);
                        DropFile(hWnd_YKClient, arrayFiles);
                        // Mode 3, the same mode sendArray uses.
                        SendMessage(hWnd_YKClient, 0x6BD, 3, f.Handle.ToInt32());
                        f.Focus();
                        if (bConfig)
                        {
                            string strIcon = strExeDir + "config\\image\\link.ico";
                            if (System.IO.File.Exists(strIcon))
                            {
                                f.Icon = new System.Drawing.Icon(strIcon);
                            }
                        }
                        f.Text = GetLabelYKSelectDiskFileButton(null);
                        f.ShowDialog();
                        m_bShowForm = false;
                        f.Dispose();
                        if (f.Ret == 1)
                        {
                            IDataObject iData = Clipboard.GetDataObject();
                            if (iData.GetDataPresent(DataFormats.Html))
                            {
                                try
                                {
                                    var curapp = Globals.ThisAddIn.Application;
                                    var curinspector = curapp.ActiveInspector();
                                    if (curinspector != null)
                                    {
                                        var mailItem = curinspector.CurrentItem as Microsoft.Office.Interop.Outlook.MailItem;
                                        if (mailItem != null)
                                        {
                                            var inspector = mailItem.GetInspector;
                                            if (inspector != null)
                                            {
                                                var wordEditor = inspector.WordEditor;
                                                if (wordEditor != null)
                                                {
                                                    var document = wordEditor as Microsoft.Office.Interop.Word.Document;
                                                    Microsoft.Office.Interop.Word.Selection selection = document.Application.Selection;
                                                    selection.Paste();
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    MessageBox.Show(ex.Message, ykGetString("提示"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            // Answer No, or no oversized file: the files become ordinary
                            // attachments of the active inspector's mail. With no inspector the
                            // CurrentItem access throws and the catch shows the message; a
                            // non-mail item is skipped.
                            var app = Globals.ThisAddIn.Application;
                            var inspector = app.ActiveInspector();
                            var mail = inspector.CurrentItem as Microsoft.Office.Interop.Outlook.MailItem;
                            if (mail != null)
                            {
                                for (int ii = 0; ii < dialog.FileNames.Length; ii++)
                                {
                                    // Each file is inserted at position 1, with its full path as
                                    // the display name.
                                    mail.Attachments.Add(dialog.FileNames[ii], Microsoft.Office.Interop.Outlook.OlAttachmentType.olFileAttachment, 1, dialog.FileNames[ii]);
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            MessageBox.Show(ex.Message, ykGetString("提示"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
            else
            {
                DialogResult messageboxresult = MessageBox.Show(ykGetString("未启动"), ykGetString("提示"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (messageboxresult == DialogResult.Yes)
                {
                    string strExe = strExeDir + "YunKu.exe";
                    if (File.Exists(strExe))
                    {
                        var process = new Process
                        {
                            StartInfo =
                            {
                                FileName = strExe,
                                Arguments = "autorun"
                            }
                        };
                        process.Start();
                    }
                    else
                    {
                        MessageBox.Show(ykGetString("未安装"), ykGetString("提示"), MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                    }
                }
            }
        }
         
        /// <summary>
        /// Passes a caller-supplied list of paths to the client with mode 3 and waits in the same
        /// modal form. Returns true only when Ret is 1, and false when the client was not running,
        /// even if the user then chose to start it. It does not check m_bShowForm itself.
        /// </summary>
        public bool sendArray(ArrayList array)
        {
            IntPtr hWnd_YKClient = FindWindow(null, Exe_Name);
            if (hWnd_YKClient != IntPtr.Zero)
            {                
                m_bShowForm = true;
                var f = new YunKuForm();
                f.init(this);
                DropFile(hWnd_YKClient, array);
                SendMessage(hWnd_YKClient, 0x6BD, 3, f.Handle.ToInt32());
                f.Focus();
                if (bConfig)
                {
                    string strIcon = strExeDir + "config\\image\\link.ico";
                    if (System.IO.File.Exists(strIcon))
                    {
                        f.Icon = new System.Drawing.Icon(strIcon);
                    }
                }
                f.Text = GetLabelYKSelectDiskFileButton(null);

                f.AutoValidate = AutoValidate.EnableAllowFocusChange;
                f.ShowDialog();
                m_bShowForm = false;
                f.Dispose();
                if (f.Ret == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                DialogResult messageboxresult = MessageBox.Show(ykGetString("未启动"), ykGetString("提示"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (messageboxresult == DialogResult.Yes)
                {
                    string strExe = strExeDir + "YunKu.exe";
                    if (File.Exists(strExe))
                    {
                        var process = new Process
                        {
                            StartInfo =
                            {
                                FileName = strExe,
                                Arguments = "autorun"
                            }
                        };
                        process.Start();
                    }
                    else
                    {
                        MessageBox.Show(ykGetString("未安装"), ykGetString("提示"), MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the HTML fragment item to a table in the mail body recognised by the text
        /// "gk-outlook-link-table". With no such table, a marker hyperlink is first inserted at the
        /// Word cursor and then replaced by m_strTitle, so the table has to come from m_strTitle.
        /// The fragment goes just before the first "&lt;/table&gt;" after that marker text, and the
        /// method returns true on every path, including after a caught exception.
        /// </summary>
        public bool addItem(string item)
        {
            try
            {
                var curapp = Globals.ThisAddIn.Application;
                var curinspector = curapp.ActiveInspector();
                var mailItem = curinspector.CurrentItem as Microsoft.Office.Interop.Outlook.MailItem;
                if (mailItem != null)
                {
                    string strtemp = mailItem.HTMLBody;
                    // The raw HTML is searched, so the marker text is found wherever it appears,
                    // e.g. inside a class attribute.
                    var nPos = strtemp.IndexOf("gk-outlook-link-table");
                    if (nPos == -1)
                    {
                        var inspector = mailItem.GetInspector;
                        if (inspector != null)
                        {
                            var wordEditor = inspector.WordEditor;
                            var document = wordEditor as Microsoft.Office.Interop.Word.Document;
                            Microsoft.Office.Interop.Word.Selection selection = document.Application.Selection;

                            // Marker text used to locate the cursor's position in the HTML after
                            // Word has written the link.
                            object objFindText = "zzzgokuaizzzlive";
                            object missing = Missing.Value;
                            object targets = Missing.Value;
                            // Parameter order is Anchor, Address, SubAddress, ScreenTip,
                            // TextToDisplay, Target; with no display text Word shows the address,
                            // so the link's visible text is the marker as well.
                            document.Hyperlinks.Add(selection.Range, ref objFindText, ref missing, ref missing, ref targets, ref missing); 
                        }
                        // Re-read after the Word edit, so the body now contains the inserted link.
                        strtemp = mailItem.HTMLBody;
                        // The plain anchor form; if Word wrote extra attributes, the branch below
                        // finds the anchor by position instead.
                        nPos = strtemp.IndexOf("<a href=\"zzzgokuaizzzlive\">zzzgokuaizzzlive</a>");
                        if (nPos != -1)
                        {
                            strtemp = strtemp.Replace("<a href=\"zzzgokuaizzzlive\">zzzgokuaizzzlive</a>", m_strTitle);
                        }
                        else
                        {
                            // Locate the marker, step back to the nearest "<a" before it and
                            // forward to the next "</a>", then cut from "<a" through the four
                            // characters of "</a>". Example: "<a" at 100 and "</a>" at 140 give a
                            // substring of 140 - 100 + 4 = 44 characters.
                            nPos = strtemp.IndexOf("zzzgokuaizzzlive");
                            int nPosA = strtemp.LastIndexOf("<a", nPos);
                            int nPosA1 = strtemp.IndexOf("</a>", nPos);
                            if (nPosA != -1 && nPosA1 != -1)
                            {
                                string strAnchor = strtemp.Substring(nPosA, nPosA1 - nPosA+4);
                                // Replace swaps every copy of that exact anchor text, not just the
                                // one found.
                                strtemp = strtemp.Replace(strAnchor, m_strTitle);
                            }
                        }
                        // The table must now be present through m_strTitle; the first "</table>"
                        // after its marker is the insertion point.
                        nPos = strtemp.IndexOf("gk-outlook-link-table");
                        var nPos1 = strtemp.IndexOf("</table>", nPos);
                        if (nPos1 != -1)
                        {
                            // Inserting just before "</table>" puts item after any content already
                            // in the table, so repeated calls add fragments in call order.
                            strtemp = strtemp.Insert(nPos1, item);
                        }
                    }
                    else
                    {
                        // Existing table: only the insertion happens and the cursor position plays
                        // no part.
                        var nPos1 = strtemp.IndexOf("</table>", nPos);
                        if (nPos1 != -1)
                        {
                            strtemp = strtemp.Insert(nPos1, item);
                        }
                    }
                    // Writing HTMLBody back replaces the whole body of the mail with the edited
                    // string.
                    mailItem.HTMLBody = strtemp;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, ykGetString("提示"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return true;
        }

        /// <summary>
        /// Mirrors the Win32 DROPFILES header: offset to the path list, drop point x and y,
        /// non-client flag and Unicode flag. Five 4-byte fields make 20 bytes, which is where the
        /// paths start.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DROPFILES
        {
            public int pFiles;
            public int x;
            public int y;
            public int fNC;
            public int fWide;
        }

        /// <summary>
        /// Win32 imports DropFile uses to place the file list in the client process and free it
        /// again.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool CloseHandle(IntPtr hobject);
        [DllImport("kernel32.dll")]
        public static extern IntPtr VirtualAllocEx(IntPtr hProcess, IntPtr lpAddress, int dwSize, uint flAllocationType, uint flProtect);
        [DllImport("kernel32.dll")]
        public static extern bool VirtualFreeEx(IntPtr hProcess, IntPtr lpAddress,
           int dwSize, uint dwFreeType);

        [DllImport("kernel32.dll")]
        public static extern bool WriteProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, IntPtr lpBuffer, int nSize, out int lpNumberOfBytesWritten);

        /// <summary>
        /// Gives the process that owns the client window, so DropFile can open it.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowThreadProcessId(IntPtr hwnd, out int ID);
        [DllImport("kernel32.dll")]
        public static extern IntPtr OpenProcess(int dwDesiredAccess, bool bInheritHandle, int dwProcessId);
        /// <summary>
        /// Two SendMessage forms: this one sends the custom message with int parameters, the IntPtr
        /// one sends WM_DROPFILES with a pointer-sized wParam.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);
        [DllImport("user32.dll", EntryPoint = "SendMessageW")]
        private static extern IntPtr SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Unicode entry point, so the Chinese caption in Exe_Name is passed without conversion.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Builds a DROPFILES block locally, copies it into the window owner's process and sends
        /// WM_DROPFILES pointing at that copy; returns true only when the copy was written and the
        /// message sent. Example for "C:\a.txt" and "D:\b": 20 header bytes, 18 and 10 bytes for
        /// the two null-terminated paths, 2 for the final null, 50 in all.
        /// </summary>
        public static unsafe bool DropFile(IntPtr hWnd, ArrayList array)
        {
            bool succeeded = false;
            int processId;
            // The thread id it returns is ignored; only the process id is used.
            GetWindowThreadProcessId(hWnd, out processId);
            // These are the rights VirtualAllocEx and WriteProcessMemory need on the client
            // process. If OpenProcess fails, nothing is sent and the method returns false.
            IntPtr hProcess = OpenProcess(PROCESS_VM_OPERATION | PROCESS_VM_WRITE, false, processId);
            // Nothing is allocated yet, so returning here needs no cleanup.
            if (hProcess == IntPtr.Zero)
            {
                return false;
            }

            // Calculate total buffer size required for file path strings.
            int nBufferSize = 0;
            for (int i = 0; i < array.Count; ++i)
            {
                string file = array[i] as string;
                // Each path needs its characters plus a null, at 2 bytes per UTF-16 character;
                // "C:\a.txt" takes (8 + 1) * 2 = 18 bytes.
                nBufferSize += (file.Length + 1) * 2;  // convert count of chars to bytes
            }

            // Size of the DROPFILES struct followed by the path strings and the null that ends them.
            int nStructSize = Marshal.SizeOf(typeof(DROPFILES));

            // These 2 bytes are one more UTF-16 null after the last path's own null, which makes
            // the list end in a double null.
            int nTotalAllocSize = nStructSize + nBufferSize + 2;
            // Allocate memory, initialized to 0.
            IntPtr szpFiles = Marshal.AllocCoTaskMem(nTotalAllocSize);
            // Marshal.Copy below writes only the characters. The zeroed block is what supplies the
            // null after each path and the one that ends the list, and zeroes the struct fields
            // that are not set.
            for (int ii = 0; ii < nTotalAllocSize; ii++)
            {
                Marshal.WriteByte(szpFiles, ii, 0);
            }
            // Get pointer to struct and to where first filepath should go.
            DROPFILES* fileDrop = (DROPFILES*)szpFiles.ToPointer();
            // Paths begin immediately after the header, at the offset stored in pFiles.
            IntPtr szpActualStart = new IntPtr(szpFiles.ToInt64() + nStructSize);

            // Populate the struct.  Last term marks the paths as Unicode.
            fileDrop->pFiles = nStructSize;
            // x, y and fNC stay zero: a drop point at the origin of the client area.
            fileDrop->x = 0; fileDrop->y = 0;
            fileDrop->fNC = 0; fileDrop->fWide = 1;

            // Populate filepaths.
            int nIter = 0;
            for (int i = 0; i < array.Count; ++i)
            {
                string szNextFile = array[i] as string;
                char[] sz = szNextFile.ToCharArray();
                // Copies the characters as UTF-16 without a terminator; the zeroed buffer supplies
                // it, and nIter skips over it.
                Marshal.Copy(sz, 0, (IntPtr)(szpActualStart.ToInt64() + nIter), sz.Length);

                // adjust pointer.
                // 2 = bytes per char multiply length by 2 to adjust.
                // additional 2 = to account for the terminating \0.
                nIter += (sz.Length * 2) + 2;
            }

            // The message's pointer is read in the client's address space, so the block must live
            // there; a pointer to local memory would mean nothing in the other process.
            IntPtr buffer = VirtualAllocEx(hProcess, IntPtr.Zero, nTotalAllocSize, MEM_COMMIT, PAGE_READWRITE);
            int bytesWritten;

            if (buffer != IntPtr.Zero && WriteProcessMemory(hProcess, buffer, szpFiles, nTotalAllocSize, out bytesWritten))
            {
                // SendMessage does not return until the client has handled the message, so the
                // remote block can be freed straight afterwards.
                SendMessage(hWnd, WM_DROPFILES, buffer, IntPtr.Zero);
                succeeded = true;
            }

            // Cleanup runs after success and after a failed allocation or write alike.
            Marshal.FreeCoTaskMem(szpFiles);
            if (buffer != IntPtr.Zero)
            {
                // MEM_RELEASE requires a size of 0 and frees the whole allocation.
                VirtualFreeEx(hProcess, buffer, 0, MEM_RELEASE);
            }
            CloseHandle(hProcess);
            return succeeded;
        }

        #endregion

        #region Ribbon Callbacks

        /// <summary>
        /// Office calls this through the ribbon's onLoad callback; the reference is stored in
        /// ribbon.
        /// </summary>
        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            this.ribbon = ribbonUI;

        }

        #endregion
   
        #region Helpers

        /// <summary>
        /// Finds an embedded resource by name ignoring case, e.g.
        /// "YunKuAddInOutlook.OutlookExplorer.xml", and returns its whole text; returns null when
        /// no resource name matches.
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();

            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }
        #endregion
    }
}
