// Stand-in for the maker's IDEA.UI.Wpf dialog service: WPF's file dialogs.
using System;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace IDEA.UI.Wpf.Services
{
    public class DialogServiceWrapper
    {
        /// <summary>
        /// Answers the file dialogs in the user's place: a path, or null for a cancelled dialog.
        /// Only tests set it, since the dialogs cannot open where WPF does not run.
        /// </summary>
        public static Func<string> UserAnswer { get; set; }

        /// <summary>
        /// The chosen file, or null when the dialog is cancelled.
        /// </summary>
        public static string RaiseOpenFileDialog(string title, string fileType, bool checkFileExists, bool multiselect)
        {
            return UserAnswer is null ? ShowOpenFileDialog(title, fileType, checkFileExists, multiselect) : UserAnswer();
        }

        public static string RaiseSaveFileDialog(string title, string fileType, string fileName, bool overwritePrompt)
        {
            return UserAnswer is null ? ShowSaveFileDialog(title, fileType, fileName, overwritePrompt) : UserAnswer();
        }

        // The dialogs stay in methods of their own, so WPF is loaded only when one opens.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ShowOpenFileDialog(string title, string fileType, bool checkFileExists, bool multiselect)
        {
            var dialog = new OpenFileDialog { Title = title, Filter = Filter(fileType), CheckFileExists = checkFileExists, Multiselect = multiselect };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ShowSaveFileDialog(string title, string fileType, string fileName, bool overwritePrompt)
        {
            var dialog = new SaveFileDialog { Title = title, Filter = Filter(fileType), FileName = fileName, OverwritePrompt = overwritePrompt };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        private static string Filter(string fileType)
        {
            var extension = fileType.TrimStart('.');
            return $"{extension.ToUpperInvariant()} (*.{extension})|*.{extension}";
        }
    }
}
