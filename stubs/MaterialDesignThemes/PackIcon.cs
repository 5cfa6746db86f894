// Stand-in for the MaterialDesignThemes package, which is not served here: the icon kinds and the
// icon control QuameLix uses, drawn as a plain text glyph.
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        File,
        Folder
    }

    public class PackIcon : TextBlock
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
            new PropertyMetadata(PackIconKind.File, (d, e) => ((PackIcon)d).ShowKind()));

        public PackIcon()
        {
            ShowKind();
        }

        public PackIconKind Kind
        {
            get { return (PackIconKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }

        private void ShowKind()
        {
            Text = Kind == PackIconKind.Folder ? "\U0001F4C1" : "\U0001F4C4";
        }
    }
}
