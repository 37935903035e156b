namespace lanrinia
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public class MenuItemControl : UserControl, IComponentConnector
    {
        internal Border borderLine;
        internal StackPanel spContent;
        internal System.Windows.Shapes.Line lineLeft;
        internal Image imgIcon;
        internal TextBlock txtTitle;
        private bool _contentLoaded;
        private Brush defaultColor = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#232428"));
        private Brush iconColor = Application.Current.Resources["DefaultGreen"] as Brush;
        private bool isSelected = false;
        private Brush selectedColor = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#1F4A50"));
        private Brush whiteColor = Application.Current.Resources["DefaultWhite"] as Brush;

        public MenuItemControl()
        {
            this.InitializeComponent();
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (!this._contentLoaded)
            {
                this._contentLoaded = true;
                Uri resourceLocator = new Uri("/lanrinia;component/myusercontrol/menuitemcontrol.xaml", UriKind.Relative);
                Application.LoadComponent(this, resourceLocator);
            }
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.borderLine = (Border) target;
                    return;

                case 2:
                    this.spContent = (StackPanel) target;
                    return;

                case 3:
                    this.lineLeft = (System.Windows.Shapes.Line) target;
                    return;

                case 4:
                    this.imgIcon = (Image) target;
                    return;

                case 5:
                    this.txtTitle = (TextBlock) target;
                    return;
            }
            this._contentLoaded = true;
        }

        public bool Selected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                this.isSelected = value;
                if (value)
                {
                    this.lineLeft.Stroke = this.iconColor;
                    this.Background = this.selectedColor;
                    this.txtTitle.Foreground = this.iconColor;
                    this.imgIcon.Source = new BitmapImage(new Uri("/Resources/Menu/" + this.Name + "_1.png", UriKind.Relative));
                }
                else
                {
                    this.lineLeft.Stroke = this.defaultColor;
                    this.Background = this.defaultColor;
                    this.txtTitle.Foreground = this.whiteColor;
                    this.imgIcon.Source = new BitmapImage(new Uri("/Resources/Menu/" + this.Name + ".png", UriKind.Relative));
                }
            }
        }
    }
}
