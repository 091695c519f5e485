/*
 * Fills the About view's rich text box with a tutorial RTF embedded in the assembly, chosen by the
 * default thread culture with English as fallback. The constructor subscribes to TextChanged
 * before loading, so loading the RTF triggers the hyperlink scan, which attaches a handler that
 * opens each link externally.
 */
using System;
using System.Reflection;
using System.IO;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Globalization;

namespace DRAVANIX.Client.Views
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About
    {
        private const string RTFFilePath = "DRAVANIX.Client.Resources.RichTextFiles.Tutorial_{0}.rtf";

        public About()
        {
            InitializeComponent();

            RichTxtBoxTutorial.TextChanged += new TextChangedEventHandler(HookHyperlinks);
            InitializeRTFContent();
        }

        private void InitializeRTFContent()
        {
            // Keeps only the language part of the tag: "fr-FR" gives "fr" and the resource
            // "...Tutorial_fr.rtf".
            var name = CultureInfo.DefaultThreadCurrentCulture.IetfLanguageTag.Split('-')[0];

            // Chinese keeps the full tag, so "zh-TW" and "zh-CN" map to separate resources such as
            // "...Tutorial_zh-TW.rtf".
            if(name == "zh")
                name = CultureInfo.DefaultThreadCurrentCulture.IetfLanguageTag;

            string filePath = string.Format(RTFFilePath, name);

            Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            string[] manifest = System.Reflection.Assembly.GetExecutingAssembly()
            .GetManifestResourceNames();

            // A culture with no embedded tutorial falls back to the English file.
            if (!manifest.Contains(filePath))
            {
                filePath = string.Format(RTFFilePath, "en");
            }

            using (Stream sampleRTFFile = thisExe.GetManifestResourceStream(filePath))
            {
                RichTxtBoxTutorial.Selection.Load(sampleRTFFile, System.Windows.DataFormats.Rtf);
            }
        }

        private void HookHyperlinks(object sender, TextChangedEventArgs e)
        {
            RichTextBox richTextBox = sender as RichTextBox;
            FlowDocument document = richTextBox.Document;

            TextPointer documentContentStart = document.ContentStart;
            TextPointer navigator = document.ContentStart;

            // Walks every context position from start to end; at each element end whose parent is
            // a Hyperlink, RequestNavigate is hooked so the link opens in the default handler.
            while (navigator != null && navigator.CompareTo(document.ContentEnd) <= 0)
            {
                if (navigator.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.ElementEnd)
                {
                    if (navigator.Parent is Hyperlink)
                        (navigator.Parent as Hyperlink).RequestNavigate += HandleRequestNavigate;	
                }

                navigator = navigator.GetNextContextPosition(LogicalDirection.Forward);
            }

            // Move the caret back to the start of the document
            richTextBox.CaretPosition = richTextBox.CaretPosition.DocumentStart;
        }

        private void HandleRequestNavigate(object sender, RequestNavigateEventArgs args)
        {
            // Hands the URI to the shell, which opens it with the system's registered program.
            System.Diagnostics.Process.Start(args.Uri.ToString());
        }
    }
}
