/*
 * Loads the add-in from fresh folders and checks what it takes from them: the file size limit from
 * config.json, labels and messages per language and their overrides from outlook.json, the ribbon
 * XML for each ribbon ID, and the button images.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace YunKuAddInOutlook.Tests
{
    public class LoadTests
    {
        /// <summary>
        /// In the second case client_setting is a string holding JSON and the same 12 is expected,
        /// so both shapes count; without outlook_filesize, or without client_setting, the limit
        /// stays 5.
        /// </summary>
        [Theory]
        [InlineData("{\"client_setting\": {\"outlook_filesize\": 12}}", 12)]
        [InlineData("{\"client_setting\": \"{\\\"outlook_filesize\\\": 12}\"}", 12)]
        [InlineData("{\"client_setting\": {\"other\": 1}}", 5)]
        [InlineData("{}", 5)]
        public void ConfigJsonSetsTheFileSizeLimit(string json, int limit)
        {
            var ribbon = AddIn.Load(AddIn.Install(1), "config.json", json);
            Assert.Equal(limit, ribbon.nFileMaxSize);
        }

        [Fact]
        public void OutlookJsonOverridesALabelPerLanguage()
        {
            string dir = AddIn.Install(2);
            // Language 2 takes the "en" entries; SelectFileButton has none and keeps its built-in
            // English label, and the expected not-running message carries the overridden group
            // name Cloud.
            var ribbon = AddIn.Load(dir, "outlook.json", "{\"SaveToYunKu\": {\"en\": \"To the cloud\", \"chs\": \"\"}, \"SelectFileGroup\": {\"en\": \"Cloud\"}}");
            Assert.Equal("To the cloud", ribbon.GetLabelSaveToYunKu(null));
            Assert.Equal("Cloud", ribbon.GetLabelYKSelectFileGroup(null));
            Assert.Equal("Select File From Library", ribbon.GetLabelYKSelectFileButton(null));
            Assert.Equal("Cloud is not running yet. Do you want to launch it?", ribbon.ykGetString("未启动"));
        }

        [Fact]
        public void GetCustomUIGivesTheComposeRibbonOnlyForCompose()
        {
            var ribbon = AddIn.Load(AddIn.Install(1));
            Assert.Contains("onAction=\"OnYKSelectDiskFileButton\"", ribbon.GetCustomUI("Microsoft.Outlook.Mail.Compose"));
            Assert.Contains("onAction=\"OnSaveToYunKu\"", ribbon.GetCustomUI("Microsoft.Outlook.Explorer"));
            Assert.Equal(ribbon.GetCustomUI("Microsoft.Outlook.Explorer"), ribbon.GetCustomUI("Microsoft.Outlook.Mail.Read"));
        }

        /// <summary>
        /// Language 3 gives traditional characters, and 7 is expected to give the same texts as 1.
        /// </summary>
        [Theory]
        [InlineData(1, "保存到云库", "从云库中添加云附件", "从本地添加附件", "找不到够快云库，请安装最新版本。")]
        [InlineData(2, "Save To Library", "Select File From Library", "Select File From Disk", "YunKu couldn't be found. Please install the latest version")]
        [InlineData(3, "保存到云庫", "從云庫中添加云附件", "從本地添加附件", "找不到夠快云庫,請安裝最新版本")]
        [InlineData(7, "保存到云库", "从云库中添加云附件", "从本地添加附件", "找不到够快云库，请安装最新版本。")]
        public void LabelsFollowTheLanguage(int language, string save, string select, string disk, string notInstalled)
        {
            var ribbon = AddIn.Load(AddIn.Install(language));
            Assert.Equal(save, ribbon.GetLabelSaveToYunKu(null));
            Assert.Equal(select, ribbon.GetLabelYKSelectFileButton(null));
            Assert.Equal(disk, ribbon.GetLabelYKSelectDiskFileButton(null));
            Assert.Equal(notInstalled, ribbon.ykGetString("未安装"));
        }

        [Fact]
        public void ImagesComeFromConfigImageOnlyWithOutlookJson()
        {
            string dir = AddIn.Install(1);
            Directory.CreateDirectory(Path.Combine(dir, "config", "image"));
            new Bitmap(8, 8).Save(Path.Combine(dir, "config", "image", "savetoyunku.bmp"), ImageFormat.Bmp);
            // Moves the process's current directory into a new folder of backslash-named links to
            // this folder's files, so the bitmap just saved can be opened by its Windows path.
            global::Outlook.Program.LinkWindowsNames(dir);
            // Without outlook.json the built-in 16-pixel image is used and config/image is
            // ignored; with "{}" the 8-pixel bitmap replaces it, while a button with no file there
            // keeps its 32-pixel image.
            Assert.Equal(16, AddIn.Load(dir).getImageSaveToYunKu(null).Width);
            var ribbon = AddIn.Load(dir, "outlook.json", "{}");
            Assert.Equal(8, ribbon.getImageSaveToYunKu(null).Width);
            Assert.Equal(32, ribbon.getImageYKSelectFileButton(null).Width);
        }
    }
}
