/*
 * Binding converter that maps a type name string to a Material Design icon kind: folder-like names
 * get the folder icon and everything else gets the file icon.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Globalization;
using System.Windows.Data;

namespace QuameLix.Converters
{
    public class StringToPackIconKind : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // File is the fallback for null, empty, non-string or unrecognised input.
            PackIconKind packIconKind = PackIconKind.File;
            if (value is string str && !string.IsNullOrEmpty(str))
            {
                // Matching ignores case, so "Session" lowers to "session" and maps to Folder.
                switch (str.ToLower())
                {
                    case "file":
                        packIconKind = PackIconKind.File;
                        break;
                    case "folder":
                    case "directory":
                    case "session":
                        packIconKind = PackIconKind.Folder;
                        break;
                }
            }
            return packIconKind;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
