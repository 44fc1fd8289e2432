// Stand-in for DevExpress WPF, which no registry here serves: only what DXMainWindow uses, built on WPF's own controls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/core", "DevExpress.Xpf.Core")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/docking", "DevExpress.Xpf.Docking")]

namespace DevExpress.Xpf.Core
{
    public class DXWindow : Window
    {
    }

    public class SimpleButton : Button
    {
    }

    public static class DXMessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(messageBoxText, caption, button, icon);
        }
    }
}

namespace DevExpress.Xpf.Editors
{
    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);

    /// <summary>
    /// Carries no values in this stub, unlike DevExpress, whose EditValueChangedEventArgs gives the
    /// OldValue and NewValue of the edit.
    /// </summary>
    public class EditValueChangedEventArgs : EventArgs
    {
    }

    /// <summary> TextBox; raises EditValueChanged when its text changes </summary>
    public class TextEdit : TextBox
    {
        public event EditValueChangedEventHandler EditValueChanged;

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            EditValueChanged?.Invoke(this, new EditValueChangedEventArgs());
        }
    }

    /// <summary> PasswordBox is sealed, so this control holds one </summary>
    public class PasswordBoxEdit : ContentControl
    {
        private readonly PasswordBox box = new PasswordBox();

        public event EditValueChangedEventHandler EditValueChanged;

        public PasswordBoxEdit()
        {
            Content = box;
            box.PasswordChanged += delegate { EditValueChanged?.Invoke(this, new EditValueChangedEventArgs()); };
        }

        public string Password
        {
            get { return box.Password; }
            // An equal value is not set again, so it raises nothing and keeps the caret.
            set { if (box.Password != value) box.Password = value; }
        }
    }

    public class CheckEdit : CheckBox
    {
        public event EditValueChangedEventHandler EditValueChanged;

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            EditValueChanged?.Invoke(this, new EditValueChangedEventArgs());
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            EditValueChanged?.Invoke(this, new EditValueChangedEventArgs());
        }
    }

    public class ComboBoxEdit : ComboBox
    {
        public ComboBoxEdit()
        {
            IsEditable = true;
        }
    }
}

namespace DevExpress.Xpf.Docking
{
    /// <summary>
    /// Only holds one child here and does no docking, unlike the DevExpress DockLayoutManager,
    /// which lets panels be docked, floated and closed.
    /// </summary>
    public class DockLayoutManager : Decorator
    {
    }

    /// <summary> Lays its children side by side (Horizontal, by their ItemWidth) or stacked (Vertical) </summary>
    public class LayoutGroup : Grid
    {
        public Orientation Orientation { get; set; }

        public GridLength ItemWidth { get; set; } = new GridLength(1, GridUnitType.Star);

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            for (int i = 0; i < Children.Count; i++)
            {
                UIElement child = Children[i];
                if (Orientation == Orientation.Horizontal)
                {
                    ColumnDefinitions.Add(new ColumnDefinition { Width = child is LayoutGroup group ? group.ItemWidth : ((LayoutPanel)child).ItemWidth });
                    SetColumn(child, i);
                }
                else
                {
                    RowDefinitions.Add(new RowDefinition());
                    SetRow(child, i);
                }
            }
        }
    }

    /// <summary> A GroupBox whose header is the Caption </summary>
    public class LayoutPanel : GroupBox
    {
        public object Caption
        {
            get { return Header; }
            set { Header = value; }
        }

        /// <summary>
        /// Stored and otherwise ignored in this stub; in DevExpress it decides whether the panel
        /// shows a close button.
        /// </summary>
        public bool AllowClose { get; set; }

        public GridLength ItemWidth { get; set; } = new GridLength(1, GridUnitType.Star);
    }
}
